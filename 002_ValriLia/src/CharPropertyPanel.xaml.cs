/*
 * Lets the user pick a special character and its font for the SpecialCharContainer held as
 * DataContext. Once MainPage.viewModel exists, the font combo's list is bound to PIcFonts and its
 * selection two-way to SelectedCharFont. The list ss is filled on load with one
 * SpecialCharContainer per character code in 33–126 and 161–255. It is rebuilt whenever the chosen
 * font changes. Picking an item copies its text and font into the DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Data;

namespace ValriLia
{
    public partial class CharPropertyPanel : UserControl
    {
        public CharPropertyPanel()
        {
            InitializeComponent();
        }
        //延迟加载
        void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires on every layout pass. The bindings are therefore made on the
            // first pass where the view model exists, and the handler then detaches; earlier
            // passes do nothing.
            if (MainPage.viewModel != null)
            {
                System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
                binding.Path = new PropertyPath("PIcFonts");
                binding.Source = MainPage.viewModel;

                this.fontCombo.SetBinding(ComboBox.ItemsSourceProperty, binding);
                System.Windows.Data.Binding binding1 = new System.Windows.Data.Binding();
                binding1.Path = new PropertyPath("SelectedCharFont");
                binding1.Source = MainPage.viewModel;
                binding1.Mode = BindingMode.TwoWay;
                fontCombo.SetBinding(ComboBox.SelectedItemProperty, binding1);
                this.LayoutUpdated -= new EventHandler(UserControl_LayoutUpdated);
            }
        }
        /// <summary>
        /// 加载前，都在这个方法里初始化
        /// </summary>
        void ListBox_Loaded(object sender, RoutedEventArgs e)
        {
            FontClass font = this.fontCombo.SelectedItem as FontClass;
            // The name "webdings" is used when the combo has no FontClass selected yet.
            string fontName = "webdings";

            if (font != null)
            {
                fontName = font.ID;
            }
            // Codes 33–126 are printable ASCII without space and DEL, and 161–255 are the upper
            // Latin-1 block without its no-break space. That gives 94 + 95 = 189 items.
            for (int i = 33; i < 127; i++)
            {
                ss.Items.Add(new SpecialCharContainer() { Text = ((char)(i)).ToString(), FontFamily = fontName });
            }
            for (int i = 161; i < 256; i++)
            {
                ss.Items.Add(new SpecialCharContainer() { Text = ((char)(i)).ToString(), FontFamily = fontName });
            }
            // Loaded is unhooked so the list is filled only once. SelectionChanged is hooked only
            // after filling.
            ss.Loaded -= new RoutedEventHandler(ListBox_Loaded);
            ss.SelectionChanged += new SelectionChangedEventHandler(ListBox_SelectionChanged);
        }

        void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty AddedItems, as when fontCombo_SelectionChanged clears the items and resets
            // SelectedIndex, makes the index throw; the empty catch then leaves the DataContext
            // unchanged.
            try
            {
                SpecialCharContainer scc = e.AddedItems[0] as SpecialCharContainer;
                (this.DataContext as SpecialCharContainer).Text = scc.Text;
                (this.DataContext as SpecialCharContainer).FontFamily = scc.FontFamily;
            }
            catch
            { }
        }

        private void fontCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox font = sender as ComboBox;
            FontClass font1 = font.SelectedItem as FontClass;
            // A null selection returns early and keeps the current list as it is.
            if (font1 == null)
            {
                return;
            }

            if (ss.Items != null)
            {
                // The list is rebuilt rather than edited so that every item carries the new font's
                // ID, using the same two code ranges as ListBox_Loaded.
                this.ss.Items.Clear();
            }
            for (int i = 33; i < 127; i++)
            {
                ss.Items.Add(new SpecialCharContainer() { Text = ((char)(i)).ToString(), FontFamily = font1.ID });
            }
            for (int i = 161; i < 256; i++)
            {
                ss.Items.Add(new SpecialCharContainer() { Text = ((char)(i)).ToString(), FontFamily = font1.ID });
            }
            // An index of -1 leaves no item selected after the rebuild.
            ss.SelectedIndex = -1;
        }
    }
}
