using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices.Automation;
using System.Runtime.Serialization.Json;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ValriLia.Web;
using ValriLia.Web.Models;
using ValriLia.Web.Services;
using Xunit;
using static ValriLia.Tests.StoreAndMobileTests;

namespace ValriLia.Tests
{
    /// <summary>
    /// The jobs whose calls go to the site's https addresses and to the live QR codes' Scan/* paths on the site's own host,
    /// started where the program starts them and answered by the local server through the proxy setting.
    /// </summary>
    public class HttpsAndScanTests : IClassFixture<RunningProgram>, IDisposable
    {
        readonly TextWriter errors = Console.Error;
        /// <summary>What the jobs showed in message boxes.</summary>
        readonly StringWriter shown = new StringWriter();
        readonly MoldViewModel model = MainPage.viewModel;

        public HttpsAndScanTests()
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

        static T Opened<T>() where T : ChildWindow
        {
            WaitFor(() => ChildWindow.OpenWindows.OfType<T>().Any());
            return ChildWindow.OpenWindows.OfType<T>().Last();
        }

        static Button Toolbar(string content) { return TestProgram.Descendants(MainPage.Current).OfType<Button>().First(b => content.Equals(b.Content)); }

        static string SiteFile(params string[] path)
        {
            string file = Path.Combine(new[] { TestProgram.Server.DataFolder }.Concat(path).ToArray());
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            return file;
        }

        static byte[] Png(int width, int height)
        {
            using (var bitmap = new System.Drawing.Bitmap(width, height))
            using (var data = new MemoryStream())
            {
                using (var g = System.Drawing.Graphics.FromImage(bitmap)) g.Clear(System.Drawing.Color.Red);
                bitmap.Save(data, System.Drawing.Imaging.ImageFormat.Png);
                return data.ToArray();
            }
        }

        static System.Xml.Linq.XElement Json(string text)
        {
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(System.Text.Encoding.UTF8.GetBytes(text), System.Xml.XmlDictionaryReaderQuotas.Max))
                return System.Xml.Linq.XElement.Load(reader);
        }

        /// <summary>
        /// J50: the phone scans the dialog's code and uploads a picture (its own calls to the site); the dialog's https polls
        /// see both, OK takes the picture, with its extension, into the layer.
        /// </summary>
        [Fact]
        public void PictureTakenOnThePhoneReplacesTheLayersPicture()
        {
            model.AddImageContainer(new WriteableBitmap(50, 40), false, false);
            var layer = Assert.IsType<ImageContainer>(model.SelectedPaper.Containers.Last());
            try
            {
                layer.ForeFill.ChangeCommand.Execute(null);
                TestProgram.Click(Opened<EditConfirmWindow>().MobileButton);
                var dialog = Opened<AddMobileImageDialog>();
                WaitFor(() => File.Exists(SiteFile("webapi", "phoneuploads.json")) && File.ReadAllText(SiteFile("webapi", "phoneuploads.json")).Contains(dialog.resultfilename));

                var phone = new WebClient();
                phone.UploadString("https://api.imagestore.example/h5/scanToUpload?ImageGuid=" + dialog.resultfilename, "");
                phone.UploadData("https://api.imagestore.example/h5/uploadImage?ImageGuid=" + dialog.resultfilename + "&ext=png", Png(30, 20));
                WaitFor(() => dialog.OKButton.IsEnabled);
                Assert.Equal(".png", dialog.ext);
                TestProgram.Click(dialog.OKButton);
                ViewTests.RunUntilIdle(2, 0.3);

                Assert.Equal(dialog.resultfilename + ".png", layer.ForeFill.ImageBrushUrl);
                Assert.Equal(30, layer.ForeFill.ImageFrom.Image.PixelWidth);
            }
            finally { model.SelectedPaper.Containers.Remove(layer); }
        }

        /// <summary>J70: the template store shows the site's hot keywords (https://&lt;origin&gt;//Services/GetKeywords.ashx).</summary>
        [Fact]
        public void TemplateStoreShowsTheSitesKeywords()
        {
            File.WriteAllText(SiteFile("keywords.txt"), "开业,春节,海报");
            SignIn();
            TestProgram.Click(Toolbar("我的作品"));
            var store = Opened<ProductDialog>();
            WaitFor(() => store.hotkey.ItemsSource != null);
            Assert.Equal(new[] { "开业", "春节", "海报" }, store.hotkey.ItemsSource.Cast<string>());
        }

