/*
 * Drives MainPage's layer list and its object property panel on a fresh 800 by 600 page. xUnit
 * builds one RunningProgram for the class and a new instance per test. The constructor adds and
 * selects the page and puts one 50 by 40 image layer on it; Dispose closes any MovePositionGeter
 * left open, clears the selection and removes the page. Tests raise mouse and key events on rows
 * found through the list's item containers. They then check the view model's selection, the page's
 * container order, undo, and the animations a layer carries, including their round trip through
 * saving.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ValriLia.Model.Animation;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// MainPage's layer list (LayerPanel) and the animation tab of its property area (ObjectPropertyPanel), on a page
    /// of their own that is taken away again.
    /// </summary>
    public class LayerListTests : IClassFixture<RunningProgram>, System.IDisposable
    {
        readonly MoldViewModel model;
        readonly Paper page = new Paper(800, 600);
        readonly ListBox list;
        /// <summary>
        /// The layer the constructor adds; it is the page's last container when each test starts.
        /// </summary>
        readonly ImageContainer layer;

        public LayerListTests()
        {
            TestProgram.Ready();
            model = MainPage.viewModel;
            model.Papers.Add(page);
            model.SelectedPaper = page;
            list = MainPage.Current.layerPanel.layerListBox;
            // The new layer lands last in page.Containers, which is where it is read back.
            model.AddImageContainer(new WriteableBitmap(50, 40), false, false);
            layer = (ImageContainer)page.Containers.Last();
        }

        public void Dispose()
        {
            // ToList copies the open pickers first, so closing them does not alter the sequence
            // being walked.
            foreach (var window in ChildWindow.OpenWindows.OfType<MovePositionGeter>().ToList()) window.Close();
            // The selection is cleared before the page goes, so the view model is left pointing at
            // nothing from this page.
            model.SelectedContainer = null;
            model.Papers.Remove(page);
        }

        /// <summary>A left click: the button pressed and let go on the element.</summary>
        static void Click(UIElement element)
        {
            // Press and release at (2, 2); two calls in a row make the double click that the
            // off-page test needs.
            element.RaiseEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs(new Point(2, 2)));
            element.RaiseEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs(new Point(2, 2)));
        }

        T InRow<T>(System.Func<T, bool> match) where T : DependencyObject
        {
            // The row comes from the list's ItemContainerGenerator for layer, so the search stays
            // inside that layer's row.
            return TestProgram.Find(list.ItemContainerGenerator.ContainerFromItem(layer), match);
        }

        [Fact]
        public void LayerHiddenAndMadeUnclickableInTheListIsChosenFromTheListAlone()
        {
            Assert.Contains(layer, list.Items.Cast<object>());
            // The row's toggles are found by their content. After 隐藏 and 无法点击 are pressed, both
            // flags must read Collapsed and nothing may be selected.
            Click(InRow<ToggleButton>(t => "隐藏".Equals(t.Content)));
            Click(InRow<ToggleButton>(t => "无法点击".Equals(t.Content)));

            Assert.Equal(Visibility.Collapsed, layer.IsVisible);
            Assert.Equal(Visibility.Collapsed, layer.IsHitable);
            Assert.Null(model.SelectedContainer);
            // Choosing the layer in the list still works and sets the view model's selection.
            list.SelectedItem = layer;
            Assert.Same(layer, model.SelectedContainer);
        }

        [Fact]
        public void LayerOffThePageIsBroughtBackByADoubleClickInTheList()
        {
            // A left of 2000 puts the layer past the 800-wide page.
            layer.CanvasLeft = 2000;
            Assert.False(Helps.IsCrossWithPaper(page.Width, page.Height, layer));

            var row = InRow<Grid>(g => g.DataContext == layer);
            // Two clicks on the row count as a double click; the run afterwards lets the layer be
            // moved back and selected.
            Click(row);
            Click(row);
            ViewTests.RunUntilIdle(2, 0.4);

            Assert.True(Helps.IsCrossWithPaper(page.Width, page.Height, layer));
            Assert.Same(layer, model.SelectedContainer);
        }

        [Fact]
        public void LayerDraggedDownTheListStaysWhereItIsDroppedAndItsUndoPutsItBack()
        {
            // A second layer makes the one added last the top row.
            model.AddImageContainer(new WriteableBitmap(50, 40), false, false);
            var top = page.Containers.Last();
            var before = page.Containers.ToList();
            var row = TestProgram.Find<Grid>(list.ItemContainerGenerator.ContainerFromItem(top), g => g.DataContext == top);
            row.RaiseEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs(new Point(2, 2)));
            // The move is raised on the whole layer panel, 38 units below the press. The order is
            // copied before release to show it already changes while dragging.
            MainPage.Current.layerPanel.RaiseEvent(UIElement.MouseMoveEvent, new MouseEventArgs(new Point(2, 40)));
            var dropped = page.Containers.ToList();
            MainPage.Current.layerPanel.RaiseEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs(new Point(2, 40)));

            // Dragging down the list lowers the layer's index by one, for example from 1 to 0 when
            // the page holds just these two layers. The release keeps that order, and undo
            // restores the previous one.
            Assert.Equal(before.IndexOf(top) - 1, dropped.IndexOf(top));
            Assert.Equal(dropped, page.Containers);
            TestProgram.Click(TestProgram.Find<Button>(MainPage.Current, b => b.Name == "UndoButton"));
            Assert.Equal(before, page.Containers);
        }

        [Fact]
        public void LayerDeletedAfterItsDragInTheListComesBackWithUndo()
        {
            model.AddImageContainer(new WriteableBitmap(50, 40), false, false);
            var top = page.Containers.Last();
            var row = TestProgram.Find<Grid>(list.ItemContainerGenerator.ContainerFromItem(top), g => g.DataContext == top);
            row.RaiseEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs(new Point(2, 2)));
            MainPage.Current.layerPanel.RaiseEvent(UIElement.MouseMoveEvent, new MouseEventArgs(new Point(2, 40)));
            MainPage.Current.layerPanel.RaiseEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs(new Point(2, 40)));

            // the dropped layer, still selected, is deleted with the Delete key
            MessageBox.NextResult = MessageBoxResult.OK;
            // NextResult answers the deletion's confirmation with OK before Delete is raised on
            // MainPage; the selection left by the drag decides what gets deleted.
            MainPage.Current.RaiseEvent(UIElement.KeyDownEvent, new KeyEventArgs(Key.Delete, 46));
            Assert.DoesNotContain(top, page.Containers);
            TestProgram.Click(TestProgram.Find<Button>(MainPage.Current, b => b.Name == "UndoButton"));
            Assert.Contains(top, page.Containers);
        }

        [Fact]
        public void PressOnTheLayerListsEmptyPartDragsNoPage()
        {
            var pages = model.Papers.ToList();
            // The first Rectangle under the layer panel is taken as the list's empty part.
            var empty = TestProgram.Find<System.Windows.Shapes.Rectangle>(MainPage.Current.layerPanel, r => true);
            empty.RaiseEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs(new Point(2, 2)));
            // The move goes 500 units to the left, onto MainPage, and the pages are copied
            // mid-drag. Their order must not change, and no layer may end up selected.
            MainPage.Current.RaiseEvent(UIElement.MouseMoveEvent, new MouseEventArgs(new Point(-500, 2)));
            var whileMoving = model.Papers.ToList();
            MainPage.Current.RaiseEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs(new Point(-500, 2)));

            Assert.Null(list.SelectedItem);
            Assert.Equal(pages, whileMoving);
        }

        [Fact]
        public void StartAnimationAndAMoveWithItsPickedPositionAreWhatTheMp4ExportTakes()
        {
            // The run lets the property panel bind to the selected layer.
            ViewTests.RunUntilIdle(2, 0.1);
            var panel = TestProgram.Find<ObjectPropertyPanel>(MainPage.Current.PropertyPanel, p => true);
            Assert.Same(layer, panel.DataContext);
            // 淡入 from the top is set as the start animation, and 添加移动 then adds one MoveAnimation
            // after the start.
            panel.stylestartaLBX.SelectedItem = panel.stylestartaLBX.Items.OfType<MyAnimationStyle>().First(s => s.Title == "淡入");
            panel.indirection.SelectedItem = panel.indirection.Items.OfType<MyDirection>().First(d => d.Direction == DirectionEnum.Top);
            TestProgram.Click(TestProgram.Find<Button>(panel, b => "添加移动".Equals(b.Content)));
            var move = Assert.IsType<MoveAnimation>(Assert.Single(layer.AfterStartAnimations));
            // Releasing the mouse on the Border tagged with that move opens MovePositionGeter,
            // where 到右下边界 is picked and confirmed.
            TestProgram.Find<Border>(panel, b => b.Tag == move).RaiseEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs(new Point()));
            var picker = TestProgram.Opened<MovePositionGeter>();
            picker.dd.SelectedItem = picker.dd.Items.OfType<MyPosition>().First(p => p.Title == "到右下边界");
            TestProgram.Click(picker.OKButton);

            // The export hands the layer's Animations to its frame: the first is the start, the moves follow it.
            var start = Assert.IsType<LayerStartAndEndAnimation>(layer.Animations.First());
            // The start must read Fade Normal and Direction Top, and the single move's EndPosition
            // must hold the picked position's expression.
            Assert.Equal(new object[] { FadeEnum.Normal, DirectionEnum.Top }, new object[] { start.Fade, start.Direction });
            Assert.Equal("W-w,H-h", Assert.Single(layer.Animations.OfType<MoveAnimation>()).EndPosition);
        }

        /// <summary>The end animation's center shrink and its custom zoom are two choices: the first takes its preset and
        /// hides the detailed settings, the second shows them and keeps the scale given to it through saving and opening.</summary>
        [Fact]
        public void TheEndZoomsCenterShrinkAndCustomStayApartThroughSaving()
        {
            // The center-shrink preset sets a start scale of 0.2, centred, with the detail
            // settings collapsed. Switching to custom and setting 0.5 must not fall back to the
            // preset.
            var end = layer.EndAnimation;
            end.Zoom = MyAnimations.MyOutZooms.First(z => z.Title == "中心缩小").Zoom;
            Assert.Equal(new object[] { 0.2, HorizontalAlignment.Center, Visibility.Collapsed }, new object[] { end.StartHorizontalZoom, end.ZoomHorizontalAlignment, end.ShowDetailZoomOption });
            end.Zoom = MyAnimations.MyOutZooms.First(z => z.Title == "自定义").Zoom;
            end.StartHorizontalZoom = 0.5;

            // ObjectToBytes followed by UnZip into a new Paper is the save-and-open round trip;
            // the constructor's layer is the copy's last container.
            var saved = (Paper)ZipOp.UnZip(new MemoryStream(ZipOp.ObjectToBytes(page, true)), new Paper());
            var back = saved.Containers.Last().EndAnimation;
            Assert.Equal(new object[] { ZoomEnum.Customer, 0.5, Visibility.Visible }, new object[] { back.Zoom, back.StartHorizontalZoom, back.ShowDetailZoomOption });
        }
    }
}
