/*
 * Collects the industry and category choices and tidies the keywords and description of a mobile
 * product before it is published, then snapshots the rendered preview into a static bitmap for the
 * caller. The two static class lists must be filled before construction, because the constructor
 * binds them to the list boxes once. OK tidies the product's fields and sets DialogResult, while
 * Cancel undoes pending changes in the shared domain context and closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using ValriLia.Web.Services;

namespace ValriLia
{ 
    public partial class SaleGuardToMobile : FloatableWindow
    {
        private ProductDomainContext _context;
        private MobileProduct _mp;
        /// <summary>
        /// Written by OKButton_Click from the indeximg element, so that callers can read the
        /// snapshot after the dialog closes.
        /// </summary>
        public static WriteableBitmap rb;

        public static List<MobileClass> mobileclasses;
        public static List<MobileClass> mobilebclasses;
        public SaleGuardToMobile(MobileProduct mp, Paper paper)
        {
            InitializeComponent();
            _mp = mp;
            _context = ResourceWindows.MoldWindow.context;
            indexshow.Content= paper;
            ProductClassLBX.ItemsSource = mobileclasses;
            BusinessClassLBX.ItemsSource = mobilebclasses;
            this.Loaded += SaleGuardToMobile_Loaded;
            Rank.Visibility = Visibility.Visible;
        }
        void SaleGuardToMobile_Loaded(object sender, RoutedEventArgs e)
        { 
            // The product is bound only once the window has loaded, and not in the constructor.
            lr.DataContext = _mp;  
        }
       
        private void resumetbx_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tbx = sender as TextBox;
            // Setting Text raises TextChanged again, but the new length is 50, so the handler does
            // not recurse further.
            if (tbx.Text.Length>50)
            {
                tbx.Text = tbx.Text.Substring(0, 50);
            }
        }
        private void sta_SelectionChanged(object sender, SelectionChangedEventArgs e)
        { 
        }
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (BusinessClassLBX.SelectedIndex==-1||ProductClassLBX.SelectedIndex==-1)
            {
                MessageBox.Show("行业或分类未选择"); return;
            }
            // A null keyword string becomes empty. Otherwise the full-width comma becomes ',', '、'
            // and spaces are removed: " a，b 、c " becomes "a,bc".
            if (_mp.KeyWords==null)
            {
                _mp.KeyWords = "";
            }
            else
            {
                _mp.KeyWords = _mp.KeyWords.Trim().Replace("，", ",");

                _mp.KeyWords = _mp.KeyWords.Replace("、", "");

                _mp.KeyWords = _mp.KeyWords.Replace(" ", "");
                _mp.KeyWords = _mp.KeyWords.Replace(" ", "");
            }
            // Blank descriptions get a placeholder so the description is never empty; the
            // lowercasing below also applies to that placeholder.
            if (_mp.Description == null || _mp.Description.Trim() == "")
            {
                _mp.Description = "无";
            }
            _mp.Description = _mp.Description.ToLower();
            rb = new WriteableBitmap(indeximg, null);  
                this.DialogResult = true;
          
        } 

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            
            // Rolls back every pending edit tracked by the shared context, not only those on this
            // product. DialogResult is left unset.
            _context.RejectChanges();
           this.Close();
        }

    }
    public class MobileClass
    {
       public MobileClass(string title,int id)
        {
            Title = title;
            ID = id;
        }
        public int ID { get; set; }
        public string Title { get; set; }
    }
}