        /// <summary>J31: the library's online search (h5/fanyi) lists the site's pictures named by the words; the one chosen is downloaded and added as a layer.</summary>
        [Fact]
        public void PictureFoundByTheOnlineSearchIsDownloadedAndAdded()
        {
            File.WriteAllBytes(SiteFile("hosts", "api.imagesearch.example", "images", "春节灯笼.png"), Png(24, 16));
            File.WriteAllBytes(SiteFile("hosts", "api.imagesearch.example", "images", "海边日落.png"), Png(8, 8));
            MainPage.Current.RaiseEvent(UIElement.KeyDownEvent, new System.Windows.Input.KeyEventArgs(System.Windows.Input.Key.Ctrl, 17));
            MainPage.Current.RaiseEvent(UIElement.KeyDownEvent, new System.Windows.Input.KeyEventArgs(System.Windows.Input.Key.R, 82));
            var library = Opened<ResourceDialog>();
            library.WaiKeyWords.Text = "灯笼";
            TestProgram.Click(((Panel)library.WaiKeyWords.Parent).Children.OfType<Button>().Single());
            WaitFor(() => library.waidatamenu.ItemsSource is List<waiImage> && ((List<waiImage>)library.waidatamenu.ItemsSource).Count == 1);
            var found = ((List<waiImage>)library.waidatamenu.ItemsSource).Single();
            Assert.Equal("春节灯笼.png", found.ID);

            library.waidatamenu.SelectedItem = found;
            TestProgram.Click(library.OKButton);
            WaitFor(() => !library.IsOpen);
            WaitFor(() => model.SelectedContainer is ImageContainer && ((ImageContainer)model.SelectedContainer).ForeFill.ImageFrom.Image.PixelWidth == 24);
            model.SelectedPaper.Containers.Remove(model.SelectedContainer);
        }

        /// <summary>
        /// J72: 小程序文件 lists the user's files of the mini-program (wechat/getUserFiles, with the site's token that the
        /// sign-in left in the browser's cookies); the one loaded is downloaded with its pictures and opened as the design.
        /// </summary>
        [Fact]
        public void MiniProgramFileIsDownloadedWithItsPicturesAndOpened()
        {
            string user = SignIn(), picture = "f" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".png";
            File.WriteAllText(SiteFile("webapi", "userfiles.json"), "[{\"ID\":3,\"UserName\":\"" + user + "\",\"FileName\":\"wx" + user + "\",\"Title\":\"小程序海报\"}]");
            File.WriteAllBytes(SiteFile("hosts", "resource.designhub.example", "ProductImage", picture), Png(12, 10));
            var resources = new MoldResources();
            resources.ImageFileList.Add(new BaseImage { ID = picture });
            using (var file = File.Create(SiteFile("hosts", "resource.designhub.example", "UserFileJson", "wx" + user + ".json")))
                new DataContractJsonSerializer(typeof(MoldAndResource)).WriteObject(file, new MoldAndResource { Mold = new Mold("小程序海报", new Paper(321, 123), 72), MoldResources = resources });
            KeepingTheDesign(() =>
            {
                TestProgram.Click(Toolbar("小程序文件"));
                var store = Opened<ProductDialog>();
                WaitFor(() => store.miniFilesMenu.ItemsSource != null);
                var listed = Assert.Single(store.miniFilesMenu.ItemsSource.Cast<WxUserFile>());
                Assert.Equal("小程序海报", listed.Title);
                TestProgram.Click(TestProgram.Descendants(store.miniFilesMenu).OfType<Button>().Single(b => b.DataContext == listed));
                WaitFor(() => model.Title == "小程序海报");

                var paper = Assert.Single(model.Papers);
                Assert.Equal(new[] { 321.0, 123.0 }, new[] { paper.Width, paper.Height });
                Assert.True(File.Exists(LoadUtils.MakeFilePath("image", picture)));
            });
        }

        /// <summary>The button of a list's row, as the grid's template column makes it for the row.</summary>
        static Button RowButton(DataGrid grid, object row, string content)
        {
            var cell = (FrameworkElement)grid.Columns.OfType<DataGridTemplateColumn>().Single().CellTemplate.LoadContent();
            cell.DataContext = row;
            return TestProgram.Find<Button>(cell, b => content.Equals(b.Content));
        }

        static List<scanClass> Rows(DataGrid grid)
        {
            WaitFor(() => grid.ItemsSource != null);
            return grid.ItemsSource.Cast<scanClass>().ToList();
        }

