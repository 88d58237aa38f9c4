/*
 * Runs a floating dialog that browses products in several paged lists, manages favorites and
 * deletions, and imports files listed by a mini-program API. Every domain data source shares one
 * ProductDomainContext, so edits, deletes and favorite changes all go through its SubmitChanges or
 * RejectChanges, and submitreturn tells outcomes apart by a user-state string. Clicking an item
 * puts it into the CurrentSelected panel, whose DataContext change triggers a favorite lookup.
 * Importing a mini-program file is a chain of callbacks: the JSON is downloaded and its type hints
 * reordered, each referenced image is fetched in turn from fallback addresses, renamed references
 * are rewritten, and the re-serialized bytes go to the main view model. Static fields carry a
 * preselected tab and categories into the next dialog instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.ServiceModel.DomainServices.Client;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Net;
using ValriLia.Web.Models;
using ValriLia.Web.Services;
using System.Runtime.Serialization.Json;
using System.IO;

namespace ValriLia {
    public partial class ProductDialog : FloatableWindow {
        /// <summary>
        /// Page size sent to the mini-program listing API and also the threshold for paging: a page
        /// with fewer than 12 usable files means nothing more is fetched.
        /// </summary>
        private const int miniPageSize = 12;
        /// <summary>
        /// Tab index applied once, on the first load of the library data source, and then reset to
        /// 0. A value of 0 leaves the default tab selected.
        /// </summary>
        public static int tagIndex = 0;
        /// <summary>
        /// Category ID to preselect in TreeOfLife when the dialog loads. -1 means none. The Loaded
        /// handler resets it to -1 after applying it.
        /// </summary>
        public static int bclassID = -1;
        /// <summary>
        /// Business category ID to preselect in BusinessBclassMenu. -1 means none. The Loaded
        /// handler resets it only in the branch where bclassID is -1.
        /// </summary>
        public static int bussnesbsclassID = -1;
        public Object ResultFile;
        /// <summary>
        /// Set by OpenPsdButton_Click just before the dialog closes with DialogResult true, so a
        /// caller can tell that choice apart from picking a product, which also closes with true.
        /// </summary>
        public bool isopenpsdfiles = false;
        /// <summary>
        /// Makes sure the tagIndex handling in productDomainDataSource_LoadedData runs only for the
        /// first load.
        /// </summary>
        bool isinit = false;
        /// <summary>
        /// The single context behind every data source here. GetMyFile and setfavDisplayText search
        /// only the entities that have already been loaded into it.
        /// </summary>
        public ProductDomainContext context;
        /// <summary>
        /// Cleared when a product is chosen in OKButton_Click. A 60-second timer started there sets
        /// it back to true.
        /// </summary>
        private bool canload = true;
        /// <summary>
        /// True while the last listing page was full and added something new. It drives both the
        /// More button and miniMore_Click.
        /// </summary>
        private bool miniHasMore = false;
        /// <summary>
        /// Makes sure only one listing request runs at a time. It is cleared at the start of the
        /// request callback, whether the request succeeded or failed.
        /// </summary>
        private bool miniLoading = false;
        /// <summary>
        /// Number of the last listing page merged into miniFiles. miniMore_Click requests the page
        /// after it.
        /// </summary>
        private int miniPage = 1;
        /// <summary>
        /// Items shown by miniFilesMenu. Page 1 replaces this collection and later pages append to
        /// it.
        /// </summary>
        private ObservableCollection<WxUserFile> miniFiles;
        /// <summary>
        /// Cached ScrollViewer found inside miniFilesMenu's template. Once found, it is never
        /// searched for again.
        /// </summary>
        private ScrollViewer miniScroller;
        /// <summary>
        /// True from the start of OpenMiniProgramFile until FinishMiniOpen or a failure path clears
        /// it. While it is set, miniLoad_Click refuses to open another file.
        /// </summary>
        private bool miniOpenBusy = false;
        /// <summary>
        /// Parsed file held while its images download. FinishMiniOpen takes it and sets the field
        /// back to null.
        /// </summary>
        private MoldAndResource miniOpening = null;
        /// <summary>
        /// Queue of image names still to download, consumed from the front by
        /// DownloadNextMiniImage.
        /// </summary>
        private List<string> miniPendingNames = null;
        /// <summary>
        /// Maps each original image name that was saved under a generated name to that local file
        /// name.
        /// </summary>
        private Dictionary<string, string> miniRenames = null;
        /// <summary>
        /// Names for which every candidate address failed. They are counted in the status text and
        /// in the final warning.
        /// </summary>
        private List<string> miniMissing = null;
        /// <summary>
        /// Built from the local serverproduct folder when that list loads. It stays null until
        /// then, and OKButton_Click adds chosen products to it.
        /// </summary>
        private ObservableCollection<Product> ps;
        public ProductDialog() {
            // Format strings whose {0} takes an ID. They are added before InitializeComponent so
            // that markup which refers to these resources can find them while it is being parsed.
            this.Resources.Add("ThumbAddress", Application.Current.Resources["ThumbServer"] + "Products//{0}.jpg");
            this.Resources.Add("WebSiteThumbAddress", Application.Current.Resources["ResourceServer"] + "thumb//t//{0}.jpg");
            this.Resources.Add("WebSiteBigAddress", Application.Current.Resources["ResourceServer"] + "b//t//{0}.jpg");
            this.Resources.Add("psdAddress", "http://export.designhub.example//images//{0}.jpg");

            InitializeComponent();
            context = new ProductDomainContext();
            // Each tree and menu gets the result of its own ClientCates or ClientBCates call.
            this.TreeOfLife.ItemsSource = ClientClasses.ClientCates();
            this.f_TreeOfLife.ItemsSource = ClientClasses.ClientCates();
            this.BusinessBclassMenu.DataContext = ClientClasses.ClientBCates();
            this.f_BusinessBclassMenu.DataContext = ClientClasses.ClientBCates();
            this.DeleteButton.Click += new System.Windows.RoutedEventHandler(DeleteButton_Click);
            // Pointing every data source at the same context puts all loaded products and
            // favorites into one entity cache, and a single SubmitChanges call covers changes made
            // in any tab.
            this.productDomainDataSource.DomainContext = context;
            this.f_productDomainDataSource.DomainContext = context;
            this.favariteDomainDataSource.DomainContext = context;
            this.myproductdomainsource.DomainContext = context;
            this.FridendsDataSource4.DomainContext = context;
            this.psdsDataSource.DomainContext = context;
            // Sizes the dialog to the host area in logical units, less a margin. For example, a
            // host 1920 wide at SystemScale 1.0 gives a width of 1920 - 80 = 1840.
            this.Height = Application.Current.Host.Content.ActualHeight / GlobalConfig.SystemScale - 60;
            this.Width = Application.Current.Host.Content.ActualWidth / GlobalConfig.SystemScale - 80;
            this.Loaded += new RoutedEventHandler(ProductDialog_Loaded);
        }

        /// <summary>
        /// Opens SaleGuard for the product shown in the panel. When it closes, sg_Closed decides
        /// whether the context's pending changes are submitted or rejected.
        /// </summary>
        private void editbutton_Click(object sender, RoutedEventArgs e) {
            SaleGuard s = new SaleGuard(CurrentSelected.DataContext as Product);
            s.ShowDialog();
            s.Closed += new EventHandler(sg_Closed);
        }
        /// <summary>
        /// Submits all pending changes when SaleGuard returns true and otherwise rejects them. In
        /// both cases the handler first detaches itself, so it runs only once per dialog.
        /// </summary>
        void sg_Closed(object sender, EventArgs e) {
            SaleGuard sf = sender as SaleGuard;
            sf.Closed -= new EventHandler(sg_Closed);
            if (sf.DialogResult == true) {
                context.SubmitChanges(Releasereturn, null);
            }
            else {
                context.RejectChanges();
            }
        }
        /// <summary>
        /// On failure it rejects every pending change, replaces the English "Submit operation
        /// failed. " prefix with localized text, and marks the error as handled so the failed
        /// operation does not throw.
        /// </summary>
        internal void Releasereturn(SubmitOperation lo) {
            if (lo.Error != null) {
                context.RejectChanges();
                string re = lo.Error.Message.Replace("Submit operation failed. ", "操作失败\r\n");
                MessageBox.Show(re);
                lo.MarkErrorAsHandled();
            }
            else {
                MessageBox.Show("上传成功，！");
            }
        }
        /// <summary>
        /// Looks for the product among the entities already loaded into the context, and does not
        /// query the server. It returns null when nothing matches, and the search handlers then
        /// fall back to GetProductOnyByIDQuery.
        /// </summary>
        public Product GetMyFile(int id) {
            if (context.Products == null) {
                return null;
            }
            return context.Products.Where(p => p.ID == id).FirstOrDefault();
        }
        /// <summary>
        /// Same local lookup as the overload above, but it matches on FileID instead of ID.
        /// </summary>
        public Product GetMyFile(Guid id) {
            if (context.Products == null) {
                return null;
            }
            return context.Products.Where(p => p.FileID == id).FirstOrDefault();
        }
        /// <summary>
        /// Runs once, because it detaches itself first. It binds the two busy indicators to the
        /// context's loading and submitting flags, applies the static preselection IDs, and starts
        /// the hot-keyword download.
        /// </summary>
        void ProductDialog_Loaded(object sender, RoutedEventArgs e) {
            this.Loaded -= new RoutedEventHandler(ProductDialog_Loaded);
            Binding b = new Binding();
            b.Path = new PropertyPath("IsLoading");
            b.Source = context;
            loader.SetBinding(BusyIndicator.IsBusyProperty, b);
            Binding du = new Binding();
            du.Path = new PropertyPath("IsSubmitting");
            du.Source = context;
            updatingbusy.SetBinding(BusyIndicator.IsBusyProperty, du);


            // Three cases. If bclassID is set, both selections are applied and bclassID also goes
            // into BM. If only the business ID is set, it is applied and reset. If neither is set,
            // both lookups search for ID -1, and FirstOrDefault gives null unless some category
            // has that ID.
            if (ProductDialog.bclassID != -1) {
                this.TreeOfLife.SelectItem(ClientClasses.ClientCates().FirstOrDefault(p =>p.ID == ProductDialog.bclassID));
                this.BusinessBclassMenu.SelectedItem = (ClientClasses.ClientBCates().FirstOrDefault(p =>p.ID == ProductDialog.bussnesbsclassID));
                BM.Text = ProductDialog.bclassID.ToString();
                ProductDialog.bclassID = -1;
            }
            else if (ProductDialog.bussnesbsclassID != -1) {
                this.BusinessBclassMenu.SelectedItem = (ClientClasses.ClientBCates().FirstOrDefault(p =>p.ID == ProductDialog.bussnesbsclassID));
                this.TreeOfLife.SelectItem(ClientClasses.ClientCates().FirstOrDefault(p =>p.ID == ProductDialog.bclassID));
                ProductDialog.bussnesbsclassID = -1;
            }
            else {
                this.BusinessBclassMenu.SelectedItem = (ClientClasses.ClientBCates().FirstOrDefault(p =>p.ID == ProductDialog.bussnesbsclassID));
                this.TreeOfLife.SelectItem(ClientClasses.ClientCates().FirstOrDefault(p =>p.ID == ProductDialog.bclassID));
            }
            // This runs after the branches above. When bclassID was set, it has already been reset
            // to -1, so the lookup here searches for -1.
            this.f_TreeOfLife.SelectItem(ClientClasses.ClientCates().FirstOrDefault(p => p.ID == ProductDialog.bclassID));




            WebClient webClient = new WebClient();
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
            // Fetches a comma-separated keyword list from a handler on the same host that serves
            // the application.
            string url ="https://"+ Application.Current.Host.Source.Host + "//Services/GetKeywords.ashx";
            webClient.OpenReadAsync(new Uri(url));

        }

        /// <summary>
        /// Splits the response on commas without trimming. For example, "a,b" gives two keywords,
        /// and an empty body gives one empty keyword. A failed request or any exception falls back
        /// to two built-in keywords, and finally always assigns hotkey.ItemsSource.
        /// </summary>
        void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e) {
            List<string> keys = new List<string>();
            try {
                if (e.Error == null) {
                    StreamReader reader = new StreamReader(e.Result);
                    string content = reader.ReadToEnd();
                    string[] lines = content.Split(',');
                    keys = lines.ToList();
                }
                else {
                    keys.Add("旅游");
                    keys.Add("电商");
                }
            }
            catch (Exception) {
                keys.Add("旅游");
                keys.Add("电商");
            }
            finally {
                hotkey.ItemsSource = keys;
            }
        }
        /// <summary>
        /// Clears the selection as soon as one is made, so the list never keeps a highlighted item.
        /// Setting -1 raises this event again, and the early return absorbs that second call.
        /// </summary>
        private void DataMenu1_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            ListBox lb = sender as ListBox;
            if (lb.SelectedIndex == -1) {
                return;
            }
            lb.SelectedIndex = -1;
        }

        /// <summary>
        /// Resolves the chosen product. A Product is used directly and a Favarite is unwrapped to
        /// its Product. Any other DataContext, including null, just closes the dialog with
        /// DialogResult true and does nothing else.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e) {
            if (!(CurrentSelected.DataContext is Product p)) {
                if (CurrentSelected.DataContext is Favarite f) {
                    p = f.Product;
                    if (p == null) {
                        MessageBox.Show("pnull");
                        MessageBox.Show(CurrentSelected.DataContext.GetType().ToString());
                        return;
                    }
                }
                else {
                    DialogResult = true;
                    return;
                }
            }
            // One-shot timer: after 60 seconds it stops itself and sets canload back to true.
            // canload itself is cleared further down.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(60);
            timer.Tick += new EventHandler((ticksender, tickargs) => {
                timer.Stop();
                timer = null;

                this.canload = true;
            });
            timer.Start();

            // Hides the panel and closes the dialog before handing the product to the main view
            // model.
            this.CurrentSelected.Visibility = System.Windows.Visibility.Collapsed;
            DialogResult = true;


            // Adds the product to the local list unless one with the same ID is already there.
            // Nothing is added while ps is still null because that list has not loaded.
            if (ps != null) {
                if (!ps.Any(pf =>pf.ID == p.ID)) {
                    ps.Add(p);
                }
            }

            this.canload = false;
            MainPage.viewModel.ChangeSelectingPapers(p);
        }
        /// <summary>
        /// Closes the dialog with DialogResult true when the FileData load succeeds, and otherwise
        /// reports the failure.
        /// </summary>
        void FileDataLoadedCallback(LoadOperation<FileData> lo) {
            if (lo.Error == null) {
                DialogResult = true;
            }
            else {
                MessageBox.Show("加载失败！");
            }
        }
        /// <summary>
        /// Checks only favorites already loaded into the context whose ID equals the product ID,
        /// and sets the button label to match. Because the label text is what FavButton_Click
        /// branches on, the label doubles as state. Nothing happens for anonymous users.
        /// </summary>
        void setfavDisplayText(int id) {
            
            if (!WebContext.Current.User.IsAuthenticated) {
                return;
            }
            Favarite fav = context.Favarites.Where(p => p.ID == id).FirstOrDefault();
            if (fav != null) {
                Fav.Text = "不收藏";
            }
            else {
                Fav.Text = "收藏";
            }
        }
        /// <summary>
        /// Sets ShareStatus to 0 and submits. The user state is null, so on success submitreturn
        /// matches none of its branches and changes nothing in the UI.
        /// </summary>
        private void SetUnsalButton_Click(object sender, RoutedEventArgs e) {
            Product p = CurrentSelected.DataContext as Product;
            p.ShareStatus = 0;
            context.SubmitChanges(submitreturn, null);

        }
        /// <summary>
        /// Shared completion for deleting and favoriting. The user state string equals the label
        /// texts used by the favorite button. On error, RejectChanges puts back a locally removed
        /// product or favorite and drops a locally added favorite.
        /// </summary>
        void submitreturn(SubmitOperation lo) {
            if (lo.Error != null) {
                string re = lo.Error.Message.Replace("Submit operation failed. ", "操作失败\r\n");
                MessageBox.Show(re);
                context.RejectChanges();
                lo.MarkErrorAsHandled();
            }
            else {
                string stateString = lo.UserState as string;
                // A successful delete clears and hides the detail panel so the removed entity can
                // no longer be acted on.
                if (stateString == "删除") {
                    this.CurrentSelected.DataContext = null;
                    MessageBox.Show("删除成功！");
                    this.CurrentSelected.Visibility = System.Windows.Visibility.Collapsed;

                }
                else if (stateString == "收藏") {
                    this.Fav.Text = "不收藏";
                    this.favariteDomainDataSource.Load();
                }
                else if (stateString == "不收藏") {
                    this.Fav.Text = "收藏";
                    this.favariteDomainDataSource.Load();
                }
            }
        }
        /// <summary>
        /// Refuses to delete when Uploadable is false. Otherwise, after confirmation, it removes
        /// the product from the context and submits with the delete user state.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e) {

            Product p = CurrentSelected.DataContext as Product;
            if (!p.Uploadable) {
                MessageBox.Show("在售的作品无法删除!");
                return;
            }
            if (MessageBox.Show("删除作品", "确定要删除吗？", MessageBoxButton.OKCancel) == MessageBoxResult.OK) {
                context.Products.Remove(p);
                context.SubmitChanges(submitreturn, "删除");
            }
        }

        /// <summary>
        /// Three cases. If the panel shows a Favarite, that favorite is removed. Otherwise the
        /// label text decides: the "unfavorite" label removes the loaded favorite that has the
        /// product's ID, and any other label adds a new Favarite with the product ID and the
        /// current user name.
        /// </summary>
        private void FavButton_Click(object sender, RoutedEventArgs e) {
            Favarite fav1 = CurrentSelected.DataContext as Favarite;
            if (fav1 != null) {
                context.Favarites.Remove(fav1);
                context.SubmitChanges(submitreturn, "不收藏");
                return;
            }
            if (Fav.Text == "不收藏") {
                Product p1 = CurrentSelected.DataContext as Product;
                if (p1 == null) {
                    return;
                }
                fav1 = context.Favarites.FirstOrDefault(p => p.ID == p1.ID);
                context.Favarites.Remove(fav1);
                context.SubmitChanges(submitreturn, "不收藏");
            }
            else {
                Product p = CurrentSelected.DataContext as Product;
                context.Favarites.Add(new Favarite() { ID = p.ID, UserName = WebContext.Current.User.Name });
                context.SubmitChanges(submitreturn, "收藏");
            }
        }

        /// <summary>
        /// Clears the selection in the three lists on every tab change. The null checks matter
        /// because this event can fire while the markup is still loading, before the named elements
        /// are assigned.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (this.favDataMenu != null)
                this.favDataMenu.SelectedIndex = -1;
            if (this.DataMenu1 != null) {
                this.DataMenu1.SelectedIndex = -1;
            }
            if (this.DataMenu != null) {
                this.DataMenu.SelectedIndex = -1;
            }
            // Loads the mini-program list the first time its tab is shown, which is detected by
            // ItemsSource still being null. Later visits keep whatever was loaded.
            if (this.miniProgramFilesTab != null && this.miniProgramFilesTab.IsSelected && this.miniFilesMenu != null && this.miniFilesMenu.ItemsSource == null) {
                // 第一次切到小程序文件，自动拉取
                LoadMiniProgramFiles(1);
            }
        }

        //-------------------- 小程序文件（图旺旺Pro）页 --------------------
        private ScrollViewer GetMiniScroller() {
            // Returns the cached ScrollViewer, or searches the list's template for one after
            // UpdateLayout has applied it. The Tag marker makes sure the wheel handler is attached
            // only once. That handler scrolls by the wheel delta in pixels, so a delta of 120
            // moves the view up 120.
            if (miniScroller != null) return miniScroller;
            this.miniFilesMenu.UpdateLayout();
            FindScrollViewer(this.miniFilesMenu);
            if (miniScroller != null && miniScroller.Tag == null) {
                miniScroller.Tag = 1;
                miniScroller.MouseWheel += new MouseWheelEventHandler(
                    (s, e2) => {
                        miniScroller.ScrollToVerticalOffset(miniScroller.VerticalOffset - e2.Delta);
                        e2.Handled = true;
                    });
            }
            return miniScroller;
        }
        /// <summary>
        /// Depth-first search of the visual tree that stops at the first ScrollViewer and stores it
        /// in miniScroller instead of returning it.
        /// </summary>
        private void FindScrollViewer(DependencyObject parent) {
            if (miniScroller != null || parent == null) return;
            int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++) {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is ScrollViewer) {
                    miniScroller = child as ScrollViewer;
                    return;
                }
                FindScrollViewer(child);
            }
        }
        /// <summary>
        /// The scroll is deferred with BeginInvoke so the newly added items are laid out before
        /// ScrollableHeight is read. Otherwise the view would stop short of the new bottom.
        /// </summary>
        private void ScrollMiniToBottom() {
            ScrollViewer sv = GetMiniScroller();
            if (sv == null) return;
            this.Dispatcher.BeginInvoke(new Action(() => {
                sv.UpdateLayout();
                sv.ScrollToVerticalOffset(sv.ScrollableHeight);
            }));
        }
        /// <summary>
        /// Enables the More button only while miniHasMore is true, and switches its text between
        /// "load more" and "no more".
        /// </summary>
        private void UpdateMiniMoreButton() {
            this.miniMoreButton.IsEnabled = this.miniHasMore;
            this.miniMoreButton.Content = this.miniHasMore ? "加载更多" : "没有更多了";
        }
        /// <summary>
        /// Requests one page of the user's mini-program files. It does nothing while a request is
        /// running, and stops with a message when no site token is available. The token is sent
        /// both as a Token header and as a Bearer Authorization header.
        /// </summary>
        private void LoadMiniProgramFiles(int page) {
            if (this.miniLoading) return;
            string token = Helps.GetSiteJwtToken();
            if (token == "") {
                this.miniStatus.Text = "未获取到登录凭证，请先登录软件";
                return;
            }
            this.miniLoading = true;
            this.miniMoreButton.IsEnabled = false;
            this.miniStatus.Text = "加载中...";

            // For page 2, the query is "page=2&page_num=12&keyword=&type=1".
            string param = string.Format("page={0}&page_num={1}&keyword=&type=1", page, miniPageSize);
            string url = "https://api.designhub.example/wechat/getUserFiles?" + param;
            ApiDownloader dw = new ApiDownloader(url, param, "", false);
            dw.RequestHeaders["Token"] = token;
            dw.RequestHeaders["Authorization"] = "Bearer " + token;
            // miniLoading is cleared before any other check, so the user can retry even after an
            // error.
            dw.downloadCompleted += new UploadStringCompletedEventHandler((ss, ee) => {
                this.miniLoading = false;
                if (ee == null || ee.Error != null) {
                    this.miniStatus.Text = "加载失败，请点击刷新重试";
                    this.UpdateMiniMoreButton();
                    return;
                }
                try {
                    WebApiCallBack<WxUserFilePageData> resObj = null;
                    resObj = Helps.GetOjectFromJson(resObj, ee.Result);
                    if (resObj.code == 1 && resObj.data != null && resObj.data.data != null) {
                        List<WxUserFile> list = resObj.data.data;
                        // Later pages are appended, skipping null items, empty names and FileNames
                        // already present. If a full page of 12 adds nothing because every name is
                        // a duplicate, miniHasMore becomes false, so the same page is not
                        // requested forever.
                        if (page > 1 && this.miniFiles != null) {
                            int added = 0;
                            foreach (WxUserFile f in list) {
                                if (f != null && !string.IsNullOrEmpty(f.FileName)
                                    && !this.miniFiles.Any(p => p.FileName == f.FileName)) {
                                    this.miniFiles.Add(f);
                                    added++;
                                }
                            }
                            this.miniHasMore = added > 0 && list.Count >= miniPageSize;
                            this.miniPage = page;
                        }
                        else {
                            this.miniFiles = new ObservableCollection<WxUserFile>(
                                list.Where(p => p != null && !string.IsNullOrEmpty(p.FileName)));
                            this.miniFilesMenu.ItemsSource = this.miniFiles;
                            this.miniHasMore = this.miniFiles.Count >= miniPageSize;
                            this.miniPage = 1;
                        }
                        // Shows the loaded count, and a status of empty, fully loaded, or blank
                        // while more pages remain.
                        this.miniPageInfo.Text = "已加载 " + this.miniFiles.Count + " 个";
                        this.miniStatus.Text = this.miniFiles.Count == 0 ? "小程序上暂无文件" : (this.miniHasMore ? "" : "已全部加载");
                        this.UpdateMiniMoreButton();
                        // Called here so the wheel handler gets attached once the list has a
                        // rendered ScrollViewer.
                        this.GetMiniScroller();
                        if (page > 1) this.ScrollMiniToBottom();
                    }
                    else {
                        // Shows the server's msg when the response code is not 1 or the data is
                        // missing.
                        this.miniStatus.Text = "加载失败：" + (string.IsNullOrEmpty(resObj.msg) ? "未知错误" : resObj.msg);
                    }
                }
                catch {
                    this.miniStatus.Text = "数据解析失败，请点击刷新重试";
                    this.UpdateMiniMoreButton();
                }
            });
            dw.Start(false);
        }
        /// <summary>
        /// Always reloads from page 1, which rebuilds miniFiles from scratch.
        /// </summary>
        private void miniRefresh_Click(object sender, RoutedEventArgs e) {
            LoadMiniProgramFiles(1);
        }
        /// <summary>
        /// Requests the page after miniPage, but only when more pages remain and no request is
        /// running.
        /// </summary>
        private void miniMore_Click(object sender, RoutedEventArgs e) {
            if (this.miniHasMore && !this.miniLoading) {
                LoadMiniProgramFiles(miniPage + 1);
            }
        }
        // DataContractJsonSerializer 要求 __type 是对象里的第一个键；
        // 这里把不在首位的 "__type" 键值对挪到所属对象的开头。
        private static string NormalizeH5JsonTypeHints(string json) {
            // Returns the input unchanged when "__type" does not occur in it. Otherwise it scans
            // once, tracking strings and escapes and keeping a stack of '{' positions, and records
            // each "__type" key with a string value that is not already the first key of its
            // object.
            if (string.IsNullOrEmpty(json) || json.IndexOf("__type") < 0) return json;
            List<int[]> spans = new List<int[]>(); // 每项: { __type 起始, 值结束(开区间), 所属对象 { 的位置 }
            bool inStr = false, esc = false;
            List<int> stack = new List<int>();
            // The scanner works on raw characters, so braces and quotes inside string values are
            // ignored only because the in-string branch below consumes them.
            for (int i = 0; i < json.Length; i++) {
                char ch = json[i];
                // Inside a string, a backslash skips the next character, so an escaped quote does
                // not end the string.
                if (inStr) {
                    if (esc) { esc = false; continue; }
                    if (ch == '\\') { esc = true; continue; }
                    if (ch == '"') { inStr = false; }
                    continue;
                }
                if (ch == '"') {
                    // Checks for the eight characters "__type" including both quotes. The bound i
                    // + 8 <= Length keeps every index up to i + 7 valid.
                    if (i + 8 <= json.Length && json[i + 1] == '_' && json[i + 2] == '_' && json[i + 3] == 't'
                        && json[i + 4] == 'y' && json[i + 5] == 'p' && json[i + 6] == 'e' && json[i + 7] == '"') {
                        // Steps back over whitespace to confirm that this string sits in key
                        // position, right after '{' or ','. This keeps a string value that happens
                        // to read "__type" from being taken as a key.
                        int k = i - 1;
                        while (k >= 0 && (json[k] == ' ' || json[k] == '\t' || json[k] == '\r' || json[k] == '\n')) k--;
                        // p is the innermost open object. m finds its first non-whitespace
                        // character, and when that is this key (m == i) nothing needs moving.
                        if (k >= 0 && (json[k] == '{' || json[k] == ',') && stack.Count > 0) {
                            int p = stack[stack.Count - 1];
                            int m = p + 1;
                            while (m < json.Length && (json[m] == ' ' || json[m] == '\t' || json[m] == '\r' || json[m] == '\n')) m++;
                            if (m != i) {
                                // Only a key followed by a colon and a quoted string value is
                                // recorded. A number, object or null value leaves the key where it
                                // is.
                                int q = i + 8;
                                while (q < json.Length && (json[q] == ' ' || json[q] == '\t')) q++;
                                if (q < json.Length && json[q] == ':') {
                                    q++;
                                    while (q < json.Length && (json[q] == ' ' || json[q] == '\t')) q++;
                                    if (q < json.Length && json[q] == '"') {
                                        q++; // 跳过 "__type" 的值串
                                        while (q < json.Length) {
                                            // Inside the value, escapes are skipped in pairs. q
                                            // then ends one past the closing quote, so each span
                                            // covers exactly from the key's opening quote to the
                                            // value's closing quote.
                                            if (json[q] == '\\') { q += 2; continue; }
                                            if (json[q] == '"') { q++; break; }
                                            q++;
                                        }
                                        // A trailing escape can push q past the end of the text.
                                        // The check keeps that span out.
                                        if (q <= json.Length) spans.Add(new int[] { i, q, p });
                                    }
                                }
                            }
                        }
                    }
                    // Whether or not a span was recorded, this quote still opens a string, so the
                    // key text is then consumed by the in-string branch.
                    inStr = true;
                    continue;
                }
                // Object starts are pushed here and popped at the matching close, so the top of
                // the stack is always the object that encloses the current position.
                if (ch == '{') { stack.Add(i); continue; }
                if (ch == '}') { if (stack.Count > 0) stack.RemoveAt(stack.Count - 1); continue; }
            }
            // When every "__type" key was already first in its object, the original string is
            // returned as it is.
            if (spans.Count == 0) return json;
            StringBuilder sb = new StringBuilder(json);
            // Spans are handled from the last start backwards. Each insertion after a '{' moves
            // everything behind it, so every stored index past insertIdx is shifted by the span
            // length plus one for the added comma.
            spans.Sort(delegate (int[] a, int[] b) { return b[0].CompareTo(a[0]); });
            foreach (int[] s in spans) {
                int start = s[0], end = s[1], insertIdx = s[2];
                string span = sb.ToString(start, end - start);
                int spanStart = start;
                int k2 = start - 1;
                while (k2 >= 0 && (sb[k2] == ' ' || sb[k2] == '\t' || sb[k2] == '\r' || sb[k2] == '\n')) k2--;
                // A preceding comma is removed together with the span, so no double comma is left.
                // For {"a":1,"__type":"T"}, the text ,"__type":"T" is removed and "__type":"T", is
                // inserted after the brace, giving {"__type":"T","a":1}.
                if (k2 >= 0 && sb[k2] == ',') spanStart = k2;
                sb.Remove(spanStart, end - spanStart);
                sb.Insert(insertIdx + 1, span + ",");
                foreach (int[] t in spans)
                    for (int j = 0; j < 3; j++)
                        if (t[j] > insertIdx) t[j] += span.Length + 1;
            }
            return sb.ToString();
        }
        /// <summary>
        /// Mirrors the ListBox selection into each file's IsSelected flag, so item templates can
        /// react to it.
        /// </summary>
        private void miniFilesMenu_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            foreach (object o in e.RemovedItems) {
                WxUserFile w = o as WxUserFile;
                if (w != null) w.IsSelected = false;
            }
            foreach (object o in e.AddedItems) {
                WxUserFile w = o as WxUserFile;
                if (w != null) w.IsSelected = true;
            }
        }
        /// <summary>
        /// Takes the file from the clicked element's DataContext. It ignores items without a name
        /// and refuses to start while another file is being opened.
        /// </summary>
        private void miniLoad_Click(object sender, RoutedEventArgs e) {
            WxUserFile f = (sender as FrameworkElement).DataContext as WxUserFile;
            if (f == null || string.IsNullOrEmpty(f.FileName)) return;
            if (this.miniOpenBusy) { MessageBox.Show("正在处理中，请稍候..."); return; }
            OpenMiniProgramFile(f);
        }
        // 打开小程序上的「图旺旺Pro」文件：下载 json → 解析 → 下载其中引用的图片 → 重新序列化 → 交给主界面打开
        private void OpenMiniProgramFile(WxUserFile file) {
            // Marks the opener as busy. Every failure path below clears this flag again, and
            // FinishMiniOpen clears it on success.
            this.miniOpenBusy = true;
            // Picks the JSON folder by name length: names shorter than 9 characters use
            // ProductJson, because 8 + 5 = 13 < 14, and longer names use UserFileJson.
            string typePrefix = file.FileName.Length + 5 < 14 ? "ProductJson" : "UserFileJson";
            string url = "https://resource.designhub.example/" + typePrefix + "/" + file.FileName + ".json";
            // Shows the file's title in the loading message, or its name when the title is empty.
            Loader.ShowInfo("正在下载【" + (string.IsNullOrEmpty(file.Title) ? file.FileName : file.Title) + "】...");
            WebClient wc = new WebClient();
            wc.OpenReadCompleted += new OpenReadCompletedEventHandler((s, e2) => {
                try {
                    // A failed download or an empty result hides the loader, clears the busy flag
                    // and stops, so no image downloads start.
                    if (e2.Error != null || e2.Result == null) {
                        Loader.HideLoading();
                        this.miniOpenBusy = false;
                        MessageBox.Show("下载文件失败：" + (e2.Error != null ? e2.Error.Message : "服务器无返回"));
                        return;
                    }
                    byte[] bytes;
                    // Copies the response stream into memory in 8 KB chunks, so the bytes can be
                    // decoded and later read more than once.
                    using (MemoryStream ms = new MemoryStream()) {
                        Stream rs = e2.Result;
                        byte[] buffer = new byte[8192];
                        int readed;
                        while ((readed = rs.Read(buffer, 0, buffer.Length)) > 0)
                            ms.Write(buffer, 0, readed);
                        rs.Close();
                        bytes = ms.ToArray();
                    }
                    // 先把 __type 挪到各对象的首位，再反序列化。
                    bytes = Encoding.UTF8.GetBytes(
                        NormalizeH5JsonTypeHints(Encoding.UTF8.GetString(bytes, 0, bytes.Length)));
                    // Deserializes the byte array after its type hints have been moved to the
                    // front of each object.
                    MoldAndResource m = new DataContractJsonSerializer(typeof(MoldAndResource))
                        .ReadObject(new MemoryStream(bytes)) as MoldAndResource;
                    // 兼容：有些「我的文件」JSON 实际上是海报的 Paper 结构（顶层 Containers，而不是
                    // MoldAndResource 的 Mold/MoldResources），这时把它当作 Paper 反序列化后再包成 MoldAndResource。
                    if (m == null || m.Mold == null || m.MoldResources == null || m.Mold.PapersTemplate == null
                        || m.Mold.PapersTemplate.Papers == null || m.Mold.PapersTemplate.Papers.Count == 0) {
                        // Second attempt: the same bytes read as a Paper. Its exceptions are
                        // swallowed, so a failure leaves paper null and m ends up null.
                        Paper paper = null;
                        try { paper = new DataContractJsonSerializer(typeof(Paper)).ReadObject(new MemoryStream(bytes)) as Paper; } catch { }
                        if (paper != null && paper.Containers != null) {
                            m = new MoldAndResource();
                            m.Mold = new Mold();
                            m.Mold.PapersTemplate = new PapersTemplate(paper, 72);
                            // Uses the file's title, or its name when the title is empty, as the
                            // title of the wrapped mold.
                            m.Mold.MoldInfo.Title = string.IsNullOrEmpty(file.Title) ? file.FileName : file.Title;
                            m.MoldResources = new MoldResources();
                            m.MoldResources.FontsList = paper.getandreplacefamilytoid();
                        }
                        else {
                            m = null;
                        }
                    }
                    // Rejects content that matched neither shape, and reports that it is probably
                    // not a mini-program file.
                    if (m == null || m.Mold == null || m.MoldResources == null) {
                        Loader.HideLoading();
                        this.miniOpenBusy = false;
                        MessageBox.Show("文件内容无法解析（可能不是图旺旺小程序文件）。");
                        return;
                    }
                    // Kept in a field because the image downloads finish in later callbacks, and
                    // FinishMiniOpen needs the parsed file then.
                    this.miniOpening = m;
                    // 下载其中引用的图片（服务器实际存放目录可能是 ProductImage / UserICO / ProductImages 三者之一，都试一遍；
                    // 图片可能在模板渲染前就要用到，所以先把它们放进本地缓存）
                    List<string> names = new List<string>();
                    // Image IDs listed in the resources come first in the queue, skipping null
                    // items and empty IDs.
                    if (m.MoldResources.ImageFileList != null)
                        foreach (BaseImage bi in m.MoldResources.ImageFileList)
                            if (bi != null && !string.IsNullOrEmpty(bi.ID)) names.Add(bi.ID);
                    // 有些模板里会有以图片地址作为 ID 的外链图片，需要另外加入下载队列
                    try {
                        // Adds names that the papers refer to but the resource list lacks. Any
                        // exception here is ignored, leaving the queue with the resource names
                        // only.
                        foreach (string rp in m.Mold.PapersTemplate.GetImageNameList(false))
                            if (!names.Contains(rp)) names.Add(rp);
                    }
                    catch { }
                    // Duplicates are dropped, and the rename map and missing list are reset for
                    // this file before the first download starts.
                    this.miniPendingNames = names.Distinct().ToList();
                    this.miniRenames = new Dictionary<string, string>();
                    this.miniMissing = new List<string>();
                    this.miniStatus.Text = "正在下载图片 0/" + this.miniPendingNames.Count;
                    // Starts the download chain. Each image completes before the next one starts,
                    // and the last step calls FinishMiniOpen.
                    DownloadNextMiniImage();
                } catch (Exception ex) {
                    Loader.HideLoading();
                    this.miniOpenBusy = false;
                    MessageBox.Show("打开失败：" + ex.Message);
                }
            });
            wc.OpenReadAsync(new Uri(url));
        }
        // 逐个/按候选地址下载图片并保存到本地（按顺序尝试每个候选地址，任一成功即停）
        private void DownloadNextMiniImage() {
            // Drops leading names that need no download, then either finishes or takes the next
            // name. Each download callback calls back into this method, so the queue drains one
            // image at a time.
            while (this.miniPendingNames.Count > 0 && MiniImageReady(this.miniPendingNames[0]))
                this.miniPendingNames.RemoveAt(0);
            if (this.miniPendingNames.Count == 0) { FinishMiniOpen(); return; }
            string name = this.miniPendingNames[0];
            this.miniPendingNames.RemoveAt(0);
            DownloadMiniImageWithFallback(name, GetMiniImageUrls(name), 0);
        }
        /// <summary>
        /// Names that are empty or have no dot count as ready and are never downloaded. Names with
        /// a path or URL are never ready, so they are always downloaded and renamed. For plain
        /// names, the local image store decides, and an exception there counts as not present.
        /// </summary>
        private bool MiniImageReady(string name) {
            if (string.IsNullOrEmpty(name) || !name.Contains(".")) return true;
            if (!IsPlainStoreName(name)) return false;
            try { if (LoadUtils.IsInStore(name, "image")) return true; } catch { }
            return false;
        }
        // 本地缓存只接受不带目录部分的单个文件名
        private static bool IsPlainStoreName(string name) {
            // Accepts a bare file name only: no slash, backslash, colon or "..". For example,
            // "a.png" passes and "img/a.png" does not.
            return !string.IsNullOrEmpty(name)
                && name.IndexOfAny(new char[] { '/', '\\', ':' }) < 0
                && !name.Contains("..");
        }
        /// <summary>
        /// A name starting with "http" is its own single candidate. Otherwise the first folder is
        /// chosen by length (under 14: ProductImage, under 25: UserICO, else ProductImages), then
        /// all three folders are appended. Distinct keeps the first occurrence, so a 20-character
        /// name tries UserICO, ProductImages, ProductImage.
        /// </summary>
        private List<string> GetMiniImageUrls(string name) {
            List<string> urls = new List<string>();
            if (name.StartsWith("http", StringComparison.OrdinalIgnoreCase)) {
                urls.Add(name);
                return urls;
            }
            else if (name.ToLower().Length < 14) {
                urls.Add("https://resource.designhub.example/ProductImage/" + name);
            }
            else if (name.ToLower().Length < 25) {
                urls.Add("https://resource.designhub.example/UserICO/" + name);
            }
            else {
                urls.Add("https://resource.designhub.example/ProductImages/" + name);
            }
            // 兜底：其它可能的存放目录
            urls.Add("https://resource.designhub.example/UserICO/" + name);
            urls.Add("https://resource.designhub.example/ProductImages/" + name);
            urls.Add("https://resource.designhub.example/ProductImage/" + name);
            return urls.Distinct().ToList();
        }
        /// <summary>
        /// Tries candidates[idx]. An empty body, an error or any exception moves on to idx + 1.
        /// When the candidates run out, the name is recorded as missing and the queue continues, so
        /// one bad image never stops the import.
        /// </summary>
        private void DownloadMiniImageWithFallback(string name, List<string> candidates, int idx) {
            if (idx >= candidates.Count) {
                this.miniMissing.Add(name);
                this.miniStatus.Text = "正在下载图片（" + this.miniMissing.Count + " 个失败）";
                DownloadNextMiniImage();
                return;
            }
            WebClient wc = new WebClient();
            wc.OpenReadCompleted += new OpenReadCompletedEventHandler((s2, e2) => {
                try {
                    byte[] bytes = null;
                    if (e2.Error == null && e2.Result != null) {
                        using (MemoryStream ms = new MemoryStream()) {
                            Stream rs = e2.Result;
                            byte[] buffer = new byte[8192];
                            int readed;
                            while ((readed = rs.Read(buffer, 0, buffer.Length)) > 0)
                                ms.Write(buffer, 0, readed);
                            rs.Close();
                            bytes = ms.ToArray();
                        }
                    }
                    if (bytes == null || bytes.Length == 0) {
                        DownloadMiniImageWithFallback(name, candidates, idx + 1);
                        return;
                    }
                    // URLs and names that contain path parts are stored under a new GUID name. The
                    // extension comes from the last path segment with the query removed. For
                    // example, "dir/pic.png?v=1" gives ".png", and a segment without a dot, or an
                    // extension that is not a plain name, gives ".jpg".
                    string localName = name;
                    if (name.StartsWith("http", StringComparison.OrdinalIgnoreCase) || !IsPlainStoreName(name)) {
                        string noQuery = name.Split('?')[0];
                        string basePart = noQuery.Substring(noQuery.LastIndexOf('/') + 1);
                        string ex = basePart.Contains(".") ? basePart.Substring(basePart.LastIndexOf('.')) : ".jpg";
                        if (!IsPlainStoreName(ex)) ex = ".jpg";
                        localName = Guid.NewGuid().ToString() + ex;
                        this.miniRenames[name] = localName;
                    }
                    // Saves to the local image store and moves on. If saving throws, the catch
                    // below downloads the same image again from the next candidate.
                    LoadUtils.SaveFileToStore(localName, "image", bytes, false);
                    bytes = null;
                    DownloadNextMiniImage();
                }
                catch {
                    DownloadMiniImageWithFallback(name, candidates, idx + 1);
                }
            });
            wc.OpenReadAsync(new Uri(candidates[idx]));
        }
        /// <summary>
        /// Clears the opening state first, so another file can be opened even if something below
        /// throws. It then rewrites renamed references in both the mold and its image list,
        /// serializes the result, warns about missing images, and hands the bytes to the main view
        /// model.
        /// </summary>
        private void FinishMiniOpen() {
            MoldAndResource m = this.miniOpening;
            this.miniOpening = null;
            this.miniOpenBusy = false;
            try {
                if (this.miniRenames.Count > 0) {
                    // The lookup returns the generated local name for names in the rename map and
                    // null for all others.
                    m.Mold.RenameImageReferences(n => this.miniRenames.ContainsKey(n) ? this.miniRenames[n] : (string)null);
                    if (m.MoldResources.ImageFileList != null)
                        foreach (BaseImage bi in m.MoldResources.ImageFileList)
                            if (bi != null && this.miniRenames.ContainsKey(bi.ID)) bi.ID = this.miniRenames[bi.ID];
                }
                MemoryStream outMs = new MemoryStream();
                new DataContractJsonSerializer(typeof(MoldAndResource)).WriteObject(outMs, m);
                byte[] newBytes = outMs.ToArray();
                outMs.Close();
                Loader.HideLoading();
                if (this.miniMissing.Count > 0) {
                    MessageBox.Show("有 " + this.miniMissing.Count + " 张图片下载失败，对应位置可能显示异常。\r\n您可以稍后在图片上右键重新指定图片。");
                }
                this.miniStatus.Text = "已打开";
                // 打开之前先自动保存当前作品，未保存成功则不继续
                if (!MainPage.viewModel.Autoquicksave("打开小程序文件前")) return;
                // The dialog is closed before the main view model unpacks the new bytes.
                this.Close();
                MainPage.viewModel.unzipMoldBystream(newBytes);
            } catch (Exception ex) {
                Loader.HideLoading();
                MessageBox.Show("打开失败：" + ex.Message);
            }
        }
        /// <summary>
        /// Rejects all pending changes in the shared context, not only those of the shown item, and
        /// hides the panel without closing the dialog.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            context.RejectChanges();
            this.CurrentSelected.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// A keyword that parses as an integer is treated as a product ID. The product is shown
        /// from the loaded entities if present, and otherwise fetched from the server. In every
        /// case the text is copied into f_keyword.
        /// </summary>
        private void f_Button_Click(object sender, RoutedEventArgs e) {
            int id;
            if (int.TryParse(f_KeyWords.Text, out id)) {

                Product p = GetMyFile(id);
                if (p != null) {
                    this.CurrentSelected.DataContext = p;
                    this.CurrentSelected.Visibility = System.Windows.Visibility.Visible;
                    setfavDisplayText(id);
                }
                else {
                    context.Load(context.GetProductOnyByIDQuery(id), ProductandataLoadedCallback, null);
                }

            }
            f_keyword.Text = f_KeyWords.Text;
        }

        /// <summary>
        /// Same lookup for the library tab. The typed text is always copied into keyword.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            int id;
            if (int.TryParse(KeyWords.Text, out id)) {
                Product p = GetMyFile(id);
                if (p != null) {
                    this.CurrentSelected.DataContext = p;
                    this.CurrentSelected.Visibility = System.Windows.Visibility.Visible;
                    setfavDisplayText(id);
                }
                else {
                    context.Load(context.GetProductOnyByIDQuery(id), ProductandataLoadedCallback, null);
                }
            }
            keyword.Text = KeyWords.Text;
        }

        /// <summary>
        /// Shows the first product returned and updates its favorite label. An empty result tells
        /// the user the product does not exist or has been taken down.
        /// </summary>
        void ProductandataLoadedCallback(LoadOperation<Product> obj) {
            if (obj.HasError) {
                Helps.FixNet();
            }
            else {
                if (Helps.Count(obj.Entities) != 0) {
                    Product result;
                    result = obj.Entities.First();
                    this.CurrentSelected.DataContext = result;
                    this.CurrentSelected.Visibility = System.Windows.Visibility.Visible;
                    setfavDisplayText(result.ID);

                }
                else {
                    MessageBox.Show("该作品不存在或已被下架");

                }
            }
        }



        /// <summary>
        /// After each library load, the search box is refilled from keyword. On the first load
        /// only, a pending tagIndex switches tabs, reapplies the category selections, and resets
        /// tagIndex to 0.
        /// </summary>
        private void productDomainDataSource_LoadedData(object sender, System.Windows.Controls.LoadedDataEventArgs e) {
            if (e.HasError) {
                System.Windows.MessageBox.Show("加载【模板库】失败，请检查网络再试\r\n" + e.Error.Message);
                e.MarkErrorAsHandled();
            }
            else {
                KeyWords.Text = keyword.Text;
            }
            if (!this.isinit) {
                this.isinit = true;
                if (ProductDialog.tagIndex != 0) {
                    this.tabs.SelectedIndex = ProductDialog.tagIndex;
                    this.BusinessBclassMenu.SelectedItem = (ClientClasses.ClientBCates().FirstOrDefault(p => p.ID == ProductDialog.bussnesbsclassID));
                    this.TreeOfLife.SelectItem(ClientClasses.ClientCates().FirstOrDefault(p => p.ID == ProductDialog.bclassID));
                    ProductDialog.tagIndex = 0;
                }
            }
        }

        /// <summary>
        /// Reports a failed favorites load. After a successful one, f_keyword's text is copied back
        /// into f_KeyWords.
        /// </summary>
        private void f_productDomainDataSource_LoadedData(object sender, LoadedDataEventArgs e) {
            if (e.HasError) {
                MessageBox.Show("加载【我的收藏】失败，请检查网络再试\r\n" + e.Error.Message);
                e.MarkErrorAsHandled();
            }
            else {
                f_KeyWords.Text = f_keyword.Text;
            }
        }

        /// <summary>
        /// Reports a failed load of the user's own works. After a successful one, keyword1's text
        /// is copied back into KeyWords1.
        /// </summary>
        private void myproductdomainsource_LoadedData(object sender, LoadedDataEventArgs e) {

            if (e.HasError) {
                MessageBox.Show("加载【我的作品】失败，请检查网络再试,\r\n" + e.Error.Message);
                e.MarkErrorAsHandled();
            }
            else {
                KeyWords1.Text = keyword1.Text;
            }
        }

        /// <summary>
        /// For the user's own works, a numeric entry is looked up as an ID and the box is then
        /// restored from keyword1, so the ID does not become a filter. Non-numeric text is copied
        /// into keyword1.
        /// </summary>
        private void Button_Click1(object sender, RoutedEventArgs e) {
            int id;
            if (int.TryParse(KeyWords1.Text, out id)) {
                Product p = GetMyFile(id);
                if (p != null) {
                    this.CurrentSelected.DataContext = p;
                    this.CurrentSelected.Visibility = System.Windows.Visibility.Visible;
                    setfavDisplayText(id);
                }
                else {
                    context.Load(context.GetProductOnyByIDQuery(id), ProductandataLoadedCallback, null);
                }

                KeyWords1.Text = keyword1.Text;
            }
            else {
                keyword1.Text = KeyWords1.Text;
                return;
            }
        }
        /// <summary>
        /// Errors from this source are marked handled without any message, so they do not throw.
        /// </summary>
        private void storeDomainDataSource_LoadedData_1(object sender, LoadedDataEventArgs e) {
            if (e.HasError) {
                e.MarkErrorAsHandled();
            }
        }

        /// <summary>
        /// Sets the hovered grid's background to opaque mid-gray (128, 128, 128).
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e) {
            (sender as Grid).Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 128, 128, 128));
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e) {
        }

        /// <summary>
        /// Shows the clicked grid's data item in the detail panel exactly as it is, without
        /// unwrapping favorites.
        /// </summary>
        private void sdfasfds(object sender, MouseButtonEventArgs e) {
            object sd = (sender as Grid).DataContext;
            this.CurrentSelected.DataContext = sd;
            CurrentSelected.Visibility = System.Windows.Visibility.Visible;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            object sd = (sender as Grid).DataContext;
            CurrentSelected.Visibility = System.Windows.Visibility.Visible;
            if (sd.GetType() == typeof(Favarite)) {
                Favarite fox = sd as Favarite;
                if (fox.Product != null) {
                    CurrentSelected.DataContext = fox.Product;
                }
                else {
                    Product pt = new Product();
                    pt.ID = fox.ID;
                    pt.UserName = "";
                    CurrentSelected.DataContext = pt;
                }
                setfavDisplayText(fox.ID);
            }
            else {
                this.CurrentSelected.DataContext = sd;
                if (sd is Product) {
                    setfavDisplayText((sd as Product).ID);
                }
            }
        }

        private void f_ClearButton_Click(object sender, RoutedEventArgs e) {
            friendreset();
        }
        /// <summary>
        /// AutoLoad is turned off while several filter fields change and turned back on afterwards,
        /// so the source reloads once instead of once per change. BM and SM go back to -1, meaning
        /// no category.
        /// </summary>
        void friendreset() {
            this.f_productDomainDataSource.AutoLoad = false;
            this.f_keyword.Text = "";
            this.f_BM.Text = "-1";
            this.f_SM.Text = "-1";
            this.f_TreeOfLife.SelectItem(ClientClasses.ClientCates()[0]);
            this.f_BusinessBclassMenu.SelectedIndex = 0;
            this.f_ColorMenu.SelectedIndex = -1;
            this.f_mask.Opacity = 0.3;
            this.f_productDomainDataSource.AutoLoad = true;
        }
        private void ClearButton_Click(object sender, RoutedEventArgs e) {
            reset();
        }
        /// <summary>
        /// Same reset as for favorites, for the library tab. It also puts the sort order back to
        /// its first entry.
        /// </summary>
        void reset() {
            this.productDomainDataSource.AutoLoad = false;
            this.keyword.Text = "";
            this.BM.Text = "-1";
            this.SM.Text = "-1";
            this.TreeOfLife.SelectItem(ClientClasses.ClientCates()[0]);
            this.BusinessBclassMenu.SelectedIndex = 0;
            this.ColorMenu.SelectedIndex = -1;
            this.ord.SelectedIndex = 0;
            this.mask.Opacity = 0.3;
            this.productDomainDataSource.AutoLoad = true;
        }
        /// <summary>
        /// Hides the mask by setting its opacity to 0.
        /// </summary>
        private void tgfox(object sender, RoutedEventArgs e) {
            this.mask.Opacity = 0;
        }

        /// <summary>
        /// Restores the mask to 0.3 opacity only when the box is empty.
        /// </summary>
        private void sdaf(object sender, RoutedEventArgs e) {
            if ((sender as TextBox).Text == "") {
                this.mask.Opacity = 0.3;
            }
        }

        /// <summary>
        /// Same as the handler above, for the favorites mask.
        /// </summary>
        private void f_sdaf(object sender, RoutedEventArgs e) {
            if ((sender as TextBox).Text == "") {
                this.f_mask.Opacity = 0.3;
            }
        }

        /// <summary>
        /// Sets the favorites mask's opacity to 0.
        /// </summary>
        private void f_tgfox(object sender, RoutedEventArgs e) {
            this.f_mask.Opacity = 0;
        }

        /// <summary>
        /// Builds the local list from the file names in the serverproduct folder, sorted as strings
        /// in descending order, so 9, 100 and 10 come out in that order. A name that is not an
        /// integer throws, and the empty catch keeps the products added so far. The handler
        /// detaches itself, so the folder is read once.
        /// </summary>
        void dowloadedloaded(object sender, RoutedEventArgs e) {
            ListBox lb = sender as ListBox;
            ps = new ObservableCollection<Product>();
            try {
                string path = Config.resourcePath;
                string productrpath = path + "\\serverproduct";
                var query = from p in System.IO.Directory.EnumerateFiles(productrpath) orderby p descending select p;
                foreach (string p in query) {
                    string pid = p.Split('\\').Last();
                    Product pd = new Product();
                    pd.ID = int.Parse(pid);
                    ps.Add(pd);
                }
            }
            catch {
            }

            lb.ItemsSource = new PagedCollectionView(ps);
            lb.Loaded -= new RoutedEventHandler(dowloadedloaded);
        }

        /// <summary>
        /// After confirmation, it removes the product from the local list and deletes its file.
        /// Errors from the delete are ignored, so the list entry goes away even when the file
        /// stays.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e) {
            if (MessageBox.Show("是否删除?", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK) {
                Button b = sender as Button;
                Product p = b.DataContext as Product;
                ps.Remove(p);
                string path = Config.resourcePath;
                string productrpath = path + "\\serverproduct";
                try {
                    System.IO.File.Delete(productrpath + "//" + p.ID);
                }
                catch {
                }
            }
        }

        /// <summary>
        /// Closes the dialog with isopenpsdfiles set, so the caller can handle PSD opening.
        /// </summary>
        private void OpenPsdButton_Click(object sender, RoutedEventArgs e) {
            this.isopenpsdfiles = true;
            this.DialogResult = true;
        }

        /// <summary>
        /// Opens the sharing dialog. Nothing here reacts to it closing.
        /// </summary>
        private void SetFriends(object sender, RoutedEventArgs e) {
            MyShareDialog fsw = new MyShareDialog();
            fsw.ShowDialog();
        }
        /// <summary>
        /// Turns AutoLoad off after the first result, so the friend list loads only when asked. It
        /// builds the menu with an "all friends" entry at index 0, which starts selected, followed
        /// by each user name.
        /// </summary>
        private void getFriends_LoadedData(object sender, LoadedDataEventArgs e) {
            FridendsDataSource4.AutoLoad = false;
            if (e.Error != null) {

                MessageBox.Show(e.Error.Message);
                e.MarkErrorAsHandled();
            }
            else {
                if (e.AllEntities != null) {
                    List<String> ws = new List<string>();
                    ws.Add("所有好友");
                    foreach (Web.Models.View_UsersResourceShare x in e.AllEntities) {
                        ws.Add(x.UserName);
                    }
                    this.FriendsMenu.DataContext = ws;
                    this.FriendsMenu.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// When ShareToMeDialog closes, aa_Closed detaches itself and reloads the friend list.
        /// </summary>
        private void SetMyFriends(object sender, RoutedEventArgs e) {
            ShareToMeDialog sd1 = new ShareToMeDialog();
            sd1.Closed += new EventHandler(aa_Closed);
            sd1.ShowDialog();
        }
        void aa_Closed(object sender, EventArgs e) {
            ShareToMeDialog sx = sender as ShareToMeDialog;
            sx.Closed -= new EventHandler(aa_Closed);
            this.FridendsDataSource4.Load();
        }


        /// <summary>
        /// Runs when the panel's DataContext changes. A Favarite sets the label to "unfavorite"
        /// directly. A Product triggers a server query for a favorite with its ID. Any other
        /// non-null type hides the favorite button. Anonymous users and null values are ignored.
        /// </summary>
        private void currentSelectedChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (!WebContext.Current.User.IsAuthenticated) {
                return;
            }
            if (e.NewValue == null) {
                return;
            }
            if (e.NewValue.GetType() == typeof(Favarite)) {
                Fav.Text = "不收藏";
                this.FavButton.Visibility = Visibility.Visible;
            }
            else if (e.NewValue.GetType() == typeof(Product)) {
                Product p = e.NewValue as Product;
                context.Load<Favarite>(context.GetFavariteByIDQuery(p.ID), FavarityLoadedCallback, null);
            }
            else {
                this.FavButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the favorite button in either case and sets the label from whether the query
        /// returned any favorite. A failed query is marked handled and hides the button.
        /// </summary>
        private void FavarityLoadedCallback(LoadOperation<Favarite> lo) {
            if (lo.Error == null) {

                if (Helps.Count(lo.AllEntities) > 0) {
                    Fav.Text = "不收藏";
                    this.FavButton.Visibility = Visibility.Visible;
                }
                else {
                    this.FavButton.Visibility = Visibility.Visible;
                    Fav.Text = "收藏";
                }
            }
            else {
                lo.MarkErrorAsHandled();
                this.FavButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A top-level category goes into BM and a product class goes into SM. The other field is
        /// set to -1, so at most one of them holds an ID.
        /// </summary>
        private void TreeOfLife_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            if (e.NewValue is ClientCategory) {
                this.SM.Text = "-1";
                this.BM.Text = (e.NewValue as ClientCategory).ID.ToString();

            }
            else if (e.NewValue is ClientProductClass) {
                this.SM.Text = (e.NewValue as ClientProductClass).ID.ToString();
                this.BM.Text = "-1";
            }
            else {
                this.SM.Text = "-1";
                this.BM.Text = "-1";
            }
        }

        private void resetfriendclick(object sender, MouseButtonEventArgs e) {
            friendreset();
        }

        private void resetclick(object sender, MouseButtonEventArgs e) {
            reset();
        }

        /// <summary>
        /// Clears both keyword boxes with a single reload, and shows the mask again.
        /// </summary>
        private void clearseacchtext(object sender, MouseButtonEventArgs e) {
            this.productDomainDataSource.AutoLoad = false;
            this.KeyWords.Text = "";
            this.keyword.Text = "";
            this.mask.Visibility = System.Windows.Visibility.Visible;
            this.productDomainDataSource.AutoLoad = true;
        }

        /// <summary>
        /// Choosing a hot keyword resets every library filter and then searches for that keyword
        /// alone. Setting SelectedItem to null raises this event again with no added items, and the
        /// count check makes that second call do nothing.
        /// </summary>
        private void searchkeychanged(object sender, SelectionChangedEventArgs e) {
            if (e.AddedItems != null && Helps.Count(e.AddedItems) > 0) {
                this.productDomainDataSource.AutoLoad = false;
                this.keyword.Text = "";
                this.BM.Text = "-1";
                this.SM.Text = "-1";
                this.TreeOfLife.SelectItem(ClientClasses.ClientCates()[0]);
                this.BusinessBclassMenu.SelectedIndex = 0;
                this.ColorMenu.SelectedIndex = -1;
                this.ord.SelectedIndex = 0;
                this.mask.Opacity = 0.3;
                this.mask.Visibility = System.Windows.Visibility.Collapsed;
                this.keyword.Text = this.KeyWords.Text = e.AddedItems[0] as string;
                (sender as ListBox).SelectedItem = null;
                this.productDomainDataSource.AutoLoad = true;
            }
        }
        /// <summary>
        /// Same mapping as TreeOfLife_SelectedItemChanged, applied to the favorites filter fields.
        /// </summary>
        private void f_TreeOfLife_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            if (e.NewValue is ClientCategory) {
                this.f_SM.Text = "-1";
                this.f_BM.Text = (e.NewValue as ClientCategory).ID.ToString();

            }
            else if (e.NewValue is ClientProductClass) {
                this.f_SM.Text = (e.NewValue as ClientProductClass).ID.ToString();
                this.f_BM.Text = "-1";
            }
            else {
                this.f_SM.Text = "-1";
                this.f_BM.Text = "-1";
            }
        }

        /// <summary>
        /// Same as clearseacchtext, for the favorites tab.
        /// </summary>
        private void f_clearseacchtext(object sender, MouseButtonEventArgs e) {
            this.f_productDomainDataSource.AutoLoad = false;
            this.f_KeyWords.Text = "";
            this.f_keyword.Text = "";
            this.f_mask.Visibility = System.Windows.Visibility.Visible;
            this.f_productDomainDataSource.AutoLoad = true;
        }

        /// <summary>
        /// Fits as many 180-pixel cells as the area holds, with at least 6 per page. For example,
        /// 900 by 500 gives 5 × 2 = 10, and 300 by 300 gives 1, which is raised to 6.
        /// </summary>
        private void pagessizechange(object sender, SizeChangedEventArgs e) {
            if (this.productsDataPager == null) {
                return;
            }
            Size ss = e.NewSize;
            int page = Math.Max((int)(ss.Width / 180) * (int)(ss.Height / 180), 6);
            if (this.productsDataPager.PageSize != page) {
                this.productsDataPager.PageSize = page;
            }
        }

        /// <summary>
        /// Same cell-count sizing, applied to the own-works pager.
        /// </summary>
        private void pagessizechange1(object sender, SizeChangedEventArgs e) {
            if (this.mypagesizer == null) {
                return;
            }
            Size ss = e.NewSize;
            int page = Math.Max((int)(ss.Width / 180) * (int)(ss.Height / 180), 6);
            if (this.mypagesizer.PageSize != page) {
                this.mypagesizer.PageSize = page;
            }
        }

        /// <summary>
        /// Same sizing, applied to the friends pager.
        /// </summary>
        private void pagessizechange2(object sender, SizeChangedEventArgs e) {
            if (this.friendPagesizer == null) {
                return;
            }
            Size ss = e.NewSize;
            int page = Math.Max((int)(ss.Width / 180) * (int)(ss.Height / 180), 6);
            if (this.friendPagesizer.PageSize != page) {
                this.friendPagesizer.PageSize = page;
            }
        }

        /// <summary>
        /// Same sizing, applied to the PSD pager.
        /// </summary>
        private void pagessizechange3(object sender, SizeChangedEventArgs e) {
            if (this.psdsPagesizer == null) {
                return;
            }
            Size ss = e.NewSize;
            int page = Math.Max((int)(ss.Width / 180) * (int)(ss.Height / 180), 6);
            if (this.psdsPagesizer.PageSize != page) {
                this.psdsPagesizer.PageSize = page;
            }
        }

        /// <summary>
        /// Same sizing, applied to the favorites pager.
        /// </summary>
        private void Fav_SizeChanged(object sender, SizeChangedEventArgs e) {
            if (this.favDataPager == null) {
                return;
            }
            Size ss = e.NewSize;
            int page = Math.Max((int)(ss.Width / 180) * (int)(ss.Height / 180), 6);
            if (this.favDataPager.PageSize != page) {
                this.favDataPager.PageSize = page;
            }
        }

        /// <summary>
        /// Reports a failed PSD list load and marks it handled so the error does not throw.
        /// </summary>
        private void psd_LoadedData(object sender, LoadedDataEventArgs e) {
            if (e.HasError) {
                MessageBox.Show("加载psd列表失败，请检查网络再试");
                e.MarkErrorAsHandled();
            }
        }
    }
}
