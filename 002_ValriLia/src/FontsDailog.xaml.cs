/*
 * A paged font picker. bindingdatamenu queries MoldViewModel.SearchFonts with the keyword, the sy
 * and type selections and a 35-item window for currentpage, then refreshes the page label and the
 * navigation buttons. The search, filter, reset and paging handlers update keywords or currentpage
 * and then call bindingdatamenu. The chosen IResource is held in ResultFile, which OK requires.
 * Loading a .ttf can add a customer font through a FontEditor, and deleting one removes it from
 * MoldViewModel.Fonts, from disk and from the JSON font config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;

namespace ValriLia
{
    public partial class FontsDialog : FloatableWindow, IResourceDialog
    {
        /// <summary>
        /// Page size. The skip offset is perpagecount * (currentpage - 1), so page 3 starts at item
        /// 70.
        /// </summary>
        const int perpagecount = 35;
        public IResource ResultFile { get; set; }
        /// <summary>
        /// The page index is 1-based and is reset to 1 whenever the keyword changes.
        /// </summary>
        int currentpage = 1;
        /// <summary>
        /// Total match count, written by SearchFonts' out parameter on every bind and used for the
        /// page count and the Last and Next buttons.
        /// </summary>
        int total = 0;
        string keywords = "";
        /// <summary>
        /// Passed to SearchFonts and copied onto added custom fonts. When it is true the type
        /// filter is hidden.
        /// </summary>
        bool isPic = false;
        public FontsDialog(bool ispic)
        {
            // These are added before InitializeComponent so they already exist while the XAML
            // loads. Each {0} is a format slot.
            this.Resources.Add("ServerCustomerFontsThumbAddress", Application.Current.Resources["ResourceServer"] + "//CustomerFonts//{0}//{0}.png");
            this.Resources.Add("ServerThumbAddress", Application.Current.Resources["ThumbServer"] + "//r//{0}");
            
            InitializeComponent();
            key.Text = keywords;
            isPic = ispic;
            if (ispic)
            {
                type.Visibility = Visibility.Collapsed;
            }
            else
            {
                type.Visibility = Visibility.Visible;
            }

            // The first bind runs here, so sy and type must already hold selected values from
            // XAML, because bindingdatamenu parses both with Int32.Parse.
            bindingdatamenu();
            this.Loaded += new RoutedEventHandler(FontsDialog_Loaded);
        }

        void FontsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // The window starts with no selection. If an item was selected, SelectionChanged then
            // sets ResultFile to null.
            if (DataMenu != null)
            {
                DataMenu.SelectedIndex = -1;
            }
        }
        /// <summary>
        /// Empties the list and the result without re-querying. A later bindingdatamenu call
        /// refills the list.
        /// </summary>
        public void updateitems()
        {
            DataMenu.ItemsSource = null;
            ResultFile = null;
        }
        void bindingdatamenu()
        {
            DataMenu.ItemsSource=MoldViewModel.SearchFonts(keywords, Int32.Parse(sy.SelectedValue.ToString()),
                perpagecount * (currentpage - 1), perpagecount,isPic,Int32.Parse(type.SelectedValue.ToString()), out total);
            double pc=total/(double)perpagecount;
            // The page count is total / perpagecount rounded up: 71 / 35 = 2.03 > 2 gives 3 pages,
            // and 70 gives exactly 2.
            itemsinfo.Text = string.Format("第{0}页/共{1}页", currentpage, total / (double)perpagecount > total / perpagecount ? total / perpagecount + 1 : total / perpagecount);
            firstButton.IsEnabled = !(currentpage == 1);
            // Last is enabled while items lie beyond this page: on page 2 with a total of 71, 70 <
            // 71.
            lastButton.IsEnabled = currentpage * perpagecount < total;
            prevButton.IsEnabled = !(currentpage == 1);
            // pc is the unrounded page count, so with a total of 70, page 2 is not below 2.0 and
            // Next is disabled.
            nextButton.IsEnabled = (currentpage < pc);
        }

        private void DataMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ResultFile becomes null when the selection is cleared or the item is not an
            // IResource.
            ResultFile = DataMenu.SelectedItem as IResource;
        }
      

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {

            this.DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (ResultFile == null)
            {
                MessageBox.Show("没有选择任何字体");
                return;
            }           
            this.DialogResult = true;
        }
        /// <summary>
        /// The search button trims the keyword and restarts at page 1, so the offset falls within
        /// the new result set.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            keywords = key.Text.Trim();
            currentpage = 1;
            bindingdatamenu();
        }

        private void firstButton_Click(object sender, RoutedEventArgs e)
        {
            currentpage = 1;
            bindingdatamenu();
        }

        private void prevButton_Click(object sender, RoutedEventArgs e)
        {
            currentpage = currentpage - 1;
            bindingdatamenu();
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            currentpage = currentpage + 1;
            bindingdatamenu();
        }

        private void lastButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same rounded-up count as the label, so a total of 71 jumps to page 3 at
            // offset 70.
            currentpage = total / (double)perpagecount > total/perpagecount ? total / perpagecount + 1 : total / perpagecount;
            bindingdatamenu();
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            int count = MoldViewModel.CustomerFontsCount(isPic);
            // Loading is offered only while CustomerFontsCount(isPic) is at most 100.
            if (count < 101)
            {
                FontClass fc = (FontClass)LoadUtils.LoadNewImage("字体文件 (*.ttf)|*.ttf", "");
                if (fc != null)
                {
                    // Fonts marked IsLocal are returned at once. Others are edited in a FontEditor
                    // first, and fe_Closed completes the addition.
                    if (fc.IsLocal)
                    {
                        ResultFile = fc;
                        this.DialogResult = true;
                    }
                    else
                    {
                        var fe = new ValriLia.Views.FontEditor();
                        // SubFontName is the part of FontName before the first '(' cut to 8
                        // characters: "Sample Font(1)" gives "Sample F".
                        var s = fc.FontName.Split('(')[0];

                        fc.SubFontName = s.Substring(0,Math.Min(8,s.Length));
                        fc.IsPic = isPic;
                        fc.IsCustomerFont = true;
                        fe.DataContext = fc;
                        // Closed is attached before ShowDialog, so fe_Closed handles the outcome.
                        fe.Closed += new EventHandler(fe_Closed);
                        fe.ShowDialog();
                    }
                }
                else
                {
                    MessageBox.Show("不支持该字体");
                }
            }
            else
            {
                MessageBox.Show("最多只能加载100个本地字体，可以删掉一些本地字体后再加载!");
            }
        }

        void fe_Closed(object sender, EventArgs e)
        {
            var fontedit = sender as ValriLia.Views.FontEditor;
            if (fontedit.DialogResult == true)
            {
                var addfont = fontedit.DataContext as FontClass;
                // If a font with the same family already exists, that font is returned instead of
                // adding a second copy.
                var font1 = MoldViewModel.GetFontByFamily1(addfont.FontFamily);
                if (font1 == null)
                {
                    // ID is FontName plus the lower-cased extension ("Sample" + ".ttf"). FileInfo
                    // is then pointed at that name in the fonts folder, and RemoveFont matches and
                    // deletes by it.
                    addfont.ID = addfont.FontName + addfont.FileInfo.Extension.ToLower();
                    addfont.IsPic = isPic;
                    addfont.IsCustomerFont = true;
                    ResultFile = addfont;
                    // A failure while saving is swallowed, yet ResultFile is already set and the
                    // dialog still closes with true.
                    try
                    {
                        string libPath = "fonts";
                        LoadUtils.SaveByFileInfo(addfont.FontName, libPath, addfont.FileInfo);
                        addfont.FileInfo = new System.IO.FileInfo(LoadUtils.MakeFilePath("fonts", addfont.ID));
                        Helps.saveToLocalFontConfig(addfont);
                        MoldViewModel.Fonts.Add(addfont);
                        bindingdatamenu();
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    ResultFile = font1;
                }
                this.DialogResult = true;
            }

        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            // Changing type.SelectedIndex can rebind through type_SelectionChanged with the old
            // keyword. The last call binds with the link's text as the keyword.
            type.SelectedIndex = 0;
            key.Text = ((sender as HyperlinkButton).Content).ToString();
            keywords = key.Text;
            currentpage = 1;
            bindingdatamenu();
        }

        private void HyperlinkButton_Click1(object sender, RoutedEventArgs e)
        {
            // Clears the keyword and the type filter so that all fonts are listed from page 1.
            type.SelectedIndex = 0;
            key.Text = "";
            keywords = "";
            currentpage = 1;
            bindingdatamenu();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // The delete button's DataContext is the row's FontClass. The list is queried again
            // afterwards so the page reflects the removal.
            FontClass cl = (sender as Button).DataContext as FontClass;
            RemoveFont(cl);
            bindingdatamenu();
        }
        void RemoveFont(FontClass f)
        {
            // The config is a JSON array of FontClass that is rewritten in full on each removal.
            string configPath = Config.resourcePath + "\\Config\\fontconfig.txt";
            List<FontClass> fo = null;
            try
            {
                using (Stream reader = System.IO.File.OpenRead(configPath))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<FontClass>));
                    fo = ser.ReadObject(reader) as List<FontClass>;
                    // A font whose ID is not in the config leaves the list as it is; only a config
                    // that cannot be read is replaced by an empty list.
                    var fc = fo.FirstOrDefault(p => p.ID == f.ID);
                    fo.Remove(fc);
                }
            }
            catch (Exception)
            {
                fo = new List<FontClass>();
            }
            finally
            {
                // The finally block runs whether or not reading succeeded, so the font leaves
                // memory and disk and the config is rewritten with fo.
                MoldViewModel.Fonts.Remove(f);
                LoadUtils.Deletefile("fonts", f.ID);
                // The font's thumbnail in fontimage is named FontName plus ".png".
                string fontImageName = f.FontName + ".png";
                LoadUtils.Deletefile("fontimage", fontImageName);
                using (Stream writer = System.IO.File.Create(configPath))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<FontClass>));
                    ser.WriteObject(writer, fo);
                }
            }
        }

        private void key_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter searches again only when the trimmed text differs from the current
                // keyword, so repeated presses don't query again.
                if (keywords != key.Text.Trim())
                {
                    keywords = key.Text.Trim();
                    currentpage = 1;
                    bindingdatamenu();
                }
            }
        }

        private void type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null check skips binding while sy is not yet created, as can happen while the
            // XAML is still loading. syselectedchanged guards type the same way.
            if (sy != null)
            {
                bindingdatamenu();
            }
        }

        private void syselectedchanged(object sender, SelectionChangedEventArgs e)
        {
            if (type != null)
            {
                bindingdatamenu();
            }
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            type.SelectedIndex = 0;
            // sy is selected by the value "1", which must match one of its items' values.
            sy.SelectedValue = "1";
            key.Text = "";
            keywords = "";
            currentpage = 1;
            bindingdatamenu();
            
        }

    }
}
