/*
 * A rectangle container, serializable through DataContract, that adds a fore-fill brush, a stroke
 * brush, a stroke thickness and a dash pattern to ContainerBase. Its overrides of the base hooks
 * include both brushes in image lookup, usage tracking, brush building, clearing and disposal. The
 * dash pattern is normalized when it is set and rescaled on ReSize, and StrokeDashArray1 turns it
 * into a blank string for the UI. Edit either shows a confirm dialog when the fore fill is an
 * image, or converts the outline, built by GenerateRoundedRectanglePath, into points for
 * App.ChangeToEditPath while the shape is hidden.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using ValriLia.Other;
using ImageTools.IO.Gif;
using ImageTools;
using System.Linq;
using System.Windows.Browser;
using System.ServiceModel;
using System.ServiceModel.Web;
using ValriLia.Model;
using System.Windows.Controls.Primitives;

namespace ValriLia
{
    [DataContract]
    public partial class RectangleContainer : ContainerBase
    {
       
        public RectangleContainer()
        {
            // Undo is switched off while the defaults are assigned and switched back on
            // afterwards, so these setup assignments are made with IsUndoEnable false.
            UndoManager.IsUndoEnable = false;
            Fill.TypeBrush = TypeBrush.TransParent;
            // The fields are assigned directly, so the property setters and their change
            // notifications are skipped here.
            foreFill = new CustomerBrush(true, Visibility.Collapsed, false);
            stroke = new CustomerBrush(true, Visibility.Collapsed, true);
            stroke.SolidColor = Colors.Red;
            UndoManager.IsUndoEnable = true;
            
        }

        public override double UpdateImageClip(double dx, double dy, double widthInc, double heightInc)
        {
            // When the shape is flipped horizontally, the left-edge change and the width change
            // swap roles and are negated; the same happens vertically. Every delta is divided by
            // the container size, so width 200 with dx 20 and no flip passes 0.1.
            var scale = this.ForeFill.ImageBrushValue.UpdateImageClip(this.showXFlip ? -widthInc / this.width : dx / this.width, this.showYFlip ? -heightInc / this.height : dy / this.height, this.showXFlip ? -dx / this.width : widthInc / this.width, this.showYFlip ? -dy / this.height : heightInc / this.height);
            // The returned scale is in width units when a horizontal edge moved, and in height
            // units otherwise.
            if (dx !=0 || widthInc != 0)
                return scale * this.Width;
            return scale * this.height;
        }

        public override ImageType GetImageType(ImageBrushValue imagebrush)
        {
            // The base result wins; only when the base finds nothing are the fore fill and then
            // the stroke checked, matching the brush by reference.
            ImageType reslut = base.GetImageType(imagebrush);
            if (reslut != ImageType.NotFoundImage)
                return reslut;
            if (foreFill != null && foreFill.ImageBrushValue != null && foreFill.TypeBrush == TypeBrush.ImageBrush && foreFill.ImageBrushValue == imagebrush)
                return ImageType.ForeFillBrushImage;
            if (Stroke != null && Stroke.ImageBrushValue != null&& Stroke.TypeBrush==TypeBrush.ImageBrush && Stroke.ImageBrushValue == imagebrush)
                return ImageType.StrokeBrushImage;
            return ImageType.NotFoundImage;
        }

        /// <summary>
        /// The string "0" stands for a solid line throughout this class.
        /// </summary>
        string strokeDashArray = "0";

        /// <summary>
        /// 给UI使用
        /// </summary>
        public string StrokeDashArray1
        {
            get
            {
                // Empty, "0," or null all map to an empty string, so a solid line appears blank in
                // the UI.
                if (strokeDashArray == "0" || strokeDashArray == "0," || strokeDashArray == null)
                {
                    return "";
                }
                return strokeDashArray;
            }		 
        }


        [DataMember]
        public string StrokeDashArray
        {
            get
            {
                if (strokeDashArray != null)
                    return strokeDashArray;
                return "0";
            }
            set
            {
                // For example, "4， 2 x" becomes "4, 2 x", then "4,,2,x", and splits into "4", "",
                // "2", "x"; only 4 and 2 parse, which gives "4,2," and then "4,2".
                if (value == null || value == "")
                {
                    value = "0";
                }
                value = value.Replace("，", ",");
                value = value.Replace(" ", ",");
                string[] mm = value.Split(',');
                string newValue = "";
                double mmd;
                foreach (var m in mm)
                {
                    mmd = 0;
                    if (double.TryParse(m, out mmd))
                    {
                        newValue += mmd + ",";
                    }
                }
                // Input with no parseable numbers falls back to "0", so the field is never left
                // empty.
                if (newValue.Length == 0)
                {
                    newValue = "0";
                }
                else if (newValue.EndsWith(","))
                {
                    newValue = newValue.Remove(newValue.Length - 1);
                }
                strokeDashArray = newValue;
                RaisePropertyChanged("StrokeDashArray");
                // StrokeDashArray1 is derived from the same field, so both notifications are
                // raised.
                RaisePropertyChanged("StrokeDashArray1");
            }
		 
        }

        ICommand changeCommand;
        public ICommand ChangeCommand
        {
            get
            {
                // The command is created on first access and the same instance is returned
                // afterwards.
                if (changeCommand == null)
                    changeCommand = new RelayCommand(editpath);
                return changeCommand;
            }
        }

        public override bool IsFormatFirst()
        {
            // The result is true if the base says so, if the stroke thickness is non-zero, or if
            // the fore fill reports IsFormatFirst.
            bool issix = base.IsFormatFirst();
            if (!issix)
            {
                if (this.strokeThickness != 0)
                    issix = true;
            }
            if (issix)
                return issix;
            if (IsFormatForeground())
                issix = true;
            return issix;
        }

        public override bool IsFormatForeground()
        {
            return ForeFill.IsFormatFirst();
        }

        public override void MakeBrush()
        {
            base.MakeBrush();
            // A null field is restored to "0" before the brushes are rebuilt, because ReSize calls
            // Split on this field directly.
            if (this.strokeDashArray == null)
                this.strokeDashArray = "0";
            Stroke.MakeBrush();
            foreFill.IsText = true;
            foreFill.MakeBrush();
        }

        public override void ClearData()
        {
            base.ClearData();
            Stroke.ClearData();
            foreFill.ClearData();
        }

        public override void Edit()
        {
            // An image fore fill asks the user which kind of edit to do; any other fill goes
            // straight to path editing.
            if (ForeFill != null && ForeFill.TypeBrush == TypeBrush.ImageBrush)
            {
                EditConfirmWindow editwin = new EditConfirmWindow(true, true, true, true);
                // The handler removes itself in editeconfirm_Closed, so each dialog is handled
                // only once.
                editwin.Closed += new EventHandler(editeconfirm_Closed);
                editwin.Show();
            }
            else
            {
                this.editpath();
            }
        }

        public override void ReplaceImage(BaseImage oldimage, BaseImage newimage, bool isunloadimg)
        {
            // Only the fore fill is replaced, and only when it is an image brush whose
            // ImageBrushUrl equals the old image's ID; the stroke is never touched.
            if (foreFill.TypeBrush != TypeBrush.ImageBrush || foreFill.ImageBrushValue == null || foreFill.ImageBrushValue.ImageBrushUrl != oldimage.ID)
                return;
            this.foreFill.ImageBrushValue.ChangeImage(newimage, isunloadimg);
        }

        /// <summary>
        /// 显示编辑框后处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void editeconfirm_Closed(object sender, EventArgs e)
        {
            EditConfirmWindow ecw = sender as EditConfirmWindow;
            ecw.Closed -= editeconfirm_Closed;

            if (ecw.DialogResult == true)
            {
                // This runs only when DialogResult is true: 0 edits the image brush, 1 changes the
                // image, and any other value converts the shape to a path.
                if (ecw.moldseleced == 0)
                {
                    this.foreFill.ImageBrushValue.EidtImageBrush();
                }
                else if (ecw.moldseleced == 1)
                {
                    this.foreFill.ImageBrushValue.ChangeImageBrush(true);
                }
                else
                {
                    this.editpath();
                }
            }
        }

        #region 编辑有关
        /// <summary>  
        /// 把一个椭圆换成贝塞尔曲线  
        /// </summary>  
        /// <param name="width"></param>  
        /// <param name="height"></param>  
        /// <returns></returns>  
        private static string GenerateSvgPathWithBezierCurve(double width, double height)
        {
            double centerX = width / 2; double centerY = height / 2;
            double ccwidth = width / 2; double ccheight = height / 2;
            // 0.5522847498307933 is the constant 4(√2−1)/3, which makes a cubic Bezier approximate
            // a quarter ellipse.
            double ovalArc = 0.5522847498307933;
            double dx = ccwidth * ovalArc;
            double dy = ccheight * ovalArc;
            // For example, 100x60 gives center (50,30), dx≈27.6 and dy≈16.6; the path starts at
            // (50,0) and runs clockwise through (100,30), (50,60) and (0,30).
            string path =
            String.Format(
                "M{0},{1} " +
                "C{2},{3} {4},{5} {6},{7} " +
                "C{8},{9} {10},{11} {12},{13} " +
                "C{14},{15} {16},{17} {18},{19} " +
                "C{20},{21} {22},{23} {24},{25} Z"
                , centerX, centerY - ccheight//移动到起点
                , centerX + dx, centerY - ccheight, centerX + ccwidth, centerY - dy, centerX + ccwidth, centerY//右上角的曲线
                , centerX + ccwidth, centerY + dy, centerX + dx, centerY + ccheight, centerX, centerY + ccheight//右下角曲线
                , centerX - dx, centerY + ccheight, centerX - ccwidth, centerY + dy, centerX - ccwidth, centerY//左下角曲线
                , centerX - ccwidth, centerY - dy, centerX - dx, centerY - ccheight, centerX, centerY - ccheight//左上角曲线
            );
            return path;
        }  

        private static string GenerateRoundedRectanglePath(double width, double height, double cornerRadius)  
        {  
            if (cornerRadius == 0)  
            {  
                // For example, 100x50 gives "M0,0 L100,0 L100,50 L0,50 z".
                return string.Format("M0,0 L{0},0 L{0},{1} L0,{1} z", width, height);  
            }  
             
            // A radius of at least half of both sides turns the rectangle into a full ellipse.
            if (cornerRadius >= width / 2d && cornerRadius >= height / 2d)  
            {  
                return GenerateSvgPathWithBezierCurve(width, height);
            }  
              
            // When the radius exceeds half the height but not half the width, the left and right
            // ends are curves that meet at mid-height, joined by straight top and bottom edges
            // from cornerRadius to width−cornerRadius.
            if (cornerRadius > height / 2d && cornerRadius < width / 2d)  
            {  
                return string.Format("M 0,{0}  C {1},{2} {3},{4} {5},{6} " +  
                    "L {7},{8} C {9},{10} {11},{12} {13},{14} " +  
                    " C {15},{16} {17},{18} {19},{20} " +  
                    "L {21},{22} C {23},{24}  {25},{26} 0,{0} Z",  
                 0.5 * height,  
                 0, 0.5 * height,  
                 0, 0, cornerRadius,  
                 0, width - cornerRadius,  
                 0, width, 0,  
                 width, 0.5 * height,  
                 width, height * .5,  
                 width, height * .5,  
                 width, height,  
                 width - cornerRadius, height,  
                 cornerRadius, height,  
                 0, height,  
                 0, 0.5 * height);  
            }  
             
            // This is the transposed case: the top and bottom caps are curves meeting at the
            // horizontal center, joined by straight vertical sides from y=cornerRadius to
            // height−cornerRadius.
            if (cornerRadius > width / 2d && cornerRadius < height / 2d)  
            {  
                Point P1Beginning;
                Point P1ControlPoint1, P1ControlPoint2, P1EndPoint;
                Point P2ControlPoint1, P2ControlPoint2, P2EndPoint;
                Point P3Beginning;
                Point P3ControlPoint1, P3ControlPoint2, P3EndPoint;
                Point P4ControlPoint1, P4ControlPoint2, P4EndPoint;
                P1Beginning = new Point(0, cornerRadius);//起点  
  
                P1ControlPoint1 = new Point(0, 0);
                P1ControlPoint2 = new Point(0.5 * width, 0);
                P1EndPoint = new Point(0.5 * width, 0); //贝塞尔曲线，第一条结束  
  
                P2ControlPoint1 = new Point(0.5 * width, 0);
                P2ControlPoint2 = new Point(width, 0);
                P2EndPoint = new Point(width, cornerRadius); //贝塞尔曲线，第二条结束  
  
                P3Beginning = new Point(width, height - cornerRadius);//右上到右下的线  
  
                P3ControlPoint1 = new Point(width, height);
                P3ControlPoint2 = new Point(width * .5, height);
                P3EndPoint = new Point(width * .5, height);//贝塞尔曲线  
  
                P4ControlPoint1 = new Point(width * .5, height);
                P4ControlPoint2 = new Point(0, height);
                P4EndPoint = new Point(0, height - cornerRadius);//贝塞尔曲线  
  
  
                return string.Format("M 0,{0}  C {1},{2} {3},{4} {5},{6} C {7},{8} {9},{10} {11},{12} " +  
                    "L{13},{14}  C {15},{16} {17},{18} {19},{20}C {21},{22} {23},{24} {25},{26} Z",  
                 P1Beginning.Y,  
                 P1ControlPoint1.X, P1ControlPoint1.Y, P1ControlPoint2.X, P1ControlPoint2.Y, P1EndPoint.X, P1EndPoint.Y,  
                 P2ControlPoint1.X, P2ControlPoint1.Y, P2ControlPoint2.X, P2ControlPoint2.Y, P2EndPoint.X, P2EndPoint.Y,  
                 P3Beginning.X, P3Beginning.Y,  
                 P3ControlPoint1.X, P3ControlPoint1.Y, P3ControlPoint2.X, P3ControlPoint2.Y, P3EndPoint.X, P3EndPoint.Y,  
                 P4ControlPoint1.X, P4ControlPoint1.Y, P4ControlPoint2.X, P4ControlPoint2.Y, P4EndPoint.X, P4EndPoint.Y);  
            }  
              
            // Here each radius is capped at half the matching side, and control points are offset
            // by r(1−cos45°), about 0.293r; with r=10 that offset is about 2.93.
            double radiusX = Math.Min(cornerRadius, width / 2d);  
            double radiusY = Math.Min(cornerRadius, height / 2d);  
            double dx = radiusX * (1 - Math.Cos(Math.PI / 4));  
            double dy = radiusY * (1 - Math.Cos(Math.PI / 4));  
              
            return string.Format("M {0},0 L {1},0 C {2},{3} {4},{5} {4},{6} L {4},{7} C {4},{8} {9},{10} {1},{10} " + 
                  "L {0},{10} C {11},{10} {3},{8} {3},{7} L {3},{6} C {3},{5}  {11},{3} {0},{3} Z",  
                    radiusX, width - radiusX, width - radiusX + dx, 0, width, dy, radiusY, height - radiusY, height - dy, width - radiusX + dx, height, radiusX -  
                    dx, 0d - dy);  
        }
        void editpath()
        {
            // The outline is built in local coordinates starting at 0,0 and then shifted by
            // CanvasLeft and CanvasTop, so the points are in canvas space.
            string path = GenerateRoundedRectanglePath(width, height, CornerRadius);
            bool isstart = true;
            List<Point> templist = Helps.GetPathstingPoints(false,path, out isstart);
            List<Point> plist = new List<Point>();
            foreach (Point po in templist)
            {
                plist.Add(new Point(po.X + CanvasLeft, po.Y + CanvasTop));
            }
            Visibility vv = IsVisibleInPaper;
            // The shape is hidden while the path editor takes over and is restored to its earlier
            // visibility 4000 ms later through SetTimeout.
            IsVisibleInPaper = Visibility.Collapsed;
            App.ChangeToEditPath(plist);
            UIHelper.SetTimeout(4000, () =>
            {
                IsVisibleInPaper = vv;
            });
        }
        #endregion

        public override void SetUsedTime()
        {
            base.SetUsedTime();
            // Each brush is wrapped in its own try, so an exception from the stroke, for example
            // when its ImageBrushValue is null, does not stop the fore fill from being processed.
            try
            {
            this.Stroke.SetUsedTime();
            // Only images listed in MoldViewModel.LayouterImages get a CutInfo, and the CutInfo
            // records the container's current size.
            if (MoldViewModel.LayouterImages.Contains(Stroke.ImageBrushValue.ImageFrom))
                Stroke.ImageBrushValue.ImageFrom.AddUsedtolist(new CutInfo(Stroke.ImageBrushValue,new Size(this.width,this.height)));
            }
            catch
            { }
            try
            {
            this.foreFill.SetUsedTime();
            if (MoldViewModel.LayouterImages.Contains(foreFill.ImageBrushValue.ImageFrom))
                foreFill.ImageBrushValue.ImageFrom.AddUsedtolist(new CutInfo(foreFill.ImageBrushValue, new Size(this.width, this.height)));
            }
            catch
            { }
        }

        public override void SetUsedTime(string imageid)
        {
            base.SetUsedTime(imageid);
            try
            {
            Stroke.SetUsedTime(imageid, this.width, this.height);
            }
            catch
            { }
            try
            {
            this.foreFill.SetUsedTime(imageid,this.width,this.height);
            }
            catch
            { }
        }

        public override List<string> GetImageNameList(bool isincludeBrushTypeNotImage)
        {
            List<string> templist = base.GetImageNameList(isincludeBrushTypeNotImage);
            try
            {
                // Any exception from getfilename is swallowed; a null or dotless result added here
                // is removed by the filter at 825.
                templist.Add(this.foreFill.getfilename(isincludeBrushTypeNotImage));
            }
            catch { }
            try
            {
                templist.Add(this.Stroke.getfilename(isincludeBrushTypeNotImage));
            }
            catch { }
            // Only non-null names containing a '.' are kept, and duplicates are removed.
            templist = templist.Where<string>(p => p != null && p.Contains(".")).Distinct().ToList();
            return templist;
        }

        public override List<BaseImage> GetImages()
        {
            List<BaseImage> templist = base.GetImages();            
            // Only the fore fill's image is added; the Contains check stops an image already
            // returned by the base from being added twice.
            BaseImage tempimage = foreFill.GetImage();
            if (tempimage != null && !templist.Contains(tempimage))
                templist.Add(tempimage);
            return templist;
        }

        public override void GetImagesForReplace(List<BaseImage> images)
        {          
            // Only the fore fill's source image is collected, which matches ReplaceImage handling
            // only the fore fill.
            if (foreFill != null && foreFill.TypeBrush == TypeBrush.ImageBrush && foreFill.ImageBrushValue != null && foreFill.ImageBrushValue.ImageFrom!=null && !images.Contains(foreFill.ImageBrushValue.ImageFrom))
                images.Add(foreFill.ImageBrushValue.ImageFrom);
        }

        public override void resetsize()
        {
            if (ForeFill == null || this.ForeFill.TypeBrush != TypeBrush.ImageBrush)
                return;
            // The container takes the image brush's own width and height; non-image fills leave
            // the size unchanged.
            this.Width = ForeFill.ImageBrushValue.Width;
            this.Height = ForeFill.ImageBrushValue.Height;
        }


        public override void resetFitSize()
        {
            if (ForeFill == null || this.ForeFill.TypeBrush != TypeBrush.ImageBrush)
                return;
            // The new size comes from Helps.FitTosize, given the image size and the current
            // container size.
            Size newsize = Helps.FitTosize(new Size(ForeFill.ImageBrushValue.Width, ForeFill.ImageBrushValue.Height), new Size(this.Width, this.Height));
            this.Width = newsize.Width;
            this.Height = newsize.Height;
        }

        double strokeThickness;//边框粗细
        /// <summary>
        /// 边框
        /// </summary>
        [DataMember]
        public double StrokeThickness
        {
            get { return strokeThickness; }
            set
            {
                strokeThickness = value;
                RaisePropertyChanged("StrokeThickness");
            }
        }

        public override void ReSize(double startLeftFrom, double startTopFrom, double widthscaleValue, double heightscaleValue)
        {
            base.ReSize(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);
            // Every dash value is divided by the larger of the two scale factors, so "4,2" with
            // scale 2 becomes "2,1".
            double scale = Math.Max(widthscaleValue, heightscaleValue);
             string[] mm = this.strokeDashArray.Split(',');
                string newValue = "";
                double mmd;
                foreach (var m in mm)
                {
                    mmd = 0;
                    if (double.TryParse(m, out mmd))
                    {
                        mmd = mmd / scale;
                       
                        newValue += mmd + ",";
                    }
                }
                if (newValue.Length == 0)
                {
                    newValue = "0";
                }
                else 
                {
                    // A non-empty newValue always ends in ',', so removing the last character
                    // unconditionally gives the same result as the EndsWith check in the setter.
                    newValue = newValue.Remove(newValue.Length - 1);
                }
                strokeDashArray = newValue;
                RaisePropertyChanged("StrokeDashArray");
                RaisePropertyChanged("StrokeDashArray1");
        }


        CustomerBrush stroke;//四边颜色
        [DataMember]
        public CustomerBrush Stroke
        {
            get { return stroke; }
            set
            {
                stroke = value;
                RaisePropertyChanged("Stroke");
            }
        }
        public void updateForeFill()
        {
            // This raises the change notification without replacing the brush, so bindings re-read
            // ForeFill after its contents change.
            this.RaisePropertyChanged("ForeFill");
        }
        CustomerBrush foreFill;//图形颜色
        [DataMember]
        public CustomerBrush ForeFill
        {
            get { return foreFill; }
            set
            {
                foreFill = value;
                RaisePropertyChanged("ForeFill");
            }
        }

        public override bool ShowAllPictureCheckBox
        {
            get
            {
                // The checkbox is shown only when the fore fill exists and is an image brush.
                if (ForeFill == null)
                    return false;
                if (foreFill.TypeBrush != TypeBrush.ImageBrush)
                    return false;
                return true;
            }
        }

        bool _isContainerDisposed;     
        protected override void Dispose(bool disposing)
        {
            // The flag keeps the brushes from being disposed a second time on repeated calls.
            if (!_isContainerDisposed)
            {
                if (disposing)
                {
                    if (ForeFill != null)
                        ForeFill.Dispose();
                    // Assigning through the properties raises ForeFill and Stroke change
                    // notifications as both brushes are cleared.
                    ForeFill = null;
                    if (stroke != null)
                        stroke.Dispose();
                    Stroke = null;
                    base.Dispose(disposing);
                }
            }
            _isContainerDisposed = true;
        }
    }
}
