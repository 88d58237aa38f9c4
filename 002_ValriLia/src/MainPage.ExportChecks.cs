#if SILVERLIGHT
#define UnEdit
#endif
#define EditAble
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Net.NetworkInformation;
using System.Windows.Controls.Primitives;
using ValriLia.OrderServiceReference;
using GeneralInterFace;
using System.IO;
using System.Windows.Threading;
using System.Security;
using System.Net.Sockets;
using System.Text;
using System.Windows.Resources;
using System.Windows.Media.Imaging;
using System.Windows.Browser;
using ImageTools;
#if !SILVERLIGHT
using Microsoft.Win32;
#endif

namespace ValriLia
{
    public partial class MainPage : UserControl
    {
        private bool PreCheckClip()
        {
            var hrefs = viewModel.SelectedPaper.HRefers.Where(p=>p.Position>0 && p.Position<viewModel.SelectedPaper.Height).Select(g => g.Position).OrderBy(g => g).ToList();
            var verefs = viewModel.SelectedPaper.YRefers.Where(p => p.Position > 0 && p.Position < viewModel.SelectedPaper.Width).Select(g => g.Position).OrderBy(g => g).ToList();

            var links = "";
            var alink = viewModel.Containers.OrderBy(p => p.CanvasZIndex).Where(p => p.NavigatURI.Trim() != "");
            if (alink != null && alink.Count() != 0)
            {
                foreach (var b in alink)
                {
                    links += string.Format("<a href=\"{0}\" target=\"{1}\" style=\"position:absolute; left:{2}px;top:{3}px; border:0px  \"  ><img src=\"Images/Space.gif\"  style=\"width:{4}px;height:{5}px; border:0px \" /></a>", b.NavigatURI, b.IsBlankWindow ? "_blank" : "_self", b.CanvasLeft, b.CanvasTop, b.Width, b.Height);
                }
            }

            if (verefs.Count() == 0 && hrefs.Count() == 0 && links == "")
            {
                MessageBox.Show("没任何参考线和链接，点击刻度尺添加参考线。");
                return false;
            }

            if (viewModel.IsHasWritableBitmap())
            {
                MessageBox.Show("请先保存源文件后再导出");
                return false;
            }
            return beforecheck("导出网页前");
        }

