/*
 * Exercises the dialogs that edit layers, each reached the way the program reaches it, through a
 * MainPage toolbar button found by its text or a command of a layer or brush. Each test fills the
 * dialog, confirms it, and checks the layers, pages, pictures, fonts or service data it changed.
 * The constructor notes the selected page, its layers and the design's pages, and Dispose removes
 * what a test added to them, closes open windows and clears any unused MessageBox answer. Helpers
 * build the dialogs' input: picture and text layers, a PNG, a TrueType font copied from the
 * machine and a one-sheet .xlsx workbook. File dialogs get their files from paths queued in
 * OpenFileDialog.NextFiles before the click that opens them. WaitFor runs the loop until an answer
 * of the local server has come back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// The editor's dialogs for editing layers, each opened where the program opens it (a toolbar button of MainPage, a
    /// command of a layer), filled, confirmed, and read in what it hands on to the design.
    /// </summary>
    public class EditDialogTests : IClassFixture<RunningProgram>, IDisposable
    {
        readonly MoldViewModel model;
        /// <summary>The selected page, its layers and the design's pages before the test.</summary>
        readonly Paper page;
        readonly List<ContainerBase> layers;
        readonly List<Paper> papers;

        public EditDialogTests()
        {
            // xUnit builds this class anew for each test, so the snapshots below are taken before
            // every test.
            TestProgram.Ready();
            model = MainPage.viewModel;
            page = model.SelectedPaper;
            layers = page.Containers.ToList();
            papers = model.Papers.ToList();
        }

        /// <summary>Closes what the test left open; the pages and layers it added go again.</summary>
        public void Dispose()
        {
            foreach (var window in ChildWindow.OpenWindows.ToList()) window.Close();
            // A queued MessageBox answer stays until a Show takes it, so one a test left unused
            // would otherwise answer a box in the next test.
            MessageBox.NextResult = null;
            // Except is lazy, so the pages to remove are first copied with ToList; otherwise
            // Papers would change while it is being enumerated.
            foreach (var added in model.Papers.Except(papers).ToList()) model.Papers.Remove(added);
            // The page from before the test is selected again and the selection cleared before the
            // added layers are removed, so none of them stays selected.
            model.SelectedPaper = page;
            model.SelectedContainer = null;
            foreach (var added in page.Containers.Except(layers).ToList()) page.Containers.Remove(added);
        }

        /// <summary>The button of MainPage's toolbars with this text.</summary>
        static Button Toolbar(string content)
        {
            // Only buttons whose Content is this very string match; First throws if the toolbar
            // has no such button.
            return TestProgram.Descendants(MainPage.Current).OfType<Button>().First(b => content.Equals(b.Content));
        }

        /// <summary>A picture layer of width by height, added to the selected page and selected.</summary>
        ImageContainer AddPicture(int width, int height)
        {
            model.AddImageContainer(new WriteableBitmap(width, height), false, false);
            // IsType both checks that the new layer became the selected one and returns it as an
            // ImageContainer.
            return Assert.IsType<ImageContainer>(model.SelectedContainer);
        }

        /// <summary>A PNG of width by height in the test's own folder.</summary>
        static string PngFile(int width, int height)
        {
            string folder = Path.Combine(TestProgram.Folder, "edit");
            Directory.CreateDirectory(folder);
            // A Guid in format N gives a new 32-digit name on each call, so files from earlier
            // calls are never overwritten.
            string file = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".png");
            // The bitmap is disposed once it has been saved as PNG.
            using (var bitmap = new System.Drawing.Bitmap(width, height))
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            return file;
        }

        /// <summary>A TrueType font of this machine whose family the program does not know yet (a plain Latin face first),
        /// copied into a folder of its own.</summary>
        static string TtfFile()
        {
            var preferred = new[] { "LiberationSans-Regular.ttf", "DejaVuSans.ttf" };
            // Files named in preferred sort first in that order (LiberationSans-Regular.ttf gets
            // 0, DejaVuSans.ttf 1, any other 2), and ties sort by ordinal path, so the pick does
            // not depend on the order of the directory listing.
            string font = Directory.GetFiles("/usr/share/fonts", "*.ttf", SearchOption.AllDirectories)
                .OrderBy(f => Array.IndexOf(preferred, Path.GetFileName(f)) < 0 ? preferred.Length : Array.IndexOf(preferred, Path.GetFileName(f))).ThenBy(f => f, StringComparer.Ordinal)
                .First(f => MoldViewModel.SearchFontByFontFamily(new GetPathHelper.TrueTypeGlyphParser(File.ReadAllBytes(f), 400, 0, false, false, false, 0).FamilyName) == null);
            // Each call copies the font into a new Guid-named folder, so two calls never share a
            // path.
            string folder = Path.Combine(TestProgram.Folder, "edit", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, Path.GetFileName(font));
            File.Copy(font, file, true);
            return file;
        }

        /// <summary>A text layer, inserted as the toolbar's 文字 inserts it, and selected.</summary>
        TextContainer AddText()
        {
            model.InsertCommand.Execute(null);
            // Fails unless the insert left a TextContainer selected.
            return Assert.IsType<TextContainer>(model.SelectedContainer);
        }

        /// <summary>Runs the loop until done holds (an answer of the local server has come back), at most half a minute.</summary>
        static void WaitFor(Func<bool> done)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // done is checked before each round, and the loop stops after 30 seconds by the
            // stopwatch even if done never holds.
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                ViewTests.RunUntilIdle(0.1, 0);
                System.Threading.Thread.Sleep(20);
            }
            // One further run of the loop lets the handlers that follow the answer finish before
            // the caller looks.
            ViewTests.RunUntilIdle(1, 0.2);
            // The test fails here if done still does not hold after the wait.
            Assert.True(done());
        }

        /// <summary>A workbook (.xlsx) of one sheet holding these rows, the first row its header.</summary>
        static string XlsxFile(params string[][] rows)
        {
            // The SpreadsheetML main namespace, the package relationships namespace and the
            // officeDocument relationships namespace, which the parts below refer to.
            const string main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            const string relations = "http://schemas.openxmlformats.org/package/2006/relationships";
            const string office = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            var cells = new System.Text.StringBuilder();
            for (int r = 0; r < rows.Length; r++)
            {
                cells.Append("<row r=\"" + (r + 1) + "\">");
                for (int c = 0; c < rows[r].Length; c++)
                    cells.Append("<c r=\"" + (char)('A' + c) + (r + 1) + "\" t=\"inlineStr\"><is><t>" + System.Security.SecurityElement.Escape(rows[r][c]) + "</t></is></c>");
                cells.Append("</row>");
            }
            // The smallest package that makes a workbook: content types, the root relationship to
            // xl/workbook.xml, the workbook listing Sheet1, its relationship to sheet1.xml, and
            // the sheet holding the rows built above.
            var parts = new Dictionary<string, string>
            {
                { "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                    + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>" },
                { "_rels/.rels", "<Relationships xmlns=\"" + relations + "\"><Relationship Id=\"rId1\" Type=\"" + office + "/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>" },
                { "xl/workbook.xml", "<workbook xmlns=\"" + main + "\" xmlns:r=\"" + office + "\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>" },
                { "xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"" + relations + "\"><Relationship Id=\"rId1\" Type=\"" + office + "/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>" },
                { "xl/worksheets/sheet1.xml", "<worksheet xmlns=\"" + main + "\"><sheetData>" + cells + "</sheetData></worksheet>" },
            };
            string folder = Path.Combine(TestProgram.Folder, "edit");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".xlsx");
            // Every part becomes one zip entry of UTF-8 bytes headed by an XML declaration, and
            // the using block finishes the archive before the path is returned.
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(file)))
                foreach (var part in parts)
                {
                    zip.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(part.Key));
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + part.Value);
                    zip.Write(bytes, 0, bytes.Length);
                }
            return file;
        }

        [Fact]
        public void ALayerCopiedToTheNextPageAndMovedToTheFirstLandsOnThePagesPicked()
        {
            var second = new Paper(page.Width, page.Height);
            model.AddPaper(second);
            // The original page is selected again after AddPaper, so the picture lands on it.
            model.SelectedPaper = page;
            var picture = AddPicture(30, 20);
            picture.CanvasLeft = 40;
            int count = page.Containers.Count;

            TestProgram.Click(Toolbar("复制到"));
            var copy = TestProgram.Opened<CopyToChildWindow>();
            var choices = copy.pagelist.Items.Cast<ComboBoxItem>().Select(i => (string)i.Content).ToList();
            // The option is found by its text among the ComboBoxItems rather than by a fixed
            // index.
            copy.pagelist.SelectedIndex = choices.IndexOf("下一页");
            TestProgram.Click(copy.OKButton);
            ViewTests.RunUntilIdle(2);

            Assert.Same(second, model.SelectedPaper);
            var copied = Assert.IsType<ImageContainer>(Assert.Single(second.Containers));
            Assert.NotSame(picture, copied);
            Assert.Equal(40.0, copied.CanvasLeft);
            // Copying leaves the source page as it was, and the copy is a new layer on the next
            // page with the same CanvasLeft.
            Assert.Equal(count, page.Containers.Count);

            model.SelectedContainer = copied;                  // the copy picked on its page
            TestProgram.Click(Toolbar("移动到"));
            var move = TestProgram.Opened<CopyToChildWindow>();
            // The move dialog lists one entry per page of the design, so a page's index in Papers
            // picks it.
            Assert.Equal(model.Papers.Count, move.pagelist.Items.Count);
            move.pagelist.SelectedIndex = model.Papers.IndexOf(page);
            TestProgram.Click(move.OKButton);
            ViewTests.RunUntilIdle(2);

            Assert.Same(page, model.SelectedPaper);
            Assert.Empty(second.Containers);
            // The moved copy joins the original picture on the first page, giving one more layer
            // than before and leaving the second page empty.
            Assert.Equal(count + 1, page.Containers.Count);
        }

        [Fact]
        public void HollowTextReplacesTheTextLayerByAnOutlinedPathOfTheStylesTicked()
        {
            var text = AddText();
            text.Text = "Hollow";
            // The text gets a font from a real TTF copy, from which the outline for the path is
            // made.
            text.FontClass = new FontClass { ID = "EditTestSans.ttf", FontFamily = "EditTestSans", FontName = "EditTestSans", FileInfo = new FileInfo(TtfFile()) };
            int index = page.Containers.IndexOf(text);

            TestProgram.Click(Toolbar("空心字"));
            var style = TestProgram.Opened<HollowStyleWindow>();
            // OK stays disabled until at least one style is ticked.
            Assert.False(style.OKButton.IsEnabled);
            style.strokeCheck.IsChecked = true;
            Assert.True(style.OKButton.IsEnabled);
            TestProgram.Click(style.OKButton);
            ViewTests.RunUntilIdle(2);

            // The path takes the text layer's place at the same index in Containers and becomes
            // the selected layer.
            var hollow = Assert.IsType<PathContainer>(page.Containers[index]);
            Assert.DoesNotContain(text, page.Containers);
            Assert.Same(hollow, model.SelectedContainer);
            Assert.Equal(TypeBrush.TransParent, hollow.ForeFill.TypeBrush);
            Assert.Equal(TypeBrush.SolidBrush, hollow.Stroke.TypeBrush);
            Assert.Equal(text.Text, hollow.TextInfo.Text);
            Assert.Equal(new[] { text.CanvasLeft, text.Width }, new[] { hollow.CanvasLeft, hollow.Width });
            // Single fails unless exactly one path resource has the layer's FileName as ID.
            Assert.False(string.IsNullOrEmpty(model.PathResources.Single(p => p.ID == hollow.FileName).Data));
        }

        [Fact]
        public void AnImageEditedInTheEditorReplacedByALocalFileAndReplacedEverywhereTakesEachNewPicture()
        {
            var other = AddPicture(40, 30);
            var picture = AddPicture(40, 30);
            // The brush is kept because the edit and the replacement change its ImageFrom, not the
            // brush itself.
            var brush = picture.ForeFill;

            // edit: in the image editor that a double-click on the layer (its Edit) offers
            picture.Edit();
            // The confirm window's EditButton leads to the image editor, which is the first child
            // of the window's LayoutRoot.
            TestProgram.Click(TestProgram.Opened<EditConfirmWindow>().EditButton);
            var edit = TestProgram.Opened<ImageEditWindow>();
            var editor = Assert.IsType<Quarafen.ImageEditor.ImageEditor>(edit.LayoutRoot.Children[0]);
            ((Quarafen.ImageEditor.CutProperty)((Quarafen.ImageEditor.EditorViewModel)editor.DataContext).EditingProperty).CutToBest(new Size(8, 6));
            TestProgram.Click(edit.OKButton);
            ViewTests.RunUntilIdle(2);
            Assert.Equal(new[] { 8, 6 }, new[] { brush.ImageFrom.Image.PixelWidth, brush.ImageFrom.Image.PixelHeight });
            // The edited picture is 8 by 6 pixels and is stored in the image cache under its ID.
            Assert.True(File.Exists(LoadUtils.MakeFilePath("image", brush.ImageFrom.ID)));

            // replace: through the brush's change command and a local file in the picker
            brush.ChangeCommand.Execute(null);
            TestProgram.Click(TestProgram.Opened<EditConfirmWindow>().OKButton);
            var pick = TestProgram.Opened<LoadResourceWindow>();
            // The path is queued before the click so the file dialog opened by 本地文件 returns it.
            OpenFileDialog.NextFiles.Enqueue(new[] { PngFile(20, 10) });
            TestProgram.Click(TestProgram.Descendants(pick).OfType<Button>().First(b => "本地文件".Equals(b.Content)));
            ViewTests.RunUntilIdle(2);
            Assert.False(pick.IsOpen);
            // Picking the 20 by 10 file also sets the brush's own size to 20 by 10.
            Assert.Equal(new[] { 20.0, 10.0 }, new[] { brush.Width, brush.Height });
            Assert.Equal(20, brush.ImageFrom.Image.PixelWidth);

            // the other layer's picture replaced by this one wherever the design uses it
            BaseImage source = other.ForeFill.ImageFrom;
            TestProgram.Click(Toolbar("替换图片"));
            var replace = TestProgram.Opened<ReplaceImageWindow>();
            // The ReplaceImageWindow shows one button per image, with the image as its
            // DataContext.
            TestProgram.Click(TestProgram.Descendants(replace.DataMenu).OfType<Button>().Single(b => b.DataContext == source));
            var target = TestProgram.Opened<LoadResourceWindow>();
            target.DataMenu.SelectedItem = brush.ImageFrom;
            TestProgram.Click(target.OKButton);
            ViewTests.RunUntilIdle(2);
            Assert.False(replace.IsOpen);
            // After the replacement the other layer shows the same image object as the picture
            // brush.
            Assert.Same(brush.ImageFrom, other.ForeFill.ImageFrom);
        }

        [Fact]
        public void AiTextChangeInAPictureAsksForPointsAndSendsAnUnpaidUserToThePointsPayment()
        {
            bool signedIn = WebContext.Current.User.IsAuthenticated;
            if (!signedIn)
            {
                // Without a signed-in user, a new one with a random 8-character name is registered
                // and signed in on the local server, and each call is awaited through WaitFor.
                string name = "edit" + Guid.NewGuid().ToString("N").Substring(0, 8);
                var created = new ValriLia.Web.UserRegistrationContext().CreateUser(new ValriLia.Web.RegistrationData { UserName = name, Email = name + "@example.com", FriendlyName = name, Question = "q", Answer = "a" }, "secret123", null, null);
                WaitFor(() => created.IsComplete);
                var login = WebContext.Current.Authentication.Login(new System.ServiceModel.DomainServices.Client.ApplicationServices.LoginParameters(name, "secret123"));
                WaitFor(() => login.IsComplete);
                Assert.True(login.LoginSuccess);
            }
            // The user is marked as unpaid on the server so that the points step leads to payment.
            TestProgram.Server.SetPaid(WebContext.Current.User.Name, false);
            try
            {
                AddPicture(40, 30).ForeFill.AICommand.Execute(null);
                var ai = TestProgram.Opened<ModifyImageTextWindow2>();
                TestProgram.Click(ai.OKButton);                                               // no new text: nothing is asked
                Assert.Same(ai, ChildWindow.OpenWindows.Last());

                ai.NewTextInput.Text = "新文字";
                // The stub MessageBox takes this answer for its next Show, which confirms spending
                // the points.
                MessageBox.NextResult = MessageBoxResult.OK;                      // spends the points
                TestProgram.Click(ai.OKButton);
                // The PayWindow opens above the AI dialog once the server's answer arrives.
                WaitFor(() => ChildWindow.OpenWindows.Last() is ValriLia.LoginUI.PayWindow);

                Assert.Equal(Visibility.Collapsed, ((ValriLia.LoginUI.PayWindow)ChildWindow.OpenWindows.Last()).toweb.Visibility);   // the points purchase
                Assert.True(ai.IsOpen);
                // The AI dialog stays open with no result, waiting while the user pays.
                Assert.Null(ai.DialogResult);
            }
            finally
            {
                // Only a user this test signed in is signed out again.
                if (!signedIn)
                {
                    var logout = WebContext.Current.Authentication.Logout(false);
                    WaitFor(() => logout.IsComplete);
                }
            }
        }

        [Fact]
        public void BatchReplaceFromAnExcelFileMakesAPageForEachRowWithTheTextMappedToItsField()
        {
            var text = AddText();
            text.Text = "姓名占位";
            int pages = model.Papers.Count;

            TestProgram.Click(Toolbar("批量替换"));
            var batch = TestProgram.Opened<ReplaceDialog>();
            // The header row holds the field names and the two rows below hold one page's data
            // each.
            OpenFileDialog.NextFiles.Enqueue(new[] { XlsxFile(new[] { "姓名", "电话" }, new[] { "王甲", "13800000001" }, new[] { "王乙", "13800000002" }) });
            TestProgram.Click(batch.ImportButton);
            // The import reads the workbook asynchronously, and the mapping step shows once it is
            // done.
            WaitFor(() => batch.Step2Panel.Visibility == Visibility.Visible);
            var fields = batch.MappingGrid.ItemsSource.Cast<FieldMapping>().ToList();
            // Each header cell becomes one FieldMapping, in column order.
            Assert.Equal(new[] { "姓名", "电话" }, fields.Select(f => f.FieldName));

            // the row of the field 姓名 picks the page's text in its menu of elements; its 移除 lets the text go again
            var row = batch.MappingGrid.ItemContainerGenerator.ContainerFromItem(fields[0]);
            Func<ListBox> pick = () =>
            {
                // A press on the Grid whose Tag is the field opens the element menu in a popup,
                // and the newest open popup is searched for it.
                TestProgram.Find<Grid>(row, g => g.Tag == fields[0]).RaiseEvent(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventArgs(new Point(5, 5)));
                return TestProgram.Descendants(VisualTreeHelper.GetOpenPopups().Last()).OfType<SelectLayermenu1>().Single().layerListBox;
            };
            var menu = pick();
            var items = menu.ItemsSource.Cast<ReplaceItem>().ToList();
            // The menu offers no images for this field.
            Assert.DoesNotContain(items, i => i.CheckObject is BaseImage);
            menu.SelectedItem = items.Single(i => "姓名占位".Equals(i.CheckObject));
            ViewTests.RunUntilIdle(1);
            Assert.Equal("姓名占位", fields[0].TargetReplaceItem.CheckObject);
            TestProgram.Click(TestProgram.Find<Button>(row, b => "移除".Equals(b.Content)));
            // 移除 clears the mapping, so the menu is opened again and the text picked anew before
            // generating.
            Assert.Null(fields[0].TargetReplaceItem);
            menu = pick();
            menu.SelectedItem = menu.ItemsSource.Cast<ReplaceItem>().Single(i => "姓名占位".Equals(i.CheckObject));
            ViewTests.RunUntilIdle(1);
            TestProgram.Click(batch.GenerateButton);
            ViewTests.RunUntilIdle(2);

            Assert.False(batch.IsOpen);
            // One page is made for each data row, so two rows give two pages; the header row makes
            // none.
            Assert.Equal(pages + 2, model.Papers.Count);
            // Single fails unless each new page has exactly one text starting with 王, and the
            // texts follow the rows' order.
            var made = model.Papers.Skip(pages).Select(p => p.Containers.OfType<TextContainer>().Single(t => t.Text.StartsWith("王")).Text);
            Assert.Equal(new[] { "王甲", "王乙" }, made);
            // The placeholder on the original page is left as it was.
            Assert.Equal("姓名占位", text.Text);
        }

        [Fact]
        public void MattingSendsThePictureToTheServiceAndTheLayerTakesTheCutOut()
        {
            var brush = AddPicture(40, 30).ForeFill;
            string before = brush.ImageFrom.ID;

            TestProgram.Click(Toolbar("抠图"));
            var modes = TestProgram.Opened<MatModeSelectDialog>();
            modes.modeListbox.SelectedIndex = 2;                                  // 人物抠图
            TestProgram.Click(modes.OKButton);
            var mat = TestProgram.Opened<MatCALTEVODialog>();
            // The dialog shows itself busy while the service works, and OK becomes enabled when
            // the answer arrives.
            Assert.True(mat.loader.IsBusy);
            WaitFor(() => mat.OKButton.IsEnabled);
            Assert.False(mat.loader.IsBusy);
            TestProgram.Click(mat.OKButton);
            ViewTests.RunUntilIdle(2);

            Assert.False(mat.IsOpen);
            // The cut-out is a new image with a new ID, kept at the layer's 40 by 30 and saved in
            // the image cache.
            Assert.NotEqual(before, brush.ImageFrom.ID);
            Assert.Equal(new[] { 40, 30 }, new[] { brush.ImageFrom.Image.PixelWidth, brush.ImageFrom.Image.PixelHeight });
            Assert.True(File.Exists(LoadUtils.MakeFilePath("image", brush.ImageFrom.ID)));
        }

        [Fact]
        public void ALocalTtfAddedInTheFontDialogBecomesTheTextsFontAndIsRemovedAgain()
        {
            var text = AddText();
            string config = Config.resourcePath + "\\Config\\fontconfig.txt";

            text.ChangeCommand.Execute(null);
            var fonts = TestProgram.Opened<FontsDialog>();
            OpenFileDialog.NextFiles.Enqueue(new[] { TtfFile() });
            TestProgram.Click(TestProgram.Find<Button>(fonts, b => "加载本地字体".Equals(b.Content)));
            // The file is queued before the click, and loading it opens a FontEditor where the
            // font is named.
            var name = TestProgram.Opened<ValriLia.Views.FontEditor>();
            name.FontNameBox.Text = "我的字体";
            TestProgram.Click(name.OKButton);
            ViewTests.RunUntilIdle(2);

            Assert.False(fonts.IsOpen || name.IsOpen);
            FontClass font = text.FontClass;
            Assert.Equal("我的字体", font.FontName);
            Assert.Contains(font, MoldViewModel.Fonts);
            Assert.True(File.Exists(LoadUtils.MakeFilePath("fonts", font.ID)));
            // An added font is listed in MoldViewModel.Fonts, copied into the fonts cache under
            // its ID and recorded in fontconfig.txt.
            Assert.Contains(font.ID, File.ReadAllText(config));

            text.ChangeCommand.Execute(null);
            fonts = TestProgram.Opened<FontsDialog>();
            // Each font in the dialog's DataMenu has a button with the font as DataContext, and
            // clicking it removes the font, whose removal holds even though the dialog is then
            // cancelled.
            TestProgram.Click(TestProgram.Descendants(fonts.DataMenu).OfType<Button>().Single(b => b.DataContext == font));
            TestProgram.Click(fonts.CancelButton);
            ViewTests.RunUntilIdle(2);

            Assert.DoesNotContain(font, MoldViewModel.Fonts);
            Assert.False(File.Exists(LoadUtils.MakeFilePath("fonts", font.ID)));
            // Removal takes the font out of the list, the cache and fontconfig.txt.
            Assert.DoesNotContain(font.ID, File.ReadAllText(config));
        }

        [Fact]
        public void RemovingAFontTheConfigDoesNotListKeepsTheSavedFonts()
        {
            string config = Config.resourcePath + "\\Config\\fontconfig.txt";
            string before = File.ReadAllText(config), name = "EditTest-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var saved = new FontClass { ID = name + ".ttf", FontFamily = name, FontName = name, IsCustomerFont = true };
            // A custom font is written to fontconfig.txt only, so the removal below can be checked
            // for leaving the config's other entries.
            Helps.saveToLocalFontConfig(saved);
            // an installed font, as the page's script reports it
            var installed = new FontClass { ID = name + "-Sys", FontFamily = name + "-Sys", FontName = name + "-Sys", IsLocal = true, OrderID = MoldViewModel.Fonts.Count + 1 };
            MoldViewModel.Fonts.Add(installed);
            try
            {
                AddText().ChangeCommand.Execute(null);
                var fonts = TestProgram.Opened<FontsDialog>();
                TestProgram.Click(TestProgram.Descendants(fonts.DataMenu).OfType<Button>().Single(b => b.DataContext == installed));
                TestProgram.Click(fonts.CancelButton);
                ViewTests.RunUntilIdle(2);

                Assert.DoesNotContain(installed, MoldViewModel.Fonts);
                // Removing a font that fontconfig.txt does not list leaves the config's saved
                // entries in place.
                Assert.Contains(saved.ID, File.ReadAllText(config));
            }
            finally { File.WriteAllText(config, before); }
        }

        [Fact]
        public void AFontMappingAddedInTheManagerIsStoredByTheFontServiceAndListed()
        {
            // A random suffix keeps this PostScript name from matching any mapping the service
            // already holds.
            string postscript = "EditTest-" + Guid.NewGuid().ToString("N").Substring(0, 8);

            TestProgram.Click(Toolbar("字体映射"));
            var manager = TestProgram.Opened<FontManageWindow>();
            // The manager loads its mappings from the service, and the grid has an ItemsSource
            // once they have arrived.
            WaitFor(() => manager.mappingGrid.ItemsSource != null);
            TestProgram.Click(manager.addTopBtn);
            var add = TestProgram.Opened<FontMappingAddDialog>();
            add.txtPs.Text = postscript;
            TestProgram.Click(add.addBtn);
            Assert.Same(add, ChildWindow.OpenWindows.Last());                  // no target yet: the dialog stays
            // With only a PostScript name the add fails, and the dialog stays and shows a status
            // message.
            Assert.NotEqual("", add.statusText.Text);

            TestProgram.Click(add.pickFontBtn);
            var fonts = TestProgram.Opened<FontsDialog>();
            var font = fonts.DataMenu.ItemsSource.Cast<FontClass>().First();
            fonts.DataMenu.SelectedItem = font;
            TestProgram.Click(fonts.OKButton);
            // The map box takes the picked font's ID with a trailing .ttf in any case removed, so
            // Abc.TTF gives Abc, while other IDs are taken whole.
            Assert.Equal(font.ID.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase) ? font.ID.Substring(0, font.ID.Length - 4) : font.ID, add.txtMap.Text);
            add.chkSub.IsChecked = true;
            TestProgram.Click(add.addBtn);

            // the list loaded again from the service holds the new mapping
            Func<IEnumerable<MappingRowVM>> rows = () => ((PagedCollectionView)manager.mappingGrid.ItemsSource).SourceCollection.Cast<MappingRowVM>();
            // After the add, the list is loaded again from the service, and the test waits until
            // the new PostScript name shows up in it.
            WaitFor(() => rows().Any(r => r.PostScript == postscript));
            var row = rows().Single(r => r.PostScript == postscript);
            Assert.Equal(add.txtMap.Text, row.MappedFontId);
            Assert.True(row.IsSubstitute);
        }
    }
}
