/*
 * Opens the page-strip, add-menu, replace-menu and start dialogs by clicking the buttons a user
 * would click, fills them in, and checks what they change in MainPage.viewModel. The
 * RunningProgram fixture shares one running program across tests. For that reason each instance
 * adds its own two pages and selects the first, and Dispose closes any window left open, clears
 * the selection and removes those pages again. ButtonIn finds a button by its visible content, and
 * TestProgram.Opened hands back the dialog that a click has opened.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.SharpZipLib.Zip;
using ValriLia.Web.Services;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// The windows of the page strip, the add menu, find and replace and the start, each opened where MainPage opens it,
    /// answered, and read in what it hands on to the design.
    /// </summary>
    public class WindowJobTests : IClassFixture<RunningProgram>, IDisposable
    {
        /// <summary>
        /// This is MainPage's view model, shared with every other test. Only the pages added here
        /// are removed at the end.
        /// </summary>
        readonly MoldViewModel model;
        /// <summary>Two pages of the test's own, the first selected, whatever design earlier tests left.</summary>
        readonly Paper first = new Paper(1080, 1920), second = new Paper(600, 400);

        public WindowJobTests()
        {
            TestProgram.Ready();
            model = MainPage.viewModel;
            model.Papers.Add(first);
            model.Papers.Add(second);
            // The dialogs and InsertCommand in these tests act on this selected page, as their
            // checks on first show.
            model.SelectedPaper = first;
        }

        public void Dispose()
        {
            // The list is copied first, because closing a window can change OpenWindows during the
            // loop.
            foreach (var window in ChildWindow.OpenWindows.ToList()) window.Close();
            // Lets the closing windows finish before the pages they may refer to are removed.
            ViewTests.RunUntilIdle(1, 0.1);
            // The selection is cleared before removal, so no container of a removed page stays
            // selected.
            model.SelectedContainer = null;
            model.Papers.Remove(first);
            model.Papers.Remove(second);
        }

        static Button ButtonIn(DependencyObject root, string content) { return TestProgram.Find<Button>(root, b => content.Equals(b.Content)); }

        [Fact]
        public void PageBorderColourChosenInTheDialogBordersTheSelectedPage()
        {
            TestProgram.Click(ButtonIn(MainPage.Current.Footer, "页面边框"));
            var dialog = TestProgram.Opened<PageBorderDialog>();
            // The dialog's colour list is read as Colors, and Red must be one of them before it is
            // chosen.
            var colours = dialog.colorLBX.Items.Cast<Color>().ToList();
            Assert.Contains(Colors.Red, colours);
            dialog.colorLBX.SelectedItem = Colors.Red;
            TestProgram.Click(ButtonIn(dialog, "确定"));

            Assert.False(dialog.IsOpen);
            Assert.Equal(TypeBrush.SolidBrush, first.BorderBrush.TypeBrush);
            Assert.Equal(Colors.Red, first.BorderBrush.SolidColor);
            Assert.True(first.BorderThickness > 0);
            // second keeps a thickness of 0, so only the selected page gets the border.
            Assert.Equal(0, second.BorderThickness);
        }

        [Fact]
        public void AnotherPageIsPlacedInThisOneOnceOneIsChosen()
        {
            TestProgram.Click(ButtonIn(MainPage.Current.additems, "其他页面"));
            var window = TestProgram.Opened<AddFromPapersWindow>();
            // The selected page is left out of the list, so a page cannot be placed inside itself.
            Assert.DoesNotContain(first, window.plist.Items.Cast<object>());

            // OK with no page chosen is refused and the window stays open.
            TestProgram.Click(window.OKButton);
            Assert.True(window.IsOpen);
            Assert.Empty(first.Containers);

            // Choosing second makes the next OK wrap it in a PaperContainer on first and select
            // that container.
            window.plist.SelectedItem = second;
            TestProgram.Click(window.OKButton);
            Assert.False(window.IsOpen);
            var placed = Assert.IsType<PaperContainer>(Assert.Single(first.Containers));
            Assert.Same(second, placed.Child);
            Assert.Same(placed, model.SelectedContainer);
        }

        [Fact]
        public void DesignerXamlConfirmedWithNoFileLeavesUndoRecordingOn()
        {
            TestProgram.Click(ButtonIn(MainPage.Current.additems, "设计稿XAML"));
            var window = TestProgram.Opened<AddPaperByXAMLWindow>();
            // OK with no file dropped is refused, and the edits after it are recorded for undo again.
            TestProgram.Click(window.OKButton);
            Assert.True(window.IsOpen);
            // IsIniting being false after the refused OK shows that undo recording is on again.
            Assert.False(UndoManager.IsIniting);
        }

        [Fact]
        public void PageResizedInMillimetresAtAPrintResolutionScalesItsLayers()
        {
            // InsertCommand adds a text layer to the selected page and selects it. Its left and
            // width are saved to check the scaling.
            model.InsertCommand.Execute(null);
            var text = (ContainerBase)model.SelectedContainer;
            double left = text.CanvasLeft, width = text.Width;
            // GlobalConfig.DPI is shared by the whole program, so it is restored in finally for
            // the tests that follow.
            double dpi = GlobalConfig.DPI;
            try
            {
                TestProgram.Click(ButtonIn(MainPage.Current.Footer, "页面尺寸"));
                var window = TestProgram.Opened<ResizeWindow>();
                window.mmradio.IsChecked = true;
                Assert.Equal("毫米(mm)", window.dw1.Text);
                window.DPIControl.SelectedValue = 300.0;
                window.PaperWidth.Value = 100;
                TestProgram.Click(window.OKButton);

                Assert.False(window.IsOpen);
                // 100 mm at 300 DPI is 1181 pixels; the height keeps the page's ratio, the layers scale with it.
                double scale = GlobalConfig.MMTOPX(300, 100) / 1080;
                Assert.InRange(first.Width, 1180.5, 1181.5);
                Assert.InRange(first.Height, 1920 * scale - 1, 1920 * scale + 1);
                Assert.Equal(300, first.DPI);
                Assert.InRange(text.Width, width * scale - 1, width * scale + 1);
                Assert.InRange(text.CanvasLeft, left * scale - 1, left * scale + 1);
                // second keeps its size, so only the selected page is resized.
                Assert.Equal(new[] { 600.0, 400.0 }, new[] { second.Width, second.Height });
            }
            finally { GlobalConfig.DPI = dpi; }
        }

        [Fact]
        public void FindAndReplaceChangesTheTextOnEveryPage()
        {
            model.InsertCommand.Execute(null);
            var one = (TextContainer)model.SelectedContainer;
            one.Text = "A1";
            // The second text goes on second, so the replace must reach a page that is not
            // selected.
            model.SelectedPaper = second;
            model.InsertCommand.Execute(null);
            var two = (TextContainer)model.SelectedContainer;
            // "xAA" holds the search text twice, so every occurrence must be replaced and not only
            // the first.
            two.Text = "xAA";

            TestProgram.Click(ButtonIn(MainPage.Current.replaceitems, "替换文字"));
            var dialog = TestProgram.Opened<ReplaceTextDialog>();
            dialog.searchtext.Text = "A";
            dialog.newtext.Text = "B";
            TestProgram.Click(dialog.replaceallbutton);

            Assert.Equal("B1", one.Text);
            Assert.Equal("xBB", two.Text);
        }

        [Fact]
        public void TheStartDialogsNewMakesTheDesignsPage()
        {
            // New goes from the start dialog through the blank types dialog to the custom size
            // dialog.
            model.ShowStartDialog();
            var start = TestProgram.Opened<StartDialog>();
            TestProgram.Click(start.newbutton);
            Assert.False(start.IsOpen);
            var types = TestProgram.Opened<BlankTypesDialog>();
            TestProgram.Click(ButtonIn(types, "自定义尺寸"));
            var size = TestProgram.Opened<BlankMoldDialog>();
            size.pxradio.IsChecked = true;
            size.PaperWidth.Value = 320;
            size.PaperHeight.Value = 240;
            TestProgram.Click(size.OKButton);
            // The page is checked only after the dispatcher has run on past the closing dialogs.
            ViewTests.RunUntilIdle(5, 0.3);

            // Single shows that the new design replaced all pages, including the two added by the
            // constructor.
            var page = Assert.Single(model.Papers);
            Assert.Equal(new[] { 320.0, 240.0 }, new[] { page.Width, page.Height });
            Assert.Same(page, model.SelectedPaper);
        }

        /// <summary>
        /// 上传到模板库: SaleGuard refuses an OK with no class chosen and stays open; once one is, the design reaches the
        /// site's store as the signed-in user's product, and its file is served where the store opens it from.
        /// </summary>
        [Fact]
        public void DesignPutUpForSaleReachesTheSiteAsAProductWithItsFile()
        {
            // Signing in makes the product belong to this user. The finally block signs out
            // whatever the outcome.
            string user = StoreAndMobileTests.SignIn();
            try
            {
                TestProgram.Click(ButtonIn(MainPage.Current.saveitems, "上传到模板库"));
                // SaleGuard does not appear at once after the click, so the test waits until it is
                // among the open windows.
                StoreAndMobileTests.WaitFor(() => ChildWindow.OpenWindows.OfType<SaleGuard>().Any());
                var sale = TestProgram.Opened<SaleGuard>();
                TestProgram.Click(sale.OKButton);
                Assert.True(sale.IsOpen);

                // Entries with ID -1 are skipped, and a category with more than one product class
                // is chosen. The product's class is then expected to be the first of its classes
                // whose ID is not -1.
                var category = ClientClasses.ClientCates().First(c => c.ID != -1 && c.ProductClasses.Count > 1);
                sale.CategoryLBX.SelectedItem = category;
                sale.BusinessCategoryLBX.SelectedItem = ClientClasses.ClientBCates().First(c => c.ID != -1 && c.ProductClasses.Count > 1);
                TestProgram.Click(sale.OKButton);
                Assert.False(sale.IsOpen);
                var context = ResourceWindows.MoldWindow.context;
                // The mold window's submit is done when its context is neither submitting nor
                // holding changes.
                StoreAndMobileTests.WaitFor(() => !context.IsSubmitting && !context.HasChanges);

                // The design's file ID ties it both to the product row and to the file address
                // read below.
                Guid fileId = model.GetFileID();
                var site = new ProductDomainContext();
                var load = site.Load(site.GetProductByFileIDQuery(fileId));
                StoreAndMobileTests.WaitFor(() => load.IsComplete);
                var product = Assert.Single(load.Entities);
                Assert.Equal(new object[] { user, category.ProductClasses.First(g => g.ID != -1).ID, model.Papers.Count },
                    new object[] { product.UserName, product.ProductClassID, product.PageCount });
                // The file is a zip holding 0.txt and one .tbi entry per page, numbered from p0.
                // Checking the last index ties the file to the page count.
                using (var zip = new ZipFile(new MemoryStream(new WebClient().DownloadData("http://m.vendor.example/mold/" + fileId))))
                {
                    Assert.NotNull(zip.GetEntry("0.txt"));
                    Assert.NotNull(zip.GetEntry("p" + (model.Papers.Count - 1) + ".tbi"));
                }
                // the next tests find no product of the design's file
                site.Products.Remove(product);
                // The removal is submitted and waited for, so it has reached the server before
                // sign-out.
                var removed = site.SubmitChanges();
                StoreAndMobileTests.WaitFor(() => removed.IsComplete);
            }
            finally { StoreAndMobileTests.SignOut(); }
        }
    }
}
