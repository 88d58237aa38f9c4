#if !WPF
using System.ServiceModel.DomainServices.Client;
using System.Windows.Browser;
using System.Windows.Media.Imaging;
#else
#endif
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.ServiceModel.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using ValriLia.Web.Models;
using System.IO;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.IO.IsolatedStorage;
using ValriLia.Web.Services;
using QuarafenNative.Utility;
namespace ValriLia
{
    public partial class MainPage : UserControl
    {
        private void savebmpimage()
        {
            string guidname = Guid.NewGuid().ToString();
            try
            {
                if (viewModel.Containers.Any(p => (p.HasEffect() && p.GetRectSize() > 4e6) || p.IsFormatFirstBeforeExportImage()))//如果存在特效 #长宽乘积大于4M的特效图片
                {
                    Loader.ShowLoadingImageMask("正在启动大图保存模式，保存过程可能需要1-2分钟");
                    UIHelper.SetTimeout(200, () => { saveverybigfile("大图模式保存", guidname, "bmp", false); });
                    return;
                }
                #region  判断最优分裂
                int width = (int)viewModel.SelectedPaper.Width;
                int height = (int)viewModel.SelectedPaper.Height;
                int rowHeight = ROW_SPLIT_HEIGHT;
                int rowCount = 0;
                int remainder = height % rowHeight; //求余数  
                if (remainder == 0)
                {
                    rowCount = height / rowHeight;
                }
                else
                {
                    rowCount = height / rowHeight + 1;
                }
                #endregion
                DependencyObject itemContainer = PaperLBX.ItemContainerGenerator.ContainerFromItem(viewModel.SelectedPaper);
                DependencyObject item = GetClickedItem(itemContainer, typeof(Canvas));
                FrameworkElement canvas = item as Canvas;
                string ext = ".bmp";
                string tempFileName = LoadUtils.MakeFilePath("mett", guidname + ext);
                using (var saveFileStream = new FileStream(tempFileName, FileMode.CreateNew))
                {
                    savebmp(width, height, rowHeight, rowCount, 1.0, 1.0, canvas, saveFileStream);
                }
                Copytosavedialog(tempFileName, "bmp");
            }
            catch (OutOfMemoryException)
            {
                double width= viewModel.SelectedPaper.Width;
                double height = viewModel.SelectedPaper.Height;
                int widthmm = (int)GlobalConfig.PXTOMM(width);
                int heightmm = (int)GlobalConfig.PXTOMM(height);
                double dpi = GlobalConfig.DPI;
                Loader.ShowLoadingImageMask("正在启动大图保存模式，保存过程可能需要1-2分钟");
                UIHelper.SetTimeout(200, () =>
                {//这里加延时器是因为上面刚刚显示loading皆面，这里就调用非ui线程的大图模式，就会卡死，所以延长loading时间
                    string mess = "生成图片内存不足,\r\n解决办法：\r\n1.保存快照或源文件后重启再试;\r\n2.保存为[PDF]格式;\r\n3.联系客服qq：" + GlobalConfig.ServieQQ + "。";
                    mess += "\r\n\r\n页面设置信息：宽" + width.ToString("0") + "像素，高" + height.ToString("0") + "像素";
                    mess += "\r\n           输出宽" + widthmm.ToString("0") + "毫米，高" + heightmm.ToString("0") + "毫米，分辨率" + dpi;
                    saveverybigfile(mess, guidname, "bmp", false);
                });
            }
            catch (Exception ex)
            {
                handleSaveException(ex);
            }
        }

        private void sd_Closed(object sender, EventArgs e)
        {
            
                SaveDialog savedial = sender as SaveDialog;
                savedial.Closed -= new EventHandler(sd_Closed);
                if (savedial.DialogResult == true)
                {
                    bool iscmyk = (bool)savedial.saveCMYK.IsChecked && !(bool)savedial.png.IsChecked;
                    int quality = (int)savedial.quality.Value;
                    var jpg = savedial.jpg.IsChecked;
                    string ext = (bool)jpg ? ".jpg" : ".png";
                    Loader.ShowLoading("导出中，请稍候...");
                    UIHelper.SetTimeout(500, () =>
                    {
                        saveimage(iscmyk, quality, ext);
                    });
                }
                else
                {
                    Loader.HideLoading();
                    recoverPoint("导出失败！用户取消");
                }
        }

