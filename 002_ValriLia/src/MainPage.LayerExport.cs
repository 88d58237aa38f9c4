/*
 * Exports the selected canvas layer in three forms: a .tbi package, a JPG/PNG image file, or an
 * image layer that replaces it on the canvas. A .tbi package is a new Paper holding a deep clone
 * of the layer moved to the origin, with groups turned into folders first. The image path first
 * asks an order-check service; only a reply containing the success keyword reaches savelayerimage.
 * Every image capture finds a rendered element through GetClickedItem, caps the pixel count by
 * scaling, and splits the height into ROW_SPLIT_HEIGHT strips for the save* writers.
 * viewModel.SelectedContainer, GlobalConfig.CurScaleValue and the Loader overlay are state that
 * all of these paths read or change.
 */
namespace ValriLia
{
using GeneralInterFace;
using ImageTools;
using System;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Linq;
using ValriLia.LoginUI;
    using ValriLia.Web.Models;
    using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using QuarafenGif;
using System.IO;
    using Quarafen.ImageEditor;
    using ValriLia.OrderServiceReference;


    public  partial class MainPage : UserControl
    {
        /// <summary>
        /// Saves the selected layer into the app's local store under folder as filename plus
        /// ".tbi". The live container is never changed because a deep clone is used. CurScaleValue
        /// is read before the clone and group-to-folder step and written back after it, so any
        /// value those steps leave behind is discarded. The clone is moved to 0,0 and the paper
        /// takes its exact size, so the package holds just that one layer. withimage is passed to
        /// ZipOp.ObjectToBytes unchanged.
        /// </summary>
        private static void savelayertoloal(string filename, string folder,bool withimage)
        {

            Helps.FitTosize(new Size(viewModel.SelectedContainer.Width, viewModel.SelectedContainer.Height),
                           new Size(170, 170));
            double oldscale = GlobalConfig.CurScaleValue;
            ContainerBase container = Helps.DeepClone(viewModel.SelectedContainer);
            if (container is GroupContainer)
            {
                GroupContainer gcontainer = container as GroupContainer;
                container = gcontainer.tofolder(false);
            }
            GlobalConfig.CurScaleValue = oldscale;
            container.CanvasLeft = 0;
            container.CanvasTop = 0;
            Paper paper = new Paper();
            paper.Width = container.Width;
            paper.Height = container.Height;
            paper.Containers.Add(container);
            byte[] resource = ZipOp.ObjectToBytes(paper,withimage);
            paper.IsLocal = true;
            LoadUtils.SaveFileToStore(filename+".tbi", folder, resource,false);
        }
        /// <summary>
        /// Sends the selected container's resource string to the check-order service, with a fresh
        /// Guid as user state. The reply arrives in ex_CheckOrderResourceCompleted, and only that
        /// handler continues to savelayerimage.
        /// </summary>
        private void checkreLayerToImageorder()
        {
            string resource = viewModel.getSelectedContainerResource();

            var ex = WcfFactory<CheckOrderServiceClient, ICheckOrderService>.CreateServiceClient();
            ex.CheckOrderResourceAsync(resource, Guid.NewGuid());
            ex.CheckOrderResourceCompleted += new EventHandler<CheckOrderResourceCompletedEventArgs>(ex_CheckOrderResourceCompleted);
        }

        /// <summary>
        /// Handles the order-check reply. The handler is detached from the client that raised it,
        /// so a client made for one request does not fire it again. The loading overlay is hidden
        /// whatever the outcome. A transport error shows its message and stops.
        /// </summary>
        void ex_CheckOrderResourceCompleted(object sender, CheckOrderResourceCompletedEventArgs e)
        {
            var s = sender as CheckOrderServiceClient;
            //申请完成之后释放资源
            if (s != null)
                s.CheckOrderResourceCompleted -= ex_CheckOrderResourceCompleted;
            Loader.HideLoading();

            if (e.Error != null)
            {
                MessageBox.Show(string.Format("很抱歉,验证失败！\r\n错误信息：\r\n{0} \r\n服务QQ：12345678", e.Error.Message));
                return;
            }
            if (e.Result.Contains("成功"))
            {
                // The order number is whatever follows the marker; adding 3 skips the
                // three-character marker itself. For example, a result ending in "单号:A123" gives
                // orderno "A123". With no marker, orderno becomes empty, but the image save still
                // goes ahead.
                int orderdex = e.Result.IndexOf("单号:");
                if (orderdex != -1)
                {
                    orderno = e.Result.Substring(orderdex + 3);

                }
                else
                {
                    orderno = "";
                }
                savelayerimage();
            }
            else
            {
                MessageBox.Show(e.Result);
                // On failure the server text is shown as is, and its keywords choose the next
                // step: a login keyword opens the login UI, and expiry or low-balance keywords
                // open payment. Any other text only shows the message.
                if (e.Result.Contains("登陆"))
                {
                    Login.ShowLogin();
                }
                else if (e.Result.Contains("过期") || e.Result.Contains("积分不足"))
                {
                    Login.OpenPayment();
                }
            }
        }

