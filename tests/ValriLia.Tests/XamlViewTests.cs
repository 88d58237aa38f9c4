/*
 * Checks views built from .xaml by InitializeComponent, and markup read by XamlReader.Load. The
 * cases are the image editor's CatchConfirm prompt, a Storyboard that finds its target by
 * TargetName, and a saved design in its rewritten form. The design test also turns the clip kept
 * as tooltip text back into geometry, by placing that text in a Rectangle's Clip in fresh markup.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Quarafen.ImageEditor;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// Views built by InitializeComponent from their .xaml, and designs saved as XAML read back by XamlReader.
    /// </summary>
    public class XamlViewTests
    {
        [Fact]
        public void LeavingAToolWithPendingWorkAsksInCatchConfirmAndFollowsTheAnswer()
        {
            // A 40×30 picture opens, with the rotate tool as the current editing property.
            ImageEditor editor = ImageEditorTests.Open(ImageEditorTests.MakePicture(40, 30), 1);
            var model = (EditorViewModel)editor.DataContext;
            var rotate = (RotateProperty)model.EditingProperty;
            // One right rotation is the pending work that makes leaving the tool ask first.
            rotate.RightRotatecommand.Execute(null);

            // Choosing a menu while the rotation is pending opens CatchConfirm instead of
            // switching tools.
            model.SelectedMenu = model.Menus[0];
            var confirm = Assert.IsType<CatchConfirm>(ChildWindow.OpenWindows.Last());
            Assert.IsType<Grid>(confirm.FindName("LayoutRoot"));
            // Cancel keeps the rotate tool and its 90-degree angle.
            ImageEditorTests.Click((Button)confirm.FindName("CancelButton"));
            Assert.Same(rotate, model.EditingProperty);
            Assert.Equal(90.0, rotate.RotateAngle);

            // The same choice asks again. This time OK applies the rotation and switches to the
            // cut tool, so the 40×30 result becomes 30×40.
            model.SelectedMenu = model.Menus[0];
            ImageEditorTests.Click((Button)((ChildWindow)ChildWindow.OpenWindows.Last()).FindName("OKButton"));
            Assert.IsType<CutProperty>(model.EditingProperty);
            Assert.Equal(new[] { 30, 40 }, new[] { editor.GetResultImage().PixelWidth, editor.GetResultImage().PixelHeight });
            Assert.Empty(ChildWindow.OpenWindows.OfType<CatchConfirm>());
        }

        [Fact]
        public void StoryboardReadFromXamlAnimatesTheElementItNames()
        {
            var root = (Grid)XamlReader.Load(@"<Grid xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                <Grid.Resources><Storyboard x:Key=""fade""><DoubleAnimation Storyboard.TargetName=""box"" Storyboard.TargetProperty=""Opacity"" To=""0.25"" /></Storyboard></Grid.Resources>
                <Rectangle x:Name=""box"" /></Grid>");

            ((System.Windows.Media.Animation.Storyboard)root.Resources["fade"]).Begin();
            // The dispatcher is drained after Begin so the animation runs before Opacity is read.
            System.Windows.Threading.Dispatcher.Main.RunUntilIdle();

            Assert.Equal(0.25, ((Rectangle)root.FindName("box")).Opacity);
        }

        /// <summary>
        /// A page saved as XAML in the form AddPaperByXAMLWindow reads after its rewrite (x:Name as Name, Source and
        /// Data as Tag, Clip as a tooltip string): a UserControl whose Grid holds the page Canvas.
        /// </summary>
        const string Design =
            @"<UserControl xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                <Grid>
                  <Canvas Name=""名片"" Width=""300"" Height=""200"">
                    <Canvas Name=""图层1"" Canvas.Left=""10"" Canvas.Top=""20"" Width=""120"" Height=""50"">
                      <TextBlock Name=""标题"" Canvas.Left=""5.5"" Canvas.Top=""6"" FontSize=""12""><Run Text=""Valri"" /><Run Text=""Lia"" /></TextBlock>
                    </Canvas>
                    <Image Name=""缩略图_300"" Canvas.Left=""40"" Canvas.Top=""60"" Width=""80"" Height=""40"" Tag=""images/photo.png""
                           ToolTipService.ToolTip=""M 0,0 L 80,0 L 40,40 Z"" />
                    <Path Canvas.Left=""150"" Canvas.Top=""100"" Fill=""#FF102030"" Tag=""M0,0 L10,10"" />
                  </Canvas>
                </Grid>
              </UserControl>";

        [Fact]
        public void SavedDesignLoadsWithItsContainersTextsPositionsAndClip()
        {
            var design = (UserControl)XamlReader.Load(Design);

            var page = (Canvas)((Grid)design.Content).Children[0];
            Assert.Equal("名片", page.Name);
            Assert.Equal(new[] { 300.0, 200.0 }, new[] { page.Width, page.Height });
            var layer = (Canvas)page.Children[0];
            // Only the first two children are checked, because the Path has no Name.
            Assert.Equal(new[] { "图层1", "缩略图_300" }, page.Children.Cast<FrameworkElement>().Take(2).Select(e => e.Name));
            Assert.Equal(new[] { 10.0, 20.0 }, new[] { Canvas.GetLeft(layer), Canvas.GetTop(layer) });
            var title = (TextBlock)layer.Children[0];
            // Text joins the two Runs, so "Valri" and "Lia" read as one string.
            Assert.Equal("ValriLia", title.Text);
            Assert.Equal(new[] { "Valri", "Lia" }, title.Inlines.Cast<Run>().Select(r => r.Text));
            Assert.Equal(new[] { 5.5, 6.0, 12.0 }, new[] { Canvas.GetLeft(title), Canvas.GetTop(title), title.FontSize });
            var path = (Path)page.Children[2];
            Assert.Equal(Color.FromArgb(0xFF, 0x10, 0x20, 0x30), ((SolidColorBrush)path.Fill).Color);
            // The Path's geometry survives as its Tag text, unchanged.
            Assert.Equal("M0,0 L10,10", path.Tag);

            var photo = (Image)page.Children[1];
            Assert.Equal("images/photo.png", photo.Tag);
            // The tooltip holds the clip as path text. It is parsed by setting it as a Rectangle's
            // Clip attribute in new markup.
            string clip = (string)ToolTipService.GetToolTip(photo);
            var holder = (Rectangle)XamlReader.Load(string.Format(@"<Rectangle xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" Clip=""{0}"" />", clip));
            var figure = ((PathGeometry)holder.Clip).Figures.Single();
            Assert.Equal(new Point(0, 0), figure.StartPoint);
            Assert.Equal(new[] { new Point(80, 0), new Point(40, 40) }, figure.Segments.Cast<LineSegment>().Select(s => s.Point));
            Assert.True(figure.IsClosed);
            // The bounds come from the three points: x from 0 to 80 and y from 0 to 40.
            Assert.Equal(new Rect(0, 0, 80, 40), holder.Clip.Bounds);
        }
    }
}
