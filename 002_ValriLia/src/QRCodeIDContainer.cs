/*
 * Describes a design-surface element that draws a generated bitmap from a server preview address
 * plus its own GUID. The picture uses a solid foreground colour held in foreFill over the
 * inherited white Fill. Each brush-related override (SetUsedTime, ClearData, MakeBrush,
 * GetImageNameList) runs the base version first and then does the same for foreFill. Two commands
 * call server endpoints keyed by qrCodeID: one replaces Title with the name the server returns,
 * and the other fetches edit information and opens an external editor through shell automation.
 * Changing ForeFill or Color raises change notifications for the image properties so bound views
 * read them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices.Automation;
using ValriLia.LoginUI;
using ValriLia.Model;
namespace ValriLia
{
    [DataContract]
    public class QRCodeIDContainer : ContainerBase
    {
        /// <summary>
        /// 创建一个动态QRCode
        /// </summary>
        public QRCodeIDContainer()
        {
            // The undo flag is cleared before the initial brush values are set and set again at
            // the end, so the setup is bracketed outside undo.
            UndoManager.IsUndoEnable = false;
            // foreFill is the foreground brush, and its SolidColor is the colour passed to every
            // image generator below.
            foreFill = new CustomerBrush(true, Visibility.Collapsed, false);
            foreFill.TypeBrush = TypeBrush.SolidBrush;
            foreFill.SolidColor = Colors.Black;

            // Fill is the inherited background brush, set here to white.
            Fill.TypeBrush = TypeBrush.SolidBrush;
            Fill.SolidColor = Colors.White;
            UndoManager.IsUndoEnable = true;
        }
        /// <summary>
        /// Chains to the parameterless constructor, so the brushes already exist when this body
        /// runs. The body then builds a new black foreground, stores the id, title and GUID, and
        /// sets a 100x100 size through the lowercase fields.
        /// </summary>
        public QRCodeIDContainer(int _id, string _guid, string s)
            : this()
        {
            UndoManager.IsUndoEnable = false;
            foreFill = new CustomerBrush(true, Visibility.Collapsed, false);
            foreFill.TypeBrush = TypeBrush.SolidBrush;
            foreFill.SolidColor = Colors.Black;

            Fill.TypeBrush = TypeBrush.SolidBrush;
            Fill.SolidColor = Colors.White;

            // qrCodeID is the value sent as "id=" by both the title refresh and the edit request.
            this.qrCodeID = _id;
           
            this.Title = s;
            // The GUID is appended to the preview address in QrCodeImage and QrCodeImageBig.
            this.QrCodeGUID = _guid;
            this.width = 100;
            this.height = 100;
            UndoManager.IsUndoEnable = true;
        }

        public override bool IsFormatFirst()
        {
            return true;
        }

        /// <summary>
        /// The getter always returns null. The setter ignores null and passes any other style to
        /// SetStyle with both flags false. SetStyle has an empty body in this class, so assigning a
        /// style leaves the element unchanged.
        /// </summary>
        public ContainerBase SelectedStyle
        {
            get
            {
                return null;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                this.SetStyle(value, false, false);
            }
        }
        public override void SetStyle(ContainerBase cb, bool resizetostylesize, bool iscopyanimation)
        {

        }
        /// <summary>
        /// Requires foreFill to be set. Dispose is the place that clears it.
        /// </summary>
        public override void ClearData()
        {
            base.ClearData();
            foreFill.ClearData();

        }


        /// <summary>
        /// Passes the element's current width and height to the foreground brush. Any exception
        /// from the brush is swallowed, so the base bookkeeping already done is kept.
        /// </summary>
        public override void SetUsedTime(string imageid)
        {
            base.SetUsedTime(imageid);
            try
            {
                foreFill.SetUsedTime(imageid, width, height);
            }
            catch { }
        }
        /// <summary>
        /// After the base and brush bookkeeping, if the foreground's image source is one of
        /// MoldViewModel.LayouterImages, a CutInfo holding the brush value and the current size is
        /// added to that source. Any exception along this chain is swallowed and the method returns
        /// normally.
        /// </summary>
        public override void SetUsedTime()
        {
            base.SetUsedTime();
            try
            {
                foreFill.SetUsedTime();
                if (MoldViewModel.LayouterImages.Contains(foreFill.ImageBrushValue.ImageFrom))
                {
                    foreFill.ImageBrushValue.ImageFrom.AddUsedtolist(new CutInfo(foreFill.ImageBrushValue, new Size(width, height)));
                }
            }
            catch { }
        }
        /// <summary>
        /// Resizing is handed to the base class with the width and height factors as given.
        /// </summary>
        public override void ReSize(double startLeftFrom, double startTopFrom, double widthscaleValue, double heightscaleValue)
        {
            double scaleValue = Math.Min(widthscaleValue, heightscaleValue);
            base.ReSize(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);
        }

        
        /// <summary>
        /// Builds the base brushes first, then the foreground brush.
        /// </summary>
        public override void MakeBrush()
        {
            base.MakeBrush();
            foreFill.MakeBrush();
        }



        /// <summary>
        /// Collects the base names, adds the foreground's name and then keeps only non-null names
        /// that contain a dot, without duplicates. For example, base ["a.png", null] plus
        /// foreground "a.png" gives ["a.png"], and a name such as "solid" would be dropped.
        /// </summary>
        public override List<string> GetImageNameList(bool isincludeBrushTypeNotImage)
        {
            var filenames = base.GetImageNameList(isincludeBrushTypeNotImage);
            try
            {
                filenames.Add(foreFill.getfilename(isincludeBrushTypeNotImage));
            }
            catch { }
            filenames = filenames.Where((p) => p != null && p.Contains(".")).Distinct().ToList();
            return filenames;
        }



        /// <summary>
        /// The setter compares by reference. On a change it notifies ForeFill and both main image
        /// properties so bindings regenerate the pictures.
        /// </summary>
        [DataMember]
        public CustomerBrush ForeFill
        {
            get { return foreFill; }
            set
            {
                if (foreFill != value)
                {
                    foreFill = value;
                    this.RaisePropertyChanged("ForeFill");
                    this.RaisePropertyChanged("QrCodeImageBig");
                    this.RaisePropertyChanged("QrCodeImage");
                }
            }
        }
        /// <summary>
        /// Both accessors first recreate a black solid foreground if foreFill is null, so reading
        /// Color does not fail after the brush is cleared. The setter raises image notifications
        /// only when the colour actually differs.
        /// </summary>
        public Color Color
        {
            get
            {
                if (foreFill == null)
                {
                    foreFill = new CustomerBrush(true, Visibility.Collapsed, false);
                    foreFill.TypeBrush = TypeBrush.SolidBrush;
                    foreFill.SolidColor = Colors.Black;
                }
                return foreFill.SolidColor;
            }
            set
            {
                if (foreFill == null)
                {
                    foreFill = new CustomerBrush(true, Visibility.Collapsed, false);
                    foreFill.TypeBrush = TypeBrush.SolidBrush;
                    foreFill.SolidColor = Colors.Black;
                }
                if (foreFill.SolidColor != value)
                {
                    foreFill.SolidColor = value;
                    this.RaisePropertyChanged("QrCodeImageBig");
                    this.RaisePropertyChanged("QrCodeImage");
                }
            }
        }
        /// <summary>
        /// A new 150x150 bitmap is generated on every read from the preview address plus the GUID.
        /// This getter reads foreFill.SolidColor directly, so foreFill must be set.
        /// </summary>
        public WriteableBitmap QrCodeImage
        {
            get
            {
                return Helps.GenerateEWM(GlobalConfig.QRCodeUrlPreView()+QrCodeGUID, 150, 150,foreFill.SolidColor);
            }
        }
        /// <summary>
        /// Uses a fixed string at 30x30, so every instance shows the same picture apart from its
        /// colour. The colour falls back to black when there is no foreground.
        /// </summary>
        public WriteableBitmap QrCodeImageSmall
        {
            get
            {
                return Helps.GenerateEWM("示例二维码", 30, 30, foreFill == null ? Colors.Black : foreFill.SolidColor);
            }
        }
        /// <summary>
        /// The 1100x1100 counterpart of QrCodeImage, with a black fallback when foreFill is null.
        /// </summary>
        public WriteableBitmap QrCodeImageBig
        {
            get
            {
                return Helps.GenerateEWM(GlobalConfig.QRCodeUrlPreView()+QrCodeGUID, 1100, 1100, foreFill == null ? Colors.Black : foreFill.SolidColor);
            }

        }
        /// <summary>
        /// Sets 1000x1000 through the Width and Height properties rather than the fields.
        /// </summary>
        public override void resetsize()
        {
            this.Width = 1000;
            this.Height = 1000;
        }
        /// <summary>
        /// Passes a 1000x1000 box and the current size to Helps.FitTosize and applies the returned
        /// size.
        /// </summary>
        public override void resetFitSize()
        {
            var size = Helps.FitTosize(new Size(1000, 1000), new Size(width, height));
            this.Width = size.Width;
            this.Height = size.Height;
        }

        #region 刷新名称
        /// <summary>
        /// 刷新名称命令
        /// </summary>
        public System.Windows.Input.ICommand ReFreshTitleCommand
        {
            get
            {
                // The command is created on first access and cached for later reads.
                if (reFreshTitleCommand == null)
                {
                    reFreshTitleCommand = new RelayCommand(this.reFreshTitle);
                }
                return reFreshTitleCommand;
            }
        }

        /// <summary>
        /// 进入刷新名称
        /// </summary>
        /// 
        private void reFreshTitle()
        {
            // The request body is form-style text, for example "id=42" for qrCodeID 42.
            string subGuid = "id=" + qrCodeID;
            string host = Application.Current.Host.Source.Host;
            // The address is built from the host the application was loaded from, with http
            // written explicitly.
            ApiDownloader addproduct = new ApiDownloader("http://" + host + "/Scan/GetScanName", subGuid,"" , false);
            // The handler is attached before Start so the completion cannot be missed.
            addproduct.downloadCompleted += addproduct_downloadCompleted;
            addproduct.Start(false);
        }

        /// <summary>
        /// Detaches itself first, so the downloader no longer refers to this element. On success
        /// the JSON reply is parsed; a true status copies data into Title, otherwise the server's
        /// msg is shown.
        /// </summary>
        void addproduct_downloadCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            ApiDownloader st = sender as ApiDownloader;
            st.downloadCompleted -= addproduct_downloadCompleted;
            if (e.Error == null)
            {
                WebApiCallBack<string> callback = null;
                callback = Helps.GetOjectFromJson(callback, e.Result);
                if (callback.status)
                {
                    var t = callback.data;
                    this.Title = t;
                  
                }
                else
                {
                    MessageBox.Show(callback.msg);
                }
                st = null;
            }
            else
            {
                st = null;
                // By the time this runs, reFreshTitle has already returned, so this exception
                // surfaces from the completion callback and not to the command's caller.
                throw new Exception("刷新二维码名称错误," + e.Error.Message);
            }
        }

        #endregion
        #region 编辑内容
        /// <summary>
        /// 编辑内容命令
        /// </summary>
        public System.Windows.Input.ICommand EditContentCommand
        {
            get
            {
                if (editContentCommand == null)
                {
                    editContentCommand = new RelayCommand(this.editContent);
                }
                return editContentCommand;
            }
        }

        /// <summary>
        /// 编辑内容
        /// </summary>
        /// 
        private void editContent()
        {
            // When the user is not signed in, a message and a login window are shown and no
            // request is sent.
            if (!WebContext.Current.User.IsAuthenticated)
            {
                MessageBox.Show("请先登陆");
                WXLoginWindow login = new WXLoginWindow("wx");
                login.Show();
                return;
            }


            string subGuid = "id=" + this.qrCodeID;
            string host = Application.Current.Host.Source.Host;
            // Unlike the title refresh, this address uses the scheme the application was loaded
            // with.
            ApiDownloader addproduct = new ApiDownloader(Application.Current.Host.Source.Scheme + "://" + host + "/Scan/GetScanEditInfo", subGuid, "", false);
            addproduct.downloadCompleted += (ss, ee) =>
            {
                if (ee.Error == null)
                {
                    WebApiCallBack<editScanFeedback> callback = null;
                    callback = Helps.GetOjectFromJson(callback, ee.Result);
                    if (callback.status)
                    {
                        var o = callback.data;
                        // The login_ticket from the reply goes into the editor address as the
                        // ticket parameter, next to the container id.
                        string cut_url = o.login_ticket;
                        // AutomationFactory COM automation is available only to Silverlight
                        // applications running with elevated trust. ShellExecute on
                        // Shell.Application then opens the address outside the application.
                        dynamic shell = AutomationFactory.CreateObject("Shell.Application");
                        shell.ShellExecute("https://editor.example/ScanEditor/HighEditor?id=" + qrCodeID + "&ticket=" + cut_url);
                       

                    }
                    else
                    {
                        MessageBox.Show(callback.msg);
                    }
                }
                else
                {
                    throw new Exception("编辑二维码失败," + ee.Error.Message);
                }
            };
            addproduct.Start(false);
        }

        #endregion
        /// <summary>
        /// 二维码 id
        /// </summary>
        [DataMember]
        public int QrCodeID
        {
            get { return qrCodeID; }
            // Raises the notification on every set, even when the value is unchanged.
            set { qrCodeID = value; RaisePropertyChanged("QrCodeID"); }
        }
        //qrcode guid
        [DataMember]
        public string QrCodeGUID
        {
            get { return qrCodeGUID; }
            set { qrCodeGUID = value; RaisePropertyChanged("QrCodeGUID"); }
        }

        #region 属性
        /// <summary>
        /// foreFill is shared by Color, the image properties, the brush overrides and Dispose.
        /// </summary>
        private CustomerBrush foreFill;
        private System.Windows.Input.ICommand reFreshTitleCommand;
        private System.Windows.Input.ICommand editContentCommand;
        private int qrCodeID;
        private string qrCodeGUID;

        #endregion

        
        /// <summary>
        /// Records that disposal has run, so cleanup happens at most once.
        /// </summary>
        private bool _isContainerDisposed;
        /// <summary>
        /// When disposing, the foreground is disposed and then cleared through the ForeFill
        /// property, which raises its notifications, before the base cleanup runs. The flag is set
        /// even for a call with false, so a later Dispose(true) skips all cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this._isContainerDisposed)
            {
                if (disposing)
                {
                    if (foreFill != null)
                    {
                        foreFill.Dispose();
                    }
                    ForeFill = null;
                    base.Dispose(disposing);
                }
            }
            this._isContainerDisposed = true;
        }
    }
}