        /// <summary>
        /// Renders the selected layer to a JPG or PNG file the user picks. The visual to capture is
        /// the adorner's gg element for a group, or the ContentPresenter inside the layer's
        /// ContainerItem for anything else. Scale is model size over on-screen size, so the file
        /// matches the layer's logical dimensions. For example, Width 2000 shown at ActualWidth 500
        /// gives scalex 4.
        /// </summary>
        private void savelayerimage()
        {

            int width = (int)viewModel.SelectedContainer.Width;
            int height = (int)viewModel.SelectedContainer.Height;

            FrameworkElement pr = null;
            ContainerBase baseContainer = viewModel.SelectedContainer;
            if (baseContainer is GroupContainer)
            {
                pr = MainPage.adorner.gg;

            }
            else
            {
                DependencyObject dd = GetClickedItem(obcontainer.ItemContainerGenerator.ContainerFromItem(baseContainer), typeof(ContainerItem));
                ContentControl childcontrol = dd as ContentControl;
                ContentPresenter pp = childcontrol.Content as ContentPresenter;
                pr = pp;

            }


            double paperwidth = (double)pr.ActualWidth;
            double paperheight = (double)pr.ActualHeight;

            double scalex = (double)width / paperwidth;
            double scaley = (double)height / paperheight;

            // The strip count is the ceiling of height divided by the split height. For example, a
            // height of 1000 with a split of 300 leaves a remainder of 100, giving 3 + 1 = 4 rows.
            int perspilitpixel = ROW_SPLIT_HEIGHT;
            int rowcount = 0;
            int left = height % perspilitpixel;
            if (left == 0)
                rowcount = height / perspilitpixel;
            else
                rowcount = height / perspilitpixel + 1;



            SaveResourceDialog sd = new SaveResourceDialog();
            EventHandler windowcloseevent2 = null;
            // Runs when the format dialog closes and detaches itself first, so each dialog is
            // handled once. A confirmed dialog leads to a save dialog whose default name is the
            // current timestamp, with the JPG or PNG filter chosen from sd.jpg.
            windowcloseevent2 = (closedsender, closedargs) =>
            {

                sd.Closed -= windowcloseevent2;
                if (sd.DialogResult.HasValue && (bool)sd.DialogResult)
                {
                    SaveFileDialog dialog = new SaveFileDialog();
                    dialog.DefaultFileName = string.Format("{0:yyyyMMddHHmmss}", DateTime.Now);
                    if (sd.jpg.IsChecked.HasValue && (bool)sd.jpg.IsChecked)
                    {
                        dialog.Filter = "Jpg files (*.jpg)|*.jpg";
                        dialog.DefaultExt = ".jpg";
                    }
                    else
                    {
                        dialog.Filter = "Png files (*.png)|*.png";
                        dialog.DefaultExt = ".png";
                    }
                    string msg = "保存成功！";
                    if (dialog.ShowDialog().Value)
                    {
                        using (var stream = dialog.OpenFile())
                        {
                            // Encoding errors are turned into a message instead of escaping at
                            // once. The finally block always frees memory and hides the overlay,
                            // then throws a new Exception carrying that message when it is not the
                            // success text.
                            try
                            {
                                if (sd.jpg.IsChecked.HasValue && (bool)sd.jpg.IsChecked)
                                {
                                    savejpg((int)paperwidth, (int)paperheight, perspilitpixel, rowcount,
                                                                scalex, scaley,
                                                                100, 72, pr, stream);
                                }
                                else
                                {
                                    savepng((int)paperwidth, (int)paperheight, perspilitpixel, rowcount,
                                                                scalex, scaley, pr, stream);
                                }
                            }
                            catch (OutOfMemoryException ee)
                            {
                                msg = "导出失败,生成图片前内存不足,请保存快照后重启软件再试下或先点击[压缩]按钮，再试下,";
                            }
                            catch (Exception ee)
                            {
                                msg = string.Format("导出失败,请保存快照后重启软件再试下，错误内容{0}", ee.Message);

                            }
                            finally
                            {
                                clearMemory();
                                Loader.HideLoading();
                                if (msg != "保存成功！")
                                {
                                    throw new Exception(msg);
                                }
                            }
                        }
                    }
                    else
                    {
                        // When the user cancels the file dialog, the overlay is hidden and
                        // recoverPoint is called with the cancel reason.
                        Loader.HideLoading();
                        recoverPoint("用户取消");
                    }
                }
                else
                {
                    // When the format dialog is cancelled, the selected paper is made visible
                    // again before the same cancel handling runs.
                    viewModel.SelectedPaper.IsVisible = System.Windows.Visibility.Visible;
                    Loader.HideLoading();
                    recoverPoint("用户取消");
                }

            };

            sd.Closed += windowcloseevent2;
            // Memory is cleared and a 3-second notice is shown. The format dialog opens only after
            // a 3000 ms timeout, so the user sees the notice first.
            clearMemory();
            Loader.ShowInfo("初始化中，需要3秒钟，请稍候...",3);
            UIHelper.SetTimeout(3000, sd.ShowDialog);


        }
        /// <summary>
        /// Close handler for SetNameDialog from savetbi(true). It does nothing unless the dialog
        /// result is true. The trimmed name is saved to the "myfav" folder with images included.
        /// The out-of-memory advice changes with GlobalConfig.DPI: above 100 it suggests going
        /// below 100, otherwise a lower resolution. Loading is hidden and memory cleared on every
        /// path.
        /// </summary>
        private void sfn_Closed(object sender, EventArgs e)
        {

            if (!(sender as SetNameDialog).DialogResult.HasValue || !(sender as SetNameDialog).DialogResult.Value) return;
            try
            {
                string userdefinedname = (sender as SetNameDialog).filename.Text.Trim(); 
                savelayertoloal(userdefinedname,"myfav",true);
            }
            catch (OutOfMemoryException ee)
            {
                MessageBox.Show(
                   string.Format(
                       "生成图片前内存不足,请用以下方法：\n\r1.保存快照后重启软件再试下;\n\r2.先点击" +
                       "[压缩]按钮，再试下;\n\r3.保存为pdf格式;\n\r4.{0};\n\r5.联系客服QQ:12345678协助解决；"
                       , GlobalConfig.DPI > 100 ? "非印刷品请把分辨率调到100以下" : "降低分辨率,微信用请调为72，1.8米以上请把分辨率调到60以下"));

            }
            catch (Exception ee)
            {
                MessageBox.Show(string.Format("失败,请保存快照后重启软件再试下，客服QQ:12345678，错误内容{0}", ee.Message));

            }
            finally
            {
                Loader.HideLoading();
                clearMemory();
            }
        }
        /// <summary>
        /// istosave true asks for a name and saves into local storage through sfn_Closed. false
        /// asks for a file and writes the package into the chosen stream with
        /// ZipOp.SaveResourceToLocal. The inline packing matches savelayertoloal: clone, group to
        /// folder, scale written back, move to origin, single-container paper. Errors show a
        /// message, never throw, and always end with the overlay hidden and memory cleared.
        /// </summary>
        private void savetbi(bool istosave)
        {
            if (istosave)
            {
                var sfnd = new SetNameDialog();
                sfnd.Closed += new EventHandler(sfn_Closed);
                sfnd.ShowDialog();
            }
            else
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = "tbi files (*.tbi)|*.tbi";
                dialog.DefaultExt = ".tbi";


                if (dialog.ShowDialog().Value)
                {
                    using (var stream = dialog.OpenFile())
                    {
                        try
                        {
                            // The Paper is built after the stream is open, so a failure while
                            // building it still leaves an empty or partial file at the chosen
                            // path.
                            Helps.FitTosize(new Size(viewModel.SelectedContainer.Width, viewModel.SelectedContainer.Height),
                           new Size(170, 170));
                            double oldscale = GlobalConfig.CurScaleValue;
                            ContainerBase container = Helps.DeepClone(viewModel.SelectedContainer);
                            if (container is GroupContainer)
                            {
                                GroupContainer gcontainer = container as GroupContainer;
                                container = gcontainer.tofolder(false);
                            }
                            GlobalConfig.CurScaleValue = oldscale;
                            container.CanvasLeft = 0;
                            container.CanvasTop = 0;
                            Paper paper = new Paper();
                            paper.Width = container.Width;
                            paper.Height = container.Height;
                            paper.Containers.Add(container);

                            paper.IsLocal = true;
                            ZipOp.SaveResourceToLocal(stream, paper);
                        }
                        catch (OutOfMemoryException ee)
                        {
                            MessageBox.Show(
                                string.Format(
                                    "生成图片前内存不足,请用以下方法：\n\r1.保存快照后重启软件再试下;\n\r2.先点击" +
                                    "[压缩]按钮，再试下;\n\r3.保存为pdf格式;\n\r4.{0};\n\r5.联系客服QQ:12345678协助解决；"
                                    , GlobalConfig.DPI > 100 ? "非印刷品请把分辨率调到100以下" : "降低分辨率,微信用请调为72，1.8米以上请把分辨率调到60以下"));

                        }
                        catch (Exception ee)
                        {
                            MessageBox.Show(string.Format("失败,请保存快照后重启软件再试下，客服QQ:12345678，错误内容{0}", ee.Message));

                        }
                        finally
                        {
                            Loader.HideLoading();
                            clearMemory();
                        }
                    }
                }
                else
                {
                    Loader.HideLoading();
                }

            }




        }