        private void saveimage(bool iscmyk, int quality, string ext)
        {
            try
            {
                string guidname = Guid.NewGuid().ToString();
                if (viewModel.Containers.Any(p => (p.HasEffect() && p.GetRectSize() > 4e6) || p.IsFormatFirstBeforeExportImage()))//如果存在特效
                {
                    Loader.ShowLoadingImageMask("正在启动大图保存模式，保存过程可能需要1-2分钟");
                    UIHelper.SetTimeout(200, () => { saveverybigfile("大图模式保存", guidname, ext.Substring(1, ext.Length - 1), iscmyk); });
                    return;
                }
                #region  判断最优分裂
                int width = (int)viewModel.SelectedPaper.Width;
                int height = (int)viewModel.SelectedPaper.Height;
                int rowHeight = ROW_SPLIT_HEIGHT;
                int rowCount = 0;
                int remainder = height % rowHeight;
                if (remainder == 0)
                {
                    rowCount = height / rowHeight;
                }
                else
                {
                    rowCount = height / rowHeight + 1;
                }
                #endregion
                DependencyObject itemContainer = PaperLBX.ItemContainerGenerator.ContainerFromItem(viewModel.SelectedPaper);
                FrameworkElement canvas = GetClickedItem(itemContainer, typeof(Canvas)) as Canvas;
                string tempFileName = LoadUtils.MakeFilePath("mett", guidname + ext);

                using (var saveFileStream = new FileStream(tempFileName, FileMode.CreateNew))
                {
                    if (ext != ".png")
                    {
                        savejpg(width, height, rowHeight, rowCount, 1.0, 1.0, quality, (int)GlobalConfig.DPI, canvas, saveFileStream);
                    }
                    else
                        savepng(width, height, rowHeight, rowCount, 1.0, 1.0, canvas, saveFileStream);
                }
                this.Visibility = Visibility.Collapsed;
                if (iscmyk && ext != ".png")
                {
                    string middlefilename = Guid.NewGuid().ToString();
                    string middlefilepath = LoadUtils.MakeFilePath("mett", middlefilename + ext);
                    tocmyk(tempFileName, middlefilepath);
                    tempFileName = middlefilepath;
                }
                Copytosavedialog(tempFileName);
                this.Visibility = Visibility.Visible;
            }
            catch (OutOfMemoryException ex)
            {
                double width = viewModel.SelectedPaper.Width;
                double height = viewModel.SelectedPaper.Height;
                int widthmm = (int)GlobalConfig.PXTOMM(width);
                int heightmm = (int)GlobalConfig.PXTOMM(height);
                Loader.ShowLoadingImageMask("正在启动大图保存模式，保存过程可能需要1-2分钟");
                UIHelper.SetTimeout(10000, () =>
                {//这里加延时器是因为上面刚刚显示loading皆面，这里就调用非ui线程的大图模式，就会卡死，所以延长loading时间
                    string guidname = Guid.NewGuid().ToString();
                    saveverybigfile(ex.Message, guidname, ext.Substring(1, ext.Length - 1), iscmyk);
                });
            }
            catch (Exception ex)
            {
                handleSaveException(ex);
                Loader.HideLoading();
                this.Visibility = Visibility.Visible;
            }
        }
        

        /// <summary>Writes one paper, as it stands on screen, into the stream: PNG for "png", JPEG otherwise.</summary>
        private void saveimage(Stream fs, string fileext, Paper paper)
        {
            int width = (int)paper.Width;
            int height = (int)paper.Height;
            int rowCount = height % ROW_SPLIT_HEIGHT == 0 ? height / ROW_SPLIT_HEIGHT : height / ROW_SPLIT_HEIGHT + 1;
            FrameworkElement canvas = GetClickedItem(PaperLBX.ItemContainerGenerator.ContainerFromItem(paper), typeof(Canvas)) as Canvas;
            if (fileext == "png")
                savepng(width, height, ROW_SPLIT_HEIGHT, rowCount, 1.0, 1.0, canvas, fs);
            else
                savejpg(width, height, ROW_SPLIT_HEIGHT, rowCount, 1.0, 1.0, 100, (int)GlobalConfig.DPI, canvas, fs);
        }

