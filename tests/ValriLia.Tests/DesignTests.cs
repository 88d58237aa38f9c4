/*
 * Drives the design editor through MainPage's shared view model and checks what each action leaves
 * in the design and in UndoManager's lists. DesignFixture runs once for the class. It points
 * Config.resourcePath at a store folder of its own and puts the old path back afterwards. Each
 * test starts from a design it opens itself, either through the new-design dialogs or by writing a
 * one-page .tbi and opening it. The view model and undo history are shared by every test and keep
 * what earlier tests did, so tests that count undo steps first call UndoManager.ClearAll.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// The running program (TestProgram), with the design's files and snapshots in a folder of its own.
    /// </summary>
    public class DesignFixture : IDisposable
    {
        /// <summary>
        /// Config.resourcePath as it was before the fixture, put back in Dispose so later test
        /// classes see the program's own store again.
        /// </summary>
        readonly string keptResourcePath;
        /// <summary>
        /// A fresh folder under TestProgram.Folder for each fixture, named by a GUID, so the .tbi
        /// and .tbf files of one run never meet those of another.
        /// </summary>
        public readonly string Folder = Path.Combine(TestProgram.Folder, "design", Guid.NewGuid().ToString("N"));

        public DesignFixture()
        {
            TestProgram.Ready();
            keptResourcePath = Config.resourcePath;
            // Resources the design writes while these tests run go into the store folder under
            // Folder, which Dispose deletes with the rest of Folder.
            Config.resourcePath = Path.Combine(Folder, "store");
            Directory.CreateDirectory(Config.resourcePath);
        }

        public void Dispose()
        {
            TestProgram.Ready();
            Config.resourcePath = keptResourcePath;
            // The whole folder is deleted; an IOException while deleting is swallowed so a
            // leftover file cannot fail the class.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// The editor's design through MainPage's view model: a new design, layers added, moved, undone and redone, the
    /// design saved as .tbf and opened again, snapshots; then the rules of the undo history and the .tbf that they rest on.
    /// </summary>
    public class DesignTests : IClassFixture<DesignFixture>
    {
        readonly DesignFixture fixture;
        readonly MoldViewModel model;

        public DesignTests(DesignFixture fixture)
        {
            this.fixture = fixture;
            TestProgram.Ready();
            // MainPage.viewModel is one object for the whole program, so every test of the class
            // changes the same design.
            model = MainPage.viewModel;
        }

        /// <summary>
        /// Presses the button as UI Automation does, which raises its Click and runs its command.
        /// It then drains the dispatcher so dialogs opened or closed by the handler are in place
        /// before the caller reads them.
        /// </summary>
        static void Click(Button button)
        {
            ((IInvokeProvider)new ButtonAutomationPeer(button)).Invoke();
            Dispatcher.Main.RunUntilIdle();
        }

        /// <summary>A new design of width by height pixels, titled, made through the new-design dialogs.</summary>
        void NewDesign(string title, double width, double height)
        {
            model.NewCommand.Execute(null);
            // Last takes the dialog just opened, even if other windows of this type are listed.
            var types = ChildWindow.OpenWindows.OfType<BlankTypesDialog>().Last();
            // A template whose size may be changed opens the size dialog.
            types.moldclass.SelectedItem = ((IEnumerable)types.moldclass.ItemsSource).Cast<MoldClass>().First(c => c.MoldTypes.Any(t => t.IsResetable && t.DW == "像素"));
            types.moldlist.SelectedItem = ((IEnumerable)types.moldlist.ItemsSource).Cast<MoldType>().First(t => t.IsResetable);
            var size = ChildWindow.OpenWindows.OfType<BlankMoldDialog>().Last();
            size.MoldTitle.Text = title;
            size.PaperWidth.Value = width;
            size.PaperHeight.Value = height;
            // Confirming makes the design from title, width and height and closes both dialogs, as
            // the first test asserts.
            Click(size.OKButton);
        }

        /// <summary>A design of one blank page, opened as the program opens a saved page (.tbi): its title is the file's name.</summary>
        void OpenDesignOfOnePage(string title, double width, double height)
        {
            // The file's name without its extension becomes the design's title when the file is
            // opened.
            string file = Path.Combine(fixture.Folder, title + ".tbi");
            using (var stream = File.Create(file))
                ZipOp.SaveResourceToLocal(stream, new Paper(width, height));
            model.OpenFile(new FileInfo(file));
        }

        [Fact]
        public void NewDesignFromTheSizeDialogGetsItsPaperAndKeepsTheOldOneAsSnapshot()
        {
            NewDesign("海报", 800, 600);
            // Counted after the first design exists, so the extra entry expected below is the
            // first design, kept as a snapshot when the second replaces it. With 4 snapshots here,
            // 5 are expected.
            int before = model.AutoHistories.Count;

            NewDesign("名片", 640, 360);

            Assert.Empty(ChildWindow.OpenWindows.OfType<BlankMoldDialog>());
            Assert.Empty(ChildWindow.OpenWindows.OfType<BlankTypesDialog>());
            var paper = Assert.Single(model.Papers);
            Assert.Same(paper, model.SelectedPaper);
            Assert.Equal(new[] { 640.0, 360.0 }, new[] { paper.Width, paper.Height });
            Assert.Empty(paper.Containers);
            Assert.Equal("名片", model.Title);
            // 72 is the DPI a new design gets, since the size dialog here sets only the title,
            // width and height.
            Assert.Equal(72.0, model.DPI);
            Assert.Equal(before + 1, model.AutoHistories.Count);
        }

        [Fact]
        public void TextAndImageLayersAddedAndMovedAreUndoneAndRedone()
        {
            OpenDesignOfOnePage("海报", 800, 600);
            // Opening the page may itself record steps; clearing the history makes the three steps
            // below the whole of it.
            UndoManager.ClearAll();
            model.InsertCommand.Execute(null);
            var text = Assert.IsType<TextContainer>(Assert.Single(model.Containers));
            model.AddImageContainer(new WriteableBitmap(50, 40), false, false);
            var image = Assert.IsType<ImageContainer>(model.Containers[1]);
            Assert.Same(image, model.SelectedContainer);
            double left = text.CanvasLeft, top = text.CanvasTop;

            // As the adorner's drag: the values are taken before the move and the step is recorded after it.
            var move = new UndoablePropertys(text, "Width", "Height", "CanvasLeft", "CanvasTop", "RotateAngle");
            text.CanvasLeft = left + 30;
            text.CanvasTop = top + 15;
            // Records one step holding the old and new values of the five properties. Without it
            // the move would leave no step, and the first undo would remove the image instead.
            move.PropertysChanged();

            // Undo runs newest first: the move, then the image, then the text.
            model.UndoCommand.Execute(null);
            Assert.Equal(new[] { left, top }, new[] { text.CanvasLeft, text.CanvasTop });
            model.UndoCommand.Execute(null);
            Assert.Equal(new ContainerBase[] { text }, model.Containers);
            model.UndoCommand.Execute(null);
            Assert.Empty(model.Containers);

            model.RedoCommand.Execute(null);
            model.RedoCommand.Execute(null);
            Assert.Equal(new ContainerBase[] { text, image }, model.Containers);
            model.RedoCommand.Execute(null);
            Assert.Equal(new[] { left + 30, top + 15 }, new[] { text.CanvasLeft, text.CanvasTop });
            // Three steps were undone and three redone, so none is left to redo.
            Assert.Empty(UndoManager.RedoList);
        }

        [Fact]
        public void PageAddedIsTakenOutAgainByAnUndoAfterItsRedo()
        {
            OpenDesignOfOnePage("页面", 800, 600);
            UndoManager.ClearAll();
            model.AddPaperCommand.Execute(null);
            // AddPaperCommand only opens AddPaperChildWindow; the page is added when its OK is
            // clicked.
            Click(ChildWindow.OpenWindows.OfType<AddPaperChildWindow>().Last().OKButton);
            var added = model.Papers[1];

            model.UndoCommand.Execute(null);
            Assert.Single(model.Papers);
            model.RedoCommand.Execute(null);
            // Redo brings back the same Paper object, not a new one, and the undo after it must
            // still find that object and remove it.
            Assert.Same(added, model.Papers[1]);
            model.UndoCommand.Execute(null);
            Assert.DoesNotContain(added, model.Papers);
        }

        [Fact]
        public void DesignSavedAsTbfOpensAgainWithItsPagesAndLayers()
        {
            OpenDesignOfOnePage("海报", 800, 600);
            model.InsertCommand.Execute(null);
            model.AddImageContainer(new WriteableBitmap(50, 40), false, false);
            var text = (TextContainer)model.Containers[0];
            // A position away from the default, to show that layer geometry survives the round
            // trip through the file.
            text.CanvasLeft = 12;
            model.AddPaperCommand.Execute(null);
            var pick = ChildWindow.OpenWindows.OfType<AddPaperChildWindow>().Last();
            Click(pick.OKButton);
            Assert.Equal(2, model.Papers.Count);
            // A DPI other than the new-design default of 72, so the value read back proves it came
            // from the file.
            model.DPI = 150;
            string file = Path.Combine(fixture.Folder, "海报.tbf");
            // Save asks SaveFileDialog for a path and gets this queued one instead of a user's
            // choice.
            SaveFileDialog.NextFiles.Enqueue(file);

            model.Save();
            // Another design is opened before the file is read back, so nothing asserted below can
            // come from the design still in memory.
            OpenDesignOfOnePage("名片", 640, 360);
            OpenFileDialog.NextFiles.Enqueue(new[] { file });
            model.OpenCommand.Execute(null);

            Assert.Equal("海报", model.Title);
            Assert.Equal(150.0, model.DPI);
            Assert.Equal(2, model.Papers.Count);
            // The added page took the first page's size of 800 by 600.
            Assert.All(model.Papers, p => Assert.Equal(new[] { 800.0, 600.0 }, new[] { p.Width, p.Height }));
            var layers = model.Papers[0].Containers;
            Assert.Equal(new[] { typeof(TextContainer), typeof(ImageContainer) }, layers.Select(c => c.GetType()));
            // The default text of a newly inserted text layer, read back from the file.
            Assert.Equal("双击编辑文字", ((TextContainer)layers[0]).Text);
            Assert.Equal(12.0, layers[0].CanvasLeft);
            Assert.Empty(model.Papers[1].Containers);
            Assert.Equal(Visibility.Collapsed, TestProgram.Find<Button>(MainPage.Current, b => "退出图层组".Equals(b.Content)).Visibility);
        }

        [Fact]
        public void SnapshotsBringBackTheDesignAsItWasTaken()
        {
            OpenDesignOfOnePage("快照", 800, 600);
            model.InsertCommand.Execute(null);
            // Takes a named snapshot into Histories while the page holds one text layer.
            model.CreateHistoriesCommand.Execute(null);
            var snapshot = model.Histories.First();
            // Stores the same state as the newest automatic snapshot under the name 修改前; the test
            // requires the call to report true.
            Assert.True(model.Autoquicksave("修改前"));
            model.Containers.Clear();

            // The newest automatic snapshot brings back the text layer that was just cleared.
            model.recoverAutoHistoryLast();
            Assert.IsType<TextContainer>(Assert.Single(model.Papers[0].Containers));

            model.Papers[0].Containers.Clear();
            // The named snapshot restores both the layer and the design's title.
            model.recoverHistory(snapshot);
            Assert.IsType<TextContainer>(Assert.Single(model.Papers[0].Containers));
            Assert.Equal("快照", model.Title);
        }

        [Fact]
        public void SavedPageOpensAsADesignOfThatPageNamedAfterItsFile()
        {
            OpenDesignOfOnePage("名片", 640, 360);

            var paper = Assert.Single(model.Papers);
            Assert.Equal(new[] { 640.0, 360.0 }, new[] { paper.Width, paper.Height });
            Assert.Equal("名片", model.Title);
        }

        [Fact]
        public void RepeatedChangesOfOnePropertyAndRepeatedLayerMovesAreOneUndoStep()
        {
            OpenDesignOfOnePage("合并", 800, 600);
            for (int i = 0; i < 3; i++)
                model.InsertCommand.Execute(null);
            var layers = model.Containers.ToArray();
            var text = layers[0];
            double left = text.PaddingLeft, top = text.PaddingTop;
            // Cleared after the three inserts, so only the changes below are counted.
            UndoManager.ClearAll();

            // Two changes of PaddingLeft in a row merge into one step that keeps the first old
            // value. PaddingTop is another property, so it starts a new step, and the two
            // MoveLayer calls merge as well: 3 steps in all.
            text.PaddingLeft = left + 2;
            text.PaddingLeft = left + 4;
            text.PaddingTop = top + 3;
            model.SelectedContainer = text;
            // MoveLayer(true) moves the selected layer one place. Starting from index 0, two calls
            // put it last, as asserted below.
            model.MoveLayer(true);
            model.MoveLayer(true);

            Assert.Equal(new ContainerBase[] { layers[1], layers[2], text }, model.Containers);
            Assert.Equal(3, UndoManager.UndoList.Count);
            model.UndoCommand.Execute(null);
            Assert.Equal(layers, model.Containers);
            model.UndoCommand.Execute(null);
            Assert.Equal(new[] { left + 4, top }, new[] { text.PaddingLeft, text.PaddingTop });
            model.UndoCommand.Execute(null);
            // The merged PaddingLeft step holds the value from before both changes, not left + 2.
            Assert.Equal(left, text.PaddingLeft);
        }

        [Fact]
        public void NewStepClearsRedoAndTheHistoryKeepsTheNewestHundredSteps()
        {
            OpenDesignOfOnePage("历史", 800, 600);
            model.InsertCommand.Execute(null);
            var text = model.Containers[0];
            double left = text.PaddingLeft;
            UndoManager.ClearAll();

            text.PaddingLeft = left + 1;
            // The undone change now waits in the redo list.
            model.UndoCommand.Execute(null);
            // A new step empties the redo list, so the redo after it does nothing and PaddingLeft
            // stays undone.
            text.PaddingTop = 200;
            model.RedoCommand.Execute(null);
            Assert.Equal(new[] { left, 200.0 }, new[] { text.PaddingLeft, text.PaddingTop });

            UndoManager.ClearAll();
            // Odd steps set PaddingLeft and even steps set PaddingTop. No two neighbouring steps
            // share a property, so nothing merges and 105 separate steps are recorded.
            for (int step = 1; step <= 105; step++)
            {
                if (step % 2 == 1) text.PaddingLeft = step;
                else text.PaddingTop = step;
            }
            // The oldest five steps are dropped, and steps 6 to 105 are kept.
            Assert.Equal(100, UndoManager.UndoList.Count);
            // 100 undos empty the history and the 101st has nothing to do. The values left are
            // those after step 5: PaddingLeft is 5 from step 5 and PaddingTop is 4 from step 4.
            for (int i = 0; i < 101; i++)
                model.UndoCommand.Execute(null);
            Assert.Equal(new[] { 5.0, 4.0 }, new[] { text.PaddingLeft, text.PaddingTop });
        }
    }
}
