/*
 * Drives the image editor's brush tools (橡皮擦, 画笔 and 消除笔) through ImageEditWindow the way a user
 * would. Each test opens the window with ImageEditorTests.OpenWindow and finds the tool's panel
 * and drawing control with Shown and Only. It then sets the panel's sliders, raises mouse strokes
 * with Stroke, and checks what the control draws or sends. Most tests end with
 * ImageEditorTests.OK, which requires the window's OK to put a new picture, of the opened size,
 * into the edited layer. Sliders are addressed by index, so they depend on the order in which the
 * panel yields them. The object-removal test marks the signed-in user as paid on the test server
 * and undoes that in finally.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Quarafen.ImageEditor;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// The brush tools of the image editor (橡皮擦, 画笔, 消除笔) as a user works them in ImageEditWindow: the brush and its
    /// size chosen in the panel, strokes made with the mouse on the brush's surface, the window's OK.
    /// </summary>
    public class ImageEditorBrushTests
    {
        /// <summary>A stroke of the left button on the surface through the points (in the coordinates of the panel holding it).</summary>
        static void Stroke(UIElement surface, params Point[] points)
        {
            // Each point is taken as relative to the surface's parent and mapped through the
            // parent's TransformToVisual(null), because the raised events carry positions in that
            // space rather than in the surface's own.
            var at = points.Select(p => ((UIElement)VisualTreeHelper.GetParent(surface)).TransformToVisual(null).Transform(p)).ToArray();
            // The press goes to the first point, a move to every point after it, and the release
            // to the last. A single point is therefore a click, with down and up at one place and
            // no move, which is how the background-eraser test uses it.
            surface.RaiseEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs(at[0]));
            foreach (var p in at.Skip(1)) surface.RaiseEvent(UIElement.MouseMoveEvent, new MouseEventArgs(p));
            surface.RaiseEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs(at.Last()));
        }

        /// <summary>
        /// Single fails when the tree holds no T or more than one, so each call also asserts that
        /// the control it finds is unique under root.
        /// </summary>
        static T Only<T>(DependencyObject root) { return TestProgram.Descendants(root).OfType<T>().Single(); }

        /// <summary>
        /// sliders[0], [1] and [2] mean the first, second and third Slider in the order
        /// TestProgram.Descendants yields them; a panel that reorders its sliders changes what
        /// every index sets.
        /// </summary>
        static Slider[] Sliders(DependencyObject panel) { return TestProgram.Descendants(panel).OfType<Slider>().ToArray(); }

        [Fact]
        public void EraserAndRestoreBrushChosenInThePanelStrokeAtTheirSizeAndTheWindowsOKAppliesTheWork()
        {
            // A 40 by 30 picture with the eraser chosen; the panel lists its brushes in a ListBox
            // whose first brush starts selected.
            ImageEditor editor = ImageEditorTests.OpenWindow(40, 30, "橡皮擦", out ImageEditWindow window);
            var eraser = Assert.IsType<EraserProperty>(ImageEditorTests.Tool(editor));
            var panel = ImageEditorTests.Shown<EraserPropertyPanel>(editor, "dddd");
            var control = ImageEditorTests.Shown<EraserControl>(editor);
            var tools = Only<ListBox>(panel);
            Assert.Same(eraser.tools[0], tools.SelectedItem);
            Slider[] sliders = Sliders(panel);
            Assert.Equal(15.0, sliders[0].Maximum);

            // The size is set to 6, and the other two sliders to 51 and 0.5. The stroke below must
            // show the size 6 as both the pen thickness and the virtual cursor's width.
            sliders[0].Value = 6;
            sliders[1].Value = 51;
            sliders[2].Value = 0.5;
            // The first brush draws on a PaintingControl over that brush's own EditingImage, so
            // its strokes edit that brush's copy of the picture.
            var rub = Only<PaintingControl>(control.paper);
            Assert.Same(eraser.tools[0].EditingImage, rub.im.Source);
            Assert.Equal(6.0, control.virtualcursor.Width);
            // Three points must yield a single PathG holding three segments, with a blur radius of
            // 16.
            Stroke(rub.hitpresenter, new Point(5, 5), new Point(10, 8), new Point(15, 10));
            var path = Assert.IsType<PathG>(rub.inkPresenter.Children.Single());
            Assert.Equal(new[] { 6.0, 16.0, 3 }, new[] { path.p.StrokeThickness, path.blur.Radius, path.fig.Segments.Count });
            // Opacity is split between the path and its pen, so their product is checked, to six
            // decimals, against 0.2.
            Assert.Equal(0.2, path.Opacity * path.p.Opacity, 6);

            // Choosing another brush in the list changes the eraser's SelectedTool and the control
            // on the paper. RunUntilIdle lets that swap finish before Only looks for the restore
            // brush's PaintRevert.
            tools.SelectedItem = eraser.tools[2];
            System.Windows.Threading.Dispatcher.Main.RunUntilIdle();
            var restore = Only<PaintRevert>(control.paper);
            Assert.Same(eraser.tools[2], eraser.SelectedTool);
            Assert.Same(eraser.tools[2].EditingImage, restore.im.ImageSource);
            // This is the same size slider the first brush used. Set to 10, it becomes the restore
            // stroke's width, and a two-point stroke leaves two stylus points.
            sliders[0].Value = 10;
            Stroke(restore.inkPresenter, new Point(20, 5), new Point(25, 10));
            Assert.Equal(new[] { 10.0, 2 }, new double[] { restore.inkPresenter.Strokes.Single().DrawingAttributes.Width, restore.inkPresenter.Strokes.Single().StylusPoints.Count });
            // IsPainted per brush after this sequence: the first, left for the third, reads false;
            // the second, never chosen here, stays null; the third, just stroked, reads true.
            Assert.Equal(new bool?[] { false, null, true }, eraser.tools.Select(brush => brush.IsPainted));

            // OK must replace the layer's picture and keep the opened 40 by 30.
            BitmapSource result = ImageEditorTests.OK(window);
            Assert.Equal(new[] { 40, 30 }, new[] { result.PixelWidth, result.PixelHeight });
        }

        [Fact]
        public void EraserChosenAfterThePaintBrushRubsThePictureNotThePaintBrushsBlankCanvas()
        {
            // The test opens on 画笔 and passes through 旋转 before 橡皮擦. The eraser must then come up
            // on its own EditingImage, not on a canvas left over from the paint brush.
            ImageEditor editor = ImageEditorTests.OpenWindow(40, 30, "画笔", out ImageEditWindow window);
            var menus = ((EditorViewModel)editor.DataContext).Menus;
            var list = (ListBox)editor.FindName("ccc");
            list.SelectedItem = menus.First(menu => menu.Text == "旋转");
            ViewTests.RunUntilIdle(1, 0.2);
            list.SelectedItem = menus.First(menu => menu.Text == "橡皮擦");
            ViewTests.RunUntilIdle(1, 0.2);

            var eraser = (EraserProperty)ImageEditorTests.Tool(editor);
            var rub = Only<PaintingControl>(ImageEditorTests.Shown<EraserControl>(editor).paper);
            Assert.Same(eraser.EditingImage, rub.im.Source);
        }

        [Fact]
        public void BackgroundEraserKeysOutTheColourClickedAndSkipsTransparentPixels()
        {
            ImageEditor editor = ImageEditorTests.OpenWindow(40, 30, "橡皮擦", out ImageEditWindow window);
            var eraser = (EraserProperty)ImageEditorTests.Tool(editor);
            // Choosing the second brush shows a magicBrush, whose inkPresenter is an Image over
            // that brush's EditingImage.
            Only<ListBox>(ImageEditorTests.Shown<EraserPropertyPanel>(editor, "dddd")).SelectedItem = eraser.tools[1];
            var wand = Only<magicBrush>(ImageEditorTests.Shown<EraserControl>(editor).paper);
            Image image = wand.inkPresenter;
            Assert.Same(eraser.tools[1].EditingImage, image.Source);

            ImageSource before = image.Source;
            // (10, 29) lies on the bottom row, which MakePicture leaves unwritten. The click must
            // therefore leave the same source in place, even though the brush now counts as
            // painted.
            Stroke(image, new Point(10, 29));
            Assert.Same(before, image.Source);
            Assert.True(eraser.tools[1].IsPainted);

            // (30, 15) falls in the blue right half, so the picture is replaced. aleffect's centre
            // is the click divided by the picture's size, 30 / 40 = 0.75 and 15 / 30 = 0.5, and
            // its colour key stays Transparent.
            Stroke(image, new Point(30, 15));
            Assert.NotSame(before, image.Source);
            Assert.Equal(new Point(0.75, 0.5), wand.aleffect.CenterValue);
            Assert.Equal(Colors.Transparent, wand.aleffect.ColorKeyValue);
        }

        [Fact]
        public void PaintBrushOfTheChosenColourSizeAndOpacityStampsTheBrushAndTheWindowsOKKeepsThePicturesSize()
        {
            // A 400 by 300 picture leaves room for a 120-wide brush. The paint tool reuses
            // EraserPropertyPanel in dddd, with the size on the first slider.
            ImageEditor editor = ImageEditorTests.OpenWindow(400, 300, "画笔", out ImageEditWindow window);
            var paint = Assert.IsType<PaintProperty>(ImageEditorTests.Tool(editor));
            var panel = ImageEditorTests.Shown<EraserPropertyPanel>(editor, "dddd");
            Slider[] sliders = Sliders(panel);
            sliders[0].Value = 120;
            sliders[1].Value = 51;
            // The colour picker writes into the first brush's BrushColor.
            Only<Quarafen.CommonControls.ColorPicker>(panel).SelectedColor = Colors.Red;
            Assert.Equal(Colors.Red, paint.tools[0].BrushColor);

            var brush = Only<PaintingControl>(ImageEditorTests.Shown<PaintControl>(editor).paper);
            Stroke(brush.hitpresenter, new Point(150, 150), new Point(160, 150), new Point(170, 155));
            // After the stroke, the run lets the stamps be built. The ink layer must then hold one
            // Grid at opacity 0.2, with one stamp per point, three here.
            System.Windows.Threading.Dispatcher.Main.RunUntilIdle();
            var stamps = Assert.IsType<Grid>(brush.inkPresenter.Children.Single());
            Assert.Equal(0.2, stamps.Opacity);
            Assert.Equal(3, stamps.Children.Count);
            var stamp = Assert.IsType<ContentControl>(stamps.Children[0]);
            Assert.Equal(120.0, Assert.IsType<Ellipse>(VisualTreeHelper.GetChild(stamp, 0)).Width);
            // Each stamp is centred on its point: for the first, at (150, 150), both margins are
            // 150 - 120 / 2 = 90.
            Assert.Equal(new Thickness(90, 90, 0, 0), stamp.Margin);

            BitmapSource result = ImageEditorTests.OK(window);
            Assert.Equal(new[] { 400, 300 }, new[] { result.PixelWidth, result.PixelHeight });
        }

        [Fact]
        public void ObjectRemovalSendsThePictureWithTheStrokesAndThePaidOKKeepsTheAnswer()
        {
            // Signs a user in and marks them paid on the test server. The finally block undoes
            // both, so later tests, which share this program and run one at a time, start signed
            // out and unpaid.
            string user = StoreAndMobileTests.SignIn();
            TestProgram.Server.SetPaid(user, true);
            try
            {
                ImageEditor editor = ImageEditorTests.OpenWindow(40, 30, "消除笔", out ImageEditWindow window);
                var dewater = Assert.IsType<DewaterProperty>(ImageEditorTests.Tool(editor));
                var panel = ImageEditorTests.Shown<EraserPropertyPanel>(editor, "dddd");
                var control = ImageEditorTests.Shown<DewaterControl>(editor);
                // The brush sits in the control's mask layer, while imagedesplay shows the tool's
                // EditingImage.
                var brush = Only<DewaterPaintingControl>(control.mask);
                Assert.Same(dewater.EditingImage, control.imagedesplay.Source);
                // A dot stroke followed by 清除 checks that the clear button empties the ink, so the
                // stroke measured after it is the only one present.
                Stroke(brush.hitpresenter, new Point(5, 5));
                TestProgram.Click(ImageEditorTests.Labelled(panel, "清除"));
                Assert.Empty(brush.inkPresenter.Children);
                Sliders(panel)[0].Value = 8;
                Stroke(brush.hitpresenter, new Point(10, 10), new Point(20, 12));
                Assert.Equal(8.0, Assert.IsType<PathG>(brush.inkPresenter.Children.Single()).p.StrokeThickness);

                // 消除 posts the picture to the image service. WaitFor polls until the displayed
                // source has become a BitmapImage, which marks the answer's arrival.
                TestProgram.Click(ImageEditorTests.Labelled(panel, "消除"));
                StoreAndMobileTests.WaitFor(() => control.imagedesplay.Source is BitmapImage);
                // Sent reads back the posted JSON; a non-empty mask member shows that the strokes
                // went with the picture.
                Assert.NotEmpty((string)ImageEditorTests.Sent(control).Element("mask"));
                var answer = (BitmapSource)control.imagedesplay.Source;
                Assert.Equal(new[] { 40, 30 }, new[] { answer.PixelWidth, answer.PixelHeight });
                // The answer and the paper both keep 40 by 30, and the ink is cleared once the
                // answer is shown.
                Assert.Equal(new[] { 40.0, 30.0 }, new[] { control.paper.Width, control.paper.Height });
                Assert.Empty(brush.inkPresenter.Children);
                // The editor now records a paid request, and the OK below gets its message box
                // answered through MessageBox.NextResult.
                Assert.True(editor.IsPayed());

                MessageBox.NextResult = MessageBoxResult.OK;                                   // spends the points
                BitmapSource result = ImageEditorTests.OK(window);
                Assert.Equal(new[] { 40, 30 }, new[] { result.PixelWidth, result.PixelHeight });
            }
            finally
            {
                // These steps run even when an assertion fails, so the paid flag and the sign-in
                // never leak into the next test.
                TestProgram.Server.SetPaid(user, false);
                StoreAndMobileTests.SignOut();
            }
        }
    }
}
