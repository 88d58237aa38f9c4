/*
 * Lets the user reassign a product's business class and product class and tidy its description,
 * keywords and creation time. Each constructor binds the product to lr and fills both category
 * lists with categories that have more than one class. When a category holds the product's current
 * class ID, that category is selected and its classes are loaded with that ID chosen. Picking
 * another category afterwards reloads the matching class list. OK copies the chosen IDs back into
 * the product and normalizes its text. Cancel rolls back every pending change in the shared
 * context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValriLia.Web.Models;
using ValriLia.Web.Services;
using System.Linq;

namespace ValriLia
{
    public partial class SaleGuard : FloatableWindow
    {
        /// <summary>
        /// Taken from ResourceWindows.MoldWindow rather than owned here, so the rollback in
        /// CancelButton_Click covers every pending change in that context, not only this product's.
        /// </summary>
        private ProductDomainContext _context;
        private Product _product;
        public bool IsReUpload = true;//是否是从 重新上传列表中打开
        private ListBox sta = new ListBox();
        private TextBox resumetbx = new TextBox()
            {
                AcceptsReturn = true,
                Height = 110,
                Width = 200,
                CaretBrush = new SolidColorBrush(Colors.White)
            };


        public SaleGuard(Product p)
        {
            InitializeComponent();
            _product = p;
            lr.DataContext = p;

            Grid.SetColumnSpan(ttt, 6);
            Grid.SetColumnSpan(fff, 6);

            IndexICO.Visibility = Visibility.Collapsed;

            _context = ResourceWindows.MoldWindow.context;

            var cats = ClientClasses.ClientCates();
            CategoryLBX.ItemsSource = cats.Where(g => g.ProductClasses.Count > 1 && g.ID != -1);

            foreach (var c in cats)
            {
                var pp = c.ProductClasses.FirstOrDefault(gg => gg.ID == p.ProductClassID);
                if (pp != null)
                {
                    CategoryLBX.SelectedItem = c;
                    ProductClassLBX.ItemsSource = c.ProductClasses.Where(g => g.ID != -1);
                    ProductClassLBX.SelectedValue = p.ProductClassID;
                    break;
                }
            }
            // Here the handler is attached after the selection is restored, so restoring it does
            // not fire the handler; it is attached whether or not the product's class is found.
            CategoryLBX.SelectionChanged += CategoryLBX_SelectionChanged;

            var bcats = ClientClasses.ClientBCates();

            BusinessCategoryLBX.ItemsSource = bcats.Where(g => g.ProductClasses.Count > 1 & g.ID != -1);
            foreach (var c in bcats)
            {
                var pp = c.ProductClasses.FirstOrDefault(gg => gg.ID == p.BusinessClassID);
                if (pp != null)
                {
                    BusinessCategoryLBX.SelectedItem = c;
                    BusinessClassLBX.ItemsSource = c.ProductClasses.Where(g => g.ID != -1);
                    BusinessClassLBX.SelectedValue = p.BusinessClassID;

                    break;
                }
            }
            BusinessCategoryLBX.SelectionChanged += BusinessCategoryLBX_SelectionChanged;
        }



        /// <summary>
        /// Shows the given Paper in indexshow, stores isreupload in IsReUpload and hides the
        /// creation-time controls.
        /// </summary>
        public SaleGuard(Product p, Paper paper, bool isreupload = true)
        {
            InitializeComponent();
            _product = p;
            IsReUpload = isreupload;
            lr.DataContext = p;
            timeset.Visibility = Visibility.Collapsed;
            indexshow.Content = paper;
            _context = ResourceWindows.MoldWindow.context;
            var cats = ClientClasses.ClientCates();
            CategoryLBX.ItemsSource = cats.Where(g => g.ProductClasses.Count > 1 && g.ID != -1);

            // Here the handler is attached before the selection is restored, so setting
            // SelectedItem below fires it. The handler loads that category's classes and selects
            // index 0, and the next two lines then replace that source and select the product's
            // own class ID.
            CategoryLBX.SelectionChanged += CategoryLBX_SelectionChanged;
            foreach (var c in cats)
            {
                var pp = c.ProductClasses.FirstOrDefault(gg => gg.ID == p.ProductClassID);
                if (pp != null)
                {
                    CategoryLBX.SelectedItem = c;
                    ProductClassLBX.ItemsSource = c.ProductClasses.Where(g => g.ID != -1);
                    ProductClassLBX.SelectedValue = p.ProductClassID;

                    break;
                }
            }

            var bcats = ClientClasses.ClientBCates();

            BusinessCategoryLBX.ItemsSource = bcats.Where(g => g.ProductClasses.Count > 1 && g.ID != -1);
            BusinessCategoryLBX.SelectionChanged += BusinessCategoryLBX_SelectionChanged;
            foreach (var c in bcats)
            {
                var pp = c.ProductClasses.FirstOrDefault(gg => gg.ID == p.BusinessClassID);
                if (pp != null)
                {
                    BusinessCategoryLBX.SelectedItem = c;
                    BusinessClassLBX.ItemsSource = c.ProductClasses.Where(g => g.ID != -1);
                    BusinessClassLBX.SelectedValue = p.BusinessClassID;

                    break;
                }
            }
        }

        /// <summary>
        /// Caps the text at 50 characters: 53 typed characters are cut to the first 50. The
        /// reassignment raises TextChanged once more, which finds exactly 50 and stops.
        /// </summary>
        private void resumetbx_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = sender as TextBox;
            if (t.Text.Length > 50)
            {
                t.Text = t.Text.Substring(0, 50);

            }
        }

        private void sta_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Uses the first newly selected category, lists its classes except ID -1 and selects the
        /// first, so OK finds a class chosen whenever the category has one.
        /// </summary>
        private void CategoryLBX_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClientCategory c = e.AddedItems[0] as ClientCategory;
            ProductClassLBX.ItemsSource = c.ProductClasses.Where(g => g.ID != -1);
            if (ProductClassLBX.Items.Count > 0)
            {
                ProductClassLBX.SelectedIndex = 0;
            }
        }

        private void BusinessCategoryLBX_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClientCategory c = e.AddedItems[0] as ClientCategory;
            BusinessClassLBX.ItemsSource = c.ProductClasses.Where(g => g.ID != -1);
            if (BusinessClassLBX.Items.Count > 0)
            {
                BusinessClassLBX.SelectedIndex = 0;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Both lists must have a selection; otherwise a message is shown and the product is
            // left unchanged.
            if (BusinessClassLBX.SelectedIndex == -1 || ProductClassLBX.SelectedIndex == -1)
            {
                MessageBox.Show("行业或分类未选择");
                return;
            }
            // SelectedValue holds the class ID, the same int the constructors assign from the
            // product.
            _product.BusinessClassID = (int)BusinessClassLBX.SelectedValue;
            _product.ProductClassID = (int)ProductClassLBX.SelectedValue;

            if (_product.Description.Trim() == "")
            {
                _product.Description = "无";
            }

            // When resettime is checked and createtimetbx parses as a date, CreatTime takes that
            // date. TryParse overwrites dt's initial Now value, and text that fails to parse
            // leaves CreatTime as it was.
            if (resettime.IsChecked == true)
            {
                DateTime dt = DateTime.Now;
                if (DateTime.TryParse(createtimetbx.Text, out dt))
                {
                    _product.CreatTime = dt;
                }
            }
            // Runs after the blank check, so a blank description becomes 无 and any other is
            // lower-cased.
            _product.Description = _product.Description.ToLower();
            if (_product.KeyWords == null)
            {
                _product.KeyWords = "";
            }
            else
            {

                // Keywords are trimmed, full-width commas become ASCII commas, and 、 and the space
                // characters below are removed: " 红色，蓝色 " becomes "红色,蓝色" and "a、b c" becomes
                // "abc".
                _product.KeyWords = _product.KeyWords.Trim().Replace("，", ",");
                _product.KeyWords = _product.KeyWords.Replace("、", "");
                _product.KeyWords = _product.KeyWords.Replace(" ", "");
                _product.KeyWords = _product.KeyWords.Replace(" ", "");
            }
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _context.RejectChanges();
            this.Close();
        }


    }
}
