/*
 * Hosts the external image editor inside this control, lets the user edit a bitmap or an image
 * path, and hands the result back to the main page through App.ChangeMainPage. Both working
 * constructors build the editor and give it a new login status view, which is also stored in the
 * editor's static Login. They insert the editor at index 0 of LayoutRoot so the children declared
 * in XAML stay above it. Saving writes the result to the store under targetimagename plus an
 * extension and changes the page with true. Cancelling disposes the editor and changes the page
 * with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Resources;
using Quarafen.ImageEditor;
using System.Windows.Resources;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;

using System.ServiceModel;
using System.ServiceModel.DomainServices;
using System.ServiceModel.DomainServices.Client;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using ValriLia.OrderServiceReference;
namespace ValriLia
{
    /// <summary>
    /// 图片编辑器的用户控件
    /// </summary>
    public partial class ImageEditerUserControl : UserControl
    {
        string sourceimagename;
        string targetimagename ;
        ImageType it;
        Quarafen.ImageEditor.ImageEditor imageditor;
        public ImageEditerUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds no UI, because InitializeComponent isn't called and the editor created here isn't
        /// kept.
        /// </summary>
        public ImageEditerUserControl(bool clear)
        {
            new Quarafen.ImageEditor.ImageEditor();
        }

        public ImageEditerUserControl(string targetimagename, BitmapSource bs,int actionindex)
            : this()
        {
            imageditor = new Quarafen.ImageEditor.ImageEditor(bs, Config.resourcePath + "\\mett\\",actionindex);

            ValriLia.LoginUI.LoginStatus ls = new ValriLia.LoginUI.LoginStatus();
            imageditor.loginstatus.Child = ls;
            Quarafen.ImageEditor.ImageEditor.Login = ls;

            LayoutRoot.Children.Insert(0, imageditor);

            this.targetimagename = targetimagename;
            this.it = it;
        }
        public ImageEditerUserControl(string targetimagename, string sourceimagePath,int actionindex)
            : this()
        {
            imageditor = new Quarafen.ImageEditor.ImageEditor(sourceimagePath, Config.resourcePath + "\\mett\\",actionindex);

            ValriLia.LoginUI.LoginStatus ls = new ValriLia.LoginUI.LoginStatus();
            imageditor.loginstatus.Child = ls;
            Quarafen.ImageEditor.ImageEditor.Login = ls;

            LayoutRoot.Children.Insert(0, imageditor);


            this.targetimagename = targetimagename;
            this.it = it;
        }

        /// <summary>
        /// 返回处理后的图片
        /// </summary>
        /// <returns></returns>
        public BitmapSource GetResultImage()
        {
            // Works only while the editor exists, since Cancel_Click and a successful save set the
            // field to null.
            return imageditor.GetResultImage();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Release order is: dispose the editor, remove it from the visual tree, drop the
            // field, then leave with no image.
            imageditor.Dispose();
            LayoutRoot.Children.Clear();
            imageditor = null;
            App.ChangeMainPage(false, "",null);
        }

        private void saveandreturn(string orderno)
        {

            // The result is read here; the editor is released only once the image has been
            // handled, so a failed save can be tried again.
            imageditor.unloadCatch();

            BitmapSource bs = imageditor.GetResultImage();
            // A null result means there is nothing to save. The editor is disposed and the page
            // changes as for a cancel, without clearing LayoutRoot.
            if (bs == null)
            {
                imageditor.Dispose();
                App.ChangeMainPage(false,"", null);
                return;
            }
            // This is an exact type test, so only a WriteableBitmap takes this branch.
            if (bs.GetType() == typeof(WriteableBitmap))
            {
                // Transparency picks the format: for example, "abc" with no transparent pixels is
                // saved as "abc.jpg", otherwise as "abc.png".
                if (!(bs as WriteableBitmap).hastranspixel())
                    targetimagename += ".jpg";
                else
                    targetimagename += ".png";
                if (LoadUtils.SaveImage2(bs as WriteableBitmap,
                    targetimagename, "image"))
                {
                    imageditor.Dispose();
                    LayoutRoot.Children.Clear();
                    imageditor = null;
                    App.ChangeMainPage(true, targetimagename, bs);
                }
                else
                {
                    MessageBox.Show("保存图片失败");
                }
            }
            else
            {
                // Other bitmap sources reuse a file already in the store, checking the .png name
                // before the .jpg name. Only when neither exists is a new .png written.
                if (LoadUtils.IsInStore(targetimagename + ".png", "image"))
                {
                    imageditor.Dispose();
                    targetimagename += ".png";
                    App.ChangeMainPage(true, targetimagename, bs);
                    return;
                }
                if (LoadUtils.IsInStore(targetimagename + ".jpg", "image"))
                {
                    imageditor.Dispose();
                    targetimagename += ".jpg";
                    App.ChangeMainPage(true, targetimagename, bs);
                    return;
                }

                targetimagename += ".png";
                try
                {
                    LoadUtils.WriteBitmapSourceToStore(bs, targetimagename, "image");
                    imageditor.Dispose();
                    LayoutRoot.Children.Clear();
                    imageditor = null;
                    App.ChangeMainPage(true, targetimagename, bs);
                }
                catch (Exception exp)
                {
                    // Write errors are shown with their message, and the editor stays open.
                    MessageBox.Show("保存图片失败" + exp.Message);
                }
            }
        }
    }
}