        private bool Copytosavedialog(string temppath, string ext = "", string defaultfilename = "")
        {
            defaultfilename = defaultfilename == "" ? string.Format("{0:yyyyMMddHHmmss}", DateTime.Now) : defaultfilename;
            try
            {
                orderno = "";
                #region 图片自动生成名称
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.DefaultFileName = defaultfilename;
                ext = ext == "" ? temppath.Split('.').Last() : ext;
                sfd.Filter = string.Format("{0} files (*.{0})|*.{0}", ext);
                sfd.DefaultExt = string.Format(".{0}", ext);

                #endregion
                if (sfd.ShowDialog().Value)
                {
                    using (var saveFileStream = (System.IO.FileStream)sfd.OpenFile())
                    using (var fileStream = new System.IO.FileStream(temppath, FileMode.Open))
                        fileStream.CopyTo(saveFileStream);
                    RecoverBack("保存成功，正在切换回界面");
                }
                else
                {
                    RecoverBack("用户取消");
                }
            }
            catch (System.IO.IOException ioe)
            {
                MessageBox.Show("保存路径有问题，请保存在别的目录下," + ioe.Message);
                Copytosavedialog(temppath, ext, defaultfilename);
            }
            return true;

        }

        private void RecoverBack(string message)
        {
            if (isPaperlayoutChanged)
            {
                Loader.ShowLoadingImageMask(message);
                Helps.clearMemory(1000);//直接清理对象的原生内存空间
                UIHelper.SetTimeout(3000, () =>
                {
                    viewModel.recoverOldPapers(true);
                    isPaperlayoutChanged = false;
                    try
                    {
                        LoadUtils.Deletefiles("mett");
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }


                });
            }
            else
            {
                viewModel.recoverOldPapers(false);
                Loader.HideLoading();
                UndoManager.IsIniting = false;
                UndoManager.IsUndoEnable = true;
                try
                {
                    LoadUtils.Deletefiles("mett");
                }
                catch (Exception)
                {
                }
                isPaperlayoutChanged = false;
            }

        }

        private void tocmyk(string sourcefilepath, string middlefilepath)
        {
            string convertCommandPath = NativeDllHP.GetCALTEVOPathForCommand("twwconvert86.exe");
            string cmd = convertCommandPath + " -append " + sourcefilepath + " " + (" -profile \"" + NativeDllHP.GetCALTEVOPath("sRGB.icc") + "\" -profile \"" + NativeDllHP.GetCALTEVOPath("JapanColor2001Coated.icc") + "\" -quality 100") + " " + middlefilepath;
            if (convertCommandPath.Contains(" "))
            {
                Helps.ExcuteCommand(string.Format("/c \"{0}\"", cmd));
            }
            else
            {
                Helps.ExcuteCommand(string.Format("/c {0}", cmd));
            }


            for (int j = 100, i = 0; i < j; i++)
            {

                if (System.IO.File.Exists(middlefilepath))
                {

                    if (Helps.FileIsUsed(middlefilepath))
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(512);
                        FileInfo file1 = new FileInfo(middlefilepath);
                        if (file1.Length == 0)
                        {
                            throw new Exception("导出失败！转cmyk错误");
                        }
                        else
                            break;
                    }

                }
                else
                {
                    System.Threading.Thread.Sleep(1000);
                }
                if (i == j - 1)
                {
                    if (MessageBox.Show("生成图片比较慢，是否继续等待？", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        Loader.ShowLoadingImageMask("生成图片比较慢，还需约1-2分钟");
                        j = j + 100;

                    }
                    else
                    {
                        throw new Exception("导出失败！转cmyk时间太长错误");
                    }
                }
            }
        }

