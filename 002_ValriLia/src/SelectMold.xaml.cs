/*
 * Builds the product and paper selection view and starts a one-time discovery of the client's
 * installed fonts. The constructor adds image-address templates to the control's resources. It
 * reads the paper sizes and keyword menu entries from GB2312 text files and attaches a shared
 * MoldViewModel as DataContext. On first use it adds a hidden WebBrowser whose page script reports
 * system fonts; after a delay the result goes to MoldViewModel.InitFonts. If that fails, a second
 * page is tried with timed retries and then a fixed font list. Selection and search handlers
 * forward the chosen product or index to the view model's ChangeSelectingPapers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Resources;

using ValriLia.Web.Services;
using ValriLia.Web.Models;
using ValriLia.GB2312;
using System.ServiceModel.DomainServices.Client;
namespace ValriLia
{
    public partial class SelectMold : UserControl
    {
        /// <summary>
        /// Created in the constructor. It is handed to productDomainDataSource, and its IsLoading
        /// drives the busy indicator.
        /// </summary>
        private ProductDomainContext context;

        public static int[] defaultfonts = { 1000, 2000 };
        /// <summary>
        /// Static and replaced each time a SelectMold is constructed. It is also the ItemsSource of
        /// sizeComboBox.
        /// </summary>
        public static List<PageSize> PaperSizeConfig = null;
        public SelectMold()
        {

            // Added before InitializeComponent so the markup it loads can find these keys. Each is
            // a format string whose {0} is filled with an identifier.
            this.Resources.Add("ThumbAddress", System.Windows.Application.Current.Resources["ThumbServer"] + "Products//{0}.jpg");
            this.Resources.Add("WebSiteThumbAddress", System.Windows.Application.Current.Resources["ResourceServer"] + "thumb//t//{0}.jpg");
            this.Resources.Add("WebSiteBigAddress", System.Windows.Application.Current.Resources["ResourceServer"] + "b//t//{0}.jpg");
            InitializeComponent();
            App.IsBusy = false;
            // Upper-cased host the application was served from. It builds the fallback page
            // address in adbrowser_Loaded.
            htmlurl = System.Windows.Application.Current.Host.Source.Host.ToUpper();
            // The view model lives in a static field, so only the first control to be constructed
            // creates it. The font probe starts only if fonts have not yet been initialized.
            if (MainPage.viewModel == null)
            {
                MainPage.viewModel = new MoldViewModel(false, false);
                if (!MoldViewModel.isinitclientfonts)
                {
                    // A zero-size browser is given the content of the packaged 1.htm as a string.
                    // Its Loaded handler later calls that page's getSystemFonts script.
                    System.Windows.Controls.WebBrowser adbrowser = new WebBrowser();
                    var bizhourl = Application.GetResourceStream(new Uri("1.htm", UriKind.Relative));

                    StreamReader sr = new StreamReader(bizhourl.Stream);
                    string content = sr.ReadToEnd();
                    adbrowser.NavigateToString(content);
                    adbrowser.Width = 0;
                    adbrowser.Height = 0;
                    adbrowser.Loaded += new RoutedEventHandler(adbrowser_Loaded);
                    LayoutRoot.Children.Add(adbrowser);
                }
            }
            // The file holds JSON that is deserialized into a List<PageSize> and shown in
            // sizeComboBox.
            string sizescal = System.IO.File.ReadAllText(Config.resourcePath + "\\Config\\sizeconfig.txt", new GB2312Encoding());
            PaperSizeConfig = Helps.GetOjectFromJson<List<PageSize>>(new List<PageSize>(), sizescal);
            sizeComboBox.ItemsSource = PaperSizeConfig;
            CustomerBrush brush = new CustomerBrush(true, System.Windows.Visibility.Visible, true);
            brush.MakeBrush();
            MoldViewModel.borderBrush = brush;
            // Each non-empty line becomes a menu item whose Tag and displayed text are the line
            // itself; empty lines are skipped.
            var words = System.IO.File.ReadLines(Config.resourcePath + "\\Config\\keywords.txt", new GB2312Encoding());
            foreach (var item in words)
            {
                if (item != "")
                {
                    var citem = new ComboBoxItem();
                    citem.Tag = item;
                    citem.Content = new TextBlock() { Text = item, FontSize = 14, Padding = new Thickness(0) };
                    TextLengthMenu.Items.Add(citem);
                }
            }


            // Detached again in SelectMold_Unloaded.
            this.SizeChanged += new SizeChangedEventHandler(windowsizechanged);
            this.Unloaded += new RoutedEventHandler(SelectMold_Unloaded);
            this.DataContext = MainPage.viewModel;


            this.context = new ProductDomainContext();
            this.productDomainDataSource.DomainContext = this.context;

            // Listen for when the Loaded event is raised
            this.Loaded += new RoutedEventHandler(this.ProductDialog_Loaded);


        }
        /// <summary>
        /// Stops an unloaded control from writing its size into the shared view model.
        /// </summary>
        void SelectMold_Unloaded(object sender, RoutedEventArgs e)
        {
            this.SizeChanged -= new SizeChangedEventHandler(windowsizechanged);
        }
        string htmlurl = "";
        /// <summary>
        /// The timer stops itself on its first tick, so the script is called once, one second after
        /// the browser loads. On success the font string goes to InitFonts, the browser is removed
        /// and isinitclientfonts is set. On any exception the browser is replaced by one that
        /// navigates to /2.htm on the same host over http, handled by adbrowser2_Loaded.
        /// </summary>
        void adbrowser_Loaded(object sender, RoutedEventArgs e)
        {
            var adbrowser = sender as WebBrowser;
            string allfonts = "";
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += (ticksender, tickargs) =>
            {
                timer.Stop();
                timer = null;
                try
                {
                    allfonts = (string)adbrowser.InvokeScript("getSystemFonts");
                    MoldViewModel.InitFonts("asdfasdf#@#45aa#", allfonts);


                    LayoutRoot.Children.Remove(adbrowser);
                    adbrowser = null;
                    MoldViewModel.isinitclientfonts = true;
                }
                catch (Exception)
                {
                    LayoutRoot.Children.Remove(adbrowser);
                    adbrowser = null;

                    WebBrowser webb = new WebBrowser();
                    webb.Navigate(new Uri("http://" + htmlurl + "/2.htm", UriKind.Absolute));
                    webb.Width = 0;
                    webb.Height = 0;
                    webb.Loaded += new RoutedEventHandler(adbrowser2_Loaded);
                    LayoutRoot.Children.Add(webb);
                    return;
                }
            };
            timer.Start();
        }
        /// <summary>
        /// Second attempt after two seconds. If it throws, the message is shown and one more
        /// attempt follows three seconds later. If that also throws, InitFonts receives a fixed
        /// comma-separated list of three font names and a message is shown.
        /// </summary>
        void adbrowser2_Loaded(object sender, RoutedEventArgs e)
        {
            var adbrowser = sender as WebBrowser;
            string allfonts = "";
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(2);
            timer.Tick += (ticksender, tickargs) =>
            {
                timer.Stop();
                timer = null;
                try
                {
                    allfonts = (string)adbrowser.InvokeScript("getSystemFonts");
                    MoldViewModel.InitFonts("asdfasdf#@#45aa#", allfonts);


                    LayoutRoot.Children.Remove(adbrowser);
                    adbrowser = null;
                }
                catch (Exception a)
                {
                    MessageBox.Show(a.Message);
                    DispatcherTimer timer2 = new DispatcherTimer();
                    timer2.Interval = TimeSpan.FromSeconds(3);
                    timer2.Tick += (tick2sender, tick2args) =>
                    {
                        timer2.Stop();
                        timer2 = null;
                        try
                        {
                            allfonts = (string)adbrowser.InvokeScript("getSystemFonts");

                            MoldViewModel.InitFonts("asdfasdf#@#45aa#", allfonts);

                            LayoutRoot.Children.Remove(adbrowser);
                            MoldViewModel.isinitclientfonts = true;
                        }
                        catch (Exception ex)
                        {
                            LayoutRoot.Children.Remove(adbrowser);
                            adbrowser = null;
                            MoldViewModel.InitFonts("asdfasdf#@#45aa#", "黑体,宋体,times new roman");

                            MessageBox.Show("加载客户端字体失败,可能是您IE浏览器禁用了javascript,客服qq：123456789\r\n" + ex.Message);
                        }

                    };
                    timer2.Start();


                }
            };
            timer.Start();
        }
        /// <summary>
        /// While the domain context is loading, the loader's IsBusy is true.
        /// </summary>
        private void ProductDialog_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Binding loaderBinding = new Binding();
            loaderBinding.Path = new PropertyPath("IsLoading");
            loaderBinding.Source = this.context;
            this.loader.SetBinding(BusyIndicator.IsBusyProperty, loaderBinding);


        }

        private void productDomainDataSource_LoadedData(object sender, LoadedDataEventArgs e)
        {
        }

        /// <summary>
        /// Searches only entities already held in context.Products. Returns null when that set is
        /// null or no product has the given ID.
        /// </summary>
        public Product GetMyFile(int id)
        {
            if (this.context.Products == null)
            {
                return null;
            }
            return context.Products.Where(p => p.ID == id).FirstOrDefault();
        }


        void Button_Click(object sender, RoutedEventArgs e)
        {

            search();


        }
        /// <summary>
        /// Numeric input such as "3" is passed as an index to ChangeSelectingPapers(3), and
        /// KeyWords is reset to keyword's text. Other input such as "red" is copied into
        /// keyword.Text.
        /// </summary>
        private void search()
        {
            int keyindex;
            if (int.TryParse(KeyWords.Text, out keyindex))
            {
                var viewmel = this.DataContext as MoldViewModel;
                viewmel.ChangeSelectingPapers(keyindex);
                KeyWords.Text = keyword.Text;

            }
            else
            {
                keyword.Text = KeyWords.Text;
            }


        }
        /// <summary>
        /// After the first product is handled, later selections are cleared without reaching the
        /// view model.
        /// </summary>
        bool isloaded = false;
        private void SelectingProductChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            // Setting SelectedIndex to -1 below raises SelectionChanged again with no added items.
            // This return ends that nested call.
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            if (isloaded)
            {
                if (lb.SelectedIndex == -1) return;
                lb.SelectedIndex = -1;

            }
            else
            {

                var viewmel = this.DataContext as MoldViewModel;
                viewmel.ChangeSelectingPapers(e.AddedItems[0] as Product);

                isloaded = true;
                lb.SelectedIndex = -1;
            }
        }
        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                MyTextBlock tb = sender as MyTextBlock;
                TextContainer tc = tb.DataContext as TextContainer;
                // Converts 72-per-inch sizes to 400-per-inch. For example, a width of 36 becomes
                // 36 * 400 / 72 = 200. Any failure, such as a sender or DataContext of another
                // type causing a null reference, is swallowed.
                tc.UpdateSize(new Size(e.NewSize.Width * 400 / 72, e.NewSize.Height * 400 / 72), new Size(e.PreviousSize.Width * 400 / 72, e.PreviousSize.Height * 400 / 72));
            }
            catch
            { }
        }
      

        void windowsizechanged(object sender, SizeChangedEventArgs e)
        {
            // Leaves 250 units on each axis. For example, 1280x800 gives 1030x550, and sizes under
            // 250 give negative values.
            MainPage.viewModel.WindowWidth = e.NewSize.Width - 250;
            MainPage.viewModel.WindowHeight = e.NewSize.Height - 250;
        }
        private void KeyWords_KeyUp(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Enter)
            {
                search();
            }
        }

        /// <summary>
        /// Runs when the TextBlock's size changes and picks a menu entry from its text length. Zero
        /// characters selects the first item. Lengths 1 to 9 select a value built from the number,
        /// such as "7个字". Ten or more selects one fixed entry.
        /// </summary>
        private void customerTextChange(object sender, SizeChangedEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            int l = tb.Text.Length;
            if (l == 0)
            {
                TextLengthMenu.SelectedIndex = 0;
            }
            else
                if (l >= 10)
                {
                    TextLengthMenu.SelectedValue = "10个字以上";
                }
                else
                {
                    TextLengthMenu.SelectedValue = l.ToString() + "个字";
                }
        }

        /// <summary>
        /// The clicked grid's DataContext is passed as a Product. Anything that is not a Product
        /// arrives as null.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Grid grid = sender as Grid;
            var data = grid.DataContext;
            var viewmel = this.DataContext as MoldViewModel;
            viewmel.ChangeSelectingPapers(data as Product);
        }
    }
    /// <summary>
    /// Data contract for the entries in sizeconfig.txt. Members are matched by these property names
    /// during JSON deserialization.
    /// </summary>
    [DataContract]
    public class PageSize
    {
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string Value { get; set; }
        [DataMember]
        public int Width { get; set; }
        [DataMember]
        public int Height { get; set; }
        [DataMember]
        public int BorderWidth { get; set; }

    }
}
