/*
 * Opens the image editor in two ways and checks the behaviour of each of its tools. Open builds it
 * directly with a tool index; OpenWindow reaches it as a user does, through a picture layer and
 * EditConfirmWindow, then picks the tool by its menu text. The tools covered are cut, resize,
 * super resolution, rotate, colour, effects, matting, skin and sky. Tests find the tool's control
 * in currenteditor and its panel in dddd, press buttons found by their labels, and often finish
 * with OK, which requires the edited layer's brush to receive a new picture. The assembly
 * attribute makes all tests run one at a time, since they share MainPage.viewModel, the stage, and
 * static hooks such as MessageBox.NextResult and OpenFileDialog.NextFiles.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Quarafen.ImageEditor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValriLia.Tests
{
    /// <summary>
    /// The image editor as 002's ImageEditWindow opens it (a bitmap, the cache path, the tool's index), driven
    /// through its tools. The stand-in draws nothing, so a result that a tool makes by rendering a visual is
    /// transparent: those tests read the sizes the tool computes; pixels are read where the tool writes them.
    /// </summary>
    public class ImageEditorTests
    {
        /// <summary>
        /// Opaque ARGB values as WriteableBitmap.Pixels stores them, with alpha FF in the top byte.
        /// unchecked lets these values, which exceed int.MaxValue, wrap to negative ints.
        /// </summary>
        const int Red = unchecked((int)0xFFFF0000);
        const int Blue = unchecked((int)0xFF0000FF);

        /// <summary>A picture of width by height: the left half red, the right half blue, the last row transparent.</summary>
        internal static WriteableBitmap MakePicture(int width, int height)
        {
            var picture = new WriteableBitmap(width, height);
            // The loop stops at height - 1, so the last row stays as the new bitmap left it. width
            // / 2 is integer division: for width 41, columns 0 to 19 are red and column 20 onward
            // is blue.
            for (int y = 0; y < height - 1; y++)
                for (int x = 0; x < width; x++)
                    picture.Pixels[y * width + x] = x < width / 2 ? Red : Blue;
            return picture;
        }

        /// <summary>The editor, alone in the shown tree and loaded, with the tool's control in its presenter.</summary>
        internal static ImageEditor Open(BitmapSource picture, int actionindex)
        {
            TestProgram.Ready();
            // The cache folder is the temp path plus ValriLia.Tests with a trailing separator, so
            // file names can be appended straight to it. actionindex picks the tool that is shown
            // first.
            var editor = new ImageEditor(picture, Path.GetTempPath() + "ValriLia.Tests" + Path.DirectorySeparatorChar, actionindex);
            TestProgram.Stage.Children.Add(editor);
            // Running the dispatcher to idle lets the editor load and its tool's template fill
            // currenteditor before callers look into the tree.
            Dispatcher.Main.RunUntilIdle();
            return editor;
        }

        /// <summary>ImageEditWindow as a user reaches it: a picture layer of width by height added to the page and edited
        /// (编辑 in EditConfirmWindow), then, once the window has shown, the tool chosen in the editor's own list. The layer leaves the page again.</summary>
        internal static ImageEditor OpenWindow(int width, int height, string tool, out ValriLia.ImageEditWindow window)
        {
            TestProgram.Ready();
            var model = ValriLia.MainPage.viewModel;
            // The picture becomes the selected container. Edit opens EditConfirmWindow, whose
            // EditButton opens ImageEditWindow.
            model.AddImageContainer(MakePicture(width, height), false, false);
            var layer = model.SelectedContainer;
            layer.Edit();
            TestProgram.Click(TestProgram.Opened<ValriLia.EditConfirmWindow>().EditButton);
            window = TestProgram.Opened<ValriLia.ImageEditWindow>();
            // The layer leaves the page once the window is open; OK later reaches the edited brush
            // through the view model's editingimagebrush, not through the page.
            model.SelectedPaper.Containers.Remove(layer);
            ViewTests.RunUntilIdle(1, 0.2);
            var editor = (ImageEditor)window.LayoutRoot.Children[0];
            ((ListBox)editor.FindName("ccc")).SelectedItem = ((EditorViewModel)editor.DataContext).Menus.First(menu => menu.Text == tool);
            // The tool is chosen in the editor's ccc list by its menu text, and the run afterwards
            // lets the new tool's control and panel appear.
            ViewTests.RunUntilIdle(1, 0.2);
            return editor;
        }

        /// <summary>The window's OK: the picture that EditImage puts in the edited layer's brush in place of the first.</summary>
        internal static BitmapSource OK(ValriLia.ImageEditWindow window)
        {
            // The picture is taken before the click so it can be compared by reference; the helper
            // fails unless the click put a different image object into the brush.
            var brush = ValriLia.MainPage.viewModel.editingimagebrush;
            BitmapSource before = brush.ImageFrom.Image;
            TestProgram.Click(window.OKButton);
            ViewTests.RunUntilIdle(2, 0.2);
            Assert.NotSame(before, brush.ImageFrom.Image);
            return brush.ImageFrom.Image;
        }

        /// <summary>The button under root that shows that label.</summary>
        internal static Button Labelled(DependencyObject root, string label)
        {
            // Single fails when no button, or more than one, under root carries the label, so each
            // label must be unique within the searched subtree.
            return Buttons(root).Single(button => (string)button.Content == label);
        }

        internal static PropertyBase Tool(ImageEditor editor)
        {
            // The tool in use is the view model's EditingProperty; tests cast it to the concrete
            // property class they expect.
            return ((EditorViewModel)editor.DataContext).EditingProperty;
        }

        /// <summary>What the editor shows for its tool: the control in its presenter (or the panel in "dddd").</summary>
        internal static T Shown<T>(ImageEditor editor, string presenter = "currenteditor")
        {
            // The presenter's first visual child is what is shown: currenteditor holds the tool's
            // control and dddd its panel. Assert.IsType fails for any other type.
            return Assert.IsType<T>(VisualTreeHelper.GetChild((DependencyObject)editor.FindName(presenter), 0));
        }

        /// <summary>The JSON body that the tool's control sends to the image service, read as JSON.</summary>
        internal static System.Xml.Linq.XElement Sent(UserControl control)
        {
            // postData is private, so it is read by reflection from the control's own type; the
            // control must already have built a request.
            var body = (string)control.GetType().GetField("postData", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(control);
            // JsonReaderWriterFactory maps the JSON to XML: the object becomes a root element with
            // one child per member. A body such as {"param":"4"} therefore gives "4" from
            // Element("param").
            using (var reader = System.Runtime.Serialization.Json.JsonReaderWriterFactory.CreateJsonReader(System.Text.Encoding.UTF8.GetBytes(body), System.Xml.XmlDictionaryReaderQuotas.Max))
                return System.Xml.Linq.XElement.Load(reader);
        }

        /// <summary>
        /// Presses the button through its automation peer, which raises Click as a user's press
        /// would, without any mouse events.
        /// </summary>
        internal static void Click(Button button)
        {
            ((IInvokeProvider)new ButtonAutomationPeer(button)).Invoke();
        }

        static Button[] Buttons(DependencyObject root)
        {
            var found = new System.Collections.Generic.List<Button>();
            // Depth first: each Button child is added before the buttons inside it, so
            // Buttons(dialog)[0] is the first button met in that walk.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                if (child is Button) found.Add((Button)child);
                found.AddRange(Buttons(child));
            }
            return found.ToArray();
        }

        [Theory]
        [InlineData(3, typeof(ColorControl), null)]
        [InlineData(6, typeof(StyleControl), typeof(StylePropertyPanel))]
        [InlineData(7, typeof(MatControl), typeof(MatPropertyPanel))]
        [InlineData(10, typeof(DewaterControl), typeof(EraserPropertyPanel))]
        public void EachToolIsShownByTheTemplateOfItsType(int actionindex, System.Type control, System.Type panel)
        {
            // Open takes an index rather than a menu text. A null panel type means dddd is
            // expected to have no child, as for index 3.
            ImageEditor editor = Open(MakePicture(40, 30), actionindex);

            Assert.IsType(control, VisualTreeHelper.GetChild((DependencyObject)editor.FindName("currenteditor"), 0));
            var panels = (DependencyObject)editor.FindName("dddd");
            Assert.Equal(panel, VisualTreeHelper.GetChildrenCount(panels) == 0 ? null : VisualTreeHelper.GetChild(panels, 0).GetType());
        }

        [Fact]
        public void FrameDraggedCutsRestoreUndoesAndTheResizeDialogScalesThePictureThatOKPutsInTheLayer()
        {
            ValriLia.ImageEditWindow window;
            ImageEditor editor = OpenWindow(40, 30, "裁剪", out window);
            // resize11 is a named handle inside the cut frame's ad.
            var corner = (UIElement)Shown<CutControl>(editor).ad.FindName("resize11");
            var panel = Shown<CutPropertyPanel>(editor, "dddd");

            // The press lands at the picture's far corner (40, 30), with a first move at the same
            // place, then a drag to (20, 10). The corner moves by 20 each way, so the 40 by 30
            // frame becomes 20 by 10, which 裁剪 then cuts.
            corner.RaiseEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs(new Point(40, 30)));
            corner.RaiseEvent(UIElement.MouseMoveEvent, new MouseEventArgs(new Point(40, 30)));
            corner.RaiseEvent(UIElement.MouseMoveEvent, new MouseEventArgs(new Point(20, 10)));
            corner.RaiseEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs(new Point(20, 10)));
            Click(Labelled(panel, "裁剪"));
            Assert.Equal(new[] { 20, 10 }, new[] { editor.GetResultImage().PixelWidth, editor.GetResultImage().PixelHeight });
            // 还原 sits on the editor, not the panel; it undoes the cut and leaves GetResultImage
            // null.
            Click(Labelled(editor, "还原"));
            Assert.Null(editor.GetResultImage());

            // Resizing starts from the restored 40 by 30. Width 20 in PXWidth gives height 15,
            // keeping 40 : 30, and the first button met in the dialog confirms it.
            Click(Labelled(panel, "调整尺寸"));
            var dialog = TestProgram.Opened<ResizeWidow>();
            ((NumericUpDown)dialog.FindName("PXWidth")).Value = 20;
            Click(Buttons(dialog)[0]);

            BitmapSource result = OK(window);
            Assert.Equal(new[] { 20, 15 }, new[] { result.PixelWidth, result.PixelHeight });
        }

        [Fact]
        public void SuperResolutionShowsTheServersPictureFourTimesLargerAndOKAsksForPoints()
        {
            ValriLia.ImageEditWindow window;
            // A 64 by 48 picture, so the expected answer is four times larger at 256 by 192.
            ImageEditor editor = OpenWindow(64, 48, "裁剪", out window);
            var control = Shown<CutControl>(editor);

            // 提高分辨率 sits on the cut panel; the longer run waits for the server's answer.
            Click(Labelled(Shown<CutPropertyPanel>(editor, "dddd"), "提高分辨率"));
            ViewTests.RunUntilIdle(10, 0.5);
            // The request's param member carries the scale factor 4.
            Assert.Equal("4", (string)Sent(control).Element("param"));
            // The control shows the server's answer: the picture enlarged 4 times, red on the left, blue on the right.
            var shown = new WriteableBitmap((BitmapSource)control.imagedesplay.Source);
            Assert.Equal(new[] { 256, 192 }, new[] { shown.PixelWidth, shown.PixelHeight });
            // Row 90 lies among the filled rows. Column 40 is in the left half (below 128) and
            // column 216 in the right, so red and blue show that both halves survived the
            // enlargement.
            Assert.Equal(new[] { Red, Blue }, new[] { shown.Pixels[90 * 256 + 40], shown.Pixels[90 * 256 + 216] });
            // CutProperty's Width and Height follow the enlarged picture.
            Assert.Equal(new[] { 256.0, 192.0 }, new[] { ((CutProperty)Tool(editor)).Width, ((CutProperty)Tool(editor)).Height });

            // OK is clicked directly rather than through OK(window). No MessageBox.NextResult is
            // set here, and the window is expected to stay among OpenWindows while IsPayed reports
            // the paid request.
            TestProgram.Click(window.OKButton);
            ViewTests.RunUntilIdle(5, 0.5);
            Assert.True(editor.IsPayed());
            Assert.Contains(window, ChildWindow.OpenWindows);
        }

        [Fact]
        public void TurnAndFlipButtonsTurnThePictureThatOKPutsInTheLayer()
        {
            ValriLia.ImageEditWindow window;
            ImageEditor editor = OpenWindow(40, 30, "旋转", out window);
            var paper = (Grid)Shown<RotateControl>(editor).FindName("paper");
            var panel = Shown<RotatePropertyPanel>(editor, "dddd");

            // One left turn swaps the sides to 30 by 40. One horizontal flip leaves XFlipEffect on
            // the picture, while the two vertical flips cancel and leave paper without an effect.
            Click(Labelled(panel, "向左旋转"));
            Click(Labelled(panel, "水平翻转"));
            Click(Labelled(panel, "垂直翻转"));
            Click(Labelled(panel, "垂直翻转"));
            var picture = (Image)paper.Children[0];
            Assert.Equal(new[] { 30.0, 40.0 }, new[] { paper.Width, paper.Height });
            Assert.IsType<Quarafen.ImageEditor.XFlipEffect>(picture.Effect);
            Assert.Null(paper.Effect);

            BitmapSource result = OK(window);
            Assert.Equal(new[] { 30, 40 }, new[] { result.PixelWidth, result.PixelHeight });
        }

        [Fact]
        public void ColourSlidersTintThePictureThatOKPutsInTheLayerAndGoBackToTheirDefaults()
        {
            ValriLia.ImageEditWindow window;
            ImageEditor editor = OpenWindow(40, 30, "调色", out window);
            var colour = (ColorProperty)Tool(editor);
            // Sliders by index: slider 0 feeds ScphEffect's brightness and slider 6
            // ShiftHueEffect's hue shift.
            Slider[] sliders = TestProgram.Descendants(Shown<ColorPropertyPanel>(editor, "dddd")).OfType<Slider>().ToArray();

            sliders[0].Value = 0.3;
            sliders[6].Value = 0.5;
            Assert.Equal(new[] { 0.3, 0.5 }, new[] { ((ScphEffect)colour.ScphEffect).BrightnessValue, ((ShiftHueEffect)colour.HueEffect).HueShiftValue });

            BitmapSource result = OK(window);
            Assert.Equal(new[] { 40, 30 }, new[] { result.PixelWidth, result.PixelHeight });
            // After OK the sliders are back at their defaults: 0 for the two moved here, and 1 for
            // slider 5, which the test never touched.
            Assert.Equal(new[] { 0.0, 0.0, 1.0 }, new[] { sliders[0].Value, sliders[6].Value, sliders[5].Value });
        }

        [Fact]
        public void EffectChosenInTheListIsAppliedByItsButtonAndOKPutsThePictureInTheLayer()
        {
            ValriLia.ImageEditWindow window;
            ImageEditor editor = OpenWindow(40, 30, "特效", out window);
            var effects = (ListEffectProperty)Tool(editor);
            // The panel's Accordion acc lists Effects; the control's grid eff holds the picture
            // and carries the previewed effect.
            var list = (Accordion)Shown<StylePropertyPanel>(editor, "dddd").FindName("acc");
            var centre = (Grid)Shown<StyleControl>(editor).FindName("eff");
            Assert.Null(effects.SelectedEffect);
            Assert.Same(effects.EditingImage, ((Image)centre.Children[0]).Source);

            // Selecting the first effect and moving its first slider to 20 sets the previewed
            // PixelateEffect's PixelWCounts. The item's container is needed to reach that slider.
            list.SelectedItem = effects.Effects[0];
            var item = (AccordionItem)list.ItemContainerGenerator.ContainerFromItem(effects.Effects[0]);
            TestProgram.Descendants(item).OfType<Slider>().First().Value = 20;
            Assert.Same(effects.Effects[0], effects.SelectedEffect);
            Assert.Equal(20, ((PixelateEffect)centre.Effect).PixelWCounts);

            // 应用 bakes the effect in: the selection and the preview effect are cleared, and the
            // effect's settings return to default, as isdefault reports.
            Click(Labelled(item, "应用"));
            Assert.Null(effects.SelectedEffect);
            Assert.Null(centre.Effect);
            Assert.True(effects.Effects[0].Effect.isdefault());
            BitmapSource result = OK(window);
            Assert.Equal(new[] { 40, 30 }, new[] { result.PixelWidth, result.PixelHeight });
        }

        [Fact]
        public void MattingInTheChosenModeIsKeptWhenTheToolIsLeft()
        {
            ValriLia.ImageEditWindow window;
            ImageEditor editor = OpenWindow(48, 40, "抠图", out window);
            var panel = Shown<MatPropertyPanel>(editor, "dddd");
            // The longer run lets the panel finish loading before a mode is chosen.
            ViewTests.RunUntilIdle(10, 0.5);

            ((ListBox)panel.FindName("modes")).SelectedItem = MatProperty.MatModeClasses[2];
            // 抠图 with the third mode class selected in modes asks for a type in
            // MatTypeSelectDialog, and that dialog's OK starts the matting.
            Click(Labelled(panel, "抠图"));
            var dialog = TestProgram.Opened<MatTypeSelectDialog>();
            Click(dialog.OKButton);
            ViewTests.RunUntilIdle(10, 0.5);
            Assert.False(dialog.IsOpen);
            // MatModeClasses and SelectedMatModeClass are read on the type, so the chosen mode is
            // shared beyond this editor and stays set for later tests.
            Assert.Equal(MatMode.Human, MatProperty.SelectedMatModeClass.Mode);

            ((ListBox)editor.FindName("ccc")).SelectedItem = ((EditorViewModel)editor.DataContext).Menus.First(menu => menu.Text == "旋转");
            // Leaving the tool raises CatchConfirm. Its OK keeps the matted picture as the
            // editor's result, at the opened 48 by 40, and the rotate tool takes over.
            Click(TestProgram.Opened<CatchConfirm>().OKButton);
            ViewTests.RunUntilIdle(1, 0.2);
            BitmapSource result = editor.GetResultImage();
            Assert.Equal(new[] { 48, 40 }, new[] { result.PixelWidth, result.PixelHeight });
            Assert.IsType<RotateProperty>(Tool(editor));
        }

        [Fact]
        public void SkinSlidersSetWhatTheUploadSendsAndOKPutsTheServersPictureInTheLayer()
        {
            ValriLia.ImageEditWindow window;
            ImageEditor editor = OpenWindow(40, 30, "美肤", out window);
            var skin = (SkinProperty)Tool(editor);
            var panel = Shown<SkinPropertyPanel>(editor, "dddd");
            Slider[] sliders = TestProgram.Descendants(panel).OfType<Slider>().ToArray();

            // Sliders 0, 1 and 2 map to Sharp, Smooth and White.
            sliders[0].Value = 1.5;
            sliders[1].Value = 0.4;
            sliders[2].Value = 0.5;
            Assert.Equal(new[] { 1.5, 0.4, 0.5 }, new[] { skin.Sharp, skin.Smooth, skin.White });
            // 美肤 uploads with those values; once the answer arrives, the shown source is no longer
            // EditingImage.
            Click(Labelled(panel, "美肤"));
            ViewTests.RunUntilIdle(10, 0.5);
            var shown = (BitmapSource)Shown<SkinControl>(editor).imagedesplay.Source;
            Assert.NotSame(skin.EditingImage, shown);

            BitmapSource result = OK(window);
            Assert.Equal(new[] { 40, 30 }, new[] { result.PixelWidth, result.PixelHeight });
        }

        [Fact]
        public void SkyChosenInTheListOrOpenedFromAFileIsKeptWhenTheToolIsLeft()
        {
            ValriLia.ImageEditWindow window;
            ImageEditor editor = OpenWindow(40, 30, "换天空", out window);
            var sky = (SkyChangeProperty)Tool(editor);
            var panel = Shown<SkyChangePropertyPanel>(editor, "dddd");
            var shown = Shown<SkyChangeControl>(editor).imagedesplay;
            var list = (ListBox)panel.FindName("styleList");
            // The sky list holds five styles.
            Assert.Equal(5, list.Items.Count);

            // Choosing a style fetches the new sky, so the shown source stops being EditingImage.
            list.SelectedItem = sky.Styles[1];
            ViewTests.RunUntilIdle(10, 0.5);
            var chosen = (BitmapSource)shown.Source;
            Assert.NotSame(sky.EditingImage, chosen);
            string file = Path.Combine(TestProgram.Folder, "sky.png");
            // A 20 by 10 PNG written with System.Drawing is queued as the next open-file dialog's
            // answer, which 打开图片 consumes.
            using (var own = new System.Drawing.Bitmap(20, 10)) own.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            OpenFileDialog.NextFiles.Enqueue(new[] { file });
            Click(Labelled(panel, "打开图片"));
            ViewTests.RunUntilIdle(10, 0.5);
            Assert.NotSame(chosen, shown.Source);

            ((ListBox)editor.FindName("ccc")).SelectedItem = ((EditorViewModel)editor.DataContext).Menus.First(menu => menu.Text == "旋转");
            // Confirming on leaving keeps the shown picture itself, the same object, as the
            // result, still 40 by 30 whatever the sky's own size.
            Click(TestProgram.Opened<CatchConfirm>().OKButton);
            ViewTests.RunUntilIdle(1, 0.2);
            Assert.Same(shown.Source, editor.GetResultImage());
            Assert.Equal(new[] { 40, 30 }, new[] { editor.GetResultImage().PixelWidth, editor.GetResultImage().PixelHeight });
        }

        [Fact]
        public void SecondSkyChosenAfterAnAnsweredOneIsAppliedToo()
        {
            ValriLia.ImageEditWindow window;
            ImageEditor editor = OpenWindow(40, 30, "换天空", out window);
            var sky = (SkyChangeProperty)Tool(editor);
            var shown = Shown<SkyChangeControl>(editor).imagedesplay;
            var list = (ListBox)Shown<SkyChangePropertyPanel>(editor, "dddd").FindName("styleList");

            // The second style is chosen only after the first answer is shown, checking that a
            // later choice is still applied.
            list.SelectedItem = sky.Styles[1];
            ViewTests.RunUntilIdle(10, 0.5);
            ImageSource first = shown.Source;
            Assert.NotSame(sky.EditingImage, first);
            list.SelectedItem = sky.Styles[2];
            ViewTests.RunUntilIdle(10, 0.5);
            Assert.NotSame(first, shown.Source);
            // The Loader, read on EditorViewModel's type, must report not busy once both answers
            // have been shown.
            Assert.False(EditorViewModel.Loader.IsBusy);
        }
    }
}
