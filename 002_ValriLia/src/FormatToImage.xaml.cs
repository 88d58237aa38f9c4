/*
 * A dialog that keeps a resource as the data context of CurrentSelected. TurnToImage builds a
 * BaseImage from that resource, tagged with the resource type the caller passes in. OK and Cancel
 * only set DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Quarafen.ImageEditor;
using System.Windows.Media.Imaging;
using ValriLia.Web.Models;

namespace ValriLia
{
    public partial class FormatToImage : FloatableWindow
    {
        public FormatToImage(IResource res)
        {
            InitializeComponent();
            // TurnToImage reads the resource back from this DataContext.
            this.CurrentSelected.DataContext = res;
        }

        public BaseImage TurnToImage(ResourceTypeEnum resourt)
        {
           IResource res= this.CurrentSelected.DataContext as IResource;

           WriteableBitmap wb = new WriteableBitmap(cc,null);
           wb.Invalidate();
           // The image gets a fresh GUID-based ".png" name and uses the bitmap's pixel size as its
           // width and height. It copies the user name and local flag from the stored resource.
           return new BaseImage(Guid.NewGuid() + ".png", wb,
              (double)wb.PixelWidth, (double)wb.PixelHeight,resourt) { UserName = res.UserName,IsLocal=res.IsLocal };
        }

        

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
