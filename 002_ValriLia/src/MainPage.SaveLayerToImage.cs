/*
 * Starts an export of the selected layer to an image. The user must be signed in, a container must
 * be selected, and that container must not be a GroupContainer. Only then does it show a waiting
 * message and pass control to checkreLayerToImageorder.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using FirstLook.ServiceModel.DomainServices.Client;
using ImageTools;
using ValriLia;
using ValriLia.Web;

namespace ValriLia
{
    public partial class MainPage
    {
        #region 导出到图层
        int lastlayeroutindex;
        public void SaveLayerToImage()
        {
            // An unauthenticated user gets a message and the login dialog, and the export stops.
            if (!WebContext.Current.User.IsAuthenticated)
            {
                MessageBox.Show("请先登陆！");
                Login.ShowLogin();
                return;
            }
            if (viewModel.selectedcontainer == null)
            {
                return;
            }
            if (viewModel.selectedcontainer is GroupContainer)
            {
                MessageBox.Show("请先转化为组再导出");
                return;
            }

            Loader.ShowInfo("正在导出中,请稍候...",200);
            checkreLayerToImageorder();


        }
        #endregion
    }
}
