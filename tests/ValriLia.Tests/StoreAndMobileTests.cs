using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValriLia.LoginUI;
using ValriLia.Web;
using ValriLia.Web.Models;
using ValriLia.Web.Services;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// The jobs that call the site's store and phone services (the template store, live QR codes, a design sent to the
    /// phone, a picture taken from the phone), started where the program starts them and answered by the local server.
    /// </summary>
    public class StoreAndMobileTests : IClassFixture<RunningProgram>, IDisposable
    {
        readonly TextWriter errors = Console.Error;
        /// <summary>What the jobs showed in message boxes.</summary>
        readonly StringWriter shown = new StringWriter();

        public StoreAndMobileTests()
        {
            TestProgram.Ready();
            Console.SetError(shown);
        }

        public void Dispose()
        {
            Console.SetError(errors);
            foreach (var window in ChildWindow.OpenWindows.ToList()) window.Close();
            SignOut();
        }

        internal static void SignOut()
        {
            if (!WebContext.Current.User.IsAuthenticated) return;
            var logout = WebContext.Current.Authentication.Logout(false);
            WaitFor(() => logout.IsComplete);
        }

        /// <summary>Runs the program's loop until done holds (answers come back on pool threads), at most 40 seconds.</summary>
        internal static void WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(40))
            {
                ViewTests.RunUntilIdle(0.05, 0);
                Thread.Sleep(20);
            }
            ViewTests.RunUntilIdle(0.05, 0);
            Assert.True(done());
        }

        static Button Toolbar(string content) { return TestProgram.Descendants(MainPage.Current).OfType<Button>().First(b => content.Equals(b.Content)); }

        /// <summary>A new account (or the one named) registered and signed in through the program's own services; its name.</summary>
        internal static string SignIn(string name = null)
        {
            name = name ?? "store" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var created = new UserRegistrationContext().CreateUser(new RegistrationData { UserName = name, Email = name + "@example.com", FriendlyName = name, Question = "q", Answer = "a" }, "secret123", null, null);
            WaitFor(() => created.IsComplete);
            var login = WebContext.Current.Authentication.Login(new LoginParameters(name, "secret123"));
            WaitFor(() => login.IsComplete);
            Assert.True(login.LoginSuccess);
            return name;
        }

        static string SiteFile(params string[] path) { return Path.Combine(new[] { TestProgram.Server.DataFolder }.Concat(path).ToArray()); }

        /// <summary>The design as it is now, kept in a .tbf by the program's own writer, to be opened again at the end.</summary>
        static string KeepDesign()
        {
            string file = Path.Combine(TestProgram.Folder, Guid.NewGuid().ToString("N") + ".tbf");
            MainPage.viewModel.SaveMoldToStream(File.Create(file));
            return file;
        }

        static void OpenAgain(string file)
        {
            MainPage.viewModel.OpenFile(new FileInfo(file));
            ViewTests.RunUntilIdle(5, 0.2);
        }

        /// <summary>A work of the signed-in user's (shared in the template store under the title given), put on the site
        /// through the program's own product context.</summary>
        static Product PutWork(string user, int productClass, int businessClass, string shared = null)
        {
            var context = new ProductDomainContext();
            var work = new Product { Title = shared ?? "开业海报", Description = "开业", KeyWords = "", Color = "white", UserName = user, Width = 321, Height = 123, DPI = 72,
                PageCount = 1, CreatTime = DateTime.Now, ShareStatus = shared == null ? 0 : 2, ProductClassID = productClass, BusinessClassID = businessClass };
            context.Products.Add(work);
            var submit = context.SubmitChanges();
            WaitFor(() => submit.IsComplete);
            Assert.Null(submit.Error);
            Assert.NotEqual(0, work.ID);
            return work;
        }

        /// <summary>The work's design on the site (GetProduct.ashx), one page of 321 x 123, in the form the program writes a
        /// design for the phone.</summary>
        static void PutDesign(Product work)
        {
            Directory.CreateDirectory(SiteFile("files", "Product"));
            using (var file = File.Create(SiteFile("files", "Product", work.ID.ToString())))
                new DataContractJsonSerializer(typeof(MoldAndResource)).WriteObject(file, new MoldAndResource { Mold = new Mold(work.Title, new Paper(321, 123), 72) });
        }

        /// <summary>我的作品 opens the store on the user's works; the work whose row is clicked is the one chosen.</summary>
        static ProductDialog ChooseInMyWorks(Product work)
        {
            TestProgram.Click(Toolbar("我的作品"));
            var store = ChildWindow.OpenWindows.OfType<ProductDialog>().Single();
            Assert.True(store.myworktab.IsSelected);
            Func<Grid> row = () => TestProgram.Descendants(store.DataMenu1).OfType<Grid>().FirstOrDefault(g => g.DataContext is Product && ((Product)g.DataContext).ID == work.ID);
            WaitFor(() => row() != null);
            row().RaiseEvent(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventArgs(new Point(5, 5)));
            Assert.Equal(work.ID, Assert.IsType<Product>(store.CurrentSelected.DataContext).ID);
            return store;
        }

        /// <summary>
        /// J70: the work chosen in the store is downloaded (GetProduct.ashx) on OK and opened as the design.
        /// </summary>
        [Fact]
        public void WorkChosenInTheStoreIsDownloadedAndOpenedAsTheDesign()
        {
            string kept = KeepDesign();
            var work = PutWork(SignIn(), 0, 0);
            PutDesign(work);
            try
            {
                var store = ChooseInMyWorks(work);
                TestProgram.Click(store.OKButton);
                WaitFor(() => MainPage.viewModel.Title == "开业海报");

                Assert.False(store.IsOpen);
                var paper = Assert.Single(MainPage.viewModel.Papers);
                Assert.Equal(new[] { 321.0, 123.0 }, new[] { paper.Width, paper.Height });
                Assert.DoesNotContain("加载错误", shown.ToString());

                // the work is listed as downloaded, and 删除 in its row takes it off the list
                TestProgram.Click(Toolbar("我的作品"));
                Func<IEnumerable<Button>> delete = () => TestProgram.Descendants(store).OfType<Button>().Where(b => "删除".Equals(b.Content) && b.DataContext is Product && ((Product)b.DataContext).ID == work.ID);
                TestProgram.Click(delete().Single());
                Assert.Empty(delete());
            }
            finally { OpenAgain(kept); }
        }

        /// <summary>
        /// 更多 → 模板 shows the template page: the store's shared templates of the keyword searched, and the one clicked
        /// opened as the design, whose pages the template page lists.
        /// </summary>
        [Fact]
        public void TemplateSearchedAndClickedOnTheTemplatePageIsOpenedAsTheDesign()
        {
            string kept = KeepDesign();
            var work = PutWork(SignIn(), 0, 0, "模板" + Guid.NewGuid().ToString("N").Substring(0, 8));
            PutDesign(work);
            try
            {
                TestProgram.Click(Toolbar("模板"));
                var page = Assert.IsType<SelectMold>(((BusyIndicator)Application.Current.RootVisual).Content);
                page.KeyWords.Text = work.Title;
                TestProgram.Click(TestProgram.Find<Button>(page, b => "搜索".Equals(b.Content)));
                WaitFor(() => page.DataMenu.Items.Count == 1 && ((Product)page.DataMenu.Items[0]).ID == work.ID);
                var item = page.DataMenu.ItemContainerGenerator.ContainerFromItem(page.DataMenu.Items[0]);
                TestProgram.Find<Grid>(item, g => g.DataContext is Product).RaiseEvent(UIElement.MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventArgs(new Point(5, 5)));
                WaitFor(() => MainPage.viewModel.Title == work.Title);

                var paper = Assert.Single(page.PaperLBX.Items.Cast<Paper>());
                Assert.Same(MainPage.viewModel.SelectedPaper, paper);
                Assert.Equal(new[] { 321.0, 123.0 }, new[] { paper.Width, paper.Height });
                Assert.DoesNotContain("加载错误", shown.ToString());
            }
            finally
            {
                App.ChangeMainPage(false, null, null);
                OpenAgain(kept);
                // the next template pages find no template of the test's
                var site = new ProductDomainContext();
                var load = site.Load(site.GetProductOnyByIDQuery(work.ID));
                WaitFor(() => load.IsComplete);
                site.Products.Remove(load.Entities.Single());
                var removed = site.SubmitChanges();
                WaitFor(() => removed.IsComplete);
                File.Delete(SiteFile("files", "Product", work.ID.ToString()));
            }
        }

        /// <summary>
        /// J71: the work chosen in the store is published for sale (编辑): the category, class and keywords given in the
        /// dialog reach the site's product, the keywords as the program writes them.
        /// </summary>
        [Fact]
        public void WorkPublishedFromTheStoreReachesTheSiteWithItsNewClassAndKeywords()
        {
            var category = ClientClasses.ClientCates().First(c => c.ID != -1 && c.ProductClasses.Count(g => g.ID != -1) > 1);
            var business = ClientClasses.ClientBCates().First(c => c.ID != -1 && c.ProductClasses.Count(g => g.ID != -1) > 1);
            var work = PutWork(SignIn(), category.ProductClasses.First(g => g.ID != -1).ID, business.ProductClasses.First(g => g.ID != -1).ID);
            var store = ChooseInMyWorks(work);

            TestProgram.Click(store.editbutton);
            var sale = ChildWindow.OpenWindows.OfType<SaleGuard>().Single();
            var productClass = category.ProductClasses.Last(g => g.ID != -1);
            sale.ProductClassLBX.SelectedItem = productClass;
            sale.ttt.Text = "海报， 开业、店";
            TestProgram.Click(sale.OKButton);
            WaitFor(() => shown.ToString().Contains("上传成功"));

            var stored = Json(File.ReadAllText(SiteFile("entities", "Product.json"))).Elements("item").Single(p => (int)p.Element("ID") == work.ID);
            Assert.Equal(productClass.ID, (int)stored.Element("ProductClassID"));
            Assert.Equal("海报,开业店", (string)stored.Element("KeyWords"));
            Assert.False(store.context.HasChanges);
        }

        /// <summary>
        /// J71 for a work of no class yet: the category and business category chosen in the dialog fill their class
        /// lists, and the first class of each reaches the site's product.
        /// </summary>
        [Fact]
        public void WorkOfNoClassPublishedFromTheStoreTakesTheFirstClassesOfTheCategoriesChosen()
        {
            var category = ClientClasses.ClientCates().First(c => c.ID != -1 && c.ProductClasses.Count(g => g.ID != -1) > 1);
            var business = ClientClasses.ClientBCates().First(c => c.ID != -1 && c.ProductClasses.Count(g => g.ID != -1) > 1);
            var work = PutWork(SignIn(), 0, 0);
            var store = ChooseInMyWorks(work);

            TestProgram.Click(store.editbutton);
            var sale = ChildWindow.OpenWindows.OfType<SaleGuard>().Single();
            sale.CategoryLBX.SelectedItem = category;
            sale.BusinessCategoryLBX.SelectedItem = business;
            TestProgram.Click(sale.OKButton);
            WaitFor(() => shown.ToString().Contains("上传成功"));

            var stored = Json(File.ReadAllText(SiteFile("entities", "Product.json"))).Elements("item").Single(p => (int)p.Element("ID") == work.ID);
            Assert.Equal(new[] { category.ProductClasses.First(g => g.ID != -1).ID, business.ProductClasses.First(g => g.ID != -1).ID },
                new[] { (int)stored.Element("ProductClassID"), (int)stored.Element("BusinessClassID") });
        }

        /// <summary>
        /// J73: 上传到手机 for a signed-in user: the unpaid user is sent to payment and nothing is uploaded; once paid, the
        /// design goes to the site as JSON under the record the site makes for it, the code dialog shows that record, and
        /// the design is as it was.
        /// </summary>
        [Fact]
        public void DesignSentToThePhoneIsUploadedAsJsonOnlyOncePaid()
        {
            string user = SignIn();
            var model = MainPage.viewModel;
            int pages = model.Papers.Count;
            // A page of its own, without the layers that other tests leave (a folder stops the upload with a question), of
            // a size that tells it from the default page of an emptied design.
            var page = new Paper(321, 123);
            model.Papers.Add(page);
            model.SelectedPaper = page;
            try
            {
                TestProgram.Click(Toolbar("上传到手机"));
                WaitFor(() => ChildWindow.OpenWindows.OfType<PayWindow>().Any());
                Assert.Contains("会员已过期", shown.ToString());
                Assert.False(Directory.Exists(SiteFile("uploads", "oss")) && Directory.GetFiles(SiteFile("uploads", "oss"), "*.json").Any());
                foreach (var window in ChildWindow.OpenWindows.ToList()) window.Close();

                TestProgram.Server.SetPaid(user, true);
                // The upload's answer comes on a pool thread (Mono's WCF client), whose handler shows the dialog and then
                // puts the design back: wait for that last step before reading anything of the program.
                bool restored = false;
                System.ComponentModel.PropertyChangedEventHandler changed = (s, e) => restored |= ChildWindow.OpenWindows.OfType<ShowWXEWMDialog>().Any();
                model.PropertyChanged += changed;
                TestProgram.Click(Toolbar("上传到手机"));
                WaitFor(() => restored);
                model.PropertyChanged -= changed;
                System.Threading.Thread.Sleep(500);
                ViewTests.RunUntilIdle(2, 0.2);

                var record = Json(File.ReadAllText(SiteFile("webapi", "mobile.json"))).Elements("item").Single(r => (string)r.Element("UserName") == user);
                string id = (string)record.Element("ID");
                var code = ChildWindow.OpenWindows.OfType<ShowWXEWMDialog>().Single();
                Assert.Equal("ma/" + id + ".jpg", ((BitmapImage)code.ma.Source).UriSource.OriginalString);
                Assert.Equal(model.Title, code.Title.Text);
                var sent = Assert.Single(Json(File.ReadAllText(SiteFile("uploads", "oss", id + ".json"))).Element("Mold").Element("PapersTemplate").Element("Papers").Elements("item"));
                Assert.Equal(new[] { 321.0, 123.0 }, new[] { (double)sent.Element("Width"), (double)sent.Element("Height") });
                WaitFor(() => model.Papers.Count == pages + 1);
            }
            finally
            {
                TestProgram.Server.SetPaid(user, false);
                while (model.Papers.Count > pages) model.Papers.RemoveAt(model.Papers.Count - 1);
            }
        }

        static System.Xml.Linq.XElement Json(string text)
        {
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(System.Text.Encoding.UTF8.GetBytes(text), System.Xml.XmlDictionaryReaderQuotas.Max))
                return System.Xml.Linq.XElement.Load(reader);
        }

        /// <summary>
        /// J36: a live QR code layer asks the site for its code's name; a code of the user's gives the layer its name, a
        /// code that is not the user's leaves the name as it was and shows the site's message. The site's origin is a
        /// name on the default port here, as the layer asks the origin's host.
        /// </summary>
        [Fact]
        public void LiveQrCodeLayerTakesTheNameTheSiteGivesItsCode()
        {
            var origin = Application.Current.Host.Source;
            Application.Current.Host.Source = new Uri("http://www.designsite.example/ClientBin/ValriLia.xap");
            try
            {
                SignIn();
                var client = new WebClient();
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                var created = Json(client.UploadString(new Uri(Application.Current.Host.Source, "/Scan/CreateScan"), "name=" + Uri.EscapeDataString("店铺活码")));
                int id = (int)created.Element("data").Element("scan_id");

                var layer = new QRCodeIDContainer(id, (string)created.Element("data").Element("guid"), "活码");
                layer.ReFreshTitleCommand.Execute(null);
                WaitFor(() => layer.Title == "店铺活码");

                var other = new QRCodeIDContainer(id + 1, "", "别人的码");
                other.ReFreshTitleCommand.Execute(null);
                WaitFor(() => shown.ToString().Contains("没有这个二维码"));
                Assert.Equal("别人的码", other.Title);
            }
            finally
            {
                SignOut();
                Application.Current.Host.Source = origin;
            }
        }

        /// <summary>
        /// J50: a picture layer's 换图 → 从手机 opens the phone upload dialog, which asks the site for a code the phone
        /// scans to upload to; until a picture has come, OK stays off and Cancel leaves the layer's picture.
        /// </summary>
        [Fact]
        public void PictureFromThePhoneWaitsForTheUploadTheSiteIsAskedFor()
        {
            var model = MainPage.viewModel;
            model.AddImageContainer(new WriteableBitmap(50, 40), false, false);
            var layer = Assert.IsType<ImageContainer>(model.SelectedPaper.Containers.Last());
            string picture = layer.ForeFill.ImageBrushUrl;
            try
            {
                layer.ForeFill.ChangeCommand.Execute(null);
                TestProgram.Click(ChildWindow.OpenWindows.OfType<EditConfirmWindow>().Single().MobileButton);
                WaitFor(() => ChildWindow.OpenWindows.OfType<AddMobileImageDialog>().Any());
                var dialog = ChildWindow.OpenWindows.OfType<AddMobileImageDialog>().Single();
                WaitFor(() => File.Exists(SiteFile("webapi", "phoneuploads.json"))
                    && File.ReadAllText(SiteFile("webapi", "phoneuploads.json")).Contains(dialog.resultfilename));
                WaitFor(() => dialog.ad.Source is BitmapImage);
                Assert.Equal("uploadma/" + dialog.resultfilename + ".jpg", ((BitmapImage)dialog.ad.Source).UriSource.OriginalString);
                Assert.False(dialog.OKButton.IsEnabled);

                TestProgram.Click(dialog.CancelButton);
                ViewTests.RunUntilIdle(1, 0.1);
                Assert.False(dialog.IsOpen);
                Assert.Equal(picture, layer.ForeFill.ImageBrushUrl);
            }
            finally { model.SelectedPaper.Containers.Remove(layer); }
        }
    }
}
