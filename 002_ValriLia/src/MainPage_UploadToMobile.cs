/*
 * Publishes the current design in the mobile format through two entry points: savetomobilejson for
 * any logged-in user and savetolocaljson for a fixed set of account names. The first takes an
 * automatic save, then rasterises or dissolves containers the mobile format cannot hold, asking
 * the user through dialogs. It then asks the order service for permission and keeps the returned
 * order number. The second finds the product record and asks a remote API whether it was already
 * uploaded, letting the user pick a mobile mold to replace. Both paths end in checkfinish, which
 * trims the document to the selected paper, frees memory, saves images and hands off to initjson.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GeneralInterFace;
using ValriLia.Web;
using ValriLia.OrderServiceReference;
using System.Net.Sockets;
using ValriLia.Web.Models;
using ImageTools;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Printing;
using ImageTools.IO.Png;
using System.Windows.Resources;
using TextOnAPath;
using System.ServiceModel;
using System.Windows.Browser;
using QuarafenGif;

namespace ValriLia
{
    public partial class MainPage : UserControl
    {
        #region 存成手机端格式

        private void savetomobilejson(object sender, RoutedEventArgs e)
        {


            // A multi-layer group selection must be undone first; returning here leaves undo state
            // and the document untouched.
            if (viewModel.SelectedContainer is GroupContainer)
            {
                MessageBox.Show("请先取消多图层选择");
                return;
            }
            // Selection is cleared before the automatic save so no container is left selected for
            // the steps that follow.
            viewModel.SelectedContainer = null;
            if (!WebContext.Current.User.IsAuthenticated)
            {
                MessageBox.Show("请先登陆！");
                Login.ShowLogin();
                return;
            }

            // Undo is switched off during the upload steps and switched back on when the
            // automatic save fails or rasterising is declined; later paths restore state through the saved history instead.
            UndoManager.IsIniting = true;
            UndoManager.IsUndoEnable = false;

            if (!viewModel.Autoquicksave("上传手机端前"))
            {
                UndoManager.IsUndoEnable = true;
                UndoManager.IsIniting = false;
                return;
            }

            viewModel.SelectedPaper.ClearUsedLessLayer();

            List<ContainerBase> containercantov = new List<ContainerBase>();

            // Only containers that are not collapsed are tested with canupload, so hidden
            // containers are never rasterised in this pass.
            foreach (var item in viewModel.Containers)
            {
                if (item.IsVisible != Visibility.Collapsed)
                {
                    if (!canupload(item))
                    {
                        containercantov.Add(item);
                    }
                }
            }
            // OK rasterises every rejected container through formatcontainer; Cancel selects the
            // first rejected one so the user can find it, then restores undo and stops.
            if (containercantov.Count() > 0)
            {
                if (MessageBox.Show("不支持【置入页】，是否转图片？", "确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    foreach (var item in containercantov)
                    {
                        formatcontainer(item);
                    }
                }
                else
                {
                    viewModel.SelectedContainer = containercantov.First();
                    UndoManager.IsUndoEnable = true;
                    UndoManager.IsIniting = false;
                    return;
                }
            }
            // This second pass checks every container, collapsed ones included, against
            // cansavetojson.
            List<FolderContainer> containercannot = new List<FolderContainer>();

            foreach (var item in viewModel.Containers)
            {
                if (!cansavetojson(item))
                {
                    containercannot.Add(item as FolderContainer);
                }
            }

            // The dialog does not block; the upload continues in mbx_Closed once the user closes
            // it.
            if (containercannot.Count() > 0)
            {
                MessageBoxFriend mb = new MessageBoxFriend(containercannot);
                mb.ShowDialog();
                mb.Closed += mbx_Closed;

                return;

            }


            Loader.ShowLoading("loading");
            checkmobileorder();
        }
        private void mbx_Closed(object sender, EventArgs e)
        {
            MessageBoxFriend w = sender as MessageBoxFriend;
            w.Closed -= mbx_Closed;
            // Cancelling restores the automatic save taken before the upload, undoing any
            // rasterising done earlier.
            if (w.DialogResult == false)
            {
                viewModel.recoverAutoHistoryLast();
                return;
            }
            try
            {

                var containers = w.GetContainers();

                // A container marked 1 is rasterised and one marked 2 is deleted; any other value
                // is left as it is.
                foreach (var item in containers.Where(p => p.isSelected == 1))
                {

                    formatcontainer(item);
                }
                foreach (var item in containers.Where(p => p.isSelected == 2))
                {

                    viewModel.delfoldercontainer(item);
                }
            }
            catch (Exception ex)
            {
                // A failure while converting rolls the document back to the automatic save instead
                // of uploading a half-converted design.
                MessageBox.Show(ex.Message);
                viewModel.recoverAutoHistoryLast();
                return;
            }

            Loader.ShowLoading("将在五秒钟后开始上传");

            // After 3000 ms the user confirms again, because dissolving and rasterising can
            // disturb the layout; declining rolls back.
            UIHelper.SetTimeout(3000, () =>
            {
                if (MessageBox.Show("解散和栅格化可能会导致排版混乱，您是否上传？", "确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    checkmobileorder();
                }
                else
                {
                    viewModel.recoverAutoHistoryLast();

                }
            });

        }


        private void checkmobileorder()
        {
            // IndexOf gives -1 when the selected paper is not in the list, and Math.Max turns that
            // into 0.
            MoldViewModel.selectedpaperindex = Math.Max(0, viewModel.Papers.IndexOf(viewModel.SelectedPaper));

            var orderclient = WcfFactory<ValriLia.OrderServiceReference.CheckOrderServiceClient, ValriLia.OrderServiceReference.ICheckOrderService>.CreateServiceClient();

            string msg = "savemobile";
            // Each request carries a fresh Guid; the completion handler is attached here and runs
            // when the reply arrives.
            orderclient.CheckSaveResourceAsync(msg, Guid.NewGuid());
            orderclient.CheckSaveResourceCompleted += ex_CheckSaveResourceCompleted;
        }

        private void ex_CheckSaveResourceCompleted(object sender, CheckSaveResourceCompletedEventArgs e)
        {
            var orderclient = sender as CheckOrderServiceClient;

            // The handler detaches itself so it runs once for each request.
            orderclient.CheckSaveResourceCompleted -= ex_CheckSaveResourceCompleted;
            if (e.Error != null)
            {
                Loader.HideLoading();
                MessageBox.Show(string.Format("很抱歉,验证失败！\r\n错误信息：\r\n{0} \r\n服务QQ：10000000", e.Error.Message));
                return;
            }
            if (e.Result.Contains("成功"))
            {
                // The order number is whatever follows the three-character marker, so a reply
                // ending in the marker and "123" gives orderno "123"; without the marker it is
                // empty.
                var index = e.Result.IndexOf("单号:");
                if (index != -1)
                {
                    orderno = e.Result.Substring(index + 3);
                }
                else orderno = "";
                clearMemory();
                Loader.ShowLoading("loading");
                UIHelper.SetTimeout(400, () =>
                {
                    // A null product and isadmin false tell checkfinish and initjson that this is
                    // the ordinary user path.
                    checkfinish(null, false);
                }
);
            }
            else
            {
                MessageBox.Show(e.Result);

                Loader.HideLoading();
                // A failure reply that mentions login opens the login dialog, and one that
                // mentions expiry opens payment.
                if (e.Result.Contains("登陆"))
                {
                    Login.ShowLogin();
                }
                else if (e.Result.Contains("过期"))
                {
                    Login.OpenPayment();
                }
                return;
            }
        }
        #endregion
        #region  存成本地mobilejson

        private void savetolocaljson(object sender, RoutedEventArgs e)
        {
            if (viewModel.SelectedContainer is GroupContainer)
            {
                MessageBox.Show("请先取消多图层选择");
                return;
            }
            if (!WebContext.Current.User.IsAuthenticated)
            {
                MessageBox.Show("请先登陆！");
                Login.ShowLogin();
                return;
            }
            // Accounts outside this fixed set are turned away silently, with no message.
            if (WebContext.Current.User.Name != "adminuser1" && WebContext.Current.User.Name != "adminuser2" && WebContext.Current.User.Name != "adminuser3" && WebContext.Current.User.Name != "adminuser4")
            {
                return;
            }
            viewModel.SelectedContainer = null;
            // The automatic save is the restore point used by recoverAutoHistoryLast when
            // publishing ends, fails or is cancelled.
            if (!viewModel.Autoquicksave("上传手机端前"))
                return;

            // If either mobile class list is missing, getMobileClass is called first; otherwise
            // product setup starts at once.
            if (SaleGuardToMobile.mobilebclasses == null || SaleGuardToMobile.mobileclasses == null)
            {
                getMobileClass();
            }
            else initproduct();


        }
        void initproduct()
        {
            ValriLia.Web.Models.Product product = viewModel.GetProductForJson();

            if (product != null)
            {
                checkproductisuploaded(product);
                return;

            }
            // With no product in memory, the product is queried by the file's ID and handled in
            // ProductLoadedIDCallback.
            ResourceWindows.MoldWindow.context.Load(ResourceWindows.MoldWindow.context.GetProductByFileIDQuery(viewModel.GetFileID()), ProductLoadedIDCallback, null);


        }

        private void checkproductisuploaded(ValriLia.Web.Models.Product p)
        {
            if (p != null)
            {
                // The request body is a single form field, the product ID, as in "PCID=42".
                string data = string.Format("PCID={0}", p.ID);
                ApiDownloader api = new ApiDownloader("https://api.mobile-service.example/oss/getProductByPCID", data, "检查模板是否传过了", true);
                api.downloadCompleted += (ss, ee) =>
                {
                    Loader.HideLoading();
                    if (ee.Error == null)
                    {
                        // A reply reporting success lists the mobile molds already made from this
                        // product, so the user may replace one; any other reply creates a new
                        // MobileProduct.
                        if (ee.Result.Contains("返回成功"))
                        {
                            unloadedproductsdata pro = null;
                            pro = pro.GetOjectFromJson<unloadedproductsdata>(ee.Result);

                            var we = new replaceMobileMold(pro.data);  //更换模板窗口
                            we.Closed += (closedsender, closedargs) =>
                            {
                                var replace = closedsender as replaceMobileMold;

                                // Closing the window without OK does nothing more, and the loader
                                // is already hidden.
                                if (replace.DialogResult == true)
                                {
                                    // With no mold chosen, a new MobileProduct is built from the
                                    // PC product instead of replacing one.
                                    if (replace.selectedMobileMold == null)
                                    {
                                        MobileProduct mob = new MobileProduct(p);
                                        Loader.ShowInfo("生成模板中，请稍候...");

                                        checkfinish(mob, true);
                                    }
                                    else
                                    {
                                        Loader.ShowInfo("生成模板中，请稍候...");

                                        checkfinish(replace.selectedMobileMold, true);
                                    }
                                }
                            };
                            we.ShowDialog();

                        }
                        else
                        {
                            MobileProduct mobileproduct = new MobileProduct(p);
                            checkfinish(mobileproduct, true);
                        }
                    }
                    else
                    {
                        MessageBox.Show(ee.Error.Message);
                    }
                };
                Loader.ShowLoading(new ProgressLoading(api, true));
                api.Start(false);
            }
            else
            {
                MessageBox.Show("无法上传非pc客户端模板到手机端");
                return;
            }
        }

        /// <summary>
        /// 读取成功准备开始生成才调用
        /// </summary>
        private void checkfinish(MobileProduct mobileproduct, bool isadmin)
        {
            // Pages larger than 3500 by 9999 are scaled by the ratio of fitted to current size; if
            // a 7000 by 4000 page fits to 3500 by 2000, both factors are 0.5.
            if (viewModel.SelectedPaper.Width > 3500 || viewModel.SelectedPaper.Height > 9999)
            {
                var size = Helps.FitTosize(new Size(viewModel.SelectedPaper.Width, viewModel.SelectedPaper.Height), new Size(3500, 9999));
                viewModel.ResizePaper(viewModel.SelectedPaper, 0, 0, size.Width / viewModel.SelectedPaper.Width, size.Height / viewModel.SelectedPaper.Height);
            }

            var index = viewModel.Papers.IndexOf(viewModel.SelectedPaper);
            var paper = viewModel.SelectedPaper;

            // While i is 0, every paper before the selected one is removed at index 0; once the
            // selected paper reaches index 0, i becomes 1 and each later paper is removed at index
            // 1. When indexing runs past the end, the catch ends the loop, leaving only the
            // selected paper.
            var i = 0;
            for (int k = 0; k < 100; k++)
            {

                try
                {
                    Paper p = viewModel.Papers[i];
                    if (p == paper)
                        i = 1;
                    else
                    {
                        viewModel.Papers.Remove(p);
                    }

                }
                catch (Exception)
                {
                    break;
                }


            }
            // History is cleared because removed papers and resources can no longer be undone;
            // IsIniting stays on for the rest of the process.
            UndoManager.ClearAll();
            UndoManager.IsIniting = true;
            viewModel.clearUnUsedResource();
            ResourceWindows.SetToNull();
            // The first tick, after 1000 ms, only runs GC.Collect and raises the interval to 2000
            // ms. The second tick, two seconds later, collects again, stops the timer and starts
            // image cutting, so cutting begins about three seconds in.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += (ticksender, tickargs) =>
            {
                GC.Collect();

                if (timer.Interval == TimeSpan.FromMilliseconds(2000))
                {
                    timer.Stop();
                    viewModel.CutAllImage(false);
                      UIHelper.SetTimeout(500, () =>
                 {
                     Mold mold= null;
                     MoldResources resources= null;
                     // AutoquicksavewithoutTBF saves images locally; on failure the loader is
                     // hidden and initjson is never reached.
                     if (!viewModel.AutoquicksavewithoutTBF(out mold, out resources))
                     {
                         MessageBox.Show("保存图片到本地失败");
                         Loader.HideLoading();
                         return;
                     }

                     // The view model is cleared only after a successful save, just before
                     // initjson builds the mobile JSON.
                     viewModel.clear();
                     initjson(mobileproduct, isadmin);
                 });
                }
                timer.Interval += TimeSpan.FromMilliseconds(1000);
            };
            timer.Interval = TimeSpan.FromMilliseconds(1000);
            timer.Start();
        }
        #endregion
    }
}
