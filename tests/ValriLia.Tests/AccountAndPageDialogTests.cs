/*
 * Drives the running program's account and page dialogs end to end from xUnit. Each test sets up
 * state (a registered and signed-in user, store records, files or a picture), clicks or raises the
 * event that opens a dialog, answers it, and checks the windows, pages or values left behind.
 * Everything runs on one dispatcher loop that the tests pump by hand through Run, WaitFor and
 * RunFor, so a window opened by a click only appears once the loop has run. The tests share one
 * program through the class fixture, so each test restores what it changed, and Dispose closes
 * every child window and signs out before the next test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices.Automation;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ValriLia.LoginUI;
using ValriLia.Server;
using ValriLia.Web;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// The account's dialogs (membership payment, payment history, the order dialogs of an export, the version check) and
    /// the page dialogs (files dropped or opened as pages, snapshots renamed and opened, pages added and deleted, the crop
    /// size in millimetres), each opened where the program opens it, answered, and read in what it hands on.
    /// </summary>
    public class AccountAndPageDialogTests : IClassFixture<RunningProgram>, IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one.
        /// </summary>
        public AccountAndPageDialogTests() { TestProgram.Ready(); }

        public void Dispose()
        {
            // Iterates a copy taken with ToList, so the loop is unaffected if closing a window
            // changes OpenWindows.
            foreach (var window in ChildWindow.OpenWindows.ToList()) window.Close();
            if (WebContext.Current.User.IsAuthenticated)
            {
                // Logout completes asynchronously, so the loop is pumped until it finishes and the
                // next test starts signed out.
                var logout = WebContext.Current.Authentication.Logout(false);
                WaitFor(() => logout.IsComplete);
            }
        }

        /// <summary>The window of that type opened last, once the loop has opened one (other windows, such as the page's
        /// navigator, may open beside it).</summary>
        static T Opened<T>() where T : ChildWindow
        {
            WaitFor(() => ChildWindow.OpenWindows.OfType<T>().Any());
            // Last picks the newest window of that type when several of them are open.
            return ChildWindow.OpenWindows.OfType<T>().Last();
        }

        /// <summary>Runs the plug-in's loop (queued work and due timers) until done holds, at most half a minute; what the
        /// work throws goes to App.UnhandledException, as in the plug-in.</summary>
        static void WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            // Stops when the condition holds or 30 seconds have passed, whichever comes first.
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                // Sleeps only when a pass did no work, which lets timers come due without spinning
                // the loop.
                if (Run() == 0) Thread.Sleep(20);
            }
            // One more pass lets work queued by the step that made the condition true finish
            // before the result is checked.
            Run();
            // Fails the test if the 30 seconds ran out without the condition holding.
            Assert.True(done());
        }

        /// <summary>The loop for the given seconds.</summary>
        static void RunFor(double seconds)
        {
            var watch = Stopwatch.StartNew();
            // Used where something should happen on a timer, or should not happen, such as the
            // six-second wait on the payment page.
            while (watch.Elapsed < TimeSpan.FromSeconds(seconds))
                if (Run() == 0) Thread.Sleep(20);
        }

        static int Run()
        {
            // Returns the number of queued items run plus the number of timers fired, so zero
            // means the loop is idle.
            try { return Dispatcher.Main.RunUntilIdle() + Dispatcher.Main.TickTimers(); }
            catch (Exception e)
            {
                // An exception the handler does not mark as handled is rethrown to fail the test;
                // a handled one counts as work, so callers keep looping without sleeping.
                if (!Application.Current.RaiseUnhandledException(e)) throw;
                return 1;
            }
        }

        /// <summary>A user registered at the site and signed in, as the sign-in form does it.</summary>
        static void SignIn(string userName)
        {
            // The registration is asynchronous, and a null Error means the user was created. Each
            // test passes a name of its own, because the server data is shared by the whole class.
            var created = new UserRegistrationContext().CreateUser(new RegistrationData { UserName = userName, Email = userName + "@example.com", FriendlyName = userName, Question = "q", Answer = "a" }, "secret1");
            WaitFor(() => created.IsComplete);
            Assert.Null(created.Error);
            var login = WebContext.Current.Authentication.Login(userName, "secret1");
            WaitFor(() => login.IsComplete);
            Assert.True(login.LoginSuccess);
        }

        /// <summary>What the program shows in message boxes while the action runs.</summary>
        static string Messages(Action action)
        {
            // Message boxes write their text to Console.Error, so it is redirected into a
            // StringWriter for the duration of the action.
            var errors = Console.Error;
            var shown = new StringWriter();
            Console.SetError(shown);
            // The original writer is restored in finally, even when the action throws.
            try { action(); }
            finally { Console.SetError(errors); }
            return shown.ToString();
        }

        /// <summary>A 40 by 30 PNG file.</summary>
        static FileInfo Picture(string name)
        {
            // Pictures are kept under the program's test folder; saving the same name again
            // overwrites the earlier file.
            string folder = Path.Combine(TestProgram.Folder, "pictures");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, name);
            using (var bitmap = new System.Drawing.Bitmap(40, 30))
            {
                // Filled with a solid colour so that the saved picture is not blank.
                using (var g = System.Drawing.Graphics.FromImage(bitmap)) g.Clear(System.Drawing.Color.Red);
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            return new FileInfo(file);
        }

        [Fact]
        public void MembershipPaymentWaitsForAnOrderThatIsNeverPaidAndHandsOnToTheSitesUserCenter()
        {
            SignIn("zhifu");
            // With a signed-in user, this click opens the payment window for the membership.
            TestProgram.Click(MainPage.Login.cz);
            var pay = Opened<PayWindow>();
            // The payment page's address carries the signed-in user name.
            Assert.Equal("http://www.imageshop.example/account/PaymentInSoft?username=zhifu", pay.ad.Source.OriginalString);
            Assert.Equal(Visibility.Visible, pay.toweb.Visibility);

            // The page is asked for its order after five seconds, then every half second: no order is ever paid.
            RunFor(6);
            Assert.True(pay.IsOpen);
            Assert.Null(pay.DialogResult);

            // Only documents opened after this count are searched, so any opened earlier cannot
            // match.
            int opened = WindowsCommand.OpenedDocuments.Count;
            TestProgram.Click(pay.PayInWebButton);
            // Choosing the web opens the web payment window and closes this one.
            Assert.False(pay.IsOpen);
            var web = Opened<WebPayWindow>();
            Assert.Equal("当前用户zhifu，请在官网支付", web.payinfo.Text);
            // The user centre opens signed in with the ticket (another window's answer may open a page meanwhile).
            WaitFor(() => WindowsCommand.OpenedDocuments.Skip(opened).Any(d => System.Text.RegularExpressions.Regex.IsMatch(d, "^http://www.payportal.example/Account/UserCenter1\\?username=zhifu&ticket=.+$")));
            TestProgram.Click(web.CancelButton);

            // Points are bought on the same page, asked with t=1, and never on the web.
            MainPage.Login.OpenJFPayment();
            var points = Opened<PayWindow>();
            Assert.Equal("http://www.imageshop.example/account/PaymentInSoft?t=1&username=zhifu", points.ad.Source.OriginalString);
            Assert.Equal(Visibility.Collapsed, points.toweb.Visibility);
        }

        [Fact]
        public void PaymentHistoryShowsTheAccountsExpiryAndPointsAndOnlyItsPaidOrders()
        {
            SignIn("jilu");
            // The user's ID is looked up in the server's user records, because the extension and
            // order records are keyed by it.
            string userId = Json.Get(new Users(TestProgram.Server.DataFolder).Find("jilu"), "UserID");
            var expiry = new DateTime(2027, 3, 1, 8, 30, 0, DateTimeKind.Local);
            var store = new EntityStore(TestProgram.Server.DataFolder);
            // Appends an extension record with the expiry time and 120 points, keeping the
            // existing records.
            store.Save("UserEXT", store.All("UserEXT").Concat(new[] { Json.Object("item", Json.Str("UserID", userId), Json.Str("UserName", "jilu"),
                Json.Str("ExpiredTime", Json.Date(expiry)), Json.Number("Integral", 120)) }));
            // Creates three orders, IDs 9001 to 9003, with amounts of 10, 20 and 30. The second
            // one is unpaid, and each is created on day 1, 2 or 3 of the month.
            store.Save("MoneyOrderTemp", store.All("MoneyOrderTemp").Concat(new[] { 1, 2, 3 }.Select(i => Json.Object("item", Json.Number("ID", 9000 + i),
                Json.Str("UserID", userId), Json.Str("Title", "会员" + i), Json.Number("MoneyNUM", 10 * i), Json.Bool("Paid", i != 2),
                Json.Str("CreateTime", Json.Date(new DateTime(2026, 1, i, 0, 0, 0, DateTimeKind.Local)))))));

            // The payment window's "paid" button opens the history.
            MainPage.Login.OpenPayment();
            var pay = Opened<PayWindow>();
            // The payment window's other button, the one that is not PayInWebButton, opens the
            // history.
            TestProgram.Click(TestProgram.Find<Button>(pay, b => b != pay.PayInWebButton));
            var history = Opened<PayHistoryDialog>();
            // Waits until the loader has finished and the expiry line has been filled in.
            WaitFor(() => !history.loader.IsBusy && history.ept.Text != "");

            Assert.False(pay.IsOpen);
            Assert.Equal("jilu", history.cc.Text);
            // The expiry is formatted with DateTime.ToString in the current culture, the same way
            // the dialog formats it.
            Assert.Equal("有效期:" + expiry.ToString() + " 剩余积分:120", history.ept.Text);
            var orders = history.productDomainDataSource.Data.Cast<ValriLia.Web.Models.MoneyOrderTemp>().ToList();
            // Expected as order 3 then order 1: the unpaid order 2 is left out, and the later
            // order comes first.
            Assert.Equal(new[] { "会员3", "会员1" }, orders.Select(o => o.Title));

            // Its button goes back to paying.
            TestProgram.Click(TestProgram.Find<Button>(history, b => "充值".Equals(b.Content)));
            Assert.False(history.IsOpen);
            // The history's button closes it and reopens payment with the same address format.
            Assert.Equal("http://www.imageshop.example/account/PaymentInSoft?username=jilu", Opened<PayWindow>().ad.Source.OriginalString);
        }

        [Fact]
        public void UnpaidClipExportOffersPaymentAndChecksTheOrderAgainAfterThePaymentIsConfirmed()
        {
            SignIn("qiege");
            var paper = MainPage.viewModel.SelectedPaper;
            // A reference line at half the page width; finally removes it so the shared page is
            // left as it was.
            var line = new ReferLine { Position = paper.Width / 2 };
            paper.YRefers.Add(line);
            try
            {
                TestProgram.Click(TestProgram.Find<Button>(MainPage.Current, b => "clip".Equals(b.Tag)));
                var order = Opened<OrderJFDialog>();
                // The new user has no membership, so the export stops at the order dialog instead
                // of saving.
                Assert.Equal("会员已过期", order.t.Text);
                Assert.Equal(Visibility.Visible, order.rw.Visibility);
                Assert.Equal(Visibility.Collapsed, order.cc.Visibility);
                Assert.Equal("暂不付费", order.canc.Content);

                // This button opens both the order check and the payment window; Single requires
                // exactly one of each.
                TestProgram.Click(order.xf);
                var check = Assert.Single(ChildWindow.OpenWindows.OfType<OrderReturnDialog>());
                Assert.Equal("http://www.imageshop.example/account/PaymentInSoft?username=qiege", Assert.Single(ChildWindow.OpenWindows.OfType<PayWindow>()).ad.Source.OriginalString);

                // "Paid" on the check: the order is checked again, and is still unpaid.
                TestProgram.Click(TestProgram.Find<Button>(check, b => "确定".Equals(b.Content)));
                var again = Opened<OrderJFDialog>();
                Assert.NotSame(order, again);
                TestProgram.Click(again.canc);
                Assert.Empty(ChildWindow.OpenWindows.OfType<OrderJFDialog>());
                // Cancelling closes the order dialog without opening the save dialog, so the
                // export does not go ahead.
                Assert.Empty(ChildWindow.OpenWindows.OfType<SaveClipDialog>());
            }
            finally { paper.YRefers.Remove(line); }
        }

        [Fact]
        public void VersionCheckPromptsForTheNewVersionTheServerNamesAndTakesItsClock()
        {
            string update = Path.Combine(TestProgram.Server.DataFolder, "update.txt");
            // The file holds a literal backslash followed by n, which the prompt asserted below
            // shows as a real line break.
            File.WriteAllText(update, "图旺旺9.0\\n导出更快");
            var upgrade = MainPage.viewModel.ShowUpgrade;
            // MinValue marks the server time as unset, and the wait below ends once the check has
            // stored the server's clock.
            App.serverdatetime = DateTime.MinValue;
            LoginStatus.isInit = false;
            // The prompt is answered with Cancel, and ShowUpgrade is then checked to be unchanged.
            MessageBox.NextResult = MessageBoxResult.Cancel;
            string shown;
            try
            {
                // As the sign-in state's start runs it.
                shown = Messages(() =>
                {
                    // CheckVersion is a private instance method, so it is invoked through
                    // reflection on the sign-in state object.
                    typeof(LoginStatus).GetMethod("CheckVersion", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(MainPage.Login, null);
                    WaitFor(() => App.serverdatetime != DateTime.MinValue);
                });
            }
            finally { File.Delete(update); }

            Assert.Contains("发现新版本: 图旺旺9.0\n导出更快\r\n点击【确定】升级图旺旺。", shown);
            // No date error is expected, because the server clock taken is within a minute of the
            // local one.
            Assert.DoesNotContain("日期错误", shown);
            Assert.InRange(App.serverdatetime, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.Equal(upgrade, MainPage.viewModel.ShowUpgrade);
            Assert.True(LoginStatus.isInit);
        }

        [Fact]
        public void DroppedPictureBecomesAPageOfTheSizeEnteredAndALocalFileOneOfItsOwnSize()
        {
            var model = MainPage.viewModel;
            var selected = model.SelectedPaper;
            int pages = model.Papers.Count;
            var dropped = Picture("dropped.png");
            try
            {
                // Drops the picture onto the page area at (10, 10), the same way a file dragged
                // from the desktop arrives.
                MainPage.Current.pageRoot.RaiseEvent(UIElement.DropEvent, new DragEventArgs(new TestProgram.DroppedFiles(dropped), new Point(10, 10)));
                var confirm = Opened<DropConfirm>();
                // The dialog starts at the selected page's size.
                Assert.Equal(new[] { selected.Width, selected.Height }, new[] { confirm.widthnum.Value, confirm.heightnum.Value });
                // Opens the file as a new page with a fixed size. Unit index 1 is millimetres
                // here, and the size is 80 by 60 at 144 dots per inch.
                confirm.open.IsChecked = true;
                confirm.FixSizeCBX.IsChecked = true;
                confirm.DWCBX1.SelectedIndex = 1;
                confirm.dpinum.Value = 144;
                confirm.widthnum.Value = 80;
                confirm.heightnum.Value = 60;
                TestProgram.Click(confirm.OKButton);
                // The new page is added by queued work, so the loop runs once before the check.
                Run();

                Assert.False(confirm.IsOpen);
                Assert.Equal(pages + 1, model.Papers.Count);
                var page = model.Papers.Last();
                // 80 by 60 millimetres at 144 dots an inch (whole pixels), the picture stretched to fill it
                Assert.Equal(new[] { Math.Round(80 / 25.4 * 144), Math.Round(60 / 25.4 * 144) }, new[] { page.Width, page.Height });
                var layer = Assert.IsType<ImageContainer>(Assert.Single(page.Containers));
                // The layer's width matches the page's width to whole pixels, which means the
                // picture is stretched to fill the page.
                Assert.Equal(page.Width, layer.Width, 0);

                // The same picture inserted into the selected page is a layer there.
                model.SelectedPaper = selected;
                int layers = selected.Containers.Count;
                MainPage.Current.pageRoot.RaiseEvent(UIElement.DropEvent, new DragEventArgs(new TestProgram.DroppedFiles(dropped), new Point(10, 10)));
                var insert = Opened<DropConfirm>();
                insert.insert.IsChecked = true;
                TestProgram.Click(insert.OKButton);
                Run();
                // Inserting adds a layer to the selected page and no new page.
                Assert.Equal(pages + 1, model.Papers.Count);
                Assert.Equal(layers + 1, selected.Containers.Count);
                Assert.IsType<ImageContainer>(selected.Containers.Last());
                // Removes the inserted layer, which sits at the old layer count.
                selected.Containers.RemoveAt(layers);

                // Queues the path that the next open-file dialog returns in place of a user's
                // choice.
                OpenFileDialog.NextFiles.Enqueue(new[] { Picture("opened.png").FullName });
                TestProgram.Click(TestProgram.Find<Button>(MainPage.Current, b => "本地文件".Equals(b.Content)));
                Run();
                Assert.Equal(pages + 2, model.Papers.Count);
                // A file opened locally keeps the picture's own 40 by 30 pixels.
                Assert.Equal(new[] { 40.0, 30.0 }, new[] { model.Papers.Last().Width, model.Papers.Last().Height });
            }
            finally
            {
                while (model.Papers.Count > pages) model.Papers.RemoveAt(model.Papers.Count - 1);
                model.SelectedPaper = selected;
            }
        }

        [Fact]
        public void SnapshotRenamedInTheDialogKeepsItsFileUnderTheNewNameAndOpensFromTheSnapshotManager()
        {
            var model = MainPage.viewModel;
            // The snapshot opens on its first page: the text is looked for on the page it went to.
            int page = model.Papers.IndexOf(model.SelectedPaper);
            // InsertCommand adds a text layer to the selected page; it is removed again after the
            // snapshot, so the restored layer can be told apart.
            model.InsertCommand.Execute(null);
            var text = model.Containers.Last();
            TestProgram.Click(MainPage.Current.creatsnap);
            Run();
            // The first entry in Histories is taken as the snapshot just made.
            var snapshot = model.Histories.First();
            model.Containers.Remove(text);

            // The rename button is found by its Tag, which is the snapshot entry itself.
            TestProgram.Click(TestProgram.Find<Button>(MainPage.Current, b => "改名".Equals(b.Content) && b.Tag == snapshot));
            var rename = Opened<SetHistroyNameWindow>();
            Assert.Equal(snapshot.FileName, rename.newname.Text);
            // A question mark is rejected: a message appears and the dialog stays open.
            rename.newname.Text = "海报?";
            Assert.Contains("文件名不能包含", Messages(() => TestProgram.Click(rename.OKButton)));
            Assert.True(rename.IsOpen);
            // The surrounding spaces are trimmed, so the file is saved under the name without
            // them.
            rename.newname.Text = " 海报定稿 ";
            TestProgram.Click(rename.OKButton);
            Run();

            Assert.False(rename.IsOpen);
            // Snapshots are kept as .tbf files in the temp folder under the resource path.
            string folder = Path.Combine(Config.resourcePath, "temp");
            Assert.True(File.Exists(Path.Combine(folder, "海报定稿.tbf")));
            Assert.Contains(model.Histories, h => h.FileName == "海报定稿");

            TestProgram.Click(TestProgram.Find<Button>(MainPage.Current, b => "快照管理".Equals(b.Content)));
            var manager = Opened<QuickTempFolderDialog>();
            // Each entry's button carries its fileandtime as Tag; clicking it opens that snapshot
            // and closes the manager.
            TestProgram.Click(TestProgram.Find<Button>(manager, b => b.Tag is fileandtime && ((fileandtime)b.Tag).FileName == "海报定稿"));
            Run();
            Assert.False(manager.IsOpen);
            var restored = model.Papers[page].Containers.Last();
            Assert.IsType<TextContainer>(restored);
            model.Papers[page].Containers.Remove(restored);
            // Deletes the renamed file and refreshes Histories so that later tests do not see it.
            File.Delete(Path.Combine(folder, "海报定稿.tbf"));
            model.UpdateHistories();
        }

        /// <summary>The snapshot manager's 自动模板 and 模板 search by name with no dates picked: the automatic snapshots,
        /// then the local ones.</summary>
        [Fact]
        public void SnapshotManagerSearchesWithNoDatesPicked()
        {
            var model = MainPage.viewModel;
            TestProgram.Click(MainPage.Current.creatsnap);
            Run();
            var snapshot = model.Histories.First();
            try
            {
                TestProgram.Click(TestProgram.Find<Button>(MainPage.Current, b => "快照管理".Equals(b.Content)));
                var manager = Opened<QuickTempFolderDialog>();
                var view = (ValriLia.Views.StoreManageMoldView)manager.DataContext;
                // The keyword is the new snapshot's own name, so it is the only one expected to
                // match.
                manager.keyworstbx.Text = snapshot.FileName;
                TestProgram.Click(TestProgram.Find<Button>(manager, b => "自动模板".Equals(b.Content)));
                // A snapshot made by hand is not among the automatic ones.
                Assert.DoesNotContain(view.SearchResults, f => f.FileName == snapshot.FileName);
                TestProgram.Click(TestProgram.Find<Button>(manager, b => "模板".Equals(b.Content)));
                Assert.Contains(view.SearchResults, f => f.FileName == snapshot.FileName);
            }
            finally
            {
                // The snapshot file is deleted and the list refreshed even when an assertion
                // fails.
                File.Delete(Path.Combine(Config.resourcePath, "temp", snapshot.FileName + ".tbf"));
                model.UpdateHistories();
            }
        }

        [Fact]
        public void PageAddedFromTheDialogIsACopyOfTheChosenPageAndTheStripsMenuDeletesIt()
        {
            var model = MainPage.viewModel;
            var selected = model.SelectedPaper;
            int pages = model.Papers.Count;
            // A copy of the pages, used afterwards so that Except removes only the pages this test
            // added.
            var papers = model.Papers.ToList();
            // A text layer gives the chosen page something for the copy's layers to be compared
            // against.
            model.InsertCommand.Execute(null);
            var text = model.Containers.Last();
            try
            {
                TestProgram.Click(TestProgram.Find<Button>(MainPage.Current, b => "添加页面".Equals(b.Content)));
                var pick = Opened<AddPaperChildWindow>();
                var choices = pick.plist.Items.Cast<Paper>().ToList();
                // The first choice is a blank page at the selected page's size.
                Assert.Empty(choices[0].Containers);
                Assert.Equal(new[] { selected.Width, selected.Height }, new[] { choices[0].Width, choices[0].Height });
                pick.plist.SelectedItem = selected;
                // The layer type names are recorded before OK, so they can be compared with the
                // copy's.
                var layers = selected.Containers.Select(c => c.GetType().Name).ToList();
                TestProgram.Click(pick.OKButton);
                Run();

                Assert.Equal(pages + 1, model.Papers.Count);
                var copy = model.Papers[model.Papers.IndexOf(selected) + 1];                      // put after the chosen page
                Assert.NotSame(selected, copy);
                // The copy gets an ID of its own.
                Assert.NotEqual(selected.ID, copy.ID);
                Assert.Equal(layers, copy.Containers.Select(c => c.GetType().Name));
                Assert.IsType<TextContainer>(copy.Containers.Last());

                // Right click on the copy in the page strip, "delete this page", confirmed.
                var strip = TestProgram.Find<Viewbox>(MainPage.Current.PaperLBX, v => v.DataContext == copy);
                // A right-button release on the page's thumbnail opens the page context menu in a
                // popup.
                strip.RaiseEvent(UIElement.MouseRightButtonUpEvent, new MouseButtonEventArgs(new Point(5, 5)));
                // Searches every open popup for the context menu, and Single requires exactly one.
                var menu = VisualTreeHelper.GetOpenPopups().Select(p => TestProgram.Find<PaperContextMenu>(p, m => true)).Single(m => m != null);
                Assert.True(menu.menuDeleteLeft.IsEnabled);
                // Deleting pages to the right is enabled only when the copy is not the last page.
                Assert.Equal(copy != model.Papers.Last(), menu.menuDeleteRight.IsEnabled);
                TestProgram.Click(menu.menuDeleteThis);
                Run();
                // The menu's popup closes once a page has been deleted.
                Assert.Empty(VisualTreeHelper.GetOpenPopups().Where(p => TestProgram.Find<PaperContextMenu>(p, m => true) != null));
                Assert.Equal(pages, model.Papers.Count);
                Assert.DoesNotContain(copy, model.Papers);
            }
            finally
            {
                foreach (var added in model.Papers.Except(papers).ToList()) model.Papers.Remove(added);
                model.SelectedPaper = selected;
                // Removes the text layer from the original page as well.
                selected.Containers.Remove(text);
            }
        }

        [Fact]
        public void CropSizeEnteredInMillimetresAtTheDesignsResolutionGivesThePageThosePixels()
        {
            var paper = MainPage.viewModel.SelectedPaper;
            // Saves the page size and both resolutions so that finally can restore them.
            double width = paper.Width, height = paper.Height, dpi = MainPage.viewModel.DPI, globalDpi = GlobalConfig.DPI;
            // Both resolutions are set to 72, so pixels convert to millimetres at 72 dots per
            // inch.
            MainPage.viewModel.DPI = GlobalConfig.DPI = 72;
            try
            {
                TestProgram.Click(TestProgram.Find<Button>(MainPage.Current, b => "裁切".Equals(b.Content)));
                var mode = Opened<SetCutModeWindow>();
                // Fixed mode opens the size dialog once OK is clicked.
                mode.FixMode.IsChecked = true;
                TestProgram.Click(mode.OKButton);
                Run();

                var size = Opened<FixSizeSetWindow>();
                Assert.Equal(width, size.PaperWidth.Value);
                // The size switched to millimetres at the resolution shown (72).
                size.mmradio.IsChecked = true;
                Assert.Equal("毫米(mm)", size.dw1.Text);
                // At 72 dots per inch, millimetres equal pixels / 72 × 25.4; a width of 720
                // pixels, for example, shows as 254.
                Assert.Equal(width / 72 * 25.4, size.PaperWidth.Value, 6);
                size.DPIControl.SelectedValue = 300.0;
                // Too big a page at that resolution: the dialog advises a lower one and stays open.
                size.PaperWidth.Value = 3000;
                size.PaperHeight.Value = 100;
                Assert.Contains("建议降低分辨率到200以下", Messages(() => TestProgram.Click(size.OKButton)));
                Assert.True(size.IsOpen);

                size.PaperWidth.Value = 50;
                size.PaperHeight.Value = 25;
                TestProgram.Click(size.OKButton);
                var frame = Opened<CutFixModeWindow>();
                // The frame's text gives the locked size in millimetres and the resolution,
                // separated by a carriage return.
                Assert.Equal("已锁定尺寸宽50毫米 × 高25毫米\r分辨率300", frame.info.Text);
                TestProgram.Click(frame.OKButton);
                Run();

                // 50 / 25.4 × 300 ≈ 590.6, which rounds to 591; 25 / 25.4 × 300 ≈ 295.3, which
                // rounds to 295.
                Assert.Equal(new[] { Math.Round(50 / 25.4 * 300), Math.Round(25 / 25.4 * 300) }, new[] { paper.Width, paper.Height });
                // The design takes on the resolution that was chosen in the dialog.
                Assert.Equal(300.0, MainPage.viewModel.DPI);
            }
            finally
            {
                // The shared page's size and both resolutions are restored even if an assertion
                // fails.
                paper.Width = width;
                paper.Height = height;
                MainPage.viewModel.DPI = dpi;
                GlobalConfig.DPI = globalDpi;
            }
        }
    }
}
