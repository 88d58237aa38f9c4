/*
 * User control that lets the user pick an image resource for the Customer in its DataContext,
 * either as 商标 or as 二维码. Each button opens a LoadResourceWindow with Show, and the work happens
 * in its Closed handler. On an accepted dialog the chosen resource is matched by ID to an image
 * MoldViewModel already knows, or registered with AddToLayouterImages, and its ID is written to
 * the customer. Any other resource type shows a message instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class SetCustomerControl : UserControl
    {
        public SetCustomerControl()
        {
            InitializeComponent();
        }


        private void Loadsb_Click(object sender, RoutedEventArgs e)
        {
            LoadResourceWindow inputdialog = new LoadResourceWindow(true);
            // Declared as null first so the lambda below can refer to itself and unsubscribe when
            // the window closes, leaving no handler attached to the closed window.
            EventHandler windowcloseevent = null;

            windowcloseevent = (ss, ee) =>
            {
                LoadResourceWindow window = ss as LoadResourceWindow;
                window.Closed -= windowcloseevent;

                // DialogResult is a nullable bool; closing without accepting leaves it null or
                // false and skips everything.
                if (window.DialogResult != null && (bool)window.DialogResult)
                {
                    IResource obj = window.ResultFile;
                    // The comparison is on the exact runtime type, so a subclass of BaseImageInit
                    // or BaseImage falls through to the message branch.
                    if (obj.GetType() == typeof(BaseImageInit))
                    {
                        //打开文件
                        BaseImage image = null;
                        image = MoldViewModel.GetImage(obj.ID, true);
                        // A null lookup means no image with this ID is registered yet, so a new
                        // BaseImage is built from the init data and added before its ID is stored.
                        if (image == null)
                        {
                            image = new BaseImage(obj as BaseImageInit);
                            MoldViewModel.AddToLayouterImages(image);
                        }
                        (DataContext as Customer).商标 = obj.ID;
                        return;
                    }
                    else if (obj.GetType() == typeof(BaseImage))
                    {
                        // Here the chosen resource already is a BaseImage, so it is registered as
                        // it stands rather than rebuilt.
                        BaseImage image = null;
                        image = MoldViewModel.GetImage((obj as BaseImage).ID, true);
                        if (image == null)
                        {
                            image = obj as BaseImage;
                            MoldViewModel.AddToLayouterImages(image);
                        }
                        (DataContext as Customer).商标 = obj.ID;
                        return;
                    }
                    else
                    {
                        MessageBox.Show("只能选择图片！");
                    }
                }
            };

            inputdialog.Closed += windowcloseevent;
            inputdialog.Show();

        }


        private void Loadewm_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as Loadsb_Click, but the ID goes to 二维码.
            LoadResourceWindow inputdialog = new LoadResourceWindow(true);
            EventHandler windowcloseevent = null;

            windowcloseevent = (ss, ee) =>
            {
                LoadResourceWindow window = ss as LoadResourceWindow;
                window.Closed -= windowcloseevent;

                if (window.DialogResult != null && (bool)window.DialogResult)
                {
                    IResource obj = window.ResultFile;
                    BaseImage image = null;
                    if (obj.GetType() == typeof(BaseImageInit))
                    {
                        //打开文件
                        image = MoldViewModel.GetImage(obj.ID, true);
                        if (image == null)
                        {
                            image = new BaseImage(obj as BaseImageInit);
                            MoldViewModel.AddToLayouterImages(image);
                        }
                        (DataContext as Customer).二维码 = obj.ID;
                        return;
                    }
                    else if (obj.GetType() == typeof(BaseImage))
                    {
                        image = MoldViewModel.GetImage((obj as BaseImage).ID, true);
                        if (image == null)
                        {
                            image = obj as BaseImage;
                            MoldViewModel.AddToLayouterImages(image);
                        }
                        image = obj as BaseImage;
                        (DataContext as Customer).二维码 = obj.ID;
                        return;
                    }
                    else
                    {
                        MessageBox.Show("只能选择图片！");
                    }
                }
            };

            inputdialog.Closed += windowcloseevent;
            inputdialog.Show();

        }
    }
}
