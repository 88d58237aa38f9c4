/*
 * Handles the editor's screenshot-to-text capture, the ruler guide lines, zoom presets, tool panel
 * layout, file drag-and-drop onto the page and the save/export menu. A screenshot begins with
 * StartScreenshotForText, which raises isScreenshotting and shows the mask. The mouse handlers
 * then draw a selection rectangle and crop that region of the paper into JPEG bytes for the view
 * model. Guide lines share the rl field between the ruler, thumb and RefSetWindow handlers, so
 * only one line is edited at a time and rl is cleared when its dialog closes. Drops and saves
 * route by file extension or button Tag into view model operations, usually behind a DropConfirm
 * dialog or a pre-check.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Browser;
using System.Collections.Generic;

using System.Windows.Controls.Primitives;
using System.ComponentModel.DataAnnotations;
using System.ServiceModel.DomainServices.Client.ApplicationServices;



using System.ServiceModel.DomainServices.Client;


using System.Windows.Threading;

using System.Runtime.InteropServices.Automation;
using Microsoft.CSharp.RuntimeBinder;
using ImageTools;
using Quarafen.ImageEditor;
using ImageTools.IO;

namespace ValriLia
{
    public partial class MainPage : UserControl
    {
        private void serviceButton_Click(object sender, RoutedEventArgs e)
        {
            // AutomationFactory only creates COM objects where Silverlight COM automation is
            // available (out-of-browser with elevated trust); Shell.Application's ShellExecute
            // then opens the address in the system's default handler.
            dynamic shell = AutomationFactory.CreateObject("Shell.Application");
            shell.ShellExecute("http://www.vendor.example/service");
        }
        private void refreshReopenButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes true to the view model's reopen request; what the flag controls is decided
            // there.
            viewModel.RequestReopenForMemory(true);
        }
        private void ScreenshotChangeTextButton_Click(object sender, RoutedEventArgs e)
        {
            // Guards against clicks before a view model exists; the message tells the user there
            // is no page to capture.
            if (viewModel == null)
            {
                MessageBox.Show("当前没有可截图的页面");
                return;
            }

            viewModel.ScreenshotChangeText();
        }

        /// <summary>
        /// Static entry point so code without a MainPage reference can start a capture; it does
        /// nothing when no Current instance exists.
        /// </summary>
        public static void BeginScreenshotForText()
        {
            if (Current != null)
            {
                Current.StartScreenshotForText();
            }
        }

        void StartScreenshotForText()
        {
            // A capture needs a selected paper, because the mouse-up handler reads its Width and
            // Height for bounds checking.
            if (viewModel == null || viewModel.SelectedPaper == null)
            {
                MessageBox.Show("当前没有可截图的页面");
                return;
            }

            isScreenshotting = true;
            // The selection rectangle stays hidden until the first mouse-down, so the mask appears
            // without a stale rectangle from an earlier capture.
            screenshotSelectRect.Visibility = Visibility.Collapsed;
            screenshotMask.Visibility = Visibility.Visible;
        }

        private void screenshotCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!isScreenshotting)
            {
                return;
            }

            // The start point is recorded in two coordinate spaces: mask coordinates place the
            // visible rectangle, paper coordinates give the crop region, which can differ when the
            // paper is scaled or offset.
            screenshotStartMask = e.GetPosition(screenshotCanvas);
            screenshotStartPaper = e.GetPosition(paper);
            Canvas.SetLeft(screenshotSelectRect, screenshotStartMask.X);
            Canvas.SetTop(screenshotSelectRect, screenshotStartMask.Y);
            screenshotSelectRect.Width = 0;
            screenshotSelectRect.Height = 0;
            screenshotSelectRect.Visibility = Visibility.Visible;
            // Capturing the mouse makes the button-up event reach this canvas even if the pointer
            // leaves it, so the capture always ends.
            screenshotCanvas.CaptureMouse();
            e.Handled = true;
        }

        private void screenshotCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves before a mouse-down are ignored because the rectangle is still collapsed.
            if (!isScreenshotting || screenshotSelectRect.Visibility != Visibility.Visible)
            {
                return;
            }

            Point currentMask = e.GetPosition(screenshotCanvas);
            // Normalises the drag so it works in any direction: start (50,40) and current (20,70)
            // give left 20, top 40, width 30, height 30.
            double left = Math.Min(screenshotStartMask.X, currentMask.X);
            double top = Math.Min(screenshotStartMask.Y, currentMask.Y);
            double width = Math.Abs(currentMask.X - screenshotStartMask.X);
            double height = Math.Abs(currentMask.Y - screenshotStartMask.Y);
            Canvas.SetLeft(screenshotSelectRect, left);
            Canvas.SetTop(screenshotSelectRect, top);
            screenshotSelectRect.Width = width;
            screenshotSelectRect.Height = height;
        }

        private void screenshotCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!isScreenshotting)
            {
                return;
            }

            // Capture mode and the overlays are reset before any validation, so every early return
            // below still leaves the page usable.
            screenshotCanvas.ReleaseMouseCapture();
            screenshotSelectRect.Visibility = Visibility.Collapsed;
            screenshotMask.Visibility = Visibility.Collapsed;
            isScreenshotting = false;
            var endPaper = e.GetPosition(paper);
            double paperWidth = viewModel.SelectedPaper.Width;
            double paperHeight = viewModel.SelectedPaper.Height;

            // Both corners must fall within 0..Width and 0..Height of the paper in paper
            // coordinates; otherwise the user is told the area leaves the page and must reselect.
            if (screenshotStartPaper.X < 0 || screenshotStartPaper.Y < 0 ||
                screenshotStartPaper.X > paperWidth || screenshotStartPaper.Y > paperHeight ||
                endPaper.X < 0 || endPaper.Y < 0 || endPaper.X > paperWidth || endPaper.Y > paperHeight)
            {
                MessageBox.Show("截图区域超出页面范围，请重新框选");
                return;
            }

            // Example: start (10,20) and end (5,50) give left 5, top 20, width 5, height 30.
            double left = Math.Min(screenshotStartPaper.X, endPaper.X);
            double top = Math.Min(screenshotStartPaper.Y, endPaper.Y);
            double width = Math.Abs(endPaper.X - screenshotStartPaper.X);
            double height = Math.Abs(endPaper.Y - screenshotStartPaper.Y);

            // Rejects a plain click or a near-zero drag, which would produce a bitmap under one
            // pixel wide or high.
            if (width < 1 || height < 1)
            {
                MessageBox.Show("截图区域太小");
                return;
            }

            Rect rect = new Rect(left, top, width, height);
            // The rectangle stays in paper coordinates and is handed to the view model together
            // with the JPEG bytes.
            byte[] bytes = RenderScreenshotToJpg(rect);

            if (bytes == null || bytes.Length == 0)
            {
                MessageBox.Show("截图失败");
                return;
            }

            viewModel.ChangeTextForScreenshot(rect, bytes);
        }

        private byte[] RenderScreenshotToJpg(Rect rect)
        {
            FrameworkElement target = paper;
            // The int casts truncate the size, so a 10.7 by 5.2 region becomes a 10 by 5 bitmap.
            WriteableBitmap bitmap = new WriteableBitmap((int)rect.Width, (int)rect.Height);
            // Shifting the paper by the negative region origin puts the region's top-left at the
            // bitmap's (0,0); anything outside the bitmap size is cut off.
            bitmap.Render(target, new CompositeTransform
            {
                TranslateX = -rect.X,
                TranslateY = -rect.Y,
                CenterX = 0,
                CenterY = 0
            });
            // Invalidate makes the rendered pixels visible in the bitmap before they are read.
            bitmap.Invalidate();

            // The bitmap is converted to an ImageTools image so it can be encoded.
            ImageTools.ExtendedImage image = bitmap.ToImage();
            bitmap = null;

            using (MemoryStream stream = new MemoryStream())
            {
                // The name's .jpg extension selects the encoder ImageTools uses; the stream is
                // read back as a byte array before disposal.
                image.WriteToStream(stream, "screenshot.jpg");
                return stream.ToArray();
            }
        }

        private void refreshHistoryList_Click(object sender, RoutedEventArgs e)
        {
            viewModel.UpdateHistories();
        }
        private void openMyTemplates_Click(object sender, RoutedEventArgs e)
        {
            // The templates window needs a signed-in user; otherwise the login dialog is shown and
            // the window is not opened.
            if (!WebContext.Current.User.IsAuthenticated)
            {
                MessageBox.Show("请先登陆！");
                Login.ShowLogin();
                return;
            }
            var productDialog = ResourceWindows.MoldWindow;
            // The tab is selected before Show so the shared window opens on "my works".
            productDialog.myworktab.IsSelected = true;
            productDialog.Show();
        }

        private void viewMiniProgramFiles_Click(object sender, RoutedEventArgs e)
        {
            if (!WebContext.Current.User.IsAuthenticated)
            {
                MessageBox.Show("请先登陆！");
                Login.ShowLogin();
                return;
            }
            // Uses the same shared window as the templates button, opened on the mini program
            // files tab.
            var productDialog = ResourceWindows.MoldWindow;
            productDialog.miniProgramFilesTab.IsSelected = true;
            productDialog.Show();
        }

        private void UpdateOnlineSnapshotCardVisibility()
        {
            // Can be called before the card element exists, so a null card is skipped.
            if (onlineSnapshotCard == null)
            {
                return;
            }

            // The card is visible only while a user is authenticated; the login and logout
            // handlers below re-run this whenever that state changes.
            onlineSnapshotCard.Visibility = WebContext.Current.User.IsAuthenticated
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void Authentication_Snapshot_LoggedIn(object sender, AuthenticationEventArgs e)
        {
            UpdateOnlineSnapshotCardVisibility();
        }

        private void Authentication_Snapshot_LoggedOut(object sender, AuthenticationEventArgs e)
        {
            UpdateOnlineSnapshotCardVisibility();
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            // Escape is handled on key release and calls normalscreenmode; the base handler runs
            // first.
            if (e.Key == Key.Escape)
            {
                normalscreenmode();
            }
        }
        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            // Releasing Ctrl ends group selection: the selection border is hidden, and the adorner
            // takes hit tests again.
            if (e.Key == Key.Ctrl)
            {
                selectBorder.Visibility = Visibility.Collapsed;
                GlobalConfig.IsGroupOp = false;
                
                adorner.IsHitTestVisible = true;
            }
            else if (e.Key == Key.Shift)
            {
                // Releasing Shift clears the global flag and both adorner Shift behaviours, so
                // constrained moves and centred resizes stop at once.
                GlobalConfig.IsShift = false;
                //Moving with Shift off
                adorner._preserveShiftMove = false;
                //Resizing with Shift off
                adorner._preserveCenterOnResize = false;
            }

            // Releasing Space ends page panning: the front click layer stops catching input and
            // the cursor returns to an arrow.
            if (e.Key == Key.Space)
            {
                frontclick.IsHitTestVisible = false;
                movingPageStart = false;
                pageRoot.Cursor = Cursors.Arrow;
            }
        }
        private void rotate_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            System.Windows.Controls.Primitives.Thumb thumb = sender as System.Windows.Controls.Primitives.Thumb;
            // Stores the dragged guide line in rl and its position in r1position, so a cancelled
            // edit can restore it.
            rl = thumb.DataContext as ReferLine;
            r1position = rl.Position;
        }

        private void thumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // After a drag, the guide's settings dialog opens bound to the same ReferLine, so
            // edits apply to it directly.
            RefSetWindow rw = new RefSetWindow();
            rw.DataContext = rl;
            rw.ShowDialog();
            rw.Closed += rw_Closed;
        }

        void rw_Closed(object sender, EventArgs e)
        {
            RefSetWindow rw = sender as RefSetWindow;
            // The ! binds to the nullable DialogResult before ??, so the branch runs when the
            // result is false or null and is skipped only when it is true.
            if (!rw.DialogResult ?? true)
            {
                // A cancelled guide dragged past -16 is removed; it is taken out of both lists
                // because only one holds it, and removing from the other changes nothing.
                if (rl.Position < -16)
                {
                    try
                    {
                        viewModel.SelectedPaper.HRefers.Remove(rl);
                        viewModel.SelectedPaper.YRefers.Remove(rl);
                    }
                    catch { }
                }
                else
                {
                    // Otherwise a cancelled edit puts the line back where the drag started.
                    rl.Position = r1position;
                }
            }
            // Clearing rl makes the thumb move and button-up handlers ignore later events until a
            // new drag begins.
            rl = null;
        }
        private void thumb_MouseMove(object sender, MouseEventArgs e)
        {
            if (rl == null)
            {
                return;
            }
            var thumb = sender as System.Windows.Controls.Primitives.Thumb;

            // The thumb's Tag "h" marks a horizontal guide, which follows the pointer's Y; any
            // other Tag makes it follow X.
            if (thumb.Tag.ToString() == "h")
            {
                var pt = e.GetPosition(hritems);
                rl.RefPosition = pt.Y;
            }
            else
            {
                var pt = e.GetPosition(hritems);
                rl.RefPosition = pt.X;
            }
        }
        private void Thumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (rl == null)
            {
                return;
            }
            var thumb = sender as System.Windows.Controls.Primitives.Thumb;
            var pt = e.GetPosition(pageRoot);
            // Dropping a guide within 16 pixels of the page root's top (horizontal) or left edge
            // (vertical) removes it from the selected paper.
            if (thumb.Tag.ToString() == "h")
            {
                if (pt.Y < 16)
                {
                    viewModel.SelectedPaper.HRefers.Remove(rl);
                }
            }
            else
            {

                if (pt.X < 16)
                {
                    viewModel.SelectedPaper.YRefers.Remove(rl);
                }
            }
        }

        private void SizeXRuler_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks that a press started on a ruler, so leaving the ruler shows a preview line.
            creatingRef = true;
        }

        private void SizeXRuler_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            creatingRef = false;
            // A release on SizeXRuler adds a line from its X position to YRefers; a release on the
            // other ruler adds one from its Y position to HRefers.
            if (sender == SizeXRuler)
            {
                rl = new ReferLine(e.GetPosition(SizeXRuler).X);
                viewModel.SelectedPaper.YRefers.Add(rl);
                YRefNew.Visibility = Visibility.Collapsed;
                ShowRef = true;
            }
            else
            {
                rl = new ReferLine(e.GetPosition(SizeYRuler).Y);
                viewModel.SelectedPaper.HRefers.Add(rl);
                YRefNew.Visibility = Visibility.Collapsed;
                ShowRef = true;
            }
            // The new line's dialog opens at once; rw_Closed1 removes the line when the dialog is
            // not confirmed.
            RefSetWindow rw = new RefSetWindow();
            rw.DataContext = rl;
            rw.ShowDialog();
            rw.Closed += rw_Closed1;
        }
        void rw_Closed1(object sender, EventArgs e)
        {
            RefSetWindow rw = sender as RefSetWindow;
            // Same nullable test as rw_Closed: a false or null result removes the newly added
            // line, with no position to restore.
            if (!rw.DialogResult ?? true)
            {
                try
                {
                    viewModel.SelectedPaper.HRefers.Remove(rl);
                    viewModel.SelectedPaper.YRefers.Remove(rl);
                }
                catch { }
            }
            rl = null;
        }

        private void SizeXRuler_MouseLeave(object sender, MouseEventArgs e)
        {
            // Only while a ruler press is active, leaving the ruler shows the YRefNew preview line
            // sized to span the view.
            if (creatingRef)
            {
                if (sender == SizeXRuler)
                {
                    // Leaving SizeXRuler gives a 3000 by 1 horizontal preview starting 800 to the
                    // left, with a north-south resize cursor.
                    YRefNew.Width = 3000;
                    YRefNew.Height = 1;
                    Canvas.SetLeft(YRefNew, -800);
                    Canvas.SetTop(YRefNew, 0);
                    refdirection = System.Windows.Controls.Orientation.Horizontal;
                    this.Cursor = Cursors.SizeNS;
                }
                else
                {
                    // Leaving the other ruler gives a 1 by 2000 vertical preview starting 500
                    // above, with an east-west resize cursor.
                    YRefNew.Width = 1;
                    YRefNew.Height = 2000;
                    Canvas.SetLeft(YRefNew, 0);
                    Canvas.SetTop(YRefNew, -500);
                    refdirection = System.Windows.Controls.Orientation.Vertical;
                    this.Cursor = Cursors.SizeWE;
                }
                YRefNew.Visibility = Visibility.Visible;
            }
        }

        private void scaleNormalBTN_Click(object sender, RoutedEventArgs e)
        {
            realpixel();
        }
        private static void realpixel()
        {
            // Requests 100 percent; if the ScaleValue setter keeps a lower value, the check below
            // reports the value it kept.
            viewModel.SelectedPaper.ScaleValue = 100;

            if (viewModel.SelectedPaper.ScaleValue < 100)
            {
                MessageBox.Show("图片太大了！只能缩放到" + viewModel.SelectedPaper.ScaleValue + "%");
            }
        }
        private void scaleFitBTN_Click(object sender, RoutedEventArgs e)
        {
            fitToScreen();
        }
        private void scaletoprint(object sender, RoutedEventArgs e)
        {
            printsize();
        }
        private static void printsize()
        {
            // Scales the page so 72 units per inch match the configured DPI: at DPI 300 this gives
            // round(24.0) = 24 percent, at DPI 72 it gives 100.
            viewModel.SelectedPaper.ScaleValue = Math.Round(72d / GlobalConfig.DPI * 100, 0);
            // As in realpixel, a stored value below the request means the setter lowered it, and
            // the message shows the percentage used.
            if (viewModel.SelectedPaper.ScaleValue < Math.Round(72d / GlobalConfig.DPI * 100, 0))
            {
                MessageBox.Show("图片太大了！只能缩放到" + viewModel.SelectedPaper.ScaleValue + "%");
            }
        }

        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // Checked state packs the panel into a compact grid: it shifts the panel left and
            // gives every child a fixed 45 by 25 size.
            ToolPanel.Margin = new Thickness(-160, 0, 0, 0);
            foreach (UIElement child in ToolPanel.Children)
            {
                (child as FrameworkElement).Height = 25;
                (child as FrameworkElement).Width = 45;
            }
        }

        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecked state restores taller 45-high children, and a NaN Width lets each child
            // size itself.
            ToolPanel.Margin = new Thickness(-30, -20, 0, 0);
            foreach (UIElement child in ToolPanel.Children)
            {
                (child as FrameworkElement).Height = 45;
                (child as FrameworkElement).Width = Double.NaN;
            }
        }

        TextBlock createwatermask(double paperwidth, double paperheight)
        {
            // The watermark is a half-transparent text block sized to fill the paper.
            TextBlock textBlock = new TextBlock { Text = "样图" };
            textBlock.Opacity = 0.5;
            double height = textBlock.ActualHeight;
            double width = textBlock.ActualWidth;
            // The text size is fitted to the paper both as it is and rotated (width and height
            // swapped), and the orientation giving the larger font is used.
            var size1 = Helps.FitTosize(new Size(width, height), new Size(paperwidth, paperheight));
            var size2 = Helps.FitTosize(new Size(height, width), new Size(paperwidth, paperheight));
            var fontsize = Math.Max(size1.Width / 2, size2.Height / 2);
            textBlock.FontSize = fontsize;
            // A horizontal fit is centred vertically; its left stays at the default.
            if (fontsize == size1.Width / 2)
            {
                Canvas.SetTop(textBlock, (paperheight - (textBlock.ActualHeight)) / 2);
            }
            else
            {
                // A 90 degree rotation turns the text around its top-left corner so it extends to
                // the left of that point; a left of (paperwidth + ActualHeight) / 2 centres it
                // horizontally.
                textBlock.RenderTransform = new RotateTransform { Angle = 90 };
                Canvas.SetLeft(textBlock, (paperwidth + (textBlock.ActualHeight)) / 2);
                Canvas.SetTop(textBlock, (paperheight - (textBlock.ActualWidth)) / 2);
            }
            return textBlock;
        }
        private void pageRoot_Drop(object sender, DragEventArgs e)
        {
            if (e.Data != null)
            {
                // Only file drops are handled; other drag data, or an empty file list, returns
                // without a message.
                var files = e.Data.GetData(DataFormats.FileDrop) as System.IO.FileInfo[];
                if (files == null || files.Count() == 0)
                {
                    return;
                }
                // Files without an extension are dropped from the list; if none remain, the user
                // is told which formats are supported.
                var validfiles = from g in files
                                 where g.Extension != null && g.Extension != ""
                                 select g;
                if (validfiles == null || validfiles.Count() == 0)
                {
                    MessageBox.Show("仅支持psd、psb、AI、cdr、tbf、tbi、tbl和图片文件");
                    return;
                }

                FileInfo[] filearray = validfiles.ToArray();
                // Design files (psd, psb, ai, cdr) take priority: the first one found is opened
                // and any other dropped files are ignored.
                var psdfile = filearray.FirstOrDefault(p => p.Extension.ToLower() == ".psd" || p.Extension.ToLower() == ".psb" || p.Extension.ToLower() == ".ai" || p.Extension.ToLower() == ".cdr");
                if (psdfile != null)
                {
                    DropConfirm dp = new DropConfirm(true, viewModel.SelectedPaper.Width, viewModel.SelectedPaper.Height,AddFileOpStatus.Multi);
                    // The handler variable is declared null first so the lambda can refer to
                    // itself and unsubscribe when the dialog closes.
                    EventHandler windowcloseevent = null;
                    windowcloseevent = (s, ee) =>
                    {
                        dp.Closed -= windowcloseevent;

                        if ((dp.DialogResult ?? false))
                        {
                            // The dialog's open option calls OpenpsdMold with false; otherwise it
                            // uses the single-argument overload.
                            if (dp.open.IsChecked ?? false)
                            {
                                viewModel.OpenpsdMold(psdfile, false);
                            }
                            else
                            {
                                viewModel.OpenpsdMold(psdfile);
                            }

                        }
                    };
                    dp.Closed += windowcloseevent;
                    dp.ShowDialog();

                    return;
                }
                int count = filearray.Count(p => p.Extension.ToLower() == ".tbf");
                // A tbf file must come alone: more than one is rejected, as is a drop during batch
                // processing, when the watermark panel is visible.
                if (count > 0)
                {
                    if (count > 1)
                    {
                        MessageBox.Show("一次只能拉入一个tbf文件！");
                        return;
                    }
                    if (watermarkpanel.Visibility == Visibility.Visible)
                    {
                        MessageBox.Show("批处理期间无法拉入tbf文件");
                        return;
                    }
                    // When Helps.Count does not report exactly one file, the tbf was mixed with
                    // other files and the drop is refused.
                    if (Helps.Count(filearray) != 1)
                    {
                        if (count > 1)
                        {
                            if (count < Helps.Count(filearray))
                            {
                                MessageBox.Show("无法同时拉入tbf和其他文件");
                                return;
                            }
                            else
                            {
                                MessageBox.Show("无法同时拉入多个tbf文件");
                                return;
                            }
                        }
                        MessageBox.Show("无法同时拉入tbf和其他文件");
                        return;
                    }

                    DropConfirm dp = new DropConfirm(true, viewModel.SelectedPaper.Width, viewModel.SelectedPaper.Height, AddFileOpStatus.Multi);
                    EventHandler windowcloseevent = null;
                    windowcloseevent = (s, ee) =>
                    {
                        dp.Closed -= windowcloseevent;

                        if ((dp.DialogResult ?? false))
                        {
                            // A confirmed dialog with open checked adds the tbf's contents to the
                            // current page's size; otherwise AddPaper creates a new paper from it.
                            if (dp.open.IsChecked ?? false)
                            {
                                viewModel.AddImagesByDrop(filearray, false, viewModel.SelectedPaper.Width, viewModel.SelectedPaper.Height);
                            }
                            else
                            {
                                viewModel.AddPaper(filearray);
                            }

                        }
                    };
                    dp.Closed += windowcloseevent;
                    dp.ShowDialog();
                    return;
                }
                else
                {
                    // During batch processing, shown by the visible watermark panel, dropped files
                    // are added at once with no dialog.
                    if (watermarkpanel.Visibility == Visibility.Visible)
                    {
                        viewModel.AddImagesByDrop(filearray, false, viewModel.SelectedPaper.Width, viewModel.SelectedPaper.Height);
                        return;
                    }
                    // Dropping any tbi or tbl file adds the whole drop directly to the page,
                    // skipping the dialog.
                    int tbicount = filearray.Count(p => p.Extension.ToLower() == ".tbi" || p.Extension.ToLower() == ".tbl");
                    if (tbicount > 0)
                    {
                        viewModel.AddImagesByDrop(filearray, false, viewModel.SelectedPaper.Width, viewModel.SelectedPaper.Height);
                        return;
                    }
                    DropConfirm dp = new DropConfirm(false, viewModel.SelectedPaper.Width, viewModel.SelectedPaper.Height, AddFileOpStatus.Multi);
                    EventHandler windowcloseevent = null;
                    windowcloseevent = (s, ee) =>
                    {
                        dp.Closed -= windowcloseevent;

                        if ((dp.DialogResult ?? false))
                        {
                            if (dp.open.IsChecked ?? false)
                            {
                                // For plain images, open with a fixed size makes new papers at the
                                // width and height typed in the dialog; open without it uses
                                // AddPaper's default size; not choosing open places the images on
                                // the current page.
                                if (dp.FixSizeCBX.IsChecked ?? false)
                                {
                                    var width = dp.widthnum.Value;
                                    var height = dp.heightnum.Value;
                                    viewModel.AddPaper(filearray, width, height);
                                }
                                else
                                {
                                    viewModel.AddPaper(filearray);
                                }
                            }
                            else
                            {
                                viewModel.AddImagesByDrop(filearray, false, viewModel.SelectedPaper.Width, viewModel.SelectedPaper.Height);
                            }
                        }
                    };
                    dp.Closed += windowcloseevent;
                    dp.ShowDialog();

                }


            }
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // If any layout image is missing or has zero pixel height, the user must confirm
            // before saving continues; Cancel stops the save.
            if (MoldViewModel.LayouterImages.Any(p => p.Image == null || p.Image.PixelHeight == 0))
            {
                if (MessageBox.Show(string.Format("检测到有图片未加载成功，是否继续？\r\n客服qq：12345678"), "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return;
                }
            }
            // The clicked button's Tag picks the save format; a button without a string Tag gives
            // "", which matches no case.
            var tag = (sender as Button).Tag as string ?? "";
            saveitems.Visibility = Visibility.Collapsed;
            // Every container's in-paper visibility is refreshed against the selected paper's size
            // before any save or export.
            foreach (var item in viewModel.Containers)
            {
                item.UpdateIsVisibleInPaper(viewModel.SelectedPaper.Width, viewModel.SelectedPaper.Height);
            }
            // Each export runs only if its check passes; beforecheck gets a label naming the step
            // for its messages, and the clip export uses PreCheckClip.
            switch (tag)
            {
                case "source":
                    viewModel.Save();
                    break;
                case "png":
                    if (beforecheck("导出图片前"))
                    {
                        checkorder2("png");
                    }
                    break;
                case "bmp":
                    if (beforecheck("导出图片前"))
                    {
                        checkorder2("bmp");
                    }
                    break;
                case "jpgcmyk":
                    if (beforecheck("导出图片前"))
                    {
                        checkorder2("jpgcmyk");
                    }
                    break;
                case "tif":
                    if (beforecheck("导出图片前"))
                    {
                        checkorder2("tif");
                    }
                    break;
                case "jpgpng":
                    if (beforecheck("导出图片前"))
                    {
                        // "jpgpng" passes an empty format to checkorder2, which decides the format
                        // itself.
                        checkorder2("");
                    }
                    break;
                case "weixin":
                    if (beforecheck("导出图片前"))
                    {
                        checkorderweixin();
                    }
                    break;
                case "clip":
                    if (PreCheckClip())
                    {
                        checkorder1();
                    }
                    break;
                case "pdf":
                    if (beforecheck("保存pdf前"))
                    {
                        checkorder3();
                    }
                    break;
                case "psd":
                    if (beforecheck("保存psd前"))
                    {
                        checkorderPSD();
                    }
                    break;
                case "gif":
                    if (beforecheck("导出gif前"))
                    {
                        checkorder2("gif");
                    }
                    break;
                case "mp4":
                    if (beforecheck("导出视频前"))
                    {
                        // Video and animated GIF exports go through checkordermedia with an
                        // extension that includes the leading dot.
                        checkordermedia(".mp4");
                    }
                    break;
                case "vgif":
                    if (beforecheck("导出gif前"))
                    {
                        checkordermedia(".gif");
                    }
                    break;
                default:
                    break;
            }
        }
    }

}
