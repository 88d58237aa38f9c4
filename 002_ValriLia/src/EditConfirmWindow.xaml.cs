/*
 * A modal dialog that shows only the edit-choice buttons its constructor enables and closes with
 * DialogResult true plus a choice code in moldseleced, or with false on Cancel, which leaves
 * moldseleced unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class EditConfirmWindow : ChildWindow
    {
        /// <summary>
        /// Choice code the caller reads after the dialog closes with true: 0 edit image (also the
        /// default), 1 replace image, 2 edit path, 3 from mobile, 4 AI edit.
        /// </summary>
        public int moldseleced = 0;
        public EditConfirmWindow(bool showeditpath,bool showFromMobile,bool showEditImage,bool showReplaceImage)
        {
            InitializeComponent();
            if (showeditpath)
            {
                EditPathButton.Visibility = Visibility.Visible;
            }
            if (showFromMobile)
            {
                MobileButton.Visibility = Visibility.Visible;
            }
            if (showEditImage)
            {
                EditButton.Visibility = Visibility.Visible;
            }
            if (showReplaceImage)
            {
                OKButton.Visibility = Visibility.Visible;
            }
            // The AI edit option appears whenever any of edit image, replace image or edit path is
            // offered; showFromMobile alone does not enable it.
            if ((showEditImage || showReplaceImage || showeditpath))
            {
                AIEditButton.Visibility = Visibility.Visible;
            }
        }

        
        /// <summary>
        /// moldseleced is set before DialogResult, because setting DialogResult closes the
        /// ChildWindow and the caller then reads the code.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            moldseleced = 1;
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            moldseleced = 0;
            this.DialogResult = true;
        }

        private void AIEditButton_Click(object sender, RoutedEventArgs e)
        {
            moldseleced = 4;
            this.DialogResult = true;
        }

        private void EditPathButton_Click(object sender, RoutedEventArgs e)
        {
            moldseleced = 2;
            this.DialogResult = true;
        }

        private void MobileButton_Click(object sender, RoutedEventArgs e)
        {
            moldseleced = 3;
            this.DialogResult = true;
        }
    }
}
