/*
 * Popup context menu for one container on the canvas, bound to that container as its DataContext.
 * The constructor shows the replace and edit image items only for image-capable containers and
 * wires them to the container's fill. For a GroupContainer it disables the four layer-order items
 * instead. Menu handlers first close the hosting Popup, reached as this control's Grid parent's
 * Popup parent. They then forward the action to MainPage.viewModel or to the MainPage held inside
 * the BusyIndicator root visual. That parent chain is a precondition: outside a Grid inside a
 * Popup the as casts yield null and the close fails.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class Adornermenu :UserControl
    {
       /// <summary>
       /// Set only by SelectedLayerItem_Click, and nothing in this class clears it.
       /// </summary>
       public bool SelectedOther = false;
        public Adornermenu(ContainerBase cb)
        {
            // Required to initialize variables
            InitializeComponent();
            this.DataContext = cb;

            if (cb is ImageContainer)
            {
                this.replaceimage.Visibility = System.Windows.Visibility.Visible;
                this.editimage.Visibility = System.Windows.Visibility.Visible;
                 // Each image handler is declared null first so the lambda can refer to itself and
                 // unsubscribe on its first click. It then closes the popup before changing or
                 // editing the image brush.
                 RoutedEventHandler windowcloseevent1 = null;
                 windowcloseevent1 = (clicksender, clickargs) =>
                 {
                     this.replaceimage.Click -= windowcloseevent1;
                     ((((this.Parent as Grid).Parent) as Popup)).IsOpen = false;
                     (cb as ImageContainer).ForeFill.ChangeImageBrush(false);
                 };
                 this.replaceimage.Click += windowcloseevent1;

                 RoutedEventHandler windowcloseevent2 = null;
                 windowcloseevent2 = (clicksender, clickargs) =>
                 {
                     this.editimage.Click -= windowcloseevent2;
                     ((((this.Parent as Grid).Parent) as Popup)).IsOpen = false;
                     (cb as ImageContainer).ForeFill.EidtImageBrush();
                 };
                 this.editimage.Click += windowcloseevent2;
            }
            else if(cb is PathContainer)
            {
                var pc = cb as PathContainer;
                // For a path, the image items appear only when its fill is an image brush. These
                // handlers go through ImageBrushValue and pass true to ChangeImageBrush where an
                // image container passes false. They neither unsubscribe nor close the popup.
                if (pc.ForeFill.TypeBrush == TypeBrush.ImageBrush)
                {
                    this.replaceimage.Visibility = System.Windows.Visibility.Visible;
                    this.editimage.Visibility = System.Windows.Visibility.Visible;
                    this.replaceimage.Click += (clicksender, clickargs) =>
                    {
                        (cb as PathContainer).ForeFill.ImageBrushValue.ChangeImageBrush(true);
                    };
                    this.editimage.Click += (clicksender, clickargs) =>
                    {
                        (cb as PathContainer).ForeFill.ImageBrushValue.EidtImageBrush();
                    };
                }
            }
            else if(cb is VectorContainer)
            {
                this.replaceimage.Visibility = System.Windows.Visibility.Visible;
                // A vector container gets only the replace item, which calls changeFile.
                this.replaceimage.Click += (clicksender, clickargs) =>
                {
                    (cb as VectorContainer).changeFile();
                };
            }

            else if (cb is GroupContainer)
            {
                // A group cannot be moved up, down, to top or to bottom from this menu.
                this.toup.IsEnabled = this.todown.IsEnabled = this.tobottom.IsEnabled = this.totop.IsEnabled = false;
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

            (((this.Parent as Grid).Parent) as Popup).IsOpen = false;
            
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            (((this.Parent as Grid).Parent) as Popup).IsOpen = false;
            // The container to delete is not passed from here, since DelContainer takes no
            // argument; the popup is closed before it runs.
            MainPage.viewModel.DelContainer();
        }



        /// <summary>
        /// saveResouce and saveResouce1 differ only in the flag passed to MainPage.SaveResource:
        /// false here, true in the second.
        /// </summary>
        private void saveResouce_Click(object sender, RoutedEventArgs e)
        {
           
            (((this.Parent as Grid).Parent) as Popup).IsOpen = false;
            ((Application.Current.RootVisual as BusyIndicator).Content as MainPage).SaveResource(false);
        }

        private void saveResouce1_Click(object sender, RoutedEventArgs e)
        {
           
            (((this.Parent as Grid).Parent) as Popup).IsOpen = false;
            ((Application.Current.RootVisual as BusyIndicator).Content as MainPage).SaveResource(true);
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            (((this.Parent as Grid).Parent) as Popup).IsOpen = false;
            ((Application.Current.RootVisual as BusyIndicator).Content as MainPage).SaveLayerToImage();
        }

        

        private void layerdown_Click(object sender, RoutedEventArgs e)
        {
            (((this.Parent as Grid).Parent) as Popup).IsOpen = false;
            // layerdown passes false and layerup passes true to MoveLayer.
            MainPage.viewModel.MoveLayer(false);
        }

        private void layerup_Click(object sender, RoutedEventArgs e)
        {
            (((this.Parent as Grid).Parent) as Popup).IsOpen = false;
            MainPage.viewModel.MoveLayer(true);
        }

        private void MoveTop_Click(object sender, RoutedEventArgs e)
        {
            (((this.Parent as Grid).Parent) as Popup).IsOpen = false;
            MainPage.viewModel.MoveTop();
        }

        private void MoveBottom_Click(object sender, RoutedEventArgs e)
        {
            (((this.Parent as Grid).Parent) as Popup).IsOpen = false;
            MainPage.viewModel.MoveBottom();
        }

        private void tofolder_Click(object sender, RoutedEventArgs e)
        {
            (((this.Parent as Grid).Parent) as Popup).IsOpen = false;
            MainPage.viewModel.togroup(false);
        }

        private void toshare_Click(object sender, RoutedEventArgs e)
        {
            (((this.Parent as Grid).Parent) as Popup).IsOpen = false;
            ((Application.Current.RootVisual as BusyIndicator).Content as MainPage).toshare();
        }
    

        /// <summary>
        /// Unlike saveResouce_Click, this calls the view model's parameterless SaveResource rather
        /// than MainPage's.
        /// </summary>
        private void saveresource_Click(object sender, RoutedEventArgs e)
        {
            (((this.Parent as Grid).Parent) as Popup).IsOpen = false;
            MainPage.viewModel.SaveResource();
        }

       

        private void copyto_Click(object sender, RoutedEventArgs e)
        {
            (((this.Parent as Grid).Parent) as Popup).IsOpen = false;
            MainPage.viewModel.Copyto();
        }

        /// <summary>
        /// Only the flag is set here, and the popup closes without any view model call.
        /// </summary>
        private void SelectedLayerItem_Click(object sender, RoutedEventArgs e)
        {
            this.SelectedOther = true;
            (((this.Parent as Grid).Parent) as Popup).IsOpen = false;
        }

        private void DelFolder_Click(object sender, RoutedEventArgs e)
        {
            (((this.Parent as Grid).Parent) as Popup).IsOpen = false;
            MainPage.viewModel.delfolder();
        }
    }
}
