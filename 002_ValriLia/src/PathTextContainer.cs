/*
 * Holds one piece of text laid out along a vector path, with the path stored as a shared
 * PathResource looked up by its ID in FileName. getPoint turns that path string into a flat list
 * of cubic control points, and EndEdit stores an edited geometry as a new resource. Font settings,
 * three brushes (fore fill, path fill and stroke) and the size are kept in data-contract
 * properties. Most setters record undo entries and raise change notifications. Width, Height and
 * FontSize are coupled through BaseWidth and BaseHeight, so changing one rescales the others.
 * SetUsedTime and the Data getter together keep the user counts on the shared path and font
 * resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TextOnAPath;
using System.Windows.Browser;
using ImageTools;


namespace ValriLia
{
    /// <summary>
    /// Only members marked DataMember are serialized. DataContractSerializer does not run
    /// constructors or field initializers when it deserializes, so a deserialized instance starts
    /// without the defaults set below. MakeBrush and the font helpers fill those gaps afterwards.
    /// </summary>
    [DataContract]
    public class PathTextContainer : ContainerBase, ITextContainer
    {
        public bool isneedresize = false;
        private string fileName;
        /// <summary>
        /// Cached path resource for fileName. The Data getter replaces it whenever its ID no longer
        /// matches fileName.
        /// </summary>
        private PathResource data;
        private CustomerBrush stroke;
        private double strokeThickness;
        private int characterSpacing;
        private ICommand changeCommand;
        private ICommand loadCommand;
        private CustomerBrush pathFill;
        private CustomerBrush foreFill;
        /// <summary>
        /// Maximum character count that t_TextChanged enforces while IsFixSize is true.
        /// </summary>
        private int textCount = 0;
        private bool isFixSize;
        private bool isreseting;
        private FontClass fontClass;
        private bool isItalic = false;
        private bool isBold = false;
        private bool isUnderline = false;
        /// <summary>
        /// "0" is the stored form of "no dash pattern". The StrokeDashArray setter never stores an
        /// empty string, and StrokeDashArray1 turns "0" back into "".
        /// </summary>
        private string strokeDashArray = "0";
        private bool showTextStroke = false;
        /// <summary>
        /// Like the other initializers here, this default applies only to instances built through
        /// the constructor, not to deserialized ones.
        /// </summary>
        public string text = "请修改这段文字，选择方形点后按Delete可以删除点";
        private double fontSize = 20;
        private string fontID = "SimHei";
        private double lineHeight = 500;
        private Color textStroke = Color.FromArgb(255, 255, 0, 0);
        /// <summary>
        /// Kept within 1 to 20 by the Strenth setter, and clamped again by its getter.
        /// </summary>
        private double strenth = 1;
        /// <summary>
        /// Width and height the shape has at font size 400. The FontSize setter scales the size as
        /// FontSize / 400 times these values, and the Height setter reverses that while dragging.
        /// </summary>
        public double baseWidth = 0;
        public double baseHeight = 0;
        /// <summary>
        /// Set by getPoint from whether the first and last parsed points coincide, and flipped by
        /// close through BHCommand.
        /// </summary>
        private bool isclosed = false;
        private ICommand bhCommand;




        /// <summary>
        /// Undo recording is switched off while the defaults are assigned and switched back on at
        /// the end. Several of the setters used here, such as ShowTextStroke and Strenth, call
        /// AddUndo.
        /// </summary>
        public PathTextContainer()
        {
            UndoManager.IsUndoEnable = false;
            this.foreFill = new CustomerBrush(true, Visibility.Collapsed, false);
            this.pathFill = new CustomerBrush(true, Visibility.Collapsed, false);
            // The background brush and the path fill both start transparent. The fore fill keeps
            // whatever type CustomerBrush gives it by default.
            pathFill.TypeBrush = TypeBrush.TransParent;
            this.Fill.TypeBrush = TypeBrush.TransParent;
            this.ShowTextStroke = false;
            Strenth = 1;

            fileName = "defaultpath";
            this.stroke = new CustomerBrush(true, Visibility.Collapsed, false);
            stroke.SolidColor = Colors.Red;
            // Resolves the font object for the same "SimHei" ID that the fontID field initializer
            // uses, so fontClass and fontID agree from the start.
            fontClass = MoldViewModel.GetFontByID("SimHei");
            UndoManager.IsUndoEnable = true;
        }

        /// <summary>
        /// The setter raises a change for "Data", not "FileName". This makes bindings re-read the
        /// Data getter, which notices the new ID and loads the matching resource.
        /// </summary>
        [DataMember]
        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
                this.RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// Asks the base class first, then the fore fill, then the stroke. A brush counts only when
        /// it is an image brush holding the same ImageBrushValue instance. NotFoundImage means none
        /// of them matched.
        /// </summary>
        public override ImageType GetImageType(ImageBrushValue imagebrush)
        {
            ImageType imageType = base.GetImageType(imagebrush);
            if (imageType != ImageType.NotFoundImage)
            {
                return imageType;
            }
            if (foreFill != null && foreFill.ImageBrushValue != null && foreFill.TypeBrush == TypeBrush.ImageBrush)
            {
                if (foreFill.ImageBrushValue == imagebrush)
                    return ImageType.ForeFillBrushImage;
            }
            if (Stroke != null && Stroke.ImageBrushValue != null && Stroke.TypeBrush == TypeBrush.ImageBrush)
            {
                if (Stroke.ImageBrushValue == imagebrush)
                    return ImageType.StrokeBrushImage;
            }

            return ImageType.NotFoundImage;
        }

        /// <summary>
        /// Lazily resolves the path resource by fileName through the view model and caches it. When
        /// the cached resource belongs to an older file name, its UserCount is lowered by one
        /// first, which balances the increment in SetUsedTime.
        /// </summary>
        public PathResource Data
        {
            get
            {
                if (data != null)
                {
                    if (data != null && data.ID == fileName)
                    {
                        return data;
                    }
                    else
                    {
                        // Guarded so the count never goes below zero.
                        if (data.UserCount > 0)
                        {
                            data.UserCount -= 1;
                        }
                        data = MainPage.viewModel.GetPath(fileName, false);
                        return data;
                    }
                }
                data = MainPage.viewModel.GetPath(fileName, false);
                return data;
            }
        }

        /// <summary>
        /// A path text counts as a single text container, so it adds only itself to the list.
        /// </summary>
        public override void GetTextContainers(List<ContainerBase> texts)
        {
            texts.Add(this);
        }
        public override void ReplaceText(string searchtext, string newtext, bool isignoreupper)
        {
            this.Text = TextContainer.Replace(this.Text, searchtext, newtext, isignoreupper);
        }
        /// <summary>
        /// Replaces only when the whole text equals oldtext exactly and the requested type is
        /// string. Partial matches are left alone.
        /// </summary>
        public override void ReplaceAllText(string oldtext, string newtext, Type type)
        {
            if (oldtext == this.text && type == typeof(string))
            {
                Text = newtext;
            }
        }
        public override void ReplaceSplitText(string newtext)
        {

            // Each position is mapped once from the original text, so a replaced character is
            // not mapped again.
            char[] chars = text.ToCharArray();
            for (int i = 0; i < text.Length; i++)
            {
                char tmp = text[i];
                // For example, if MoldViewModel.TextEnum started "AB" and newtext were "xy", the
                // text "BA!" would become "yx!". A character whose index is past the end of
                // newtext stays as it is.
                int order = MoldViewModel.TextEnum.IndexOf(tmp);
                if (order != -1 && order < newtext.Length)
                {
                    chars[i] = newtext[order];
                }

            }
            this.Text = new string(chars);

        }
        /// <summary>
        /// Goes through the Text setter, so the change is recorded for undo and FixedText is
        /// refreshed.
        /// </summary>
        internal override void ReplaceR2N()
        {
            this.Text = this.Text.Replace("\r", "\n");
        }
        /// <summary>
        /// Normalizes fontID into an ID the font list knows. It tries a lookup by family first,
        /// then by PostScript name, and falls back to SimHei. It also repairs the font size.
        /// Lookups that throw are swallowed, which leaves fontClass as it was.
        /// </summary>
        public void replacefamilytoid()
        {
            if (fontID == null || fontID == "")
            {
                fontID = "SimHei";
            }
            // These three specific IDs are mapped straight to the Times New Roman family before
            // any lookup.
            if (fontID == "2f347fcd-f499-4d3c-8c7f-f4f46d4bc89b.png" || fontID == "52d22a3f-2d5f-41f6-b170-ba5fb1b5080a.png" || fontID == "73f70fb9-5a92-46ea-bde8-fd194e155189.png")
            {
                fontID = "Times New Roman";
            }
            // The family lookup is skipped for IDs exactly 40 characters long and for IDs naming a
            // .ttf file. Those go on to the PostScript lookup only if fontClass is still null.
            if (fontID.Length != 40 && !fontID.ToLower().Contains(".ttf"))
            {
                try
                {
                    fontClass = MoldViewModel.GetFontByFamily(fontID);
                    fontID = fontClass.ID;
                }
                catch 
                { 
                }

            }
            if (fontClass == null)
            {
                try
                {
                    fontClass = MoldViewModel.GetFontByPostScript(fontID);
                    fontID = fontClass.ID;
                }
                catch 
                { }
            }
            // This fallback runs only when nothing has set fontClass, either now or earlier.
            if (fontClass == null)
            {
                fontID = "SimHei";
                fontClass = MoldViewModel.GetFontByFamily(fontID);
            }
            // A negative size is made positive and zero becomes 12. For example, -15 becomes 15,
            // and 0 becomes 12.
            fontSize = System.Math.Abs(fontSize);
            if (fontSize == 0)
            {
                fontSize = 12;
            }
        }
        /// <summary>
        /// Variant of replacefamilytoid that looks up only by PostScript name, skips .ttf IDs
        /// entirely and returns the resolved font. It also collapses CRLF pairs in the text first.
        /// </summary>
        public FontClass getandreplacefamilytoid()
        {
            // Writes the field directly, so no undo entry or change notification is produced.
            text = text.Replace("\r\n", "\r");
            if (fontID == null || fontID == "")
            {
                fontID = "SimHei";
            }
            if (fontID == "2f347fcd-f499-4d3c-8c7f-f4f46d4bc89b.png" || fontID == "52d22a3f-2d5f-41f6-b170-ba5fb1b5080a.png" || fontID == "73f70fb9-5a92-46ea-bde8-fd194e155189.png")
            {
                fontID = "Times New Roman";
            }
              if ( !fontID.ToLower().Contains(".ttf"))
            {
                try
                {
                    fontClass = MoldViewModel.GetFontByPostScript(fontID);
                    fontID = fontClass.ID;
                }
                catch
                { 
                
                }

            }
            // The SimHei fallback here also uses the PostScript lookup, unlike replacefamilytoid,
            // which falls back by family.
            if (fontClass == null)
            {
                fontID = "SimHei";
                fontClass = MoldViewModel.GetFontByPostScript(fontID);
            }
            fontSize = System.Math.Abs(fontSize);
            if (fontSize == 0)
            {
                fontSize = 12;
            }
            return fontClass;
        }
        /// <summary>
        /// Read-only view for consumers that expect an empty string, rather than "0", when there is
        /// no dash pattern.
        /// </summary>
        public string StrokeDashArray1
        {
            get
            {
                if (strokeDashArray == "0" || strokeDashArray == null)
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
                {
                    return strokeDashArray;
                }
                return "0";
            }
            // Normalizes the input to a comma list of numbers. Full-width commas and spaces become
            // commas, and pieces that do not parse are dropped. For example, "4， 2 x" becomes
            // "4,,2,x", which keeps "4" and "2" and stores "4,2". Null, empty or all-invalid input
            // stores "0".
            set
            {
                if (value == null || value == "")
                {
                    value = "0";
                }
                value = value.Replace("，", ",");
                value = value.Replace(" ", ",");
                string[] array = value.Split(new char[] { ',' });
                string tmpresult = "";
                double dd;
                foreach (var ss in array)
                {
                    dd = 0;
                    if (double.TryParse(ss, out dd))
                    {
                        // The parsed double is turned back into a string with the current
                        // culture's default formatting, so the stored text may differ from what
                        // was typed, such as "04" becoming "4".
                        tmpresult += dd + ",";
                    }
                }
                if (tmpresult.Length == 0)
                {
                    tmpresult = "0";
                }
                else
                {  //去掉最后一个逗号
                    // Strips the trailing comma left by the loop.
                    tmpresult = tmpresult.Remove(tmpresult.Length - 1);
                }
                strokeDashArray = tmpresult;
                this.RaisePropertyChanged("StrokeDashArray");
                this.RaisePropertyChanged("StrokeDashArray1");

            }
        }


        [DataMember]
        public CustomerBrush Stroke
        {
            get
            {
                return stroke;
            }
            set
            {
                stroke = value;
                this.RaisePropertyChanged("Stroke");
            }
        }

        [DataMember]
        public double StrokeThickness
        {
            get
            {
                return strokeThickness;
            }
            set
            {
                strokeThickness = value;
                this.RaisePropertyChanged("StrokeThickness");
            }
        }

        /// <summary>
        /// Parses the path string from Data into a flat list of cubic Bezier points: one start
        /// point followed by groups of three per segment. Line segments are padded to three
        /// identical points. When istrim is true, every point is shifted so the smallest X and Y
        /// become zero, and the shift is returned in trimpoint. Returns null with trimpoint (0,0)
        /// when the path does not fit this M/L/C format.
        /// </summary>
        public List<Point> getPoint(bool istrim, out Point trimpoint)
        {
            //拿到数据并处理一顿
            List<Point> returnvalue;
            try
            {
                // Upper-cases the path, removes Z and squeezes the spaces around commas. After
                // this, points inside a segment are separated by single spaces and coordinates by
                // commas.
                string svgpath = Data.Data.Trim().ToUpper();
                svgpath = svgpath.Replace("Z", "");
                svgpath = svgpath.Replace("  ", " ");
                svgpath = svgpath.Replace("  ", " ");
                svgpath = svgpath.Replace("  ", " ");
                svgpath = svgpath.Replace(", ", ",");
                svgpath = svgpath.Replace(", ", ",");
                svgpath = svgpath.Replace(", ", ",");
                svgpath = svgpath.Replace(", ", ",");
                svgpath = svgpath.Replace(" ,", ",");
                svgpath = svgpath.Replace(" ,", ",");
                svgpath = svgpath.Replace(" ,", ",");
                svgpath = svgpath.Replace(" ,", ",");
                // Running minimums for the trim offset, starting at 10000. If every coordinate is
                // above 10000, the offset stays at 10000.
                double xleft = 10000;
                double ytop = 10000;

                //将L和C统一为C
                string[] svglist = svgpath.Replace("L", "C").Split(new char[] { 'C' });//得到一段段的
                Point tmp = new Point();

                // Any path that does not start with a move command is rejected through the catch
                // block below.
                if (!svglist[0].StartsWith("M"))
                {//起始语句必须是M开头
                    throw new Exception();
                }
                List<Point> hc = new List<Point>();
                string[] nextpoint = svglist[0].Trim().Replace("M", "").Split(new char[] { ',' });
                // The move command must carry exactly one x,y pair.
                if ((Helps.Count(nextpoint)) != 2)
                {
                    throw new Exception();
                }
                tmp.X = Double.Parse(nextpoint[0]);
                xleft = Math.Min(xleft, tmp.X);
                tmp.Y = Double.Parse(nextpoint[1]);
                ytop = Math.Min(ytop, tmp.Y);
                hc.Add(tmp);
                for (int i = 1; i < (Helps.Count(svglist)); i++)
                {
                    // A curve segment contributes three points. A line segment contributes one
                    // point, repeated three times below, so every segment has the same length in
                    // the list.
                    string[] currentsvgpoints = svglist[i].Trim().Split(new char[] { ' ' });
                    if (Helps.Count(currentsvgpoints) != 1 && Helps.Count(currentsvgpoints) != 3)//点数只能是3个或者1个
                    {
                        throw new Exception();
                    }
                    foreach (var point in currentsvgpoints)
                    {
                        string[] xy = point.Replace("Z", "").Trim().Split(new char[] { ',' });
                        if (Helps.Count(xy) != 2)
                        {
                            throw new Exception();
                        }
                        Point point2 = new Point(Double.Parse(xy[0]), Double.Parse(xy[1]));
                        xleft = Math.Min(xleft, point2.X);
                        ytop = Math.Min(ytop, point2.Y);
                        //如果是3个点，则一切照常
                        if (Helps.Count(currentsvgpoints) == 3)
                        {
                            hc.Add(point2);
                        }
                        else//如果是1个点，则当前点重复三次
                        {
                            hc.Add(Helps.DeepClone<Point>(point2));
                            hc.Add(Helps.DeepClone<Point>(point2));
                            hc.Add(Helps.DeepClone<Point>(point2));
                        }
                    }
                }
                //补齐,末尾处理
                if (Data.Data.Trim().ToUpper().EndsWith("Z") && hc.First()!=hc.Last())//如果是Z结尾的，并且首尾不是重合的，加上首位
                {
                    hc.Add(Helps.DeepClone<Point>(tmp));
                    hc.Add(Helps.DeepClone<Point>(tmp));
                    hc.Add(Helps.DeepClone<Point>(tmp));
                }
                //判断一下，首尾是否重合，如果重合，那就是闭合的否则就是不闭合的
                 isclosed = (hc.Last().X == hc.First().X && hc.Last().Y == hc.First().Y);
                 // Raised only after a successful parse, because a parse failure jumps to the
                 // catch block before this point.
                 this.RaisePropertyChanged("BH");
                 // With trimming, the example's minimums are X 0 and Y 0, so the points are
                 // unchanged and trimpoint is (0,0).
                 if (istrim)
                 {
                     //否则，就是裁剪规则
                     List<Point> returnvalue2 = new List<Point>();
                     foreach (var item in hc)
                     {
                         returnvalue2.Add(new Point(item.X - xleft, item.Y - ytop));
                     }
                     trimpoint = new Point(xleft, ytop);
                     returnvalue = returnvalue2;
                 }
                 else
                 {
                     trimpoint = new Point(0, 0);
                     returnvalue = hc;
                 }
                
            }
            catch (Exception)
            {      
                trimpoint = new Point(0, 0);
                returnvalue = null;
            }
            

            return returnvalue;
        }

        /// <summary>
        /// With isignoreupper, both sides are lower-cased before the substring test, so "ABC"
        /// matches a search for "b".
        /// </summary>
        public override bool IsContentText(string searchtext, bool isignoreupper)
        {
            if (isignoreupper)
            {
                return this.Text.ToLower().Contains(searchtext.ToLower());
            }
            else
            {
                return this.Text.Contains(searchtext);
            }
        }
        public override bool IsFormatFirst()
        {
            return true;
        }
        /// <summary>
        /// True only when the fore fill is a radial gradient.
        /// </summary>
        public override bool IsFormatForeground()
        {
            if (foreFill.TypeBrush == TypeBrush.RadialGradientBrush)
            {
                return true;
            }
            return false;
        }
        public override void ClearData()
        {
            base.ClearData();
            foreFill.ClearData();
            PathFill.ClearData();
            Stroke.ClearData();
        }


        /// <summary>
        /// Marks each brush that has an image source as used. When that source is one of the layout
        /// images, it also records a cut of the image at the container's current size. It then
        /// raises the user counts of the font and the path resource.
        /// </summary>
        public override void SetUsedTime()
        {
            base.SetUsedTime();
            if (foreFill != null && foreFill.ImageBrushValue != null && foreFill.ImageBrushValue.ImageFrom != null)
            {
                foreFill.SetUsedTime();
                if (MoldViewModel.LayouterImages.Contains(foreFill.ImageBrushValue.ImageFrom))
                {
                    foreFill.ImageBrushValue.ImageFrom.AddUsedtolist(new CutInfo(foreFill.ImageBrushValue, new Size(width, height)));
                }
            }
            if (pathFill != null && pathFill.ImageBrushValue != null && pathFill.ImageBrushValue.ImageFrom != null)
            {
                pathFill.SetUsedTime();
                if (MoldViewModel.LayouterImages.Contains(pathFill.ImageBrushValue.ImageFrom))
                {
                    pathFill.ImageBrushValue.ImageFrom.AddUsedtolist(new CutInfo(pathFill.ImageBrushValue, new Size(width, height)));
                }
            }
            if (Stroke != null && Stroke.ImageBrushValue != null && Stroke.ImageBrushValue.ImageFrom != null)
            {
                stroke.SetUsedTime();
                if (MoldViewModel.LayouterImages.Contains(stroke.ImageBrushValue.ImageFrom))
                {
                    stroke.ImageBrushValue.ImageFrom.AddUsedtolist(new CutInfo(stroke.ImageBrushValue, new Size(width, height)));
                }
            }
            if (fontClass != null)
            {
                this.FontClass.UserCount += 1;
            }
            // Balanced by the decrement in the Data getter when this container switches to another
            // path file.
            if (data != null)
            {
                data.UserCount += 1;
            }


        }
        /// <summary>
        /// Each brush is handled in its own try block, so a missing brush or image on one does not
        /// stop the others.
        /// </summary>
        public override void SetUsedTime(string imageid)
        {
            base.SetUsedTime(imageid);
            try
            {
                Stroke.ImageBrushValue.SetUsedTime(imageid, width, height);
            }
            catch (Exception)
            {
            }
            try
            {
                pathFill.SetUsedTime(imageid, width, height);
            }
            catch (Exception)
            {
            }
            try
            {
                foreFill.SetUsedTime(imageid, width, height);
            }
            catch (Exception)
            {
            }

           
        }
        /// <summary>
        /// The stroke thickness is divided by the smaller of the two scale factors. For example,
        /// factors 2 and 3 turn a thickness of 4 into 2.
        /// </summary>
        public override void ReSize(double startLeftFrom, double startTopFrom, double widthscaleValue, double heightscaleValue)
        {
            var sv = Math.Min(widthscaleValue, heightscaleValue);
            base.ReSize(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);
            StrokeThickness /= sv;
        }
        /// <summary>
        /// Rebuilds the brushes. A path fill or stroke that is missing, as can happen after
        /// deserialization, is first recreated with the same defaults the constructor uses.
        /// </summary>
        public override void MakeBrush()
        {
            base.MakeBrush();
            foreFill.MakeBrush();
            if (pathFill == null)
            {
                pathFill = new CustomerBrush(true, Visibility.Collapsed, false);
                pathFill.TypeBrush = TypeBrush.TransParent;
            }
            pathFill.MakeBrush();
            if (stroke == null)
            {
                stroke = new CustomerBrush(true, Visibility.Collapsed, false);
            }
            stroke.MakeBrush();
        }

        /// <summary>
        /// Each brush's file name is fetched in its own try block, so one failure does not drop the
        /// others. The final filter keeps only non-null names that contain a dot, with duplicates
        /// removed.
        /// </summary>
        public override List<string> GetImageNameList(bool isincludeBrushTypeNotImage)
        {
            List<string> result = base.GetImageNameList(isincludeBrushTypeNotImage);
            try
            {
                result.Add(foreFill.getfilename(isincludeBrushTypeNotImage));
            }
            catch (Exception)
            {

            }
            try
            {
                result.Add(stroke.getfilename(isincludeBrushTypeNotImage));
            }
            catch (Exception)
            {

            }
            try
            {
                result.Add(pathFill.getfilename(isincludeBrushTypeNotImage));
            }
            catch (Exception)
            {

            }

            result = result.Where(p => p != null && p.Contains(".")).Distinct().ToList<string>();
            return result;
        }
        /// <summary>
        /// Appends the fore fill, path fill and stroke images after the base images, skipping nulls
        /// and images already in the list.
        /// </summary>
        public override List<BaseImage> GetImages()
        {
            List<BaseImage> result = base.GetImages();
            BaseImage tmpimage = foreFill.GetImage();
            if (tmpimage != null)
            {
                if (!result.Contains(tmpimage))
                {
                    result.Add(tmpimage);
                }
            }
            BaseImage tmpimage2 = pathFill.GetImage();
            if (tmpimage2 != null)
            {
                if (!result.Contains(tmpimage2))
                {
                    result.Add(tmpimage2);
                }
            }
            BaseImage tmpimage3 = stroke.GetImage();
            if (tmpimage3 != null)
            {
                if (!result.Contains(tmpimage3))
                {
                    result.Add(tmpimage3);
                }
            }
            return result;

        }
        /// <summary>
        /// Adds the text only when it is non-empty and not already listed, so the list holds
        /// distinct strings.
        /// </summary>
        public override void GetContainerTextsForReplace(List<string> texts)
        {
            if (!string.IsNullOrEmpty(Text) && !texts.Contains(Text))
            {
                texts.Add(Text);
            }
        }
        #region Properties

        [DataMember]
        public int CharacterSpacing
        {
            get { return characterSpacing; }
            set
            {
                characterSpacing = value;
                this.RaisePropertyChanged("CharacterSpacing");
            }
        }
        /// <summary>
        /// Both commands are created on first access and then reused for the container's lifetime.
        /// </summary>
        public ICommand ChangeCommand
        {
            get { return changeCommand ?? (changeCommand = new RelayCommand(ChangeFont)); }
        }
        public virtual void ChangeFont()
        {
            MainPage.viewModel.ChangeFont(this, false);
        }
        public ICommand LoadCommand
        {
            get { return loadCommand ?? (loadCommand = new RelayCommand(LoadFont)); }
        }
        /// <summary>
        /// Loads by the resolved font object when there is one, otherwise by the raw fontID string.
        /// </summary>
        public void LoadFont()
        {
            if (fontClass == null)
            {
                MainPage.viewModel.LoadFont(fontID);
            }
            else
            {
                MainPage.viewModel.LoadFont(fontClass);
            }
        }

        [DataMember]
        public CustomerBrush PathFill
        {
            get
            {
                return pathFill;
            }
            set
            {
                if (pathFill != value)
                {
                    pathFill = value;
                    this.RaisePropertyChanged("PathFill");
                }
            }
        }

        [DataMember]
        public CustomerBrush ForeFill
        {
            get
            {
                return foreFill;
            }
            set
            {
                if (foreFill != value)
                {
                    foreFill = value;
                    this.RaisePropertyChanged("ForeFill");
                }
            }
        }

        /// <summary>
        /// Setting the same value does nothing. A change records an undo entry with the old and new
        /// text and refreshes FixedText as well.
        /// </summary>
        [DataMember]
        public virtual string Text
        {
            get
            {
                return text;
            }
            set
            {
                if (text != value)
                {
                    this.AddUndo("Text", text, value);
                    text = value;
                    this.RaisePropertyChanged("Text");
                    this.RaisePropertyChanged("FixedText");
                }
            }
        }
        /// <summary>
        /// Display form of the text. A space is inserted before each carriage return, and a long
        /// run of trailing spaces is appended. The setter ignores its value, so two-way bindings
        /// cannot change the text through this property.
        /// </summary>
        public string FixedText
        {
            get
            {
                if (text.Contains("\r"))
                {
                    return text.Replace("\r", " \r") + "                                                                                                                                                                                                      ";
                }
                else
                {
                    return text + "                                                                                                                                                                                                                        ";
                }
            }
            set { }
        }

        /// <summary>
        /// Read by t_TextChanged as the character limit whenever IsFixSize is set.
        /// </summary>
        [DataMember]
        public int TextCount
        {
            get
            {
                return textCount;
            }
            set
            {
                textCount = value;
                this.RaisePropertyChanged("TextCount");
            }
        }

        [DataMember]
        public bool IsFixSize
        {
            get
            {
                return isFixSize;
            }
            set
            {
                isFixSize = value;
                this.RaisePropertyChanged("IsFixSize");
            }
        }
        
        /// <summary>
        /// Edits a deep copy, with freshly built brushes, while the original is hidden on the page.
        /// In dialog mode the copy is passed back through FinishEditPathText only if the dialog
        /// returns true. Otherwise the full-page editor gets the copy.
        /// </summary>
        public override void Edit()
        {
            PathTextContainer target = Helps.DeepClone<PathTextContainer>(this);
            target.MakeBrush();
            var oldv = IsVisibleInPaper;
            // The previous visibility is saved in oldv so the timer below can restore it.
            IsVisibleInPaper = Visibility.Collapsed;
            // As a text's edit, the dialog form is used while the settings choose editing in a
            // dialog; otherwise the full-page editor.
            if (Config.editWithDialog)
            {
                double scale;
                var thumb = MainPage.Current.GetThumb(out scale);
                EditObjectWindow window = new EditObjectWindow(target, thumb, 100, 100, "");
                window.Closed += (s, e) =>
                {
                    if (window.DialogResult == true)
                        MainPage.viewModel.FinishEditPathText(target, scale);
                };
                window.ShowDialog();
            }
            else
                App.ChangeToEditTextPath(target, 100, 100);
            // Visibility comes back after 4000 ms whether the edit has finished or not, because
            // ShowDialog is not awaited here.
            UIHelper.SetTimeout(4000, () =>
            {
                IsVisibleInPaper = oldv;
            });
        }
        public void EditImage()
        {
            Fill.ImageBrushValue.ChangeImageBrush(true);
        }
        void t_TextChanged(object sender, TextChangedEventArgs e)
        {

            string tmptext = (sender as TextBox).Text;
            // Truncation happens only when the size is fixed and the folder editor is not open.
            // For example, with TextCount 5, typing "abcdefg" keeps "abcde" and shows the message.
            if (IsFixSize && MainPage.viewModel.IseditingFolder == Visibility.Collapsed && Helps.Count((sender as TextBox).Text) > TextCount)
            {
                tmptext = (sender as TextBox).Text.Substring(0, TextCount);
                MessageBox.Show("设计师约束了字符的个数为" + TextCount + "个，如果您需要更多的字符，请编辑图层组");
            }
            Text = tmptext;
        }

        /// <summary>
        /// Converts between device units and points as size × 72 / DPI. With a DPI of 96, a
        /// FontSize of 20 reads as 15 pt, and setting 15 pt stores 20.
        /// </summary>
        public double FontSizePT
        {
            get
            {
                return fontSize * 72 / GlobalConfig.DPI;
            }
            set
            {
                this.FontSize = (value * GlobalConfig.DPI / 72);
            }
        }
        [DataMember]
        public double FontSize
        {
            get
            {
                return fontSize;
            }
            set
  
            {
                fontSize = value;
                RaisePropertyChanged("FontSize");
                RaisePropertyChanged("FontSizePT");
                // Outside GridTextContainer, the box is rescaled from the base size. For example,
                // with baseHeight 100, a FontSize of 20 gives a Height of 20 / 400 × 100 = 5. If
                // the base size is 0, the result is 0, which the Width and Height setters reject.
                if (this.GetType() != typeof(GridTextContainer))
                {
                    this.Height = FontSize / 400 * baseHeight;
                    this.Width = FontSize / 400 * baseWidth;
                }
            }
        }
        /// <summary>
        /// TextRect is computed from the path only once, while it is still the default empty Rect.
        /// After that, the cached rectangle is reused.
        /// </summary>
        public override void resetsize()
        {
            if (TextRect == default(Rect))
            {
                TextRect = GetRect();
            }
            this.Width = TextRect.Width;
            this.Height = TextRect.Height;
        }
        /// <summary>
        /// Same lazy TextRect computation as resetsize. It then passes the TextRect size and the
        /// current box size to Helps.FitTosize and applies the size it returns.
        /// </summary>
        public override void resetFitSize()
        {
            if (TextRect == default(Rect))
            {
                TextRect = GetRect();
            }
            var desiredsize = Helps.FitTosize(new Size(TextRect.Width, TextRect.Height), new Size(width, height));
            this.Width = desiredsize.Width;
            this.Height = desiredsize.Height;
        }
        public bool IsDragging { get; set; }



        /// <summary>
        /// The getter rounds to whole units and never returns less than 1.
        /// </summary>
        [DataMember]
        public override double Width
        {
            get
            {
                if (width < 1)
                {
                    return 1;
                }
                else
                {
                    return Math.Round(width, 0);

                }
            }
            set
            {
                // Values no larger than twice the border thickness, or above 30000, are silently
                // ignored. A rejected value raises no notifications.
                if (value <= borderThickness * 2)
                {
                    return;
                }
                if (width != value && value <= 30000)
                {
                    width = value;
                    RaisePropertyChanged("Width");
                    RaisePropertyChanged("ClipRect");
                    RaisePropertyChanged("ClipRect1");
                    RaisePropertyChanged("Mask");
                    RaisePropertyChanged("MaskImageBrush");
                    RaiseEffectsPropertyChanged();
                }
            }
        }
        [DataMember]
        public override double Height
        {
            get
            {
                if (height < 1)
                {
                    return 1;
                }
                else
                {
                    return Math.Round(height, 0);
                }
            }
            set
            {
                if (value <= borderThickness * 2)
                {
                    return;
                }
                if (height != value && value <= 30000)
                {
                    height = value;
                    RaisePropertyChanged("Height");
                    RaisePropertyChanged("ClipRect");
                    RaisePropertyChanged("ClipRect1");
                    RaisePropertyChanged("MaskImageBrush");
                    RaisePropertyChanged("Mask");
                    RaiseEffectsPropertyChanged();
                    // While dragging, the font size follows the new height. For example, a height
                    // of 50 with baseHeight 100 gives a fontSize of 200. The field is written
                    // directly, so the FontSize setter does not resize the box in return.
                    if (IsDragging && this.GetType() != typeof(GridTextContainer))
                    {
                        this.fontSize = (this.height / baseHeight) * 400;
                        RaisePropertyChanged("FontSizePT");
                    }
                }
            }
        }
        /// <summary>
        /// When the family is unchanged, FontClass is cleared before the font is resolved again.
        /// The FontClass setter raises a change only for a different object, so this still forces a
        /// reload and a refresh.
        /// </summary>
        public void SetFontFamily(string family)
        {
            if (FontFamily == family)//如果没变
            {
                this.FontClass = null;
                this.FontClass = MoldViewModel.GetFontByID(family);//所以强行设置
                this.RaisePropertyChange("FontFamily");
            }
            else//否则
            {
                FontFamily = family;
            }
        }

        /// <summary>
        /// Empty text contributes no font. Otherwise the font is added only if it is not already in
        /// the list, is not one of the default fonts, and IsFormatFirst is false.
        /// </summary>
        public override void UsedFonts(List<FontClass> usedfonts)
        {
            if (text == "")
            {
                return;
            }
            if (!usedfonts.Contains(fontClass) && !GlobalConfig.defaultfonts.Contains<string>(fontClass.ID) && !IsFormatFirst())
            {
                usedfonts.Add(fontClass);
            }
        }
        /// <summary>
        /// Each font assigned here is flagged IsInMold. Assigning the same object again does
        /// nothing.
        /// </summary>
        public FontClass FontClass
        {
            get
            {
                return fontClass;
            }
            set
            {
                if (fontClass != value)
                {
                    fontClass = value;
                    if (fontClass != null)
                    {
                        fontClass.IsInMold = true;
                    }
                    this.RaisePropertyChanged("FontClass");
                }
            }
        }
        /// <summary>
        /// Null or empty values are ignored. A new ID records an undo entry and resolves its font
        /// object through GetFontByID.
        /// </summary>
        [DataMember]
        public string FontFamily
        {
            get
            {
                return fontID;
            }
            set
            {
                if (value == "" || value == null)
                {
                    return;
                }
                if (fontID != value)
                {
                    this.AddUndo("FontFamily", fontID, value);
                    fontID = value;
                    this.FontClass = MoldViewModel.GetFontByID(fontID);
                    this.RaisePropertyChanged("FontFamily");
                }
            }
        }
        [DataMember]
        public bool IsItalic
        {
            get
            {
                return isItalic;
            }
            set
            {
                if (isItalic != value)
                {
                    this.AddUndo("IsItalic", isItalic, value);
                    isItalic = value;
                    this.RaisePropertyChanged("IsItalic");
                    this.RaisePropertyChanged("FixedText");

                }
            }
        }
        [DataMember]
        public bool IsBold
        {
            get
            {
                return isBold;
            }
            set
            {
                if (isBold != value)
                {
                    this.AddUndo("IsBold", isBold, value);
                    isBold = value;
                    this.RaisePropertyChanged("IsBold");
                }
            }
        }
        [DataMember]
        public bool IsUnderline
        {
            get
            {
                return isUnderline;
            }
            set
            {
                if (isUnderline != value)
                {
                    this.AddUndo("IsUnderline", isUnderline, value);
                    isUnderline = value;
                    this.RaisePropertyChanged("IsUnderline");
                }
            }
        }
        [DataMember]
        public double LineHeight
        {
            get
            {
                return lineHeight;
            }
            set
            {
                if (value != lineHeight)
                {
                    this.AddUndo("LineHeight", lineHeight, value);
                    lineHeight = value;
                    this.RaisePropertyChanged("LineHeight");
                }
            }
        }
        [DataMember]
        public bool AutoWrap { get; set; }

        [DataMember]
        public bool ShowTextStroke
        {
            get { return showTextStroke; }
            set
            {
                if (value != showTextStroke)
                {
                    this.AddUndo("ShowTextStroke", showTextStroke, value);
                    showTextStroke = value;
                    this.RaisePropertyChanged("ShowTextStroke");
                }
            }
        }

        [DataMember]
        public Color Color
        {
            get { return textStroke; }
            set
            {
                if (value != textStroke)
                {
                    this.AddUndo("Color", textStroke, value);
                    textStroke = value;
                    this.RaisePropertyChanged("Color");
                }
            }
        }

        /// <summary>
        /// The range is 1 to 20. The undo entry and the stored field both use the clamped value, so
        /// setting 25 stores 20 and setting 0 stores 1.
        /// </summary>
        [DataMember]
        public double Strenth
        {
            get
            {
                return Math.Min(20, Math.Max(1, strenth));
            }
            set
            {
                if (value != strenth)
                {
                    this.AddUndo("Strenth", strenth, Math.Min(20, Math.Max(1, value)));
                    strenth = Math.Min(20, Math.Max(1, value));
                    this.RaisePropertyChanged("Strenth");
                }
            }
        }

        public string OutLinePath { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// These setters raise no change. The BaseWidthForPaper and BaseHeightForPaper wrappers
        /// below are the notifying versions.
        /// </summary>
        public double BaseWidth
        {
            get { return baseWidth; }
            set
            {
                baseWidth = value;
            }
        }
        public double BaseHeight
        {
            get
            {
                return baseHeight;
            }
            set
            {
                baseHeight = value;
            }
        }

        public TextAlignment TextAlign { get; set; }
        public TextAlignment TextOrientation { get; set; }

        [DataMember]
        public Rect TextRect { get; set; }
        /// <summary>
        /// Expects a Geometry result. It is stored as a new path resource sized to the geometry's
        /// bounds, and the container is pointed at that resource's ID. The rectangle gives the new
        /// size, position and TextRect. The "ReInit" notification is raised only on request.
        /// </summary>
        public override void EndEdit(object returnResult, Rect rect, bool reinit = false)
        {
            var gc = returnResult as System.Windows.Media.Geometry;
            var bounds = gc.Bounds;
            PathResource pr = new PathResource();
            pr.Data = gc.ToString();
            pr.Width = bounds.Width;
            pr.Height = bounds.Height;
            MainPage.viewModel.PathResources.Add(pr);
            this.FileName = pr.ID;
            Width = rect.Width;
            Height = rect.Height;
            CanvasLeft = rect.X;
            CanvasTop = rect.Y;
            TextRect = rect;
            if (reinit)
            {
                RaisePropertyChanged("ReInit");
            }
        }

        /// <summary>
        /// Returns an empty Rect when no path resource or path data is available.
        /// </summary>
        public Rect GetRect()
        {
            if (this.Data == null || this.Data.Data == null)
            {
                return new Rect();
            }
            return GetTextPathRect(this.Data.Data, Text, FontSize, new FontFamily(FontFamily), isBold, isItalic, characterSpacing, strokeThickness, this.FontClass);
        }

        /// <summary>
        /// Pads the path's bounds by 2.5 times the font size on each side. For example, bounds at
        /// (10,20) of size 100×50 with FontSize 20 give a rectangle at (-40,-30) of size 200×150.
        /// </summary>
        private static Rect GetTextPathRect(string TextPathString, string Text, double FontSize, FontFamily FontFamily, bool IsBold, bool IsItalic, int CharacterSpacing, double StrokeThickness, FontClass FontClass)
        {
            StringToPathGeometryConverter converter = new StringToPathGeometryConverter();
            var geometry = converter.Convert(TextPathString);
            var bounds = geometry.Bounds;
            return new Rect(new Point(bounds.X - FontSize * 2.5, bounds.Y - FontSize * 2.5), new Size(bounds.Width + FontSize * 5, bounds.Height + FontSize * 5));
        }

        public override bool? DialogResult { get; set; }

        /// <summary>
        /// Returns one of two fixed labels selected by isclosed. The setter ignores its value, so
        /// bindings cannot write to it.
        /// </summary>
        public string BH
        {
            get
            {
                if (isclosed)
                {
                    return "不闭合";
                }
                else
                {
                    return "闭合";
                }
            }

            set { }
        }

        public ICommand BHCommand
        {
            get { return bhCommand ?? (bhCommand = new RelayCommand(close)); }
        }
        /// <summary>
        /// Flips the closed flag and refreshes IsClosed and the BH label. The path data itself is
        /// not changed.
        /// </summary>
        private void close()
        {
            isclosed = !isclosed;
            this.RaisePropertyChanged("IsClosed");
            this.RaisePropertyChanged("BH");
        }
        #endregion
        #region Disposing
        bool _isContainerDisposed = false;
        /// <summary>
        /// When disposing, the fore fill and stroke brushes are disposed and then cleared through
        /// their property setters, which raises change notifications. The base class is disposed
        /// only on that path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this._isContainerDisposed)
            {
                if (disposing)
                {
                    if (foreFill != null) foreFill.Dispose();
                    if (stroke != null) stroke.Dispose();

                    this.ForeFill = null;
                    this.Stroke = null;
                    base.Dispose(disposing);
                }
            }
            // Set on both paths, so any later call skips the whole cleanup.
            _isContainerDisposed = true;
        }
        /// <summary>
        /// Disposes with disposing set to true and tells the garbage collector that no finalizer
        /// run is needed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        /// <summary>
        /// Excluded from serialization, so these values are lost on a save and load round trip.
        /// </summary>
        [IgnoreDataMember]
        public int DesignWidth { get; set; }
        [IgnoreDataMember]
        public int DesignHeight { get; set; }
        /// <summary>
        /// Notifying wrapper over BaseHeight. It raises "BaseHeight" only when the value actually
        /// changes.
        /// </summary>
        public double BaseHeightForPaper
        {
            get
            {
                return this.BaseHeight;
            }
            set
            {
                if (BaseHeight != value)
                {
                    BaseHeight = value;
                    this.RaisePropertyChanged("BaseHeight");
                }
            }
        }
        /// <summary>
        /// Notifying wrapper over BaseWidth, raising "BaseWidth" only on an actual change.
        /// </summary>
        public double BaseWidthForPaper
        {
            get
            {
                return this.BaseWidth;
            }
            set
            {
                if (BaseWidth != value)
                {
                    BaseWidth = value;
                    this.RaisePropertyChanged("BaseWidth");
                }
            }
        }

    }
}