        private void checkorder1()
        {
            var ws = WcfFactory<CheckOrderServiceClient, ICheckOrderService>.CreateServiceClient();
            var resxml = viewModel.getResourcesForExport();
            ws.CheckOrderAsync(resxml, Guid.NewGuid());
            ws.CheckOrderCompleted += ex_CheckOrderCompleted1;
        }
        void ex_CheckOrderCompleted1(object sender, CheckOrderCompletedEventArgs e)
        {
            Loader.HideLoading();
            var ws = sender as CheckOrderServiceClient;
            ws.CheckOrderCompleted -= ex_CheckOrderCompleted1;
            if (viewModel.SelectedContainer is GroupContainer)
            {
                viewModel.SelectedContainer = null;
            }
            if (e.Error != null)
            {
                MessageBox.Show(string.Format("很抱歉,验证失败！\r\n错误信息：\r\n{0} \r\n服务QQ：123456789", e.Error.Message));
            }
            else if (e.Result.Contains("成功"))
            {
                int index = e.Result.IndexOf("单号:");
                if (index != -1)
                {
                    orderno = e.Result.Substring(index + 3);
                }
                else
                {
                    orderno = "";
                }
                Loader.ShowLoadingImageMask("保存网页中，保存后请解压缩");
                var sh = new SaveClipDialog(e.Result);
                sh.Closed += SaveClipDialog_Closed;
                sh.ShowDialog();
            }
            else if (e.Result.Contains("元"))
            {
                var od = new OrderDialog(viewModel.getResourcesForExport(), e.Result, "暂不付费", false);

                EventHandler windowcloseevent = null;
                windowcloseevent = (ss, ee) =>
                {
                    od.Closed -= windowcloseevent;
                    if (od.DialogResult.GetValueOrDefault() && od.DialogResult.HasValue)
                    {
                        var ord = new OrderReturnDialog();

                        EventHandler windowcloseevent1 = null;
                        windowcloseevent1 = (closedsender, closedargs) =>
                        {
                            ord.Closed -= windowcloseevent1;
                            if (ord.DialogResult.GetValueOrDefault() && ord.DialogResult.HasValue)
                            {
                                checkorder1();
                            }
                        };
                        ord.Closed += windowcloseevent1;
                        ord.ShowDialog();
                    }

                };
                od.Closed += windowcloseevent;
                od.ShowDialog();

            }
            else
            {

                var od = new OrderJFDialog(viewModel.getResourcesForExport(), e.Result, "暂不付费");

                EventHandler windowcloseevent = null;
                windowcloseevent = (ss, ee) =>
                {
                    od.Closed -= windowcloseevent;
                    if (od.DialogResult.GetValueOrDefault() && od.DialogResult.HasValue)
                    {
                        var ord = new OrderReturnDialog();

                        EventHandler windowcloseevent1 = null;
                        windowcloseevent1 = (closedsender, closedargs) =>
                        {
                            ord.Closed -= windowcloseevent1;
                            if (ord.DialogResult.GetValueOrDefault() && ord.DialogResult.HasValue)
                            {
                                checkorder1();
                            }
                        };
                        ord.Closed += windowcloseevent1;
                        ord.ShowDialog();
                    }

                };
                od.Closed += windowcloseevent;
                od.ShowDialog();
            }
        }
        /// <summary>
        /// 选择路径保存完成后的事件####################
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SaveClipDialog_Closed(object sender, EventArgs e)
        {
            var sc = sender as SaveClipDialog;
            if (sc.DialogResult.GetValueOrDefault() && sc.DialogResult.HasValue)
            {
                var hrefs = viewModel.SelectedPaper.HRefers.Where(p => p.Position > 0 && p.Position < viewModel.SelectedPaper.Height).Select(g => g.Position).OrderBy(g => g).ToList();
                var verefs = viewModel.SelectedPaper.YRefers.Where(p => p.Position > 0 && p.Position < viewModel.SelectedPaper.Width).Select(g => g.Position).OrderBy(g => g).ToList();

                var links = "";
                var alink = viewModel.Containers.OrderBy(p => p.CanvasZIndex).Where(p => p.NavigatURI.Trim() != "");
                if (alink != null && alink.Count() != 0)
                {
                    foreach (var b in alink)
                    {
                        links += string.Format("<a href=\"{0}\" target=\"{1}\" style=\"position:absolute; left:{2}px;top:{3}px; border:0px  \"  ><img src=\"Images/Space.gif\"  style=\"width:{4}px;height:{5}px; border:0px \" /></a>", b.NavigatURI, b.IsBlankWindow ? "_blank" : "_self", b.CanvasLeft, b.CanvasTop, b.Width, b.Height);
                    }
                }
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.DefaultExt = "zip";
                saveFileDialog.Filter = "网页和图片 (*.zip)|*.zip";
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.DefaultFileName = string.Format("{0:yyyyMMddHHmmss}", DateTime.Now);
                var result = saveFileDialog.ShowDialog();
                if (result.GetValueOrDefault() && result.HasValue)//保存
                {
                    try
                    {
                        using (var st = saveFileDialog.OpenFile())
                        {
                            using (var so = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(st))
                            {
                                DependencyObject item = GetClickedItem(PaperLBX.ItemContainerGenerator.ContainerFromItem(viewModel.SelectedPaper), typeof(Canvas));
                                Canvas cavpapers = item as Canvas;
                                verefs.Insert(0, 0);
                                verefs.Add(viewModel.SelectedPaper.Width);
                                hrefs.Insert(0, 0);
                                hrefs.Add(viewModel.SelectedPaper.Height);
                                var fullname = "";
                                for (int i = 0; i < hrefs.Count - 1; i++)
                                {
                                    fullname += "\n<tr>";
                                    for (int j = 0; j < verefs.Count - 1; j++)
                                    {
                                        Point ptstart = new Point((int)verefs[j], (int)hrefs[i]);
                                        Point ptstop = new Point((int)verefs[j + 1], (int)hrefs[i + 1]);
                                        var wh = new WriteableBitmap((int)(ptstop.X - ptstart.X), (int)(ptstop.Y - ptstart.Y));
                                        wh.Render(cavpapers, new CompositeTransform() { TranslateX = -ptstart.X, TranslateY = -ptstart.Y, CenterX = 0, CenterY = 0 });
                                        wh.Invalidate();
                                        var extendimage = wh.ToImage(1.0);
                                        extendimage.DensityX = 72;
                                        extendimage.DensityY = 72;
                                        var filename = string.Format("Images/{0}_{1}_{2}.jpg", saveFileDialog.SafeFileName.Replace(".zip", ""), i + 1, j + 1);
                                        // Save document
                                        ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(filename);
                                        entry.DateTime = DateTime.Now;
                                        entry.IsUnicodeText = true;
                                        so.PutNextEntry(entry);
                                        extendimage.WriteToStream(so, filename);
                                        //添加链接
                                        wh = null;
                                        extendimage = null;
                                        if (j == 0 && i == 0 && links != "")
                                        {
                                            fullname += string.Format("<td width=\"{0}\"><img src=\"{1}\" />{2}</td>", (int)ptstop.X - ptstart.X, filename, links);
                                        }
                                        else
                                        {
                                            fullname += string.Format("<td width=\"{0}\"><img src=\"{1}\" /></td>", (int)ptstop.X - ptstart.X, filename);
                                        }
                                    }
                                    fullname += "</tr>";
                                }

                                var imgurl = string.Format("<table style=\"position:relative\" border=\"0\" width=\"{0}\" height=\"{1}\" cellpadding=\"0\" cellspacing=\"0\">{2}\n</table>", viewModel.SelectedPaper.Width, viewModel.SelectedPaper.Height, fullname);
                                ICSharpCode.SharpZipLib.Zip.ZipEntry entryx = new ICSharpCode.SharpZipLib.Zip.ZipEntry(saveFileDialog.SafeFileName.Replace(".zip", ".htm"));
                                entryx.DateTime = DateTime.Now;
                                entryx.IsUnicodeText = true;
                                byte[] buffer = Encoding.UTF8.GetBytes(imgurl);
                                so.PutNextEntry(entryx);
                                so.Write(buffer, 0, buffer.Length);
                                //读取gif
                                StreamResourceInfo sri = Application.GetResourceStream(new Uri("/ValriLia;component/Images/space.gif", UriKind.Relative));
                                byte[] fileContents = new byte[sri.Stream.Length];
                                sri.Stream.Read(fileContents, 0, fileContents.Length);
                                ICSharpCode.SharpZipLib.Zip.ZipEntry entry1 = new ICSharpCode.SharpZipLib.Zip.ZipEntry("Images/space.gif");
                                entry1.IsUnicodeText = true;
                                so.PutNextEntry(entry1);
                                so.Write(fileContents, 0, fileContents.Length);
                            }
                        }
                        Loader.HideLoading();
                    }
                    catch (Exception ex)
                    {
                        clearMemory();
                        Loader.HideLoading();
                        throw new Exception("导出失败!" + ex.Message);
                    }
                }
                else
                {
                    recoverPoint("用户取消");
                }
            }
            else
            {
                Loader.HideLoading();
            }
        }

