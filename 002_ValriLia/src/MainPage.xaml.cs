/*
 * Turns the page's layers into a mobile template: it loads the two mobile category lists, flattens
 * layers into PNG image layers, uploads the template as JSON and shows a QR-code dialog when that
 * succeeds. getMobileClass starts two category requests under one MultiLoading. Each request's
 * handler fills a static list on SaleGuardToMobile, and initproduct runs once both have finished
 * without a transport error. initjson prepares the containers: it rasterizes top-level and
 * folder-child layers through containertoImageLayer, then converts text containers with
 * Base64Downloader, then calls createJsonProduct. For an admin, that opens the SaleGuardToMobile
 * dialog, and sg_Closed posts the form and calls uploadmoldfiles; otherwise it posts a customer
 * record and uploads the JSON under the returned name. Most failure paths call
 * viewModel.recoverAutoHistoryLast to put the page back as it was before the layers were
 * flattened; they share the isloadclasserr flag and viewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ValriLia.Web.Models;
using System.IO;
using ValriLia.ServiceReference5;
using ValriLia.ServiceReference6;
using System.Windows.Media.Imaging;
using System.Windows.Browser;
using GeneralInterFace;
using LoginInterFace;
using System.ServiceModel.DomainServices.Client;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using FirstLook.ServiceModel.DomainServices.Client.Security;
using ImageTools;
using ImageTools.IO.Gif;
using ImageTools.IO;
using System.ServiceModel;
using System.Runtime.Serialization.Json;
using ImageTools.IO.Bmp;
using System.Windows.Resources;

namespace ValriLia
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Write-only property: assigning it only stores the color in the backcolor field and does
        /// nothing else here, so code that needs the value reads the field directly.
        /// </summary>
        private Color BackColor
        {
            set
            {
                backcolor = value;
            }
        }

        /// <summary>
        /// 获取手机端分类
        /// </summary>
        private void getMobileClass()
        {
            // The flag is cleared before either request starts because both handlers can only set
            // it to true; classml_downloadCompleted reads it after both have finished, so a
            // transport error in either one stops initproduct.
            isloadclasserr = false;
            //下载手机端模板分类
            List<IAPIDownLoader> classloader = new List<IAPIDownLoader>();
            ApiDownloader productclassDownloader = new ApiDownloader("https://api.templates.example/wechat/getClass", "", "加载用途模板分类中", false);
            productclassDownloader.downloadCompleted += new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted);
            classloader.Add(productclassDownloader);
            ApiDownloader productbusinessclassDownloader = new ApiDownloader("https://api.templates.example/wechat/getBusinessClass", "", "加载行业模板分类中", false);
            productbusinessclassDownloader.downloadCompleted += new UploadStringCompletedEventHandler(productBusinessclassdownload_downloadCompleted1);
            classloader.Add(productbusinessclassDownloader);
            // Grouping both downloaders lets one loading indicator cover the pair, and
            // classml_downloadCompleted is the single continuation point rather than each
            // request's own handler.
            MultiLoading classml = new MultiLoading(classloader);
            classml.downloadCompleted += classml_downloadCompleted;
            Loader.ShowLoading(classml);
            // The start order does not affect the result, because each handler writes its own
            // static list: the usage list goes to mobileclasses and the business list goes to
            // mobilebclasses.
            productbusinessclassDownloader.Start();
            productclassDownloader.Start();
        }
        private void classml_downloadCompleted(object sender, DownloadCompletedEventArgs e)
        {
            Loader.HideLoading();
            // Only e.Error sets isloadclasserr. A reply whose code is not 1 shows its msg and
            // returns without setting the flag, so initproduct still runs in that case.
            if (isloadclasserr == false)
            {
                initproduct();
            }
        }
        /// <summary>
        /// 下载手机端用途模板分类
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void productclassdownload_downloadCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                APIClasses apiclasses = null;
                // The reply is JSON shaped as APIClasses. A code of 1 means success; any other
                // code shows msg and leaves the earlier mobileclasses list in place.
                apiclasses = Helps.GetOjectFromJson<APIClasses>(apiclasses, e.Result);
                if (apiclasses.code != 1)
                {
                    MessageBox.Show("获取手机端模板分类错误：" + apiclasses.msg);
                    return;
                }
                List<APIClass> classeslist = apiclasses.data;
                // The list is replaced rather than appended to, so loading again does not
                // duplicate entries. Each second-level class under each first-level class becomes
                // one entry; for example, parent "Food" with child "Menu", ID 12, gives the label
                // "Food--Menu(12)" with value 12.
                SaleGuardToMobile.mobileclasses = new List<MobileClass>();
                foreach (APIClass item in classeslist)
                {
                    foreach (var i in item.twoClass)
                    {
                        SaleGuardToMobile.mobileclasses.Add(new MobileClass(string.Format("{0}--{1}({2})", item.Name, i.Name, i.ID), i.ID));
                    }
                }

            }
            else
            {
                isloadclasserr = true;
            }
        }
        /// <summary>
        /// Rasterizes one top-level container. It saves the border, corner, rotation angle, mask
        /// and skew values, clears them, renders the container to a PNG, puts the saved values
        /// back, and hands the result to the view model as an image container.
        /// </summary>
        private void formatcontainer(ContainerBase cb)
        {
            //格式化
            double cborderthickness = cb.BorderThickness;
            double cbcornerradius = cb.CornerRadius;
            double cbrotateangle = cb.RotateAngle;

            cb.BorderThickness = 0;
            cb.CornerRadius = 0;
            cb.RotateAngle = 0;

            bool showmask = cb.ShowMask;
            bool showmaskimage = cb.ShowMaskImage;
            cb.ShowMask = false;
            cb.ShowMaskImage = false;
            double cbskewx = cb.SkewX;
            double cbskewy = cb.SkewY;

            cb.SkewY = 0;
            cb.SkewX = 0;

            // With a 3D rotation the render area is enlarged. For example, width 400 and height
            // 300 with no border give width2 = |2000·400/1700| ≈ 470.6, then max(min(3000,400),
            // min(800,470.6)) = 470.6; height gives |2000·300/1600| = 375, then max(300,
            // min(600,375)) = 375. The cast to int later makes this 470×375.
            Size resizesize = new Size(cb.Width, cb.Height);
            if (cb.RotateX != 0 || cb.RotateY != 0)
            {
                double width1 = cb.Width + cb.borderThickness * 2;
                double Height1 = cb.Height + cb.borderThickness * 2;
                double width2 = Math.Abs(2000 * width1 / (2000 - Height1));
                width2 = Math.Max(Math.Min(3000, width1), Math.Min(width1 * 2, width2));
                double Height2 = Math.Abs(2000 * Height1 / (2000 - width1));
                Height1 = Math.Max(Math.Min(3000, Height1), Math.Min(Height1 * 2, Height2));
                width1 = width2;
                resizesize.Width = width1;
                resizesize.Height = Height1;
            }
            // A fresh GUID name gives each render its own file, since containertoImageLayer opens
            // the path with FileMode.Create and would otherwise overwrite an existing file.
            string id = System.Guid.NewGuid() + ".png";
            BitmapImage bi = containertoImageLayer(cb, id, 0, 0, (int)resizesize.Width, (int)resizesize.Height);
            // A null result means the render failed and containertoImageLayer has already shown a
            // message; no image container is created for this layer.
            if (bi == null)
            {
                return;
            }
            // 创建图层
            BaseImage image = new BaseImage(id, bi, 0, 0, ResourceTypeEnum.Image);

            // The saved appearance values are put back, while RotateX and RotateY are cleared.
            // Those two were never zeroed before the render, so the 3D rotation is already part of
            // the image.
            cb.SkewX = cbskewx;
            cb.SkewY = cbskewy;

            cb.BorderThickness = cborderthickness;
            cb.CornerRadius = cbcornerradius;
            cb.ShowMask = showmask;
            cb.ShowMaskImage = showmaskimage;
            cb.RotateAngle = cbrotateangle;
            cb.RotateX = 0;
            cb.RotateY = 0;

            // The two-argument call is used for top-level layers; the folder-child path in
            // initjson also passes the folder's Child collection.
            viewModel.convertoimagecontainer(image, cb);
        }
        private void productBusinessclassdownload_downloadCompleted1(object sender, UploadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                APIClasses apiclasses = null;
                apiclasses = Helps.GetOjectFromJson<APIClasses>(apiclasses, e.Result);
                if (apiclasses.code != 1)
                {
                    MessageBox.Show("获取手机端模板行业分类错误：" + apiclasses.msg);
                    return;
                }
                List<APIClass> classeslist = apiclasses.data;
                SaleGuardToMobile.mobilebclasses = new List<MobileClass>();
                foreach (APIClass item in classeslist)
                {
                    foreach (var i in item.twoClass)
                    {
                        // Builds the business-category list in the same way as the usage list, but
                        // into mobilebclasses and with a three-dash separator, e.g.
                        // "Retail---Flyer(7)".
                        SaleGuardToMobile.mobilebclasses.Add(new MobileClass(string.Format("{0}---{1}({2})", item.Name, i.Name, i.ID), i.ID));
                    }
                }


            }
            else
            {
                isloadclasserr = true;
            }
        }

        private void initjson(MobileProduct mobileproduct, bool isadmin)
        {
            // Candidates are collected by index before any of them is formatted, so the scan over
            // viewModel.Containers finishes before formatcontainer and convertoimagecontainer work
            // on that collection.
            List<int> allargin = new List<int>();
            foreach (ContainerBase item in viewModel.Containers)
            {
                if (isformatbeforjson(item))
                {
                    allargin.Add(viewModel.Containers.IndexOf(item));
                }
            }

            foreach (var i in allargin)
            {
                ContainerBase cb = viewModel.Containers[i];
                formatcontainer(cb);
            }
            List<ChildFormatContainer> childrenargin = new List<ChildFormatContainer>();

            {
                // Only top-level containers whose type is exactly FolderContainer are searched,
                // and only their direct children; a folder nested inside a folder is not searched.
                IEnumerable<ContainerBase> folders = viewModel.Containers.Where(p => p.GetType() == typeof(FolderContainer));
                foreach (var j in folders)
                {
                    FolderContainer folder = j as FolderContainer;
                    foreach (var i in folder.Child.Containers)
                    {
                        if (isformatbeforjson(i))
                        {
                            childrenargin.Add(new ChildFormatContainer(folder, i));
                        }
                    }
                }

                // Repeats the formatcontainer steps for each folder child, using the folder
                // overload of containertoImageLayer to find the child's visual inside its folder.
                if (childrenargin.Count() > 0)
                {
                    foreach (var i in childrenargin)
                    {
                        ContainerBase cb = i.ChildContainer;
                        //格式化
                        double cborderthickness = cb.BorderThickness;
                        double cbcornerradius = cb.CornerRadius;
                        double cbrotateangle = cb.RotateAngle;

                        cb.BorderThickness = 0;
                        cb.CornerRadius = 0;
                        cb.RotateAngle = 0;

                        bool showmask = cb.ShowMask;
                        bool showmaskimage = cb.ShowMaskImage;
                        cb.ShowMask = false;
                        cb.ShowMaskImage = false;
                        double cbskewx = cb.SkewX;
                        double cbskewy = cb.SkewY;

                        cb.SkewY = 0;
                        cb.SkewX = 0;

                        Size resizesize = new Size(cb.Width, cb.Height);
                        if (cb.RotateX != 0 || cb.RotateY != 0)
                        {
                            double width1 = cb.Width + cb.borderThickness * 2;
                            double Height1 = cb.Height + cb.borderThickness * 2;
                            double width2 = Math.Abs(2000 * width1 / (2000 - Height1));
                            width2 = Math.Max(Math.Min(3000, width1), Math.Min(width1 * 2, width2));
                            double Height2 = Math.Abs(2000 * Height1 / (2000 - width1));
                            Height1 = Math.Max(Math.Min(3000, Height1), Math.Min(Height1 * 2, Height2));
                            width1 = width2;
                            resizesize.Width = width1;
                            resizesize.Height = Height1;
                        }
                        string id = System.Guid.NewGuid() + ".png";
                        BitmapImage bi = containertoImageLayer(i.ParentFolder, cb, id, 0, 0, (int)resizesize.Width, (int)resizesize.Height);
                        if (bi == null)
                        {
                            // The failure was already shown; the page goes back to its state
                            // before the layers were flattened.
                            Loader.HideLoading();
                            viewModel.recoverAutoHistoryLast();
                            return;
                        }
                        // 创建图层
                        BaseImage image = new BaseImage(id, bi, 0, 0, ResourceTypeEnum.Image);

                        cb.SkewX = cbskewx;
                        cb.SkewY = cbskewy;

                        cb.BorderThickness = cborderthickness;
                        cb.CornerRadius = cbcornerradius;
                        cb.ShowMask = showmask;
                        cb.ShowMaskImage = showmaskimage;
                        cb.RotateAngle = cbrotateangle;
                        cb.RotateX = 0;
                        cb.RotateY = 0;
                        // Passing the folder's Child places the new image container in the
                        // folder's own collection instead of the top-level list.
                        viewModel.convertoimagecontainer(image, cb, i.ParentFolder.Child);
                    }
                }
            }

            // 需要转化的容器列表2，转化为base64的文字容器
            List<ContainerBase> needchangecontainer2 = new List<ContainerBase>();
            // GetTextContainers fills the list that is passed in, so the list must be created
            // first.
            viewModel.SelectedPaper.GetTextContainers(needchangecontainer2);
            {
                if (needchangecontainer2.Count() > 0)
                {
                    // Each text container gets its own Base64Downloader, and the MultiLoading
                    // completion continues with createJsonProduct. With no text containers,
                    // createJsonProduct is called directly, so both paths end at the same next
                    // step.
                    List<IDownLoader> tupian2loader = new List<IDownLoader>();
                    foreach (ContainerBase item in needchangecontainer2)
                    {
                        Base64Downloader downloaderobject2 = new Base64Downloader(item);
                        tupian2loader.Add(downloaderobject2);
                    }

                    MultiLoading multiloadingobject2 = new MultiLoading(tupian2loader);
                    multiloadingobject2.downloadCompleted += delegate(object ss, DownloadCompletedEventArgs ee)
                    {
                        createJsonProduct(mobileproduct, isadmin);
                    };
                    Loader.ShowLoading(multiloadingobject2);
                    foreach (Base64Downloader item in tupian2loader)
                    {
                        item.Start(true);
                    }
                }
                else
                {
                    createJsonProduct(mobileproduct, isadmin);
                }
            }
        }

        /// <summary>
        /// 上传成功后提示二维码
        /// </summary>
        /// <param name="mobileproduct"></param>
        /// <param name="isadmin"></param>
        private void createJsonProduct(MobileProduct mobileproduct, bool isadmin)
        {
            // Admins fill in product details in the SaleGuardToMobile dialog, and sg_Closed does
            // the upload; other users go through the customer-record request below.
            if (isadmin)
            {
                SaleGuardToMobile sg = new SaleGuardToMobile(mobileproduct, viewModel.SelectedPaper);
                sg.Closed += new EventHandler(sg_Closed);
                sg.ShowDialog();
            }
            else
            {
                // 获取主文档
                DependencyObject docu = GetClickedItem(PaperLBX.ItemContainerGenerator.ContainerFromItem(viewModel.SelectedPaper), typeof(Canvas));
                // The selected paper's Canvas is found inside its PaperLBX item and rendered into
                // a WriteableBitmap as a thumbnail, scaled so the paper fits 1080×1920.
                Canvas elementdocu = docu as Canvas;
                Size sourcesize = Helps.FitTosize(new Size(viewModel.SelectedPaper.Width, viewModel.SelectedPaper.Height), new Size(1080, 1920));
                // One factor is used for both axes so the aspect ratio is kept. For example, if
                // FitTosize returns a width of 1080 for a 540-wide paper, scalenum is 2.
                double scalenum = sourcesize.Width / viewModel.SelectedPaper.Width;
                ScaleTransform scale = new ScaleTransform();
                scale.ScaleX = scalenum;
                scale.ScaleY = scalenum;
                WriteableBitmap newico = new System.Windows.Media.Imaging.WriteableBitmap(elementdocu, scale);
                MoldAndResource job = viewModel.jsonSaveResource();
                job.Mold.ReplaceR2N();

                // The form body holds the URL-encoded Title and the image IDs joined with "|",
                // e.g. IDs a, b, c give "Images=a|b|c". The separator is left off the item that
                // equals the last entry of MoldViewModel.LayouterImages.
                string text = "Title=" + HttpUtility.UrlEncode(viewModel.Title) + "&Images=";
                foreach (BaseImage item in job.MoldResources.ImageFileList)
                {
                    if (System.Linq.Enumerable.Last(MoldViewModel.LayouterImages) == item)
                    {
                        text += item.ID;
                    }
                    else
                    {
                        text += item.ID + "|";
                    }
                }
                ApiDownloader InsertCustomerMobileRecord = new ApiDownloader("http://www.templates-portal.example/Mobile/InsertCustomerMobileRecord",
                    text, "正在生成文件中", false);
                // A reply of "-1" asks the user to log in again, and a reply starting with "pc" is
                // used as the upload file name; any other reply text or error is shown. Every path
                // except the "pc" one calls recoverAutoHistoryLast.
                InsertCustomerMobileRecord.downloadCompleted += delegate(object ss, UploadStringCompletedEventArgs ee)
                {
                    Loader.HideLoading();
                    if (ee.Error == null)
                    {
                        if (ee.Result == "-1")
                        {
                            MessageBox.Show("请重新登陆后再试!");
                            viewModel.recoverAutoHistoryLast();
                        }
                        else if (ee.Result.StartsWith("pc"))
                        {
                            // The thumbnail is converted to bytes only on success and passed to
                            // uploadmoldfiles with the returned name as the file name.
                            byte[] burnProduct = LoadUtils.ImageToByteArray(newico);
                            uploadmoldfiles(burnProduct, job, ee.Result, isadmin);
                        }
                        else
                        {
                            MessageBox.Show(ee.Result);
                            viewModel.recoverAutoHistoryLast();
                        }
                    }
                    else
                    {
                        MessageBox.Show(ee.Error.Message);
                        viewModel.recoverAutoHistoryLast();
                    }
                };
                Loader.ShowLoading(new ProgressLoading(InsertCustomerMobileRecord, true));
                InsertCustomerMobileRecord.Start(true);//会触发上面的代码
            }
        }
        private void sg_Closed(object sender, EventArgs e)
        {
            SaleGuardToMobile sale = sender as SaleGuardToMobile;
            // The MobileProduct is read back from the dialog's LayoutRoot DataContext, so the
            // values come from the edited dialog rather than from the object passed into
            // createJsonProduct.
            MobileProduct mdp = (sale.LayoutRoot as System.Windows.FrameworkElement).DataContext as MobileProduct;
            if (sale.DialogResult == true)
            {
                // ID is written without encoding; the other fields are encoded as the comment
                // below describes.
                string text = string.Format("ID={0}&", mdp.ID);
                // Each value is URL-encoded, so '&' or '=' inside Title, Description or KeyWords
                // stays part of its field.
                text += string.Format("PCID={0}&FileID={1}&Title={2}&ProductClassID={3}&BusinessClassID={4}&Price={5}&Integral={6}&Description={7}&DPI={8}&PageCount={9}&UserName={10}&Gain={11}",
                       new[] { mdp.PCID, mdp.FileID, mdp.Title, mdp.ProductClassID, mdp.BusinessClassID, mdp.Price, mdp.Integral, mdp.Description,
                       mdp.DPI, mdp.PageCount, mdp.UserName, mdp.Gain }.Select(v => HttpUtility.UrlEncode(v)).ToArray());
                text += string.Format("&Color={0}&FileCode={1}&ReleaserMessage={2}&Width={3}&Height={4}&KeyWords={5}&Rank={6}",
                       new[] { mdp.Color, mdp.FileCode, mdp.ReleaserMessage, mdp.Width, mdp.Height, mdp.KeyWords, mdp.Rank }.Select(v => HttpUtility.UrlEncode(v)).ToArray());
                // An ID of 0 picks the "new template" label; any other ID picks the "replace
                // template" label.
                ApiDownloader mobileproductdownload = new ApiDownloader("https://api.templates.example/oss/product", text, (mdp.ID == 0 ? "新建手机模板" : "替换手机模板"), false);
                mobileproductdownload.downloadCompleted += delegate(object ss, UploadStringCompletedEventArgs ee)
                {
                    Loader.HideLoading();
                    // Success is recognized by the marker text inside the reply, and the same
                    // reply is then parsed as createmobileproductdata to get the new template ID.
                    // That ID becomes the upload file name.
                    if (ee.Error == null && ee.Result.Contains("上传成功"))
                    {
                        // 获取新模板的ID
                        byte[] burnProduct = LoadUtils.ImageToByteArray(SaleGuardToMobile.rb);
                        createmobileproductdata buildmobileproduct = null;
                        buildmobileproduct = Helps.GetOjectFromJson(buildmobileproduct, ee.Result);

                        // jsonSaveResource is called here, after the dialog closes, so the
                        // serialized template reflects the page as it is at upload time.
                        MoldAndResource job = viewModel.jsonSaveResource();
                        job.Mold.ReplaceR2N();

                        uploadmoldfiles(burnProduct, job, buildmobileproduct.data.ID.ToString(), true);

                    }
                    else
                    {
                        // Shows the transport error if there is one, otherwise the reply text that
                        // lacked the success marker.
                        MessageBox.Show(ee.Error == null ? ee.Result : ee.Error.Message);
                        viewModel.recoverAutoHistoryLast();
                    }
                };
                Loader.ShowLoading(new ProgressLoading(mobileproductdownload, true));
                mobileproductdownload.Start();
            }
            else
            {
                // Cancelling the dialog undoes the flattening without sending anything.
                Loader.HideLoading();
                viewModel.recoverAutoHistoryLast();
            }
        }

        /// <summary>
        /// 上传模板为json，并生成二维码
        /// </summary>
        /// <param name="indeximage"></param>
        /// <param name="moldandresource"></param>
        /// <param name="filename"></param>
        /// <param name="isadmin"></param>
        private void uploadmoldfiles(byte[] indeximage, MoldAndResource moldandresource, string filename, bool isadmin)
        {
            {
                // The whole MoldAndResource is serialized with DataContractJsonSerializer into
                // memory and uploaded as "<filename>.json".
                DataContractJsonSerializer indexjsonserializer1 = new DataContractJsonSerializer(typeof(MoldAndResource));
                MemoryStream mmsindex1 = new MemoryStream();
                indexjsonserializer1.WriteObject(mmsindex1, moldandresource);
                byte[] indexbase64text1 = mmsindex1.ToArray();

                UploadOssServiceClient user = WcfFactory<UploadOssServiceClient, IUploadOssService>.CreateServiceClient();
                // The third argument comes back as e.UserState, which the handler reads as the ID
                // for the QR dialog or the rollback request.
                user.UploadFileAsync(indexbase64text1, filename + ".json", filename);

                user.UploadFileCompleted += delegate(object sender, ValriLia.ServiceReference6.UploadFileCompletedEventArgs e)
                {
                    UploadOssServiceClient obj = sender as UploadOssServiceClient;
                    if (obj != null)
                    {
                        obj.UploadFileCompleted -= user_UploadFileCompleted;
                        // The client is closed through WcfFactory once its single upload has
                        // completed.
                        WcfFactory<UploadOssServiceClient, IUploadOssService>.SafeClose(obj);
                    }

                    string id = (string)e.UserState;

                    // A transport error shows a failure message and posts the ID to the
                    // record-deletion endpoint as a rollback. A false Result warns that the upload
                    // may contain errors, and a true Result opens the QR dialog. All three paths
                    // then undo the flattening.
                    if (e.Error == null)
                    {
                        if (e.Result)
                        {
                            ShowWXEWMDialog showwxewm = new ShowWXEWMDialog(id, viewModel.Title);
                            showwxewm.ShowDialog();
                        }
                        else
                        {
                            MessageBox.Show("上传成功,但可能存在错误");
                        }
                    }
                    else
                    {
                        MessageBox.Show("上传失败");
                        ApiDownloader rollpack = new ApiDownloader("http://www.templates-portal.example/Mobile/DelCustomerMobileRecord",id, "正在回滚", false);
                        rollpack.Start();
                    }
                    viewModel.recoverAutoHistoryLast();
                };
            }
            // This runs as soon as the upload has been issued, before the completion handler, so
            // the loading indicator is gone while the upload is still running.
            Loader.HideLoading();
        }
        /// <summary>
        /// Handles an upload completion as a standalone handler, with the same outcomes as the
        /// inline handler in uploadmoldfiles. It detaches itself before closing the client.
        /// </summary>
        void user_UploadFileCompleted(object sender, ValriLia.ServiceReference6.UploadFileCompletedEventArgs e)
        {
            UploadOssServiceClient user = sender as UploadOssServiceClient;
            if (user != null)
            {
                user.UploadFileCompleted -= user_UploadFileCompleted;
                WcfFactory<UploadOssServiceClient, IUploadOssService>.SafeClose(user);
            }

            string backuri2 = (string)e.UserState;

            if (e.Error == null)
            {
                if (e.Result)
                {
                    ShowWXEWMDialog showwxewm = new ShowWXEWMDialog(backuri2, viewModel.Title);
                    showwxewm.ShowDialog();
                }
                else
                {
                    MessageBox.Show("上传成功,但可能存在错误");
                }
            }
            else
            {
                MessageBox.Show("上传失败");
                ApiDownloader rollpack = new ApiDownloader("http://www.templates-portal.example/Mobile/DelCustomerMobileRecord", backuri2, "正在回滚", false);
                rollpack.Start();
            }
            viewModel.recoverAutoHistoryLast();
        }
        /// <summary>
        /// 上传完成后关联模板和图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void asdd_UploadFileCompleted(object sender, ValriLia.ServiceReference6.UploadFileCompletedEventArgs e)
        {
            UploadOssServiceClient user = sender as UploadOssServiceClient;
            if (user != null)
            {
                user.UploadFileCompleted -= asdd_UploadFileCompleted;
                WcfFactory<UploadOssServiceClient, IUploadOssService>.SafeClose(user);
            }

            string completeuri = (string)e.UserState;
            string[] argins = completeuri.Split('&');
            string filesubstring1 = argins[0].Split('=').Last();
            string mess = "模板生成成功，模板id：" + filesubstring1;
            if (e.Error != null)
            {
                MessageBox.Show("上传失败");
            }
            else if (e.Result)
            {
                if (completeuri == "")
                {
                    MessageBox.Show(mess);
                    return;
                }

                // The same string is posted to link the template with its images; the reply uses
                // the APIClasses shape, where code 1 means the link was made.
                ApiDownloader fileProductDownLoader = new ApiDownloader("https://api.templates.example/oss/fileProduct", completeuri, "关联模板和图片", false);
                fileProductDownLoader.downloadCompleted += delegate(object ss, UploadStringCompletedEventArgs ee)
                 {
                     Loader.HideLoading();
                     if (ee.Error == null)
                     {
                         APIClasses apiclasses = null;
                         apiclasses = Helps.GetOjectFromJson<APIClasses>(apiclasses, ee.Result);
                         if (apiclasses.code != 1)
                         {
                             // Every outcome starts with the "template created" message, because
                             // the template upload itself has already succeeded; only the linking
                             // step is reported as failed.
                             MessageBox.Show(mess + ",但建立图片和模板关联失败：" + apiclasses.msg);
                             return;
                         }
                         MessageBox.Show(mess);
                         return;
                     }
                     else
                     {
                         MessageBox.Show(mess + ",但建立图片和模板关联失败：" + ee.Error.Message);
                     }
                 };
                Loader.ShowLoading(new ProgressLoading(fileProductDownLoader, true));
                fileProductDownLoader.Start(true);
            }
            else
            {
                MessageBox.Show(mess + ",但建立图片和模板关联失败");
            }


        }
        /// <summary>
        /// Callback for the product query. The first returned Product goes to
        /// checkproductisuploaded, and an empty or null result is reported as "not a PC template".
        /// The try block also catches exceptions thrown by checkproductisuploaded.
        /// </summary>
        private void ProductLoadedIDCallback(LoadOperation<Product> lo)
        {
            Loader.HideLoading();
            try
            {
                if (lo.Error == null)
                {
                    if (lo.Entities != null)
                    {
                        if (lo.Entities.Count() != 0)
                        {
                            checkproductisuploaded(lo.Entities.First());
                        }
                        else
                        {
                            MessageBox.Show("无法上传非pc端模板文件到手机端！");
                        }
                    }
                    else
                    {
                        MessageBox.Show("无法上传非pc端模板文件到手机端！");
                    }
                }
                else
                {
                    MessageBox.Show("加载失败！");
                }
            }
            catch
            {
                MessageBox.Show("加载失败！");
            }
        }
        /// <summary>
        /// 查看集合元素是否全部转化成图片
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        private bool canupload(ContainerBase container)
        {
            // Works recursively. A PaperContainer makes the result false, whether it is the
            // container itself or a visible direct child of a folder. Collapsed children are
            // skipped; since Silverlight's Visibility has only Visible and Collapsed, both checks
            // mean "visible". For example, folder A holding folder B holding a visible paper gives
            // false.
            if (container.GetType() == typeof(FolderContainer))
            {
                FolderContainer fc = container as FolderContainer;
                if (fc.Child.Containers.Any(p => p.GetType() == typeof(PaperContainer) && p.IsVisible == System.Windows.Visibility.Visible))
                {
                    return false;
                }
                foreach (ContainerBase item in fc.Child.Containers)
                {
                    if (item.IsVisible != System.Windows.Visibility.Collapsed && !canupload(item))
                    {
                        return false;
                    }
                }
            }
            else if (container.GetType() == typeof(PaperContainer))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 查看集合中是否没有可见的子集合
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        private bool cansavetojson(ContainerBase container)
        {
            // Any folder with a visible direct FolderContainer child fails. The recursion can
            // therefore only succeed on folders holding no visible folders, so at most one level
            // of visible folder nesting passes; non-folders always pass.
            if (container.GetType() == typeof(FolderContainer))
            {
                FolderContainer fc = container as FolderContainer;
                if (fc.Child.Containers.Any(p => p.GetType() == typeof(FolderContainer) && p.IsVisible == System.Windows.Visibility.Visible))
                {
                    return false;
                }
                foreach (ContainerBase item in fc.Child.Containers)
                {
                    if (item.IsVisible != System.Windows.Visibility.Collapsed && !cansavetojson(item))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// 判断图层是否在保存json文件前转化为图片或者格式化
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        private bool isformatbeforjson(ContainerBase container)
        {
            // This assignment runs on every container that is tested, including those that return
            // false, so calling this check changes the corner flags.
            container.IsBottomLeftCornerRadius = container.IsBottomRightCornerRadius = container.IsTopRightCornerRadius = container.IsBottomRightCornerRadius = true;
            // A container is rasterized if its type is exactly one of these, or if it has any 3D
            // rotation, or if it is an ImageContainer with showBrushOnEffect set. Subclasses of
            // these types do not match, because the types are compared exactly.
            if (container.GetType() == typeof(TableContainer) ||
                container.GetType() == typeof(ImageTableContainer) ||
                container.GetType() == typeof(VectorContainer) ||
                container.GetType() == typeof(LineContainer) ||
                container.GetType() == typeof(PathTextContainer) ||
                container.GetType() == typeof(RectangleContainer) ||
                container.GetType() == typeof(PathContainer) ||
                container.GetType() == typeof(SizeMarkContainer) ||
                container.GetType() == typeof(QRCodeIDContainer) ||
                container.GetType() == typeof(QRCodeTextContainer) ||
                container.GetType() == typeof(QRCodeNumContainer) ||
                container.GetType() == typeof(MediaContainer))
            {
                return true;
            }
            if (container.RotateX != 0 || container.RotateY != 0)
            {
                return true;
            }
            if (container.GetType() == typeof(ImageContainer))
            {
                ImageContainer ic = container as ImageContainer;
                if (ic.showBrushOnEffect)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 计算对象视觉占用面积
        /// </summary>
        /// <param name="cb"></param>
        /// <returns></returns>
        private Size measureobjectsize1(ContainerBase cb)
        {
            // With a 3D rotation the size is measured by placing a measureContainerSize inside a
            // temporary Grid. Otherwise the size is worked out from the skew and the rotation
            // angle.
            if (cb.RotateX != 0 || cb.RotateY != 0)
            {
                Grid gridpanel = new Grid()
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top
                };
                measureContainerSize mcs = new measureContainerSize(cb);
                gridpanel.Children.Add(mcs);
                return new Size(mcs.ActualWidth, mcs.ActualHeight);
            }
            else
            {
                double skewx = cb.SkewX;
                double skewy = cb.SkewY;
                double ox = cb.Width + (cb.BorderThickness) * 2;
                double oy = cb.Height + (cb.BorderThickness) * 2;

                // Skew adds the other side times |tan(angle)|. For example, 100×50 with no border
                // and SkewX 45° adds 50·1 = 50 to the width, giving 150×50 before the rotation
                // overload is applied.
                double width1 = Math.Abs(oy * Math.Tan(skewx / 180 * Math.PI));
                double height1 = Math.Abs(ox * Math.Tan(skewy / 180 * Math.PI));

                return measureobjectsize1(new Size(ox + width1, oy + height1), cb.RotateAngle);
            }
        }
        /// <summary>
        /// 将集合中的子图层生成图片并保存到本地，此函数会覆盖图层之前的图片
        /// </summary>
        /// <param name="parentFolder">所在集合</param>
        /// <param name="childcontainer">图层</param>
        /// <param name="filename">图片文件名</param>
        /// <param name="startleft"></param>
        /// <param name="starttop"></param>
        /// <param name="containerwidth">图片宽</param>
        /// <param name="containerheight">图片高</param>
        /// <returns></returns>
        private BitmapImage containertoImageLayer(FolderContainer parentFolder, ContainerBase childcontainer, string filename, int startleft, int starttop, int containerwidth, int containerheight)
        {
            // Walks the visual tree from the folder's ContainerItem: child 0, then that element's
            // child 1, then down to its ItemsControl, then to the child's ContainerItem. This
            // depends on the shape of the folder's template.
            DependencyObject folderpresenter = GetClickedItem(obcontainer.ItemContainerGenerator.ContainerFromItem(parentFolder), typeof(ContainerItem));
            DependencyObject itempanel = VisualTreeHelper.GetChild(folderpresenter, 0);
            DependencyObject itemscontrol = VisualTreeHelper.GetChild(itempanel, 1);
            DependencyObject childItemsControl = GetClickedItem(itemscontrol, typeof(ItemsControl));
            ItemsControl obchildcontainer = childItemsControl as ItemsControl;
            DependencyObject childcontaineritem = GetClickedItem(obchildcontainer.ItemContainerGenerator.ContainerFromItem(childcontainer), typeof(ContainerItem));
            FrameworkElement child = childcontaineritem as ContainerItem;

            int everyblockheight = ROW_SPLIT_HEIGHT;
            int heighttimes = 0;
            // The image is rendered in horizontal strips of ROW_SPLIT_HEIGHT. A height that is an
            // exact multiple of the strip height gives height / strip strips, and any remainder
            // adds one partial strip; for example, 2.5 strip heights give 3 strips.
            int lastblocktimes = containerheight % everyblockheight;
            if (lastblocktimes == 0)
            {
                heighttimes = containerheight / everyblockheight;
            }
            else
            {
                heighttimes = containerheight / everyblockheight + 1;
            }

            // The PNG is written under the "image" folder that LoadUtils.MakeFilePath resolves,
            // and FileMode.Create overwrites any file already at that path.
            string filepath = LoadUtils.MakeFilePath("image", filename);
            try
            {
                using (var stream = System.IO.File.Open(filepath, FileMode.Create))
                {
                    // 这句话是最核心的保存图片的写法
                    saveandgetpngstream(containerwidth, containerheight, everyblockheight, heighttimes, 0, 0, 1, 1, child, stream);
                    // 返回图层
                    BitmapImage ss = new BitmapImage();
                    // The BitmapImage is loaded from the same stream that was just written, inside
                    // the using block, before the file is closed.
                    ss.SetSource(stream);

                    // Only this overload clears the child's BorderThickness after rendering;
                    // initjson then sets it back from the value it saved.
                    childcontainer.BorderThickness = 0;
                    return ss;
                }
            }
            catch (OutOfMemoryException)
            {
                // Out-of-memory errors get their own message, which suggests restarting or
                // compressing first. Other exceptions show their message. Both return null, which
                // callers treat as a failed render.
                MessageBox.Show("生成图片前内存不足,请保存快照后重启软件再试下或先点击[压缩]按钮，再试下;客服QQ:12345678");
                return null;
            }
            catch (Exception e1)
            {
                MessageBox.Show(string.Format("失败,请保存快照后重启软件再试下，客服QQ:12345678，错误内容{0}", e1.Message));
                return null;
            }

        }
        /// <summary>
        /// 将图层生成图片并保存到本地，此函数会覆盖图层之前的图片
        /// </summary>
        /// <param name="marketGenerator">图层</param>
        /// <param name="filename">图片文件名</param>
        /// <param name="startleft"></param>
        /// <param name="starttop"></param>
        /// <param name="containerwidth">图片宽</param>
        /// <param name="containerheight">图片高</param>
        /// <returns></returns>
        private BitmapImage containertoImageLayer(ContainerBase marketGenerator, string filename, int startleft, int starttop, int containerwidth, int containerheight)
        {
            // Top-level overload: the container's ContainerItem is found directly in obcontainer,
            // with no folder walk.
            FrameworkElement child = null;
            DependencyObject childcontaineritem = GetClickedItem(obcontainer.ItemContainerGenerator.ContainerFromItem(marketGenerator), typeof(ContainerItem));
            child = childcontaineritem as ContainerItem;

            int everyblockheight = ROW_SPLIT_HEIGHT;
            int heighttimes = 0;
            int lastblocktimes = containerheight % everyblockheight;
            if (lastblocktimes == 0)
            {
                heighttimes = containerheight / everyblockheight;
            }
            else
            {
                heighttimes = containerheight / everyblockheight + 1;
            }

            string filepath = LoadUtils.MakeFilePath("image", filename);
            try
            {
                // Uses the same strip rendering and stream reload as the folder overload, but does
                // not change the container's border.
                using (System.IO.FileStream stream = System.IO.File.Open(filepath, FileMode.Create))
                {
                    // 这句话是最核心的保存图片的写法
                    saveandgetpngstream(containerwidth, containerheight, everyblockheight, heighttimes, 0, 0, 1, 1, child, stream);
                    // 返回图层
                    BitmapImage ss = new BitmapImage();
                    ss.SetSource(stream);
                    return ss;
                }
            }
            catch (OutOfMemoryException)
            {
                MessageBox.Show("生成图片前内存不足,请保存快照后重启软件再试下或先点击[压缩]按钮，再试下;客服QQ:12345678");
                return null;
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("失败,请保存快照后重启软件再试下，客服QQ:12345678，错误内容{0}", e.Message));
                return null;
            }
        }
    }
}