        private ContainerBase layertoimage(Paper curentpaper, ContainerBase layer)
        {
            double oldRotateAngle = layer.RotateAngle;
            double oldRotateX = layer.RotateX;
            double oldRotateY = layer.RotateY;
            double oldSkewX = layer.SkewX;
            double oldSkewY = layer.SkewY;
            double oldL = layer.CanvasLeft;
            double oldT = layer.CanvasTop;
            double oldCornerRadius = layer.CornerRadius;
            double oldBorderThickness = layer.BorderThickness;

            layer.RotateX = 0;
            layer.RotateY = 0;

            layer.SkewX = 0;
            layer.SkewY = 0;
            layer.RotateAngle = 0;
            layer.SetMargin(0, 0);
            layer.BorderThickness = 0;
            layer.CornerRadius = 0;
            try
            {
                var tempFileName = Guid.NewGuid() + ".png";

                var bitmap = ChangeFolderContainerToImage(curentpaper, layer);
                if (bitmap == null)
                {
                    layer.RotateAngle = oldRotateAngle;
                    layer.RotateX = oldRotateX;
                    layer.RotateY = oldRotateY;
                    layer.SkewX = oldSkewX;
                    layer.SkewY = oldSkewY;
                    layer.SetMargin(oldL, oldT);
                    layer.BorderThickness = oldBorderThickness;
                    layer.CornerRadius = oldCornerRadius;
                    return null;// 如果保存图不成功，那么不替换原始文件夹容器
                }

                var imageItem = new BaseImage(tempFileName, bitmap, 0, 0, ResourceTypeEnum.Image);
                ImageContainer imageGenerator = new ImageContainer(imageItem, "");
                imageGenerator.RotateAngle = oldRotateAngle;
                imageGenerator.RotateX = oldRotateX;
                imageGenerator.RotateY = oldRotateY;

                imageGenerator.SkewX = oldSkewX;
                imageGenerator.SkewY = oldSkewY;
                imageGenerator.SetMargin(oldL, oldT);
                imageGenerator.Width = layer.Width;
                imageGenerator.Height = layer.Height;
                imageGenerator.BorderThickness = oldBorderThickness;
                imageGenerator.CornerRadius = oldCornerRadius;
                imageGenerator.BorderBrush = layer.BorderBrush;
                imageGenerator.Opacity = layer.Opacity;
                return imageGenerator;
            }
            catch
            {
                layer.RotateAngle = oldRotateAngle;
                layer.RotateX = oldRotateX;
                layer.RotateY = oldRotateY;
                layer.SkewX = oldSkewX;
                layer.SkewY = oldSkewY;
                layer.SetMargin(oldL, oldT);
                layer.BorderThickness = oldBorderThickness;
                layer.CornerRadius = oldCornerRadius;
                return null;// 如果保存图不成功，那么不替换原始文件夹容器
            }
        }

        private WriteableBitmap ChangeFolderContainerToImage(Paper current, ContainerBase marketGenerator)
        {
            int width = 10;
            int height = 10;
            FrameworkElement originalCanvas = null;
            int rowHeight = 0;
            int rowCount = 0;
            double widthdouble = 0;
            double heightdouble = 0;
            DependencyObject itemContainer;
            DependencyObject itemContainer1;
            itemContainer = PaperLBX.ItemContainerGenerator.ContainerFromItem(current);
            itemContainer1 = GetClickedItem(itemContainer, typeof(ItemsControl));

            itemContainer = (itemContainer1 as ItemsControl).ItemContainerGenerator.ContainerFromItem(marketGenerator);
            itemContainer1 = GetClickedItem(itemContainer, typeof(ContainerItem));
            originalCanvas = itemContainer1 as ContainerItem;
            widthdouble = originalCanvas.ActualWidth;
            heightdouble = originalCanvas.ActualHeight;
            width = (int)widthdouble;
            height = (int)heightdouble;

            #region  判断最优分裂
            double widthScale = 1;
            double heightScale = 1;
            if (widthdouble * heightdouble > 8e6)//大于8m画质控制
            {
                var newsize = Helps.CalculateScaleSize(8e6, widthdouble, heightdouble);// 图片的像素不能超过8M
                double fitScale = newsize.Width / widthdouble;
                width = (int)(width * fitScale);
                height = (int)(height * fitScale);
                widthScale = width / widthdouble;
                heightScale = height / heightdouble;
            }
            rowHeight = ROW_SPLIT_HEIGHT;
            rowCount = 0;
            int remainder = height % rowHeight; //求余数  
            if (remainder == 0)
            {
                rowCount = height / rowHeight;
            }
            else
            {
                rowCount = height / rowHeight + 1;
            }
            #endregion
            try
            {
                return saveandgetWriteableBitmap((int)widthdouble, (int)heightdouble, rowHeight, rowCount, widthScale, heightScale, originalCanvas);
            }
            catch (OutOfMemoryException)
            {
                return null;// 如果保存图不成功，那么不替换原始文件夹容器
            }
            catch (Exception)
            {
                return null;// 如果保存图不成功，那么不替换原始文件夹容器
            }

        }

