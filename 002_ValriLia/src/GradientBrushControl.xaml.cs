/*
 * An editor for the GradientStopValues set as DataContext; the stops field caches that object and
 * the drager holds the selected MyStop. Clicking ClickArea adds a stop and starts a drag; the
 * drager's position sets the stop's offset while dragging, and dragging far enough down deletes
 * the stop. Choosing a preset from GradsList replaces the stops through an undoable action. The
 * presets come from GradInit or from a gradient resource picked in a dialog, which may be
 * downloaded.
 */
using GeneralInterFace;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using ValriLia.Web.Models;

namespace ValriLia
{
    public partial class GradientBrushControl : UserControl
    {
        ObservableCollection<GradientStopValues> GradList = new ObservableCollection<GradientStopValues>();
        /// <summary>
        /// setstops caches this value. The move, preset and direction handlers all use the cached
        /// field, so they need setstops to have found a GradientStopValues first.
        /// </summary>
        GradientStopValues stops;
        public GradientBrushControl()
        {
            InitializeComponent();

            
            GradsList.ItemsSource = GradInit.InitStops();

            // Re-reading on each DataContext change keeps the cached stops and the drager in step
            // with the bound gradient.
            DataContextChanged += new DependencyPropertyChangedEventHandler(GradientBrushControl_DataContextChanged);
        }

        void GradientBrushControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
           setstops();
        }