        /// <summary>A live QR code of the signed-in user's, made on the site (Scan/CreateScan on the site's host).</summary>
        static void CreateCode(string name)
        {
            var client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            Assert.Contains("scan_id", client.UploadString(new Uri(Application.Current.Host.Source, "/Scan/CreateScan"), "name=" + Uri.EscapeDataString(name)));
        }

        /// <summary>J36: the list of live QR codes (Scan/GetAllScanEnableList on the site's host) holds the user's codes, not another's.</summary>
        [Fact]
        public void LiveQrCodeListHoldsTheUsersCodes()
        {
            SignIn();
            CreateCode("别人的码");
            SignOut();
            SignIn();
            CreateCode("店铺活码");
            CreateCode("活动活码");
            var list = new MyQRCodeDialog();
            list.ShowDialog();
            Assert.Equal(new[] { "店铺活码", "活动活码" }, Rows(list.qrCodeCustom).Select(r => r.name));
            Assert.Equal("第1页/共1页", list.itemsinfo.Text);
        }

        /// <summary>J36: a code deleted from the list is in the recycle bin (Scan/DelScan, GetAllScanDelList); cleared there, it is in the cleared list (GetAllScanEmptyList).</summary>
        [Fact]
        public void LiveQrCodeDeletedGoesToTheRecycleBinAndClearedToTheClearedList()
        {
            SignIn();
            CreateCode("旧活码");
            var list = new MyQRCodeDialog();
            list.ShowDialog();
            var code = Rows(list.qrCodeCustom).Single();
            TestProgram.Click(RowButton(list.qrCodeCustom, code, "删除"));
            WaitFor(() => list.qrCodeCustom.ItemsSource != null && !list.qrCodeCustom.ItemsSource.Cast<scanClass>().Any());

            var recycled = new MyRecycleQRCodeDialog();
            recycled.ShowDialog();
            Assert.Equal(code.id, Rows(recycled.qrCodeCustom).Single().id);
            TestProgram.Click(RowButton(recycled.qrCodeCustom, Rows(recycled.qrCodeCustom).Single(), "清理"));
            WaitFor(() => recycled.qrCodeCustom.ItemsSource != null && !recycled.qrCodeCustom.ItemsSource.Cast<scanClass>().Any());

            var cleared = new MyRubbishQRCodeDialog();
            cleared.ShowDialog();
            Assert.Equal("旧活码", Rows(cleared.qrCodeCustom).Single().name);
        }

        /// <summary>J36: 新建二维码 makes a code on the site (Scan/CreateScan), opens its editor with the ticket the site gave and hands the code to the list's caller.</summary>
        [Fact]
        public void LiveQrCodeCreatedOpensItsEditorAndIsHandedOn()
        {
            SignIn();
            var list = new MyQRCodeDialog();
            list.ShowDialog();
            Rows(list.qrCodeCustom);
            TestProgram.Click(TestProgram.Find<Button>(list, b => "新建二维码".Equals(b.Content)));
            var create = Opened<CreateQRCode>();
            create.qrcodetitle.Text = " 新店活码 ";
            TestProgram.Click(create.OKButton);
            WaitFor(() => !list.IsOpen);

            Assert.True(list.DialogResult);
            Assert.Equal(QRcodeDialogOp.Insert, list.OP);
            Assert.Equal("新店活码", list.InsertQRCodeTitle);
            var again = new MyQRCodeDialog();
            again.ShowDialog();
            var made = Rows(again.qrCodeCustom).Single();
            Assert.Equal(new object[] { made.id, made.guid }, new object[] { list.InsertQRCodeID, list.InsertQRCodeGUID });
            lock (WindowsCommand.OpenedDocuments)
                Assert.Contains(WindowsCommand.OpenedDocuments, d => d.StartsWith("https://editor.qrservice.example/ScanEditor/HighEditor?id=" + made.id + "&ticket="));
        }
        /// <summary>Runs the loop until the design that a phone upload took apart is put back (one page more than before the test's own).</summary>
        void WaitForDesignBack(int pages)
        {
            Thread.Sleep(500);
            ViewTests.RunUntilIdle(2, 0.2);
            WaitFor(() => model.Papers.Count == pages + 1);
        }

        /// <summary>Runs a job that replaces the design, then opens the design as it was (kept in a .tbf by the program's own writer)
        /// and lets go of the pictures that the job's design listed and no page uses (an export asks about those not loaded).</summary>
        void KeepingTheDesign(Action job)
        {
            string kept = Path.Combine(TestProgram.Folder, Guid.NewGuid().ToString("N") + ".tbf");
            model.SaveMoldToStream(File.Create(kept));
            try { job(); }
            finally
            {
                model.OpenFile(new FileInfo(kept));
                ViewTests.RunUntilIdle(5, 0.2);
                model.clearUnUsedResource();
            }
        }