        /// <summary>
        /// Renders pr, or a region of it, into a rewound PNG MemoryStream; the caller owns the
        /// stream. It returns null after showing a message when the render fails, so callers must
        /// check for null. scale is reported through the out parameter.
        /// </summary>
        private Stream layertopngstream(Rect rect, FrameworkElement pr, out double scale)
        {

            //截图
            int width = 0;
            // A rect with zero width or height means the whole element. The size is then
            // ActualWidth/ActualHeight plus the rect offset, so a shifted origin still covers all
            // of pr.
            int height = 0;

            int left = 0;
            int top = 0;
             if (rect.Width == 0 || rect.Height == 0)
             {
                 left = (int)(rect.Left);
                 top = (int)(rect.Top);
                 width = (int)((pr.ActualWidth + rect.Left));
                 height = (int)((pr.ActualHeight + rect.Top));

             }
             else
             {
                 left = (int)(rect.Left);
                 top = (int)(rect.Top);
                 width = (int)(rect.Width);
                 height = (int)(rect.Height);
             }
            int rowheight = height;
            int maxLength = 3000000;
            // Above 3,000,000 pixels, scale is the width CalculateScaleSize returns divided by the
            // original width. The scaled height is used only to count strips. The full width and
            // height go to the writer along with the scale and the scaled offsets.
            if ((double)width * height > maxLength)
            {
                Size size = Helps.CalculateScaleSize(maxLength, width, height);
                scale = size.Width / width;
                rowheight = (int)size.Height;

            }
            else
                scale = 1;

            int perspilitpixel = ROW_SPLIT_HEIGHT;
            int rowcount = 0;
            int left1 = rowheight % perspilitpixel;
            if (left1 == 0)
                rowcount = rowheight / perspilitpixel;
            else
                rowcount = rowheight / perspilitpixel + 1;

            try
            {
                MemoryStream stream = new MemoryStream();
                // The offsets are multiplied by scale so they stay in step with the scaled output.
                saveandgetpngstream(width, height, perspilitpixel, rowcount, (int)(left * scale), (int)(top * scale), scale, scale, pr, stream);
                stream.Seek(0, SeekOrigin.Begin);
                return stream;
            }
            catch (OutOfMemoryException ee)
            {
                MessageBox.Show("生成图片前内存不足,请保存快照后重启软件再试下或先点击[压缩]按钮，再试下;客服QQ:12345678");
                return null;
            }
            catch (Exception ee)
            {
                MessageBox.Show(string.Format("失败,请保存快照后重启软件再试下，客服QQ:12345678，错误内容{0}", ee.Message));
                return null;

            }
        }
        /// <summary>
        /// Works only when a TextContainer is selected. That container is captured before the
        /// modeless window opens, so the conversion applies to it even if the selection changes. It
        /// is converted only when the window closes with a true result, using the fill and stroke
        /// choices made there.
        /// </summary>
        private void HollowButton_Click(object sender, RoutedEventArgs e)
        {
            TextContainer tx = viewModel.SelectedContainer as TextContainer;
            if (tx == null)
                return;
            HollowStyleWindow w = new HollowStyleWindow();
            w.Closed +=new EventHandler((s1,e1)=>
                {
                    if (w.DialogResult.HasValue&&w.DialogResult.Value)
                    {
                       viewModel.ConvertTextToHollow(tx,w.UseFill,w.UseStroke,true);
                    }
                });
            w.Show();
            return;
        }
        private void ConvertButton_Click(object sender, RoutedEventArgs e)
        {
            // While loadgqt is visible, the images are requested with AshxGetImages and the user
            // is asked to repeat the action. Rasterizing is skipped on this click.
            if (loadgqt.Visibility == System.Windows.Visibility.Visible)
            {
                viewModel.AshxGetImages();
                MessageBox.Show("已为您加载高清图，请稍候再操作一次");
                return;
            }
            if (viewModel.SelectedContainer == null) return;
            toimage();
        }
        /// <summary>
        /// Replaces the selected layer with a PNG image layer of its own rendering. A group is
        /// first converted by togroup(true); if the selection is still a group afterwards, nothing
        /// happens.
        /// </summary>
        private void toimage()
        {

            //将当前的选中容器转换成图片容器
            if (viewModel.SelectedContainer is GroupContainer)
            {
                //如果是组先变成图层
                viewModel.togroup(true);
            }
            if (viewModel.SelectedContainer is GroupContainer) return;

            // Rotation, skew and position are saved and then zeroed, so the capture is
            // axis-aligned and starts at the origin. The capture runs in an 800 ms delayed
            // callback, after these property changes have had time to reach the visual tree.
            double rotate = viewModel.SelectedContainer.RotateAngle;
            double rotatex = viewModel.SelectedContainer.RotateX;
            double rotatey = viewModel.SelectedContainer.RotateY;

            double skewx = viewModel.SelectedContainer.SkewX;
            double skewy = viewModel.SelectedContainer.SkewY;

            double tstleft = viewModel.SelectedContainer.CanvasLeft;
            double tsttop = viewModel.SelectedContainer.CanvasTop;
            viewModel.SelectedContainer.RotateX = 0;
            viewModel.SelectedContainer.RotateY = 0;
            viewModel.SelectedContainer.SkewX = 0;
            viewModel.SelectedContainer.SkewY = 0;
            viewModel.SelectedContainer.RotateAngle = 0;
            viewModel.SelectedContainer.CanvasLeft = 0;
            viewModel.SelectedContainer.CanvasTop = 0;

            Loader.ShowLoading("栅格化中");
            UIHelper.SetTimeout(800, () =>
            {
                try
                {
                    string newresourseid = Guid.NewGuid() + ".png";

                    BitmapImage bitmap = currentlayertoImageLayer(newresourseid, SaveMode.SaveAndReturnBitmapImage, default(Rect));

                    // The original transform is restored before the null check, so a failed
                    // capture still puts the layer back where it was.
                    viewModel.SelectedContainer.RotateAngle = rotate;
                    viewModel.SelectedContainer.RotateX = rotatex;
                    viewModel.SelectedContainer.RotateY = rotatey;

                    viewModel.SelectedContainer.SkewX = skewx;
                    viewModel.SelectedContainer.SkewY = skewy;

                    viewModel.SelectedContainer.CanvasLeft = tstleft;
                    viewModel.SelectedContainer.CanvasTop = tsttop;
                    if (bitmap == null) return;

                    // The image keeps the Guid-based file name written by
                    // currentlayertoImageLayer, so the new image container points at that saved
                    // PNG.
                    BaseImage image = new BaseImage(newresourseid, bitmap, 0, 0, ResourceTypeEnum.Image);
                    viewModel.convertoimagecontainer(image);
                }
                finally
                {
                    Loader.HideLoading();
                }
            });
        }
        /// <summary>
        /// Writes the part of the current paper's Canvas covered by rect into a PNG at filepath,
        /// overwriting any existing file.
        /// </summary>
        private void currentlayertoImageforMediaMask(string filepath, ContainerBase marketGenerator, Rect rect)
        {
            int width = 10;
            int height = 10;
            int left = (int)rect.X;
            int top = (int)rect.Y;

            FrameworkElement pr = null;
            double actualwidth = 0;
            double actualheight = 0;

            var set = GetClickedItem(this.PaperLBX.ItemContainerGenerator.ContainerFromItem(viewModel.SelectedPaper), typeof(System.Windows.Controls.Canvas));
            pr = set as FrameworkElement;
            actualwidth = (int)rect.Width;
            actualheight = (int)rect.Height;

            if (marketGenerator is MediaContainer)
            {
                width = (int)actualwidth;
                height = (int)actualheight;
            }
            else
            {
                width = (int)actualwidth;
                height = (int)actualheight;
            }

            // Width and height are rounded down to even numbers, with a minimum of 2. For example,
            // 301 x 0 becomes 300 x 2. Only height affects the strip count here.
            if (height % 2 == 1)
                height--;
            if (width % 2 == 1)
                width--;

            if (height == 0) height = 2;
            if (width == 0) width = 2;
            double scalex = width / actualwidth;
            double scaley = height / actualheight;
            int perspilitpixel = ROW_SPLIT_HEIGHT;
            int rowcount = 0;
            int left1 = height % perspilitpixel;
            if (left1 == 0)
                rowcount = height / perspilitpixel;
            else
                rowcount = height / perspilitpixel + 1;

            using (FileStream fileStream = System.IO.File.Open(filepath, System.IO.FileMode.Create))
            {

                // The render uses the unrounded rect size at scale 1. The negated rect origin
                // moves that corner to the image's 0,0.
                saveandgetpngstream((int)actualwidth, (int)actualheight, perspilitpixel, rowcount, -left, -top, 1, 1, pr, fileStream);
            }

        }
        //应用于图层转换为图片功能
        private BitmapImage currentlayertoImageLayer(string filename, SaveMode savemode, Rect rect, FrameworkElement fe = null)
        {
            //截图
            int width = 10;
            // Renders the selected layer, or the element fe over rect, to a PNG. With fe, rect
            // gives the offset and size. Without fe, the rendered layer is found in obcontainer
            // and its actual size is used. It returns a BitmapImage, or null after showing a
            // message.
            int height = 10;
            int left = 0;
            int top = 0;

            ContainerBase baseContainer = viewModel.SelectedContainer;
            FrameworkElement pr = null;
            double actualwidth = 0, actualheight = 0;
            if (fe != null)
            {
                pr = fe;
                left = (int)(rect.Left);
                top = (int)(rect.Top);
                width = (int)(rect.Width);
                height = (int)(rect.Height);
                actualwidth = width;
                actualheight = height;
            }
            else
            {
                DependencyObject dd = GetClickedItem(obcontainer.ItemContainerGenerator.ContainerFromItem(baseContainer), typeof(ContainerItem));
                // The element chosen depends on the layer type. A folder uses its ContainerItem.
                // An image container uses the inner ContentPresenter. Any other type uses
                // whichever of the presenter or the ContentControl has the larger on-screen area,
                // so content drawn past the control's bounds is still included.
                if (baseContainer is FolderContainer)
                {
                    pr = dd as ContainerItem;
                }
                else
                {
                    ContentControl childcontrol = dd as ContentControl;
                    if (baseContainer is ImageContainer)
                    {
                        //针对混合图的特殊性
                        pr = childcontrol.Content as ContentPresenter;
                    }
                    else
                    {
                        ContentPresenter pp = childcontrol.Content as ContentPresenter;
                        if (pp.ActualHeight * pp.ActualWidth >
                            childcontrol.ActualHeight * childcontrol.ActualWidth) pr = pp;
                        else pr = childcontrol;
                    }
                }
                actualwidth = pr.ActualWidth;
                actualheight = pr.ActualHeight;
                width = (int)pr.ActualWidth;
                height = (int)pr.ActualHeight;
            }
            double scalex = 1.0;
            double scaley = 1.0;
            double maxLength = 8000000;
            // Above 8,000,000 pixels the output size is scaled down. For example, 4000 x 3000
            // (12,000,000 pixels) is reduced to the size CalculateScaleSize returns. scalex and
            // scaley are recomputed from the truncated integer sizes, so they can fall just under
            // the requested scale.
            if ((actualwidth * actualheight) > maxLength)
            {
                Size size = Helps.CalculateScaleSize(maxLength, actualwidth, actualheight);
                double scale = size.Width / actualwidth;
                width = (int)(width * scale);
                height = (int)(height * scale);
                scalex = width / (double)actualwidth;
                scaley = height / (double)actualheight;
            }
            int perspilitpixel = ROW_SPLIT_HEIGHT;
            int rowcount = 0;
            int left1 = height % perspilitpixel;
            if (left1 == 0)
                rowcount = height / perspilitpixel;
            else
                rowcount = height / perspilitpixel + 1;

            // The PNG path is built before the try, so it is ready whichever save mode runs.
            string pngpath = LoadUtils.MakeFilePath("image", filename);
            try
            {
                // SaveAndReturnBitmapImage writes the PNG bytes to pngpath and decodes the same
                // bytes into the returned bitmap. OnlyToBitmapImage only decodes them.
                if (savemode == SaveMode.SaveAndReturnBitmapImage)
                {

                    byte[] data = null;
                    using (var stream1 = new MemoryStream())
                    {
                        saveandgetpngstream((int)actualwidth, (int)actualheight, perspilitpixel, rowcount,
                           -left, -top, scalex, scaley, pr, stream1);
                        data = stream1.ToArray();
                    }

                    using (var fileStream = System.IO.File.Open(pngpath, System.IO.FileMode.Create))
                    {
                                fileStream.Write(data, 0, data.Length);
                    }
                    BitmapImage bm = new BitmapImage();
                    using (var stream = new MemoryStream(data))
                    {
                                bm.SetSource(stream);
                    }
                    return bm;
                
                }
                else if (savemode == SaveMode.OnlyToBitmapImage)
                {
                    byte[] data = null;

                    using (var stream1 = new MemoryStream())
                    {
                        saveandgetpngstream((int)actualwidth, (int)actualheight, perspilitpixel, rowcount,
                          -left, -top, scalex, scaley, pr, stream1);
                        data = stream1.ToArray();
                    }

               
                        BitmapImage bm = new BitmapImage();
                        using (var stream = new MemoryStream(data))
                        {
                            bm.SetSource(stream);
                        }
                        return bm;
           
                }
                else
                    throw new Exception("不支持这种模式");
            }
            catch (OutOfMemoryException ee)
            {
                MessageBox.Show("生成图片前内存不足,请保存快照后重启软件再试下或先点击[压缩]按钮，再试下;客服QQ:12345678");
                return null;
            }
            catch (Exception ee)
            {
                MessageBox.Show(string.Format("失败,请保存快照后重启软件再试下，客服QQ:12345678，错误内容{0}", ee.Message));
                return null;
            }
            finally
            {
                // On every outcome, including success, the selected paper is made visible and the
                // loading overlay is hidden.
                viewModel.SelectedPaper.IsVisible = System.Windows.Visibility.Visible;
                Loader.HideLoading();
            }

        }

        /// <summary>
        /// Walks down the visual tree from clickSource to the first element whose exact runtime
        /// type equals itemType; subclasses do not match. Each level follows only one child: the
        /// first, or the second when the first is a Rectangle. A match inside any other sibling is
        /// never found. It returns null on a null source, a leaf, or a Rectangle with no second
        /// child.
        /// </summary>
        private DependencyObject GetClickedItem(DependencyObject clickSource, Type itemType)
        {
            if (clickSource == null)
                return null;
            if (clickSource.GetType() == itemType)
                return clickSource;
            int childCount = VisualTreeHelper.GetChildrenCount(clickSource);
            if (childCount == 0)
                return null;
            if (childCount > 0 && VisualTreeHelper.GetChild(clickSource, 0).GetType() == typeof(System.Windows.Shapes.Rectangle))
            {
                if (childCount > 1)
                    return GetClickedItem(VisualTreeHelper.GetChild(clickSource, 1), itemType);
                return null;
            }
            return GetClickedItem(VisualTreeHelper.GetChild(clickSource, 0), itemType);
        }
    }
}