        private void SliderButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            drager.Content = (sender as SliderButton).DataContext;
            // Capturing the mouse sends later move and release events to the drager while it
            // drags.
            drager.CaptureMouse();
            draging = true;
        }

        private void ColorSliders_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Always adds a blue stop at offset 0.7.
            stops.GradientStops.Add(new MyStop { Color = Colors.Blue, Offset = 0.7 });
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
           setstops();
            
        }


        public void setstops()
        {
            stops = DataContext as GradientStopValues;
            // On a non-gradient DataContext the field becomes null and the method stops here.
            if (stops == null) return;

            // This needs the gradient to have at least one stop. The first stop becomes the
            // selected one.
            drager.Content = stops.GradientStops[0];
            ModeSelected.IsChecked = true;
        }


        private void ClickArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This local copy shadows the field and is read fresh from DataContext on each click.
            GradientStopValues stops = DataContext as GradientStopValues;

            Point p = e.GetPosition(ClickArea);
            // The offset is the click position as a fraction of the width. For example, X=150 on a
            // width of 300 gives 0.5. This relies on ClickArea having an explicit Width.
            double off=p.X/ClickArea.Width; 
            MyStop dragerstop=drager.Content as MyStop;
            // The new stop copies the color of the selected stop, or uses black if none is
            // selected.
            Color d=Colors.Black;
            if (dragerstop != null) {
                d=dragerstop.Color;
            }
            MyStop newstop = new MyStop { Color = d, Offset =off};
            stops.GradientStops.Add(newstop);
            drager.Content = newstop;
            // The drag starts at once, so the new stop follows the mouse until release.
            drager.CaptureMouse();
            draging = true;
        }

        private void drager_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as FrameworkElement).CaptureMouse();
            draging = true;
        }

        private void drager_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!draging) return;
            (sender as FrameworkElement).ReleaseMouseCapture();
            draging = false;

        }

        private void ClickArea_MouseMove(object sender, MouseEventArgs e)
        {
            if (!draging) return;
            Point p = e.GetPosition(dragCanvas);
            MyStop dragernow = (MyStop)drager.Content;
            double off= p.X / dragCanvas.Width;

            // Dragging more than 30 px down removes the stop, but only while more than two remain,
            // so a gradient keeps at least two. The selection then moves to the first stop.
            if (p.Y>30&&stops.GradientStops.Count>2)
            {
              stops.GradientStops.Remove(dragernow);
              drager.ReleaseMouseCapture();
              draging = false;
              drager.Content=stops.GradientStops[0];
              return;
            }
            
            // Positions outside 0..1 are ignored, so the stop stays at its last valid offset.
            if (off > 1 || off < 0) { return; }

            dragernow.Offset = off;
       
        }
        /// <summary>
        /// This flag is shared by the press, move and release handlers. Only the move handler acts
        /// while it is true.
        /// </summary>
        bool draging = false;

        private void ModeSelected_Checked(object sender, RoutedEventArgs e)
        {
            ModeSelected.Content = "预置";
            SelectedMode.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void ModeSelected_Unchecked(object sender, RoutedEventArgs e)
        {
            ModeSelected.Content = "自定义颜色";
            SelectedMode.Visibility = System.Windows.Visibility.Visible;
        }

        private void MoreGradBTN_Click(object sender, RoutedEventArgs e)
        {
                // Dialog_Closed removes this handler, so opening the dialog again does not stack
                // subscriptions.
                ResourceWindows.GradWindow.Closed += new EventHandler(Dialog_Closed);
                ResourceWindows.GradWindow.ShowDialog();
        }
        private void Dialog_Closed(object sender, EventArgs e)
        {
            var diaog = sender as ResourceDialog;
            diaog.Closed -= new EventHandler(Dialog_Closed);
            if (diaog.DialogResult == true)
            {
                var resource = diaog.CurrentSelected.DataContext as GradientResource;
                // A local GradientResource is applied at once. Anything else is treated as a
                // server ResourceData and downloaded.
                if (resource != null)
                {
                    GradsList.ItemsSource = resource.ListMyStops;
                    return;
                }
                else//在服务器上选择
                {
                    var origin = diaog.CurrentSelected.DataContext as ResourceData;

                   // Undo stays off while the download runs. The completion handler turns it back
                   // on for both success and failure.
                   UndoManager.IsUndoEnable = false;
                    ResourceDownloader downer = new ResourceDownloader(origin.ID, ResourceTypeEnum.Grad.ToString());
                    downer.downloadCompleted += new DonloadCompletedEventHandler(downloader_downloadCompleted);
                    // The loading view is shown only if the download is still pending or loading
                    // after Start returns.
                    downer.Start(true);if(downer!=null)
                              if(downer.Status==FileDownLoadStatus.Pending||downer.Status==FileDownLoadStatus.Loading)
                            { 
                                Loader.ShowLoading(new ProgressLoading(downer,true)); 
                            } 
                }

            }

        }

        private void downloader_downloadCompleted(object sender, DownloadCompletedEventArgs e)
        {
            (sender as ResourceDownloader).downloadCompleted -= new DonloadCompletedEventHandler(downloader_downloadCompleted);
            if (sender != null && e.Result != null)
            {
                Loader.HideLoading();

               // The downloaded bytes are unzipped into a GradientResource, and its stop lists
               // become the presets.
               var Resource = ZipOp.UnZip(e.Result, new GradientResource()) as GradientResource;

               GradsList.ItemsSource = Resource.ListMyStops;
               UndoManager.IsUndoEnable = true;
            }
            else
            {
                Loader.ShowInfo(e.ErrorMessage,1);
                UndoManager.IsUndoEnable = true;
            }
        }

        private void GradsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Setting SelectedIndex back to -1 at the end raises this event again. This guard
            // ignores that second call.
            if ((sender as ListBox).SelectedIndex != -1)
            {
                var old = stops.GradientStops;
                var target = stops;
                // The action applies a deep clone of the preset's stops, so later edits do not
                // change the preset. Undo restores the stop collection captured just before.
                // Capturing target ties both actions to this gradient even if the field changes
                // later.
                UndoManager.Add(new UndoableAction(() => target.ResetStops(Helps.DeepClone(((MyStops)e.AddedItems[0]).MyStopList)),
                    () => target.ResetStops(old), true, true));
                drager.Content = stops.GradientStops[0];

                (sender as ListBox).SelectedIndex = -1;
            }

        }

        private void DirctButton_Click(object sender, RoutedEventArgs e)
        {
            stops.ChangeDirect();
        }
    }
}