        /// <summary>J74's start for a page of its own, without the layers that other tests leave: an admin, the mobile store's
        /// classes (wechat/getClass, getBusinessClass), and the design as a template of the site's PC store, found by its
        /// file's ID; the job gets it and the count of pages before, and the design and the product are put back at the end.</summary>
        void AdminsTemplateOnAPageOfItsOwn(Action<Product, int> job)
        {
            SignIn("adminuser1");
            File.WriteAllText(SiteFile("hosts", "api.templates.example", "wechat", "getClass"), "{\"code\":1,\"msg\":\"\",\"data\":[{\"ID\":1,\"Name\":\"节日\",\"twoClass\":[{\"ID\":11,\"Name\":\"春节\"}]}]}");
            File.WriteAllText(SiteFile("hosts", "api.templates.example", "wechat", "getBusinessClass"), "{\"code\":1,\"msg\":\"\",\"data\":[{\"ID\":2,\"Name\":\"餐饮\",\"twoClass\":[{\"ID\":21,\"Name\":\"火锅\"}]}]}");
            KeepingTheDesign(() =>
            {
                int pages = model.Papers.Count;
                var page = new Paper(321, 123);
                model.Papers.Add(page);
                model.SelectedPaper = page;
                var context = new ProductDomainContext();
                var work = new Product { Title = "开业海报", Description = "开业", KeyWords = "", Color = "white", ReleaserMessage = "", UserName = "adminuser1",
                    Width = 321, Height = 123, DPI = 72, PageCount = 1, CreatTime = DateTime.Now, FileID = model.GetFileID() };
                context.Products.Add(work);
                var submit = context.SubmitChanges();
                WaitFor(() => submit.IsComplete);
                try { job(work, pages); }
                finally
                {
                    // the next tests find no product of the design's file (putting it up for sale asks then)
                    SignIn("adminuser1");
                    context.Products.Remove(work);
                    var removed = context.SubmitChanges();
                    WaitFor(() => removed.IsComplete);
                }
            });
        }

        /// <summary>The classes 春节 and 火锅 picked in the dialog of 发布到手机端.</summary>
        static void PickClasses(SaleGuardToMobile sale)
        {
            sale.ProductClassLBX.SelectedItem = sale.ProductClassLBX.ItemsSource.Cast<MobileClass>().Single(c => c.ID == 11);
            sale.BusinessClassLBX.SelectedItem = sale.BusinessClassLBX.ItemsSource.Cast<MobileClass>().Single(c => c.ID == 21);
        }

        /// <summary>
        /// J74: 发布到手机端 (an admin): the mobile store's classes and the templates made earlier from this design
        /// (oss/getProductByPCID) are asked for; the one chosen is replaced (oss/product) with the classes picked, and the
        /// design is uploaded under its number.
        /// </summary>
        [Fact]
        public void DesignPublishedToTheMobileStoreReplacesTheTemplateChosen()
        {
            AdminsTemplateOnAPageOfItsOwn((work, pages) =>
            {
                File.WriteAllText(SiteFile("webapi", "mobileproducts.json"), "[{\"ID\":7,\"PCID\":\"" + work.ID + "\",\"Title\":\"旧的手机模板\"}]");
                TestProgram.Click(Toolbar("发布到手机端"));
                var replace = Opened<replaceMobileMold>();
                var earlier = replace.numberlist.ItemsSource.Cast<MobileProduct>().Single();
                Assert.Equal("旧的手机模板", earlier.Title);
                replace.numberlist.SelectedItem = earlier;
                TestProgram.Click(replace.OKButton);
                var sale = Opened<SaleGuardToMobile>();
                PickClasses(sale);
                TestProgram.Click(sale.OKButton);
                WaitFor(() => ChildWindow.OpenWindows.OfType<ShowWXEWMDialog>().Any());
                // the upload's answer comes on a pool thread, whose handler shows the dialog, then puts a snapshot back
                Thread.Sleep(1000);
                ViewTests.RunUntilIdle(2, 0.2);

                var stored = Json(File.ReadAllText(SiteFile("webapi", "mobileproducts.json"))).Elements("item").Single();
                Assert.Equal(new[] { "7", "11", "21" }, new[] { "ID", "ProductClassID", "BusinessClassID" }.Select(m => (string)stored.Element(m)));
                Assert.True(File.Exists(SiteFile("uploads", "oss", "7.json")));
                // the next tests find no upload of this one's
                File.Delete(SiteFile("uploads", "oss", "7.json"));
            });
        }