        #region private bool beforecheck()
        private bool beforecheck(string _Title)
        {
            if (viewModel.SelectedContainer is GroupContainer)
            {
                viewModel.SelectedContainer = null;
            }
            if (!WebContext.Current.User.IsAuthenticated)
            {
                MessageBox.Show("请先登陆再导出！");
                Login.ShowLogin();
                return false;
            }
            if (loadgqt.Visibility == Visibility.Visible)
            {
                viewModel.AshxGetImages();
                MessageBox.Show("已为您加载高清图，请稍候再操作一次");
                return false;
            }
            UndoManager.ClearAll();
            Loader.ShowInfo("正在导出中,请稍候...,", 200);
            if (!viewModel.Autoquicksave(_Title))
            {
                UndoManager.IsUndoEnable = true;
                UndoManager.IsIniting = false;
                return false;
            }
            try
            {
                viewModel.SelectedPaper.needCutImage(new Size(viewModel.SelectedPaper.width, viewModel.SelectedPaper.height));
            }
            catch
            {
            }
            return true;
        }
        #endregion

        private void checkorder2(string fileext)
        {
            try
            {
                MoldViewModel.selectedpaperindex = Math.Max(0, viewModel.Papers.IndexOf(viewModel.SelectedPaper));
                if (fileext.ToLower() != "sgh")
                {
                    viewModel.SelectedPaper.UpdateIsVisibleInPaper();
                }
                var ws = WcfFactory<CheckOrderServiceClient, ICheckOrderService>.CreateServiceClient();
                var resxml = viewModel.getResourcesForExport();
                ws.CheckOrderAsync(resxml, Guid.NewGuid());
                if (fileext == "")
                {
                    ws.CheckOrderCompleted += ex_CheckOrderCompleted2;
                }
                else if (fileext.ToLower() == "tif")
                {
                    ws.CheckOrderCompleted += ex_CheckOrderCompletedtif;
                }
                else if (fileext.ToLower() == "gif")
                {
                    ws.CheckOrderCompleted += ex_CheckOrderCompletedgif;
                }
                else if (fileext.ToLower() == "bmp")
                {
                    ws.CheckOrderCompleted += ex_CheckOrderCompletedbmp;
                }
                else if (fileext.ToLower() == "jpgcmyk")
                {
                    ws.CheckOrderCompleted += ex_CheckOrderCompletedjpgcmyk;
                }
                else if (fileext.ToLower() == "png")
                {
                    ws.CheckOrderCompleted += ex_CheckOrderCompletedpng;
                }
                else if (fileext.ToLower() == "sgh")
                {
                    ws.CheckOrderCompleted += ex_CheckOrderCompletedsgh;
                }
            }
            catch (OutOfMemoryException)
            {
                var bxx = string.Format("生成图片前失败,错误原因：内存不足！\r\n解决办法：\r\n1.保存快照或源文件后重启再试;\r\n2.保存为[PDF]格式;\r\n3.联系客服qq：{0}。", GlobalConfig.ServieQQ);
                MessageBox.Show(bxx);
                Loader.HideLoading();
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("失败,请保存快照后重启软件再试下，客服QQ:123456789，错误内容{0}", ex.Message));
                Loader.HideLoading();
            }
        }