        private void saveverybigfile(string message, string tempFileName, string fileext, bool iscmyk)
        {
            try
            {

                UndoManager.IsUndoEnable = false;
                Point columnrow = new Point();
                bool hasSplit;
                var splitpapers = viewModel.splitSelectedPaper1(ref columnrow, out hasSplit);
                isPaperlayoutChanged = hasSplit;//判断画布是否有分裂
                Paper currpaper = viewModel.Papers[0];
                var firstpaper = splitpapers.First();
                #region 针对大画布文件夹容器出现的问题的解决
                //以下做些行的判断,将文件夹容器转为image容器，这是为了解决文件夹容器在超大分辨率情况下被clip的问题。
                var folderGenerators = currpaper.Containers.Where(container => (container is FolderContainer)).ToList();
                foreach (var layer in folderGenerators)
                {
                    if (layer.IsFormatFirstBeforeExportImage())
                    {
                        UndoManager.IsUndoEnable = false;
                        if (!isPaperlayoutChanged)
                        {
                            viewModel.PaperTemplate.Papers = Helps.DeepClone(viewModel.Papers);
                            isPaperlayoutChanged = true;
                        }

                        var newgenerator = layertoimage(currpaper, layer as FolderContainer);
                        if (newgenerator != null)
                        {
                            currpaper.Containers.Insert(currpaper.Containers.IndexOf(layer), newgenerator);
                            UndoManager.IsUndoEnable = false;
                            currpaper.Containers.Remove(layer);
                            UndoManager.IsUndoEnable = false;
                        }
                    }

                }
                #endregion

                //以下做些行的判断,将特效图层转为image图层
                var effectGenerators = currpaper.Containers.Where(container => container.ShowBrushOnEffect && container.GetRectSize() > 8e6).ToList();
                foreach (var layer in effectGenerators)
                {
                    UndoManager.IsUndoEnable = false;


                    var newgenerator = layertoimage(currpaper, layer);
                    if (newgenerator != null)
                    {
                        currpaper.Containers.Insert(currpaper.Containers.IndexOf(layer), newgenerator);
                        UndoManager.IsUndoEnable = false;
                        currpaper.Containers.Remove(layer);
                        UndoManager.IsUndoEnable = false;
                    }
                }
                foreach (var layer in currpaper.Containers)
                {
                    if (layer.IsVisibleInPaper == Visibility.Visible && layer.HasEffect())
                    {
                        if (layer.NeedExpandSize)
                        {
                            //考虑到投影和发光加特效会扩展，所以这里修改下数值
                            if (layer.ShadowEffect != null)
                            {
                                double size = 1100 + layer.ShadowEffectData.ShadowDepth * 2 + layer.ShadowEffectData.BlurRadius * 2;
                                layer.PaperClip = new Rect(-layer.ShadowEffectData.ShadowDepth - layer.ShadowEffectData.BlurRadius - 38, -layer.ShadowEffectData.ShadowDepth - layer.ShadowEffectData.BlurRadius - 38, size, size);
                            }
                            else
                            {
                                layer.PaperClip = new Rect(-256, -256, 1024 + 512, 1024 + 512);// 大图模式的时候负值不能重叠，形成画面缺失
                            }
                        }
                        else
                            layer.PaperClip = new Rect(-100, -100, 1024 + 200, 1024 + 200);//加入画布和纸张的
                    }
                    else
                        layer.PaperClip = new Rect(-50, -50, 1024 + 100, 1024 + 100);
                }



                currpaper.Width = firstpaper.Width;
                currpaper.Height = firstpaper.Height;
                foreach (var layer in currpaper.Containers)
                {

                    layer.MakeEffectVisible(firstpaper.Width, firstpaper.Height);
                }
                Helps.clearMemory(1000);//直接清理对象的原生内存空间

                UIHelper.SetTimeout(3000, () =>
                {//这里加延时器 3秒自动是为了避免 有些时候明明执行了清空内存 但是大图模式分裂图片的时候还是出错的这种情况 所以，搞一个调用延时机制
                    catchimagesplits(fileext, splitpapers, currpaper, tempFileName, firstpaper, columnrow, iscmyk);
                });
            }
            catch (Exception exx)
            {
                UndoManager.IsUndoEnable = true;
                handleSaveException(exx);
            }


        }

