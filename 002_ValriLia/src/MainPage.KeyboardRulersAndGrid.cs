/*
 * Keyboard shortcuts, canvas panning and zooming, rulers, the layout grid, right-click menus and a
 * few toolbar buttons for the editor page. Holding Ctrl sets GlobalConfig.IsGroupOp, and most
 * letter and digit keys only act while that flag is set, so key-down handling depends on the Ctrl
 * key-down having been seen first. The ruler unit, grid and reference-line properties all funnel
 * into updateGrid, which rebuilds both rulers and both grids from the selected paper's size and
 * zoom. Right-click menus on the adorner and the horizontal ruler call back into these same
 * properties and into the view model.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

using System.ServiceModel.DomainServices.Client;
using ImageTools.Controls;
using System.Windows.Browser;
using ImageTools;
using System.Net.NetworkInformation;
using ImageTools.IO.Gif;
using ValriLia.PSDImport;



namespace ValriLia
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Central key-down handler. The first else-if chain handles one shortcut per key press.
        /// The Z, Y, Space and F5 checks after it are separate if statements. Arrow keys and Delete
        /// are handled last and only while the adorner is visible.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl sets the modifier flag for later key presses and stops the adorner from taking
            // mouse hits while it is held.
            if (e.Key == Key.Ctrl)
            {
                GlobalConfig.IsGroupOp = true;
                adorner.IsHitTestVisible = false;
            }
            else if (e.Key == Key.C && GlobalConfig.IsGroupOp)
            {
                // Ctrl+C gives the selected layer a fresh identifier of a GUID plus ".tbi" and
                // puts that identifier, not the layer data, on the clipboard. The layer is then
                // saved under the "templayer" folder so a paste can still find it after the source
                // file is closed.
                if (viewModel.SelectedContainer != null)
                {
                    string newfileidentify = Guid.NewGuid().ToString();
                    viewModel.SelectedContainer.ID = newfileidentify + ".tbi";
                    System.Windows.Clipboard.SetText(viewModel.SelectedContainer.ID);
                    //将文字写入系统剪切板
                    LoadUtils.Cleartemplayer();
                    savelayertoloal(newfileidentify, "templayer", false);
                }
            }
            else if (e.Key == Key.X && GlobalConfig.IsGroupOp)
            {
                // Ctrl+X calls MoveTo when a layer is selected, then takes focus back so later
                // shortcuts keep reaching this handler.
                if (viewModel.selectedcontainer != null)
                {
                    viewModel.MoveTo();
                }
                base.Focus();
            }
            else if (e.Key == Key.E && GlobalConfig.IsGroupOp)
            {
                // Ctrl+E merges the selected layer downward. With nothing selected, a message asks
                // the user to pick a layer first.
                if (viewModel.selectedcontainer != null)
                {
                    mergelayers();
                }
                else
                {
                    System.Windows.MessageBox.Show("请先选择一个图层再向下合并");
                }

            }
            else if (e.Key == Key.V && GlobalConfig.IsGroupOp)
            {

                // Ctrl+V first tries a layer identifier from the clipboard. A GUID string is 36
                // characters, so 36 plus ".tbi" gives the expected length of 40. Clipboard access
                // errors are swallowed so the image paste below still gets a chance.
                try
                {
                    string clipboardText = System.Windows.Clipboard.GetText();
                    if (clipboardText.EndsWith(".tbi") && clipboardText.Length == 40)
                    {
                        disablegroupop();
                        bool moldlayerfound = false;
                        // Each open paper is searched for a container whose ID equals the
                        // clipboard text. The first match is used and the search stops.
                        foreach (var page in viewModel.Papers)
                        {
                            ContainerBase mold = page.Containers.FirstOrDefault((f) => f.ID == clipboardText);
                            if (mold != null)//说明在文件已经打开的对象里能找到
                            {
                                double ratio = GlobalConfig.CurScaleValue;
                                // The copy is shifted 20 units right and down so it does not sit
                                // exactly on top of the original. These edits and MakeBrush run
                                // while IsUndoEnable is off, and it is switched back on before the
                                // copy is inserted.
                                ContainerBase newcopylayer = mold.DeepClone();
                                newcopylayer.InGroupVisibility = System.Windows.Visibility.Collapsed;
                                UndoManager.IsUndoEnable = false;
                                newcopylayer.CanvasTop = newcopylayer.CanvasTop + 20;
                                newcopylayer.CanvasLeft = newcopylayer.CanvasLeft + 20;
                                newcopylayer.MakeBrush();
                                UndoManager.IsUndoEnable = true;
                                // The copy goes directly above the selected layer in the current
                                // Containers list, at index i + 1. If nothing is selected, or the
                                // selection is not in this list (IndexOf returned -1), it is
                                // appended at the end.
                                if (viewModel.selectedcontainer != null)
                                {
                                    int i = viewModel.Containers.IndexOf(viewModel.selectedcontainer);
                                    if (i != -1)
                                    {
                                        viewModel.Containers.Insert(i + 1, newcopylayer);
                                    }
                                    else
                                    {
                                        viewModel.Containers.Add(newcopylayer);

                                    }
                                }
                                else
                                {
                                    viewModel.Containers.Add(newcopylayer);

                                }
                                moldlayerfound = true;
                                break;

                            }
                        }
                        // A layer found in an open file ends the handler, so the clipboard image
                        // below is not also pasted.
                        if (moldlayerfound)
                        {
                            return;
                        }
                        //如果没有在当前文件里找到，则到本地的临时文件里查看
                        string tbifile = LoadUtils.MakeFilePath("templayer", clipboardText);
                        // If no open file holds the layer, the temporary file written by Ctrl+C is
                        // loaded instead. Execution then continues into the image check below.
                        if (File.Exists(tbifile))
                        {
                            FileInfo tempinfo = new FileInfo(tbifile);
                            viewModel.inserttbi(tempinfo);

                        }

                    }

                }
                catch
                {

                }

                try
                {
                    // If the clipboard holds an image, it is added as a new image layer and the
                    // modifier state is cleared.
                    var img = ClipboardImage.GetImage();
                    if (img != null)
                    {

                        viewModel.AddImageContainer(img, false, false);
                        disablegroupop();
                        return;
                    }
                }
                catch
                {

                }

            }
            else if (e.Key == Key.L && GlobalConfig.IsGroupOp)
            {
                // Ctrl+L toggles PSD import logging and reports the new state and the log file
                // path.
                PsdImportLog.Enabled = !PsdImportLog.Enabled;
                System.Windows.MessageBox.Show("PSD导入日志已" + (PsdImportLog.Enabled ? "开启" : "关闭") + "\r\n日志文件: " + PsdImportLog.LogFilePath);

            }
            else if (e.Key == Key.A)
            {

                if (GlobalConfig.IsGroupOp)
                {
                    viewModel.SelectAllLayers();
                }
            }
            else if (e.Key == Key.S)
            {

                // Ctrl+S clears the modifier flag and restores adorner hit testing before showing
                // the modal prompt, because the Ctrl key-up may be lost while the dialog is open.
                // Only OK creates a history snapshot, and focus is reclaimed 200 ms later. The
                // adorner drag is released whether or not OK was chosen.
                if (GlobalConfig.IsGroupOp)
                {
                    GlobalConfig.IsGroupOp = false;

                    adorner.IsHitTestVisible = true;
                    if (MessageBox.Show("是否马上建立快照？点【确定】开始建立快照", "保存提醒", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {

                        viewModel.createHistory();


                        UIHelper.SetTimeout(200, () =>
                        {

                            this.Focus();
                        });
                    }

                    adorner.ReleaseDrag();


                }

            }
            else if (e.Key == Key.Add || e.PlatformKeyCode == 187)
            {

                if (GlobalConfig.IsGroupOp)
                {
                    viewModel.SelectedPaper.scalebiggr();


                    UIHelper.SetTimeout(200, () =>
                    {

                        this.Focus();
                    });
                }
            }
            else if (e.Key == Key.Subtract || e.PlatformKeyCode == 189)
            {

                // Ctrl with Subtract or platform key code 189 zooms out.
                if (GlobalConfig.IsGroupOp)
                {
                    viewModel.SelectedPaper.scalesmallr();


                    UIHelper.SetTimeout(200, () =>
                    {

                        this.Focus();
                    });
                }
            }

            else if (e.Key == Key.D0 || e.Key == Key.NumPad0)
            {

                // Ctrl+0 fits the page to the screen.
                if (GlobalConfig.IsGroupOp)
                {
                    fitToScreen();


                    UIHelper.SetTimeout(200, () =>
                    {

                        this.Focus();
                    });
                }
            }
            else if (e.Key == Key.D1 || e.Key == Key.NumPad1)
            {
                if (GlobalConfig.IsGroupOp)
                {
                    // Ctrl+1 shows real pixels.
                    realpixel();

                    UIHelper.SetTimeout(200, () =>
                    {

                        this.Focus();
                    });
                }
            }
            else if (e.Key == Key.P)
            {
                if (GlobalConfig.IsGroupOp)
                {//原大
                    printsize();

                    UIHelper.SetTimeout(200, () =>
                    {

                        this.Focus();
                    });
                }
            }
            else if (e.Key == Key.N)
            {

                // Ctrl+N, Ctrl+O, Ctrl+M and Ctrl+R each clear the modifier state before opening
                // their dialog or flow. Focus is reclaimed afterwards.
                if (GlobalConfig.IsGroupOp)
                {
                    disablegroupop();
                    viewModel.creatnewfile();


                    UIHelper.SetTimeout(200, () =>
                    {

                        this.Focus();
                    });
                }

            }
            else if (e.Key == Key.O)
            {

                if (GlobalConfig.IsGroupOp)
                {
                    disablegroupop();
                    viewModel.openbykey();


                    UIHelper.SetTimeout(200, () =>
                    {

                        this.Focus();
                    });
                }

            }
            else if (e.Key == Key.M)
            {

                if (GlobalConfig.IsGroupOp)
                {
                    disablegroupop();
                    viewModel.creatfromfile();


                    UIHelper.SetTimeout(200, () =>
                    {

                        this.Focus();
                    });
                }

            }
            else if (e.Key == Key.R)
            {
                if (GlobalConfig.IsGroupOp)
                {
                    disablegroupop();
                    viewModel.addobject("resource");

                    UIHelper.SetTimeout(200, () =>
                    {

                        this.Focus();
                    });
                }
            }

            else if (e.Key == Key.Shift)
            {

                // Shift sets the global shift flag and tells the adorner to keep moves constrained
                // and to resize around the centre.
                GlobalConfig.IsShift = true;
                adorner._preserveShiftMove = true;
                adorner._preserveCenterOnResize = true;
            }

            if (e.Key == Key.Z)
            {
                // Undo and redo run with IsGroupOp briefly false, and the flag is set back to true
                // afterwards so Ctrl still counts as held for the next key.
                if (GlobalConfig.IsGroupOp)
                {
                    GlobalConfig.IsGroupOp = false;
                    UndoManager.Undo();
                    GlobalConfig.IsGroupOp = true;
                }
            }
            if (e.Key == Key.Y)
            {
                if (GlobalConfig.IsGroupOp)
                {
                    GlobalConfig.IsGroupOp = false;
                    UndoManager.Redo();
                    GlobalConfig.IsGroupOp = true;
                }
            }
            // Holding Space turns on the click overlay for panning and shows a hand cursor. The
            // bounds are the page size minus the viewport size, made negative. For example, a
            // 3000-high pageRoot in an 800-high BgForclick gives minpageheight -2200, the farthest
            // the page can shift up.
            if (e.Key == Key.Space)
            {
                frontclick.IsHitTestVisible = true;
                pageRoot.Cursor = Cursors.Hand;
                minpageheight = -pageRoot.ActualHeight + BgForclick.ActualHeight;
                minpagewidth = -pageRoot.ActualWidth + BgForclick.ActualWidth;

            }
            if (e.Key == Key.F5)
            {
                // F5 asks for confirmation, then refreshes all text layers.
                if (MessageBox.Show("是否要刷新所有文本层为1:1？", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    viewModel.RefleshTextLayers();

            }
            // Nudge and delete keys need a visible adorner, so they do nothing when no layer is
            // shown as selected.
            if (adorner.Visibility == System.Windows.Visibility.Collapsed)
                return;

            if (e.Key == Key.Left)
            {

                // Left and Right pass true or false to pick the horizontal direction. Up and Down
                // do the same for vertical.
                adorner.ChangeContainerLPosition(true);
            }
            else if (e.Key == Key.Right)
            {

                adorner.ChangeContainerLPosition(false);


            }
            else if (e.Key == Key.Up)
            {
                adorner.ChangeContainerVPosition(true);
            }
            else if (e.Key == Key.Down)
            {

                adorner.ChangeContainerVPosition(false);
            }
            else if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                viewModel.DelContainer();
            }

        }

        /// <summary>
        /// Starts a page drag on the pan overlay and records the pointer position relative to the
        /// application root.
        /// </summary>
        private void frontclick_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            movingPageStart = true;
            currentshowpointer = e.GetPosition(null);


        }
        /// <summary>
        /// Each wheel event changes zoom by a fixed 5 percent, whatever the size of Delta. After
        /// 200 ms, which gives layout time to apply the new scale, the pan bounds are recomputed
        /// and the scaled image is refreshed. Focus and mouse capture are taken back and the
        /// area-changing flag is cleared.
        /// </summary>
        private void frontclick_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta < 0)
                viewModel.SelectedPaper.ScaleValue -= 5;
            else
                viewModel.SelectedPaper.ScaleValue += 5;

            UIHelper.SetTimeout(200, () =>
            {

                minpageheight = -pageRoot.ActualHeight + BgForclick.ActualHeight;
                minpagewidth = -pageRoot.ActualWidth + BgForclick.ActualWidth;
                catchscaleImage(true);
                base.Focus();
                base.CaptureMouse();
                isshouareachanging = false;
            });

        }

        /// <summary>
        /// Shows or hides the horizontal and vertical reference-line containers. Setting the
        /// current value again does nothing.
        /// </summary>
        public bool ShowRef
        {
            get { return showRef; }
            set
            {
                if (value == showRef)
                    return;
                showRef = value;

                if (showRef)
                {
                    hritems.Visibility = System.Windows.Visibility.Visible;
                    yritems.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    hritems.Visibility = System.Windows.Visibility.Collapsed;
                    yritems.Visibility = System.Windows.Visibility.Collapsed;
                }

            }
        }

        /// <summary>
        /// Applies one opacity to all four mask rectangles and derives a grey background from it.
        /// For example, 0.4 gives v = (byte)(255 * 0.6) = 153, so the background is
        /// RGB(153,153,153); 0 gives white and 1 gives black.
        /// </summary>
        public double MaskOpacity
        {
            get { return maskOpacity; }
            set
            {
                maskOpacity = value;
                mLeft.Opacity = maskOpacity;
                mRight.Opacity = maskOpacity;
                mTop.Opacity = maskOpacity;
                mBottom.Opacity = maskOpacity;
                byte v = (byte)(255 * (1 - value));
                BackColor = System.Windows.Media.Color.FromArgb(255, v, v, v);

            }
        }

        /// <summary>
        /// Grid unit string. Only "mm" is treated specially by updateGrid; any other value is taken
        /// as pixels. Setting it does not redraw the grid.
        /// </summary>
        public string GridDW
        {
            get { return gridDW; }
            set { gridDW = value; }
        }
        /// <summary>
        /// Grid cell size, in GridDW units. Every assignment redraws, even when the value is
        /// unchanged.
        /// </summary>
        public double GridWidth
        {
            get
            {
                return gridWidth;
            }
            set
            {
                gridWidth = value;
                this.updateGrid();
            }
        }
        /// <summary>
        /// Number of small subdivisions per big grid cell. A redraw happens only when the value
        /// actually changes.
        /// </summary>
        public double GridChildNum
        {
            get
            {
                return gridChildNum;
            }
            set
            {
                if (gridChildNum != value)
                {
                    gridChildNum = value;
                    this.updateGrid();
                }
            }
        }

        /// <summary>
        /// Shows or hides both grids. A redraw happens only when showing, since updateGrid skips
        /// the grid part while it is hidden.
        /// </summary>
        public bool ShowGrid
        {
            get
            { return showGrid; }
            set
            {
                showGrid = value;
                if (showGrid)
                {
                    bigGrid.Visibility = System.Windows.Visibility.Visible;
                    smallGrid.Visibility = System.Windows.Visibility.Visible;



                    this.updateGrid();
                }
                else
                {
                    bigGrid.Visibility = System.Windows.Visibility.Collapsed;
                    smallGrid.Visibility = System.Windows.Visibility.Collapsed;

                }
            }
        }
        /// <summary>
        /// Ruler unit, either "cm" or anything else for pixels. A change is also copied to
        /// ReferLine.dw so reference lines use the same unit, and the rulers are redrawn.
        /// </summary>
        public string DW
        {
            get
            {
                return dw;
            }
            set
            {

                if (dw != value)
                {
                    dw = value;
                    ReferLine.dw = value;

                    this.updateGrid();
                }

            }
        }


        /// <summary>
        /// Rebuilds both rulers, and the grids when they are shown, from the selected paper's size
        /// and zoom. It does nothing until a paper is selected. It runs after unit, grid and size
        /// changes.
        /// </summary>
        public void updateGrid()
        {
            if (viewModel.SelectedPaper == null)
                return;

            if (dw == "cm")
            {
                rulerdw.Text = "厘米";

            }
            else
            {
                rulerdw.Text = "像素";

            }
            double width = scaleViewBox.Width;
            double height = scaleViewBox.Height;
            double paperheight = viewModel.SelectedPaper.Height;
            double paperwidth = viewModel.SelectedPaper.Width;
            // The labelled step between major ticks grows as zoom shrinks, so the labels do not
            // crowd together. For example, zoom 100 falls in the >56 band and gives 2; zoom 15
            // gives 10; zoom 2 or less gives 100.
            int duration = 1;
            double ratio = viewModel.SelectedPaper.ScaleValue;
            if (ratio > 120)
            {
                duration = 1;
            }
            else if (ratio > 56)//二分之一
            {
                duration = 2;
            }

            else if (ratio > 22)
            {
                duration = 5;
            }
            else if (ratio > 10)
            {
                duration = 10;
            }
            else if (ratio > 5)
            {
                duration = 20;
            }
            else if (ratio > 2.5)
                duration = 50;
            else
                duration = 100;
            double preratio = 1;

            int everychildnum = 10;
            int bigdiv = 5;
            // In cm mode, preratio converts one centimetre to pixels at GlobalConfig.DPI; with a
            // DPI of 96 this is about 37.8. In pixel mode, preratio stays 1 and the step is
            // multiplied by 50, so zoom 100 labels every 100 px.
            if (dw == "cm" && viewModel != null)
            {
                preratio = GlobalConfig.DPI / (2.54);

            }
            else//如果是象素为单位
            {
                duration = duration * 50;

            }
            // width_every is the on-screen distance between major ticks. For example, in pixel
            // mode at zoom 100 it is 1 * 100 * 100 / 100 = 100 screen pixels, and each small tick
            // is a tenth of that. childhornums counts the major steps that fit in the paper width;
            // for a 1000 px paper that is 10, and the loop draws 11 ticks, labelled 0 to 1000.
            double width_every = preratio * duration * ratio / 100;
            double width_small_every = width_every / everychildnum;
            int childhornums = (int)(paperwidth / (preratio * duration));


            // The ruler canvas is cleared first because each call rebuilds every tick from
            // scratch.
            SizeXRuler.Children.Clear();
            for (int i = 0; i <= childhornums; i++)
            {

                double left = width_every * i;
                Line line = new Line()//细竖分割线
                {

                    Stroke = new SolidColorBrush(Colors.Black),
                    StrokeThickness = 1,
                    X1 = left, X2 = left, Y1 = 0, Y2 = 16
                };
                TextBlock tb_x = new TextBlock
                {
                    Foreground = new SolidColorBrush(Colors.Gray),
                    FontSize = 10,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Text = (i * duration).ToString()
                };
                Canvas.SetLeft(tb_x, left + 2);
                SizeXRuler.Children.Add(tb_x);
                SizeXRuler.Children.Add(line);
                // Nine minor ticks follow each major tick. The fifth, in the middle, is drawn half
                // height (Y 8 to 16) at full thickness. The others are a quarter height (Y 12 to
                // 16) at half thickness.
                for (int k = 1; k < everychildnum; k++)
                {//每一个大竖线对应的小竖线和小数字
                    Line line_x;
                    if (k == bigdiv)
                    {//如果是中间的竖线
                        line_x = new Line()
                        {

                            Stroke = new SolidColorBrush(Colors.Black),
                            StrokeThickness = 1,
                            X1 = left + (k) * width_small_every, X2 = left + (k) * width_small_every, Y1 = 8, Y2 = 16
                        };

                    }
                    else
                    {
                        line_x = new Line()
                        {

                            Stroke = new SolidColorBrush(Colors.Black),
                            StrokeThickness = 0.5,
                            X1 = left + (k) * width_small_every, X2 = left + (k) * width_small_every, Y1 = 12, Y2 = 16
                        };

                    }

                    SizeXRuler.Children.Add(line_x);
                }



            }
            // The vertical ruler repeats the same layout along Y. It reuses width_every, so
            // vertical and horizontal tick spacing are identical; only the tick count comes from
            // the paper height.
            int childshunums = (int)(paperheight / (preratio * duration));

            SizeYRuler.Children.Clear();
            for (int i = 0; i <= childshunums; i++)
            {

                double left = width_every * i;
                Line line = new Line()
                {

                    Stroke = new SolidColorBrush(Colors.Black),
                    StrokeThickness = 1,
                    X1 = 0, X2 = 16, Y1 = left, Y2 = left
                };
                TextBlock tb_x = new TextBlock
                {
                    Foreground = new SolidColorBrush(Colors.Gray),
                    FontSize = 10,
                    Width = 10,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Text = (i * duration).ToString()
                };
                Canvas.SetTop(tb_x, left + 2);
                SizeYRuler.Children.Add(tb_x);
                SizeYRuler.Children.Add(line);
                for (int k = 1; k < everychildnum; k++)
                {
                    Line line_x;
                    if (k == bigdiv)
                    {
                        line_x = new Line()
                        {

                            Stroke = new SolidColorBrush(Colors.Black),
                            StrokeThickness = 1,
                            X1 = 8, X2 = 16, Y1 = left + (k) * width_small_every, Y2 = left + (k) * width_small_every
                        };

                    }
                    else
                    {
                        line_x = new Line()
                        {

                            Stroke = new SolidColorBrush(Colors.Black),
                            StrokeThickness = 0.5,
                            X1 = 12, X2 = 16, Y1 = left + (k) * width_small_every, Y2 = left + (k) * width_small_every
                        };

                    }

                    SizeYRuler.Children.Add(line_x);
                }



            }
            // Rulers are always rebuilt, but the grid rows and columns are rebuilt only while the
            // grid is shown.
            if (!showGrid)
                return;

            double everyprecent;
            // everyprecent is one big grid cell in screen pixels. In mm mode, millimetres go to
            // inches through GlobalConfig.inchtomm, then to pixels through DPI, then the zoom is
            // applied. In pixel mode it is just the cell size times zoom; for example, 50 at zoom
            // 200 gives 100, and with gridChildNum 4 each small cell is 25.
            if (gridDW == "mm" && viewModel != null)
            {
                everyprecent = gridWidth * GlobalConfig.DPI * viewModel.SelectedPaper.ScaleValue / 100 / GlobalConfig.inchtomm;

            }
            else
            {
                everyprecent = gridWidth * viewModel.SelectedPaper.ScaleValue / 100;

            }
            double divprecent = everyprecent / gridChildNum;

            // The counts are truncated, but the loops below use <=, so one extra row and column
            // are always added to cover any partial cell at the right and bottom edges.
            int countx = (int)(width / everyprecent);
            int county = (int)(height / everyprecent);
            int smallcountx = (int)(width / divprecent);
            int smallcounty = (int)(height / divprecent);
            // Both grids are sized to the view box and their old definitions are cleared before
            // new fixed-size rows and columns are added.
            bigGrid.Width = width;
            bigGrid.Height = height;
            smallGrid.Width = width;
            smallGrid.Height = height;
            bigGrid.RowDefinitions.Clear();
            bigGrid.ColumnDefinitions.Clear();
            smallGrid.RowDefinitions.Clear();
            smallGrid.ColumnDefinitions.Clear();
            for (int i = 0; i <= countx; i++)
            {
                ColumnDefinition cd = new ColumnDefinition()
                {
                    Width = new GridLength(everyprecent)
                };
                bigGrid.ColumnDefinitions.Add(cd);
            }
            for (int i = 0; i <= county; i++)
            {

                RowDefinition cd = new RowDefinition
                {
                    Height = new GridLength(everyprecent)

                };
                bigGrid.RowDefinitions.Add(cd);
            }


            for (int i = 0; i <= smallcountx; i++)
            {
                ColumnDefinition cd = new ColumnDefinition()
                {
                    Width = new GridLength(divprecent)
                };
                smallGrid.ColumnDefinitions.Add(cd);
            }
            for (int i = 0; i <= smallcounty; i++)
            {

                RowDefinition cd = new RowDefinition
                {
                    Height = new GridLength(divprecent)

                };
                smallGrid.RowDefinitions.Add(cd);
            }
        }


        /// <summary>
        /// Keeps rulers and grid in step with the visible area whenever the view box is resized.
        /// </summary>
        private void scaleViewBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.updateGrid();
        }

        /// <summary>
        /// Opens the layer context menu for the selected container on right-button release. Nothing
        /// happens when no layer is selected.
        /// </summary>
        private void adorner_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (viewModel.SelectedContainer == null)
                return;
            Adornermenu root = new Adornermenu(viewModel.selectedcontainer);

            NormalContextMenu cm = new NormalContextMenu(root, e);

            cm.Closed += new MyContextMenu.OnClosed(cm_Closed);
            cm.Show();

        }

        /// <summary>
        /// Unhooks itself so the menu instance is not kept alive by the handler. The mouse event
        /// the menu was opened with is then turned into paper coordinates and passed to
        /// ShowCrossContainers, which handles the layers under that point.
        /// </summary>
        void cm_Closed(object sender, EventArgs e)
        {
            var cm = sender as NormalContextMenu;
            cm.Closed -= new MyContextMenu.OnClosed(cm_Closed);

            var e0 = (MouseButtonEventArgs)cm.GetMousePoint();
            if (e0 != null)
            {
                var p = e0.GetPosition(paper);
                viewModel.ShowCrossContainers(p, e0, true);
            }

        }

        /// <summary>
        /// Marking right-button-down as handled stops Silverlight's built-in right-click menu, so
        /// the custom menu on button-up can appear. The ruler does the same below.
        /// </summary>
        private void adorner_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void SizeXRuler_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Builds the ruler menu with the current unit, grid and reference-line state. Both unit
        /// radio buttons share lm_Checked, and the checkbox events set ShowGrid and ShowRef
        /// directly.
        /// </summary>
        private void SizeXRuler_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {

            rulermenu root = new rulermenu(DW, showGrid, showRef);
            root.lm.Checked += new RoutedEventHandler(lm_Checked);
            root.px.Checked += new RoutedEventHandler(lm_Checked);
            root.ShowGridCheckbox.Checked += new RoutedEventHandler(ShowGridCheckbox_Checked);
            root.ShowGridCheckbox.Unchecked += new RoutedEventHandler(ShowGridCheckbox_Unchecked);
            root.ShowRefCheckBox.Checked += new RoutedEventHandler(ShowRefCheckBox_Checked);
            root.ShowRefCheckBox.Unchecked += new RoutedEventHandler(ShowRefCheckBox_Unchecked);
            NormalContextMenu cm = new NormalContextMenu(root, e);

            cm.Show();
        }

        /// <summary>
        /// usersetsting is stored only when the download succeeded, was not cancelled and returned
        /// exactly "1". The value kept is the request's user state, not the response.
        /// </summary>
        void webClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error == null && !e.Cancelled && e.Result == "1")
            {

                usersetsting = e.UserState.ToString();

            }
        }

        void ShowRefCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ShowRef = false;
        }

        void ShowRefCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.ShowRef = true;
        }

        void ShowGridCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ShowGrid = false;
        }

        void ShowGridCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            this.ShowGrid = true;
        }

        /// <summary>
        /// The unit is taken from the checked radio button's Tag, so each button's Tag must hold a
        /// unit string such as "cm".
        /// </summary>
        void lm_Checked(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            this.DW = rb.Tag as string;

        }


        /// <summary>
        /// Opens the settings window only when reading the documents folder is allowed; otherwise
        /// it shows a notice and returns. The window's DataContext is this page, so bindings inside
        /// it resolve against MainPage members.
        /// </summary>
        private void settingButton_Click(object sender, RoutedEventArgs e)
        {


            if (App.IsDenyReadMydocument)
            {
                MessageBox.Show("无法读取我的文档，请修改权限,客服QQ：123456789");
                return;
            }
            disablegroupop();
            recoveritems.Visibility = System.Windows.Visibility.Collapsed;
            SetWindow sw = new SetWindow();
            sw.VerticalOffset = 200;
            sw.HorizontalOffset = 200;
            sw.DataContext = this;

            sw.Show();

        }

        private void manageButton_Click(object sender, RoutedEventArgs e)
        {
            FontManageWindow sw = new FontManageWindow();
            sw.VerticalOffset = 200;
            sw.HorizontalOffset = 200;
            sw.Show();

        }

        /// <summary>
        /// Shows the quick template folder dialog, and results are processed in qt_Closed.
        /// </summary>
        private void tempsearchButton_Click(object sender, RoutedEventArgs e)
        {

            QuickTempFolderDialog qt = new QuickTempFolderDialog();
            qt.ShowDialog();
            qt.Closed += new EventHandler(qt_Closed);
        }

        /// <summary>
        /// If the dialog changed anything, the histories are reloaded. The chosen template is
        /// loaded only when the dialog closed with a true result.
        /// </summary>
        void qt_Closed(object sender, EventArgs e)
        {
            var qt = sender as QuickTempFolderDialog;
            if (qt.IsChanged)
            {

                viewModel.UpdateHistories();
            }

            if (qt.DialogResult == true)
            {
                viewModel.Loadtemp(qt.selectedtemp);
            }
        }





    }
}