        private void ex_CheckOrderCompletedsgh(object sender, CheckOrderCompletedEventArgs e)
        {
            Loader.HideLoading();
            var ws = sender as CheckOrderServiceClient;
            ws.CheckOrderCompleted -= ex_CheckOrderCompletedsgh;
            if (e.Error != null)
            {
                MessageBox.Show(string.Format("很抱歉,验证失败！\r\n错误信息：\r\n{0} \r\n服务QQ：123456789", e.Error.Message));
            }
            else if (e.Result.Contains("成功"))
            {
                int index = e.Result.IndexOf("单号:");
                if (index != -1)
                {
                    orderno = e.Result.Substring(index + 3);
                }
                else
                {
                    orderno = "";
                }
                clearMemory();
                Loader.ShowInfo("初始化中，需要4秒钟，请稍候...", 4);
                toimage();
            }
            else
            {
                MessageBox.Show(e.Result);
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

        void ex_CheckOrderCompletedpng(object sender, CheckOrderCompletedEventArgs e)
        {
            Loader.HideLoading();
            var ws = sender as CheckOrderServiceClient;
            ws.CheckOrderCompleted -= ex_CheckOrderCompletedpng;
            if (e.Error != null)
            {
                MessageBox.Show(string.Format("很抱歉,验证失败！\r\n错误信息：\r\n{0} \r\n服务QQ：123456789", e.Error.Message));
            }
            else if (e.Result.Contains("成功"))
            {
                int index = e.Result.IndexOf("单号:");
                if (index != -1)
                {
                    orderno = e.Result.Substring(index + 3);
                }
                else
                {
                    orderno = "";
                }
                clearMemory();
                Loader.ShowLoadingImageMask("保存中，可能需要几分钟，请勿退出程序，客服qq：123456789");
                UIHelper.SetTimeout(4100, () => saveimage(false, 100, ".png"));
            }
            else
            {
                MessageBox.Show(e.Result);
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
        void ex_CheckOrderCompletedjpgcmyk(object sender, CheckOrderCompletedEventArgs e)
        {

            var ws = sender as CheckOrderServiceClient;
            ws.CheckOrderCompleted -= ex_CheckOrderCompletedjpgcmyk;
            if (e.Error != null)
            {
                Loader.HideLoading();
                MessageBox.Show(string.Format("很抱歉,验证失败！\r\n错误信息：\r\n{0} \r\n服务QQ：123456789", e.Error.Message));
            }
            else if (e.Result.Contains("成功"))
            {
                int index = e.Result.IndexOf("单号:");
                if (index != -1)
                {
                    orderno = e.Result.Substring(index + 3);
                }
                else
                {
                    orderno = "";
                }
                clearMemory();
                UIHelper.SetTimeout(3100, () => saveimage(true, 100, ".jpg"));
            }
            else
            {
                MessageBox.Show(e.Result);
                Loader.HideLoading();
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
        void ex_CheckOrderCompletedbmp(object sender, CheckOrderCompletedEventArgs e)
        {
            var ws = sender as CheckOrderServiceClient;
            ws.CheckOrderCompleted -= ex_CheckOrderCompletedbmp;
            if (e.Error != null)
            {
                Loader.HideLoading();
                MessageBox.Show(string.Format("很抱歉,验证失败！\r\n错误信息：\r\n{0} \r\n服务QQ：123456789", e.Error.Message));
            }
            else if (e.Result.Contains("成功"))
            {
                int index = e.Result.IndexOf("单号:");
                if (index != -1)
                {
                    orderno = e.Result.Substring(index + 3);
                }
                else
                {
                    orderno = "";
                }
                clearMemory();
                UIHelper.SetTimeout(3100, () => savebmpimage());
            }
            else
            {
                MessageBox.Show(e.Result);
                Loader.HideLoading();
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
        void ex_CheckOrderCompletedtif(object sender, CheckOrderCompletedEventArgs e)
        {
            var ws = sender as CheckOrderServiceClient;
            ws.CheckOrderCompleted -= ex_CheckOrderCompletedtif;
            if (e.Error != null)
            {
                Loader.HideLoading();
                MessageBox.Show(string.Format("很抱歉,验证失败！\r\n错误信息：\r\n{0} \r\n服务QQ：123456789", e.Error.Message));
            }
            else if (e.Result.Contains("成功"))
            {
                int index = e.Result.IndexOf("单号:");
                if (index != -1)
                {
                    orderno = e.Result.Substring(index + 3);
                }
                else
                {
                    orderno = "";
                }
                clearMemory();
                UIHelper.SetTimeout(3100, () => saveimage(true, 100, ".tif"));
            }
            else
            {
                Loader.HideLoading();
                MessageBox.Show(e.Result);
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

        void ex_CheckOrderCompleted2(object sender, CheckOrderCompletedEventArgs e)
        {
            var ws = sender as CheckOrderServiceClient;
            ws.CheckOrderCompleted -= ex_CheckOrderCompleted2;
            if (e.Error != null)
            {
                Loader.HideLoading();
                MessageBox.Show(string.Format("很抱歉,验证失败！\r\n错误信息：\r\n{0} \r\n服务QQ：123456789", e.Error.Message));
            }
            else if (e.Result.Contains("成功"))
            {
                int index = e.Result.IndexOf("单号:");
                if (index != -1)
                {
                    orderno = e.Result.Substring(index + 3);
                }
                else
                {
                    orderno = "";
                }
                string ext = "";
                var sd = new SaveDialog(ext);
                sd.Closed += sd_Closed;
                clearMemory();
                UIHelper.SetTimeout(4000, () =>
                {
                    sd.ShowDialog();
                });
            }
            else
            {
                Loader.HideLoading();
                MessageBox.Show(e.Result);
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

        private void savebigimage(string format)
        {
            Loader.ShowLoadingImageMask("正在启动保存模式，保存过程可能需要1-2分钟");
            PaperLBX.UpdateLayout();
            UIHelper.SetTimeout(200, () =>
            {
                double dpi = GlobalConfig.DPI;
                double width = viewModel.SelectedPaper.Width;
                double height = viewModel.SelectedPaper.Height;
                int width1 = (int)GlobalConfig.PXTOMM(width);
                int height1 = (int)GlobalConfig.PXTOMM(height);
                string xx = string.Format("生成图片内存不足,\r\n解决办法：\r\n1.保存快照或源文件后重启再试;\r\n2.保存为[PDF]格式。", GlobalConfig.ServieQQ);
                xx += string.Format("\r\n\r\n页面设置信息：宽{0:0}像素，高{1:0}像素\r\n           输出宽{2:0}毫米，高{3:0}毫米，分辨率{4}", width, height, width1, height1, dpi);
                saveverybigfile(xx, Guid.NewGuid().ToString(), format, true);
            });
        }


    }
}
