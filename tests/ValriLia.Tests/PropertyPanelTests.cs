/*
 * Drives MainPage's property area as a user would. Each test adds or selects a layer through the
 * shared view model, or clears the selection to get the page. It then waits for queued work so the
 * matching panel is built, edits that panel's controls, and checks the value on the live layer and
 * again on the design after a save and reopen. The constructor runs before every test and opens a
 * fresh one-page 800 by 600 design from its own temporary .tbi file, so layers never carry over.
 * Shown must follow every selection change, because panels appear only after the dispatcher runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Quarafen.CommonControls;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// MainPage's property area (PropertyPanel): the layer selected on the page gets the panels of its kind, the page
    /// gets PagePropertyPanel, and what is edited there is in the layer or page that the design saves.
    /// </summary>
    public class PropertyPanelTests : IClassFixture<DesignFixture>
    {
        /// <summary>
        /// Supplies the Folder where every design file of these tests is written.
        /// </summary>
        readonly DesignFixture fixture;
        /// <summary>
        /// The single MainPage view model, the same object for every test; it holds whatever design
        /// the last test left until the constructor opens a new one.
        /// </summary>
        readonly MoldViewModel model;

        public PropertyPanelTests(DesignFixture fixture)
        {
            this.fixture = fixture;
            TestProgram.Ready();
            model = MainPage.viewModel;
            // a design of one blank page, opened as the program opens a saved page
            string file = Path.Combine(fixture.Folder, Guid.NewGuid().ToString("N") + ".tbi");
            // CreateDirectory does nothing when the folder exists, so repeating it for each test
            // is harmless.
            Directory.CreateDirectory(fixture.Folder);
            using (var stream = File.Create(file))
                ZipOp.SaveResourceToLocal(stream, new Paper(800, 600));
            // Opening replaces the design, and its selection, left by an earlier test.
            model.OpenFile(new FileInfo(file));
        }

        /// <summary>The panel of that type in MainPage's property area, once the selection's work has run.</summary>
        static T Shown<T>() where T : FrameworkElement
        {
            // Selection changes build their panel in queued work; without this wait the search
            // could miss a panel that is about to appear.
            ViewTests.RunUntilIdle(2, 0.1);
            // The always-true filter takes the first T found; the tests rely on a null result when
            // the area holds no panel of that type.
            return TestProgram.Find<T>(MainPage.Current.PropertyPanel, p => true);
        }

        /// <summary>The design saved as .tbf and opened again: its first page as read back.</summary>
        Paper SavedAndOpened()
        {
            // Saved as .tbf, unlike the .tbi the constructor opens.
            string file = Path.Combine(fixture.Folder, Guid.NewGuid().ToString("N") + ".tbf");
            // The save dialog hands back this queued name, so Save writes here without prompting.
            SaveFileDialog.NextFiles.Enqueue(file);
            model.Save();
            // Queued as a one-item array, the form the open dialog returns for its selection.
            OpenFileDialog.NextFiles.Enqueue(new[] { file });
            model.OpenCommand.Execute(null);
            // These are new objects read from the file, so asserting on them checks what was
            // written rather than the live layers.
            return model.Papers[0];
        }

        [Fact]
        public void TextLayerGetsTheTextPanelWhereItsFontIsChosenAndItsTextAndSizeTypedAndSaved()
        {
            // InsertCommand adds a text layer and selects it, as the next line asserts.
            model.InsertCommand.Execute(null);
            var text = Assert.IsType<TextContainer>(model.SelectedContainer);

            var panel = Shown<TextPropertyPanel>();
            Assert.Same(text, panel.DataContext);
            // Only the panel of the layer's kind is built; a text layer gets no CharPropertyPanel.
            Assert.Null(Shown<CharPropertyPanel>());
            // Any font other than the current one, so the check further down proves the combo box
            // changed the layer.
            var font = panel.fontCombo.Items.OfType<FontClass>().First(f => f != text.FontClass);
            panel.fontCombo.SelectedItem = font;
            // The text box is focused first, as when a user types into it.
            panel.TextWords.Focus();
            panel.TextWords.Text = "春季促销";
            // The first spin box found in the text panel; the saved size of 36 shows it sets the
            // font size.
            TestProgram.Find<NumericUpDown>(panel, n => true).Value = 36;

            Assert.Same(font, text.FontClass);
            var saved = Assert.IsType<TextContainer>(Assert.Single(SavedAndOpened().Containers));
            // All three values sit in one array so a failure shows them together; the size is
            // rounded to three decimals to absorb floating-point error, and the font is saved as
            // its ID.
            Assert.Equal(new object[] { "春季促销", 36.0, font.ID }, new object[] { saved.Text, Math.Round(saved.FontSizePT, 3), saved.FontFamily });
        }

        /// <summary>The button of that label in MainPage's property area.</summary>
        static Button Labelled(string content) { return TestProgram.Find<Button>(MainPage.Current.PropertyPanel, b => content.Equals(b.Content)); }

        [Fact]
        public void TextInsertedFromTheToolbarIsMeasuredOnThePageAndItsBoxFollowsItsText()
        {
            // The header's text button, found by its label, inserts the layer as a user's click
            // does.
            TestProgram.Click(TestProgram.Find<Button>(MainPage.Current.Header, b => "文字".Equals(b.Content)));
            var text = Assert.IsType<TextContainer>(model.SelectedContainer);
            var panel = Shown<TextPropertyPanel>();
            // The on-page text block bound to this layer, whose measured width is compared below.
            var shown = TestProgram.Find<MyTextBlock>(MainPage.Current.obcontainer, b => b.DataContext == text);
            // measured at 72 on the page, the layer's base size is at 400
            Assert.Equal(shown.ActualWidth * 400 / 72, text.BaseWidth, 6);
            // The sizes before the edit, the base of the comparisons after it.
            double width = text.Width, height = text.Height, baseWidth = text.BaseWidth;

            panel.TextWords.Focus();
            // Doubling the text appends a copy of it.
            panel.TextWords.Text = text.Text + text.Text;
            // The layer re-measures in queued work, so the dispatcher runs before the sizes are
            // read.
            ViewTests.RunUntilIdle(2, 0.1);

            // six characters more, 400 each; the box widens as much, its height (the font size) kept
            Assert.Equal(baseWidth + 6 * 400, text.BaseWidth, 6);
            // Width grows by the same factor as BaseWidth; if the base went from 2400 to 4800,
            // Width would double.
            Assert.Equal(width * text.BaseWidth / baseWidth, text.Width, 6);
            // Height is compared exactly: the edit must not touch it.
            Assert.Equal(height, text.Height);
        }

        [Fact]
        public void TextWrappedFromTheTextPanelIsSplitAtItsWidthAndItsUndoBringsItBack()
        {
            model.InsertCommand.Execute(null);
            var text = Assert.IsType<TextContainer>(model.SelectedContainer);
            // Nine characters, set directly on the layer before its panel is shown.
            text.Text = "春季促销全场五折起";
            var panel = Shown<TextPropertyPanel>();
            // The first click turns wrapping on, keeping the box at its current width.
            TestProgram.Click(panel.wrapbutton);
            Assert.True(text.AutoWrap);
            // the box keeps the width measured for nine characters
            text.Text = "春季促销全场五折起春季促销全场五折起";

            // Turning wrapping off writes the breaks into the text: eighteen characters at a
            // nine-character width become two lines joined by a carriage return.
            TestProgram.Click(panel.wrapbutton);
            Assert.False(text.AutoWrap);
            Assert.Equal("春季促销全场五折起\r春季促销全场五折起", text.Text);
            // One undo brings back both the wrap flag and the unbroken text, so turning wrapping
            // off is a single undo step.
            TestProgram.Click(TestProgram.Find<Button>(MainPage.Current, b => b.Name == "UndoButton"));
            Assert.True(text.AutoWrap);
            Assert.Equal("春季促销全场五折起春季促销全场五折起", text.Text);
        }

        [Fact]
        public void FindAndReplaceWithCaseIgnoredReplacesEveryCase()
        {
            model.InsertCommand.Execute(null);
            var text = Assert.IsType<TextContainer>(model.SelectedContainer);
            // The same word in three casings.
            text.Text = "Sale SALE sale";

            // The replace button in MainPage's replaceitems area opens the dialog.
            TestProgram.Click(TestProgram.Find<Button>(MainPage.Current.replaceitems, b => "替换文字".Equals(b.Content)));
            var dialog = TestProgram.Opened<ReplaceTextDialog>();
            dialog.searchtext.Text = "sale";
            // The assertion below expects "$1" to land literally, not as a reference to a matched
            // group.
            dialog.newtext.Text = "$1";
            // With case ignored every casing matches.
            dialog.isignoreupper.IsChecked = true;
            TestProgram.Click(dialog.replaceallbutton);
            // Closed before the check so the dialog does not stay open for later tests.
            dialog.Close();

            Assert.Equal("$1 $1 $1", text.Text);
        }

        [Fact]
        public void PictureLayerWidthEditedInTheObjectPanelIsSaved()
        {
            // A 50 by 40 blank bitmap becomes the selected picture layer.
            model.AddImageContainer(new WriteableBitmap(50, 40), false, false);
            var image = Assert.IsType<ImageContainer>(model.SelectedContainer);

            var panel = Shown<ObjectPropertyPanel>();
            Assert.Same(image, panel.DataContext);
            // The width spin box starts at the layer's width.
            Assert.Equal(image.Width, panel.cwidth.Value);
            // Pictures get no stroke section.
            Assert.Equal(Visibility.Collapsed, panel.StrokePanel.Visibility);
            Assert.Null(Shown<TextPropertyPanel>());
            // Set through the panel's spin box; the layer and the saved copy must both read 321.
            panel.cwidth.Value = 321;

            Assert.Equal(321, image.Width);
            Assert.Equal(321, Assert.IsType<ImageContainer>(Assert.Single(SavedAndOpened().Containers)).Width);
        }

        [Fact]
        public void ShapeLayerStrokeColourPickedFromTheStrokeButtonIsSaved()
        {
            // An 80 by 60 rectangle at (10, 10); the new shape layer is selected.
            model.AddPath(new RectangleGeometry { Rect = new Rect(10, 10, 80, 60) }, 1, true, false);
            var shape = Assert.IsType<PathContainer>(model.SelectedContainer);
            var panel = Shown<ObjectPropertyPanel>();
            // Shapes, unlike pictures, show the stroke section.
            Assert.Equal(Visibility.Visible, panel.StrokePanel.Visibility);

            // A left press inside the stroke button's colour part opens the brush popup reached
            // through BrushButton.
            panel.strokeb.ccc.RaiseEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs(new Point(2, 2)));
            var popup = BrushButton.BrushDialog;
            Assert.True(popup.IsOpen);
            // The popup's colour picker is built in queued work, so it is searched only after the
            // dispatcher runs.
            ViewTests.RunUntilIdle(2, 0.1);
            var picker = popup.Brushcontrol.colorPicker;
            // Red, green and blue are set through the picker's named spin boxes.
            TestProgram.Find<NumericUpDown>(picker, n => n.Name == "rValue").Value = 0x12;
            TestProgram.Find<NumericUpDown>(picker, n => n.Name == "gValue").Value = 0x80;
            TestProgram.Find<NumericUpDown>(picker, n => n.Name == "bValue").Value = 0x40;
            // Closing the popup leaves the chosen colour on the layer, with alpha 255.
            popup.Close();

            Assert.Equal(Color.FromArgb(255, 0x12, 0x80, 0x40), shape.BorderBrush.SolidColor);
            var saved = Assert.IsType<PathContainer>(Assert.Single(SavedAndOpened().Containers));
            Assert.Equal(Color.FromArgb(255, 0x12, 0x80, 0x40), saved.BorderBrush.SolidColor);
        }

        /// <summary>The gradient tab of the stroke button's popup, shown for the selected layer.</summary>
        static GradientBrushControl StrokeGradient()
        {
            // Opens the popup for whichever layer is selected at the time of the call.
            Shown<ObjectPropertyPanel>().strokeb.ccc.RaiseEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs(new Point(2, 2)));
            ViewTests.RunUntilIdle(2, 0.1);
            // The first gradient control in the popup's brush control, the gradient tab.
            return TestProgram.Find<GradientBrushControl>(BrushButton.BrushDialog.Brushcontrol, g => true);
        }

        [Fact]
        public void GradientPresetPickedForAShapeIsUndoneOnThatShapeAfterAnotherShapesBrushIsShown()
        {
            model.AddPath(new RectangleGeometry { Rect = new Rect(10, 10, 80, 60) }, 1, true, false);
            var first = Assert.IsType<PathContainer>(model.SelectedContainer);
            // AddPath selects each new layer, so the selection is moved back to the first shape
            // further down.
            model.AddPath(new RectangleGeometry { Rect = new Rect(100, 10, 80, 60) }, 1, true, false);
            var second = Assert.IsType<PathContainer>(model.SelectedContainer);
            // Each stop becomes colour@offset, sorted by offset, so two brushes compare equal when
            // their stops match whatever their order.
            Func<PathContainer, string> stops = c => string.Join(" ", c.BorderBrush.GradientStopValues.GradientStops.OrderBy(s => s.Offset).Select(s => s.Color + "@" + s.Offset));
            string firstStops = stops(first), secondStops = stops(second);

            // The first shape is selected again so its stroke is edited.
            model.SelectedContainer = first;
            // Preset 0 changes the first shape's stops, which the next line checks.
            StrokeGradient().GradsList.SelectedIndex = 0;
            Assert.NotEqual(firstStops, stops(first));
            BrushButton.BrushDialog.Close();
            model.SelectedContainer = second;
            // Only shows the second shape's gradient tab; nothing is picked there.
            StrokeGradient();
            BrushButton.BrushDialog.Close();
            // A single undo must revert the preset on the first shape; showing the second shape's
            // brush must neither add an undo step nor move the undo onto the second shape.
            TestProgram.Click(MainPage.Current.UndoButton);

            // Both shapes are back to their stops from before the edit.
            Assert.Equal(new[] { firstStops, secondStops }, new[] { stops(first), stops(second) });
        }

        [Fact]
        public void QRCodeLayerTextTypedInItsPanelIsSaved()
        {
            // The QR code layer is added with its text and selected.
            model.AddContainer(new QRCodeTextContainer("http://example.org/a"));
            var qr = Assert.IsType<QRCodeTextContainer>(model.SelectedContainer);

            var panel = Shown<QRCodeTextPropertyPanel>();
            Assert.Same(qr, panel.DataContext);
            Assert.Equal("http://example.org/a", panel.TextWords.Text);
            panel.TextWords.Text = "http://example.org/spring";

            // The counter shows the new text's 25 characters over 150.
            Assert.Equal("25/150", panel.textlen.Text);
            var saved = Assert.IsType<QRCodeTextContainer>(Assert.Single(SavedAndOpened().Containers));
            Assert.Equal("http://example.org/spring", saved.Text);
        }

        [Fact]
        public void TableCellPickedInTheTablePanelGetsItsTextFromTheCellPanel()
        {
            // A table of two rows and two columns: four cells, index 3 the last.
            model.AddContainer(new TableContainer(2, 2, 200, 100));
            var table = Assert.IsType<TableContainer>(model.SelectedContainer);

            var cells = Shown<TableControlForEdit>();
            // Single requires exactly one presenter showing that cell.
            var last = TestProgram.Descendants(cells).OfType<ContentPresenter>().Single(c => c.Content == table.Containers[3]);
            // A left press on the cell makes it the table's selected cell.
            last.RaiseEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs(new Point(2, 2)));
            Assert.Same(table.Containers[3], table.SelectedCell);
            // The cell panel appears once the selection's work runs, bound to that cell.
            var cell = Shown<CellTextPropertyPanel>();
            Assert.Same(table.Containers[3], cell.DataContext);
            cell.TextWords.Text = "合计";

            Assert.Equal("合计", table.Containers[3].Text);
            var saved = Assert.IsType<TableContainer>(Assert.Single(SavedAndOpened().Containers));
            Assert.Equal("合计", saved.Containers[3].Text);
        }

        [Fact]
        public void TableRowInsertedAndCellsMergedFromTheTablePanel()
        {
            model.AddContainer(new TableContainer(2, 2, 200, 100));
            var table = Assert.IsType<TableContainer>(model.SelectedContainer);
            Shown<TableControlForEdit>();

            // With two columns, one new row adds two cells: 3 rows, 6 cells.
            TestProgram.Click(Labelled("下方插入行"));
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal(6, table.Containers.Count);
            // Merges the selected cell with the one on its right.
            TestProgram.Click(Labelled("合并右侧单元格"));

            // The merged cell spans two columns; the cell it covers stays in the list with span 0.
            Assert.Equal(2, table.SelectedCell.ColumnSpan);
            Assert.Equal(0, table.Containers.Single(c => c.Row == table.SelectedCell.Row && c.Column == 1).ColumnSpan);
        }

        [Fact]
        public void PictureLayersEditInThePropertyAreaOpensTheImageEditor()
        {
            model.AddImageContainer(new WriteableBitmap(50, 40), false, false);
            var image = Assert.IsType<ImageContainer>(model.SelectedContainer);

            // The picture panel edits the layer's ForeFill brush, not the layer itself.
            Assert.Same(image.ForeFill, Shown<ImageBrushControl>().DataContext);
            TestProgram.Click(Labelled("编辑"));
            // The opened editor window is taken and closed, so later tests start without it.
            var edit = TestProgram.Opened<ImageEditWindow>();
            edit.Close();
        }

        /// <summary>With the picture panel's fixed ratio ticked, the frame's bottom-right handle dragged outward grows
        /// the frame at that ratio.</summary>
        [Fact]
        public void PictureFrameWithItsRatioFixedGrowsFromItsBottomRightHandle()
        {
            model.AddImageContainer(new WriteableBitmap(50, 40), false, false);
            var panel = Shown<ImageBrushControl>();
            panel.Prisoner.Width = 25;                          // the frame's size, which nothing in the view sets
            panel.Prisoner.Height = 20;
            // The first check box found, the fixed-ratio box.
            TestProgram.Find<CheckBox>(panel, c => true).IsChecked = true;
            double width = panel.Prisoner.Width, height = panel.Prisoner.Height;
            // The bottom-right handle: the diagonal resize cursor at the bottom edge.
            var handle = TestProgram.Find<Border>(panel.Prisoner, b => b.Cursor == Cursors.SizeNWSE && b.VerticalAlignment == VerticalAlignment.Bottom);
            handle.RaiseEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs(new Point(0, 0)));
            // A 10-pixel drag to the right with no vertical movement.
            handle.RaiseEvent(UIElement.MouseMoveEvent, new MouseEventArgs(new Point(10, 0)));
            handle.RaiseEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs(new Point(10, 0)));

            // Width 25 becomes 35; at the fixed ratio, height 20 becomes 20 * 35 / 25 = 28.
            Assert.Equal(width + 10, panel.Prisoner.Width, 6);
            Assert.Equal(height * (width + 10) / width, panel.Prisoner.Height, 6);
        }

        /// <summary>With the crop dialog's choice of the original size kept, a file that is no picture dropped on the
        /// picture panel is refused with its error and the layer keeps its picture.</summary>
        [Fact]
        public void FileThatIsNoPictureDroppedOnThePicturePanelWithAKeptCropChoiceLeavesThePicture()
        {
            model.AddImageContainer(new WriteableBitmap(50, 40), false, false);
            var panel = Shown<ImageBrushControl>();
            // The brush the panel edits; its URL is compared after the drop.
            var brush = (ImageBrushValue)panel.DataContext;
            string picture = brush.ImageBrushUrl;
            string file = Path.Combine(fixture.Folder, Guid.NewGuid().ToString("N") + ".tif");
            // Text in a .tif file, so the name claims a picture the contents are not.
            File.WriteAllText(file, "no picture");
            // The real error writer, restored in the finally block.
            var errors = Console.Error;
            var shown = new StringWriter();
            GlobalConfig.FixPX = 0;                             // as the crop dialog leaves it once its choice is kept
            // The refusal is written to standard error, captured here.
            Console.SetError(shown);
            try
            {
                // A drop of that one file on the panel's drop area.
                panel.PrisonFloor.RaiseEvent(UIElement.DropEvent, new DragEventArgs(new TestProgram.DroppedFiles(new FileInfo(file)), new Point(5, 5)));
                ViewTests.RunUntilIdle(2, 0.1);
            }
            finally
            {
                // Restored even if the drop throws, so later tests see the default error writer
                // and FixPX.
                Console.SetError(errors);
                GlobalConfig.FixPX = -1;
            }

            Assert.Contains("错误的文件格式或文件为空！", shown.ToString());
            // The layer still holds its original picture.
            Assert.Equal(picture, brush.ImageBrushUrl);
        }

        [Fact]
        public void PictureOfAPageAddedFromALocalFileEditsInThePropertyArea()
        {
            string file = Path.Combine(fixture.Folder, Guid.NewGuid().ToString("N") + ".png");
            // A 60 by 30 PNG written with System.Drawing.
            using (var bitmap = new System.Drawing.Bitmap(60, 30))
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            // The open dialog hands back this file when the local-file button asks.
            OpenFileDialog.NextFiles.Enqueue(new[] { file });
            TestProgram.Click(TestProgram.Find<Button>(MainPage.Current.Header, b => "本地文件".Equals(b.Content)));
            // The picture loads in queued work.
            ViewTests.RunUntilIdle(2, 0.1);
            // The page's only layer is the new picture; selecting it shows the picture panel.
            model.SelectedContainer = Assert.IsType<ImageContainer>(Assert.Single(model.SelectedPaper.Containers));

            TestProgram.Click(Labelled("编辑"));
            // Exactly one editor window must be open.
            var edit = Assert.Single(ChildWindow.OpenWindows.OfType<ImageEditWindow>());
            // The editor is the first child of the window's root.
            var editor = (Quarafen.ImageEditor.ImageEditor)edit.LayoutRoot.Children[0];
            var picture = ((Quarafen.ImageEditor.EditorViewModel)editor.DataContext).EditingProperty.EditingImage;
            // The editor holds the file's picture at its own size, 60 by 30.
            Assert.Equal(new[] { 60, 30 }, new[] { picture.PixelWidth, picture.PixelHeight });
            edit.Close();
        }

        [Fact]
        public void PageWidthInMillimetresSetsThePagesPixelsAtItsDpi()
        {
            // With no layer selected, the property area shows the page panel.
            model.SelectedContainer = null;
            var panel = Shown<PagePropertyPanel>();
            Assert.Same(model.SelectedPaper, panel.DataContext);
            // The constructor's page is 800 pixels wide.
            Assert.Equal(800, panel.PXWidth.Value);
            // The millimetre height is derived from the 600 pixel height at the page's DPI.
            Assert.Equal(GlobalConfig.PXTOMM(model.SelectedPaper.DPI, 600), panel.PrintHeight.Value, 6);

            // 254 millimetres is ten inches.
            panel.PrintWidth.Value = 254;

            // Ten inches times the DPI, rounded: at 96 DPI, 960 pixels.
            double pixels = Math.Round(254 / 25.4 * model.SelectedPaper.DPI);
            Assert.Equal(pixels, model.SelectedPaper.Width);
            // The saved page keeps the new width.
            Assert.Equal(pixels, SavedAndOpened().Width);
        }
    }
}