        /// <summary>J74 for a template that no mobile template was made from yet: 发布到手机端 by an admin, up to its dialog
        /// with the classes picked.</summary>
        void PublishingAsAdmin(Action<SaleGuardToMobile, int> job)
        {
            AdminsTemplateOnAPageOfItsOwn((work, pages) =>
            {
                File.WriteAllText(SiteFile("webapi", "mobileproducts.json"), "[]");
                TestProgram.Click(Toolbar("发布到手机端"));
                var sale = Opened<SaleGuardToMobile>();
                PickClasses(sale);
                job(sale, pages);
            });
        }

        /// <summary>J74: a description with '&amp;' and '=' reaches the mobile store as it was typed.</summary>
        [Fact]
        public void DesignPublishedToTheMobileStoreKeepsItsDescriptionWhole()
        {
            PublishingAsAdmin((sale, pages) =>
            {
                sale.resumetbx.Text = "满100减20&送券=优惠";
                TestProgram.Click(sale.OKButton);
                WaitFor(() => ChildWindow.OpenWindows.OfType<ShowWXEWMDialog>().Any());
                Thread.Sleep(1000);
                ViewTests.RunUntilIdle(2, 0.2);

                var stored = Json(File.ReadAllText(SiteFile("webapi", "mobileproducts.json"))).Elements("item").Single();
                File.Delete(SiteFile("uploads", "oss", (string)stored.Element("ID") + ".json"));
                Assert.Equal("满100减20&送券=优惠", (string)stored.Element("Description"));
            });
        }

        /// <summary>J74: a template that the mobile store turns down (the admin's session ended meanwhile) shows the store's
        /// answer, and the design that publishing took apart is put back.</summary>
        [Fact]
        public void DesignTurnedDownByTheMobileStoreIsShownAndPutBack()
        {
            PublishingAsAdmin((sale, pages) =>
            {
                SignOut();
                TestProgram.Click(sale.OKButton);
                WaitFor(() => shown.ToString().Contains("请先登录"));
                WaitForDesignBack(pages);
            });
        }

        /// <summary>J74: publishing cancelled in its dialog puts back the design that publishing took apart.</summary>
        [Fact]
        public void DesignWhosePublishingIsCancelledIsPutBack()
        {
            PublishingAsAdmin((sale, pages) =>
            {
                TestProgram.Click(sale.CancelButton);
                WaitForDesignBack(pages);
            });
        }

        /// <summary>J73: 上传到手机 sends each text with its font as the site gives it (https://fonts.example/common/ttfToBase64).</summary>
        [Fact]
        public void DesignSentToThePhoneCarriesItsTextsFont()
        {
            string user = SignIn();
            int pages = model.Papers.Count;
            var page = new Paper(321, 123);
            model.Papers.Add(page);
            model.SelectedPaper = page;
            model.InsertCommand.Execute(null);
            var text = Assert.IsType<TextContainer>(model.SelectedContainer);
            text.Text = "开业大吉";
            byte[] font = File.ReadAllBytes("/usr/share/fonts/truetype/liberation/LiberationSans-Regular.ttf");
            File.WriteAllBytes(SiteFile("fonts", "ttf", ValriLia.Server.Fonts.Normalize(text.FontClass.FontName) + ".ttf"), font);
            TestProgram.Server.SetPaid(user, true);
            try
            {
                TestProgram.Click(Toolbar("上传到手机"));
                WaitFor(() => ChildWindow.OpenWindows.OfType<ShowWXEWMDialog>().Any());
                WaitForDesignBack(pages);

                string id = (string)Json(File.ReadAllText(SiteFile("webapi", "mobile.json"))).Elements("item").Single(r => (string)r.Element("UserName") == user).Element("ID");
                var sent = Json(File.ReadAllText(SiteFile("uploads", "oss", id + ".json")));
                File.Delete(SiteFile("uploads", "oss", id + ".json"));
                Assert.Equal(Convert.ToBase64String(font), (string)sent.Descendants("Base64").Single(b => !string.IsNullOrEmpty(b.Value)));
            }
            finally
            {
                TestProgram.Server.SetPaid(user, false);
                while (model.Papers.Count > pages) model.Papers.RemoveAt(model.Papers.Count - 1);
            }
        }
    }
}
