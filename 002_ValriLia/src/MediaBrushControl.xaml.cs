/*
 * Editing control for a media brush that hosts a resizable element, Prisoner, inside frame layers.
 * The frame layers follow the floor's size. The control records undo data for each
 * press-and-release gesture and hands dropped files to the shared view model. Checking the
 * fix-size box fits Prisoner to the selected container, or to the selected paper when there is
 * none, through the static MainPage.viewModel. IsFormat is mirrored into ChangeButton's command
 * parameter, while IsMask has no change callback.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO;
using ImageTools;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ValriLia {
    public partial class MediaBrushControl : UserControl {
        public MediaBrushControl() {
            InitializeComponent();
        }

        public bool IsMask {
            get { return (bool)GetValue(IsMaskProperty); }
            set { SetValue(IsMaskProperty, value); }
        }
        public static readonly DependencyProperty IsMaskProperty =
            DependencyProperty.Register("IsMask", typeof(bool), typeof(MediaBrushControl), new PropertyMetadata(false));

        public bool IsFormat {
            get { return (bool)GetValue(IsFormatProperty); }
            set { SetValue(IsFormatProperty, value); }
        }
        public static readonly DependencyProperty IsFormatProperty =
            DependencyProperty.Register("IsFormat", typeof(bool), typeof(MediaBrushControl), new PropertyMetadata(false, IsFormatChanged));

        /// <summary>
        /// Copies the new flag into the button's CommandParameter so its command can tell whether
        /// format mode is on.
        /// </summary>
        private static void IsFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            MediaBrushControl mbc = d as MediaBrushControl;
            if ((bool)e.NewValue)
                mbc.ChangeButton.CommandParameter = true;
            else
                mbc.ChangeButton.CommandParameter = false;
        }


        private void CheckBox_Checked(object sender, RoutedEventArgs e) {
            // Without a DataContext there is no brush value to fit against, so nothing changes.
            if (this.DataContext == null)
                return;
            Size size;
            // A selected container takes precedence over the selected paper.
            if (MainPage.viewModel.SelectedContainer != null)
                size = MainPage.viewModel.SelectedContainer.FitSize(new Size(Prisoner.Width, Prisoner.Height), this.DataContext as MediaBrushValue);
            else
                size = MainPage.viewModel.SelectedPaper.FitSize(new Size(Prisoner.Width, Prisoner.Height), this.DataContext as MediaBrushValue);
            Prisoner.Width = size.Width;
            Prisoner.Height = size.Height;
            // The fitted size is applied first and then locked.
            Prisoner.IsFixSize = true;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e) {
            Prisoner.IsFixSize = false;
        }

        private void PrisonFloor_SizeChanged(object sender, SizeChangedEventArgs e) {
            // Both overlay layers always take the floor's new size.
            Prison.Width = e.NewSize.Width;
            Prison.Height = e.NewSize.Height;
            Prison1.Width = e.NewSize.Width;
            Prison1.Height = e.NewSize.Height;
        }

        private void Imagebase_SizeChanged(object sender, SizeChangedEventArgs e) {
            // Passes the image-to-frame ratio, so an image 400 wide in a frame 200 wide gives 2.
            Prisoner.UpdateButtonSize(Imagebase.Width / Prison.Width, Imagebase.Height / Prison.Height);
        }

        /// <summary>
        /// Holds Prisoner's width, height and translation at the moment of the press, and is
        /// committed on release.
        /// </summary>
        UndoablePropertys undops;

        private void Prisoner_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Created on each press, so it stays tied to the current DataContext.
            undops = new UndoablePropertys(Prisoner.DataContext, "Width", "Height", "TranY", "TranX");
        }

        private void Prisoner_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // A release with no earlier press has no snapshot to commit.
            if (undops != null)
                undops.PropertysChanged();
        }

        private void PrisonFloor_Drop(object sender, DragEventArgs e) {
            if (e.Data != null) {
                // The as-cast gives null when the payload is not a FileInfo array, and that null
                // is passed on unchanged.
                var list = e.Data.GetData(DataFormats.FileDrop) as FileInfo[];
                MainPage.viewModel.ChangeToObject(list);
            }
        }
    }
}