        private void catchimagesplits(string fileext, List<Rect> splitpapers, Paper currpaper, string firstfilename, Rect rc, Point columnrow, bool iscmyk)
        {
            try
            {
                int index = splitpapers.IndexOf(rc);
                string tempFileName = "";
                int c = (int)(index / columnrow.X);
                int d = (int)(index % columnrow.X);
                if (columnrow.X == 1 && columnrow.Y == 1)
                {
                    tempFileName = LoadUtils.MakeFilePath("mett", string.Format(firstfilename + ".{0}", fileext == "png" ? "png" : "jpg"));
                }
                else if (columnrow.X == 1)
                {
                    tempFileName = LoadUtils.MakeFilePath("mett", string.Format(firstfilename + "-{0}.{1}", c, fileext == "png" ? "png" : "jpg"));
                }
                else
                {
                    tempFileName = LoadUtils.MakeFilePath("mett", string.Format(firstfilename + "-{0}-{1}.{2}", c, d, fileext == "png" ? "png" : "jpg"));

                }


                using (var saveFileStream = new System.IO.FileStream(tempFileName, FileMode.CreateNew))
                {
                    saveimage(saveFileStream, fileext, currpaper);
                }
                if (rc != splitpapers.Last())
                {
                    index++;
                    rc = splitpapers[index];
                    currpaper.Width = rc.Width;
                    currpaper.Height = rc.Height;

                    var rcold = splitpapers[index - 1];
                    foreach (var layer in currpaper.Containers)
                    {
                        layer.SetMargin((layer.CanvasLeft - (rc.X - rcold.X)), (layer.CanvasTop - (rc.Y - rcold.Y)));
                        layer.MakeEffectVisible(rc.Width, rc.Height);
                    }

                    Loader.ShowLoadingImageMask(string.Format("生成图片中,预计需要{0}分钟，已完成{1}%", Math.Round((splitpapers.Count * 1.2) / 60, 1), Math.Round(((double)index / (double)splitpapers.Count) * 100, 0)));
                    PaperLBX.UpdateLayout();

                    base.Dispatcher.BeginInvoke(() =>
                    {
                        catchimagesplits(fileext, splitpapers, currpaper, firstfilename, rc, columnrow, iscmyk);
                    });
                }
                else
                {
                    UndoManager.IsUndoEnable = true;
                    Loader.ShowLoadingImageMask("最后一步了，请再稍候1分钟左右");
                    UIHelper.SetTimeout(1000, () =>
                    {
                        var finalwidth = rc.Width + rc.Left;
                        var finalheight = rc.Height + rc.Top;
                        mergesplitimages(fileext, firstfilename, columnrow, iscmyk, fileext == "png" ? "png" : "jpg", new Size(finalwidth, finalheight));
                    });
                }
            }
            catch (Exception exx)
            {
                handleSaveException(exx);
            }
        }

        private void handleSaveException(Exception exx)
        {
            try
            {
                RecoverBack("保存异常，正在返回界面");
                MessageBox.Show("保存失败！您可以快照后重启软件再试一次，客服qq：10000001\r\n" + exx.Message);

            }
            catch (Exception)
            {
                
            }
            
        }
    }
}
