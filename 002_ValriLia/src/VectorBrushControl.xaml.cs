/*
 * A control that resizes the Prisoner box and records its clip and translation values for undo.
 * Checking the box resizes Prisoner using the selected container's size, or the paper's size when
 * no container is selected. A press on Prisoner snapshots four properties, and the matching
 * release commits them as an undoable change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class VectorBrushControl : UserControl
    {
        private UndoablePropertys undops;
        public VectorBrushControl()
        {
            InitializeComponent();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (DataContext == null) return;
            // The selected container is preferred, and the paper is used only when there is none.
            Size originsize;
            if (MainPage.viewModel.SelectedContainer != null)
            {
                originsize = new Size(MainPage.viewModel.SelectedContainer.Width, MainPage.viewModel.SelectedContainer.Height);
            }
            else
            { originsize = new Size(MainPage.viewModel.SelectedPaper.Width, MainPage.viewModel.SelectedPaper.Height); }
            
            // Prisoner takes the size Helps.FitTosize returns for the target size and Prisoner's
            // current size, and then its fixed-size flag is cleared.
            Size fit = Helps.FitTosize(originsize, new Size(Prisoner.Width, Prisoner.Height));
            Prisoner.Width = fit.Width;
            Prisoner.Height=fit.Height;
           Prisoner.IsFixSize = false;

        }

        private void PrisonFloor_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Both Prison elements copy the floor's new size.
            Prison.Width = e.NewSize.Width;
            Prison.Height = e.NewSize.Height;
            Prison1.Width = e.NewSize.Width;
            Prison1.Height = e.NewSize.Height;
        }

        private void Imagebase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The scale is the displayed size over Prison's size. For example, an actual width of
            // 200 over a Prison width of 400 gives 0.5.
            Prisoner.UpdateButtonSize(Imagebase.ActualWidth / Prison.Width, Imagebase.ActualHeight / Prison.Height);
        }

        private void Prisoner_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The snapshot taken on press lets the release handler record the change of these four
            // properties.
            undops = new UndoablePropertys(Prisoner.DataContext, "ClipWidth", "ClipHeight", "TranY", "TranX");
        }

        private void Prisoner_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // undops exists only after a preceding press on Prisoner.
            if (undops != null) undops.PropertysChanged();
        }
    }
}
