/*
 * Code-behind for a panel that edits the PathTextContainer held in its DataContext. On Loaded it
 * selects the container's FontClass in the font combo, writes that choice back through the combo's
 * SelectedItem binding, and attaches a context menu to the TextWords box. Each text change may cut
 * the text to the container's character limit and turns tabs into spaces before storing the result
 * in the container. Unloaded detaches the text and image handlers and releases the context menu.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Data;

namespace ValriLia
{
    public partial class PathTextPropertyPanel : UserControl
    {
        public PathTextPropertyPanel()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(TextPropertyPanel_Loaded);
            this.Unloaded += new RoutedEventHandler(TextPropertyPanel_Unloaded);
        }
        /// <summary>
        /// Removes the handlers for the text box and the cdf element. It also removes itself, so a
        /// later Unloaded runs nothing here, while the Loaded handler stays attached.
        /// </summary>
        private void TextPropertyPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            this.TextWords.LostFocus -= new RoutedEventHandler(TextWords_LostFocus);
            this.TextWords.TextChanged -= new TextChangedEventHandler(TextWords_TextChanged);

            this.cdf.MouseLeftButtonUp -= new MouseButtonEventHandler(Image_MouseLeftButtonUp);

            this.Unloaded -= new RoutedEventHandler(TextPropertyPanel_Unloaded);
            CreatMenuForTextBox.releaseMenu();
        }
        /// <summary>
        /// Binds the combo's items to ClientFonts only once MainPage.viewModel exists. The handler
        /// detaches itself only after binding, so with a null view model it runs again on the
        /// combo's next Loaded.
        /// </summary>
        private void fontComboLoaded(object sender, RoutedEventArgs e)
        {
            if (MainPage.viewModel != null)
            {
                System.Windows.Data.Binding b = new System.Windows.Data.Binding();
                b.Path = new PropertyPath("ClientFonts");
                b.Source = MainPage.viewModel;
                this.fontCombo.SetBinding(ComboBox.ItemsSourceProperty, b);
                this.fontCombo.Loaded -= new RoutedEventHandler(fontComboLoaded);
            }
        }
        private void TextPropertyPanel_Loaded(object sender, RoutedEventArgs e)
        {
            PathTextContainer tc = DataContext as PathTextContainer;
            if (tc == null)
            { return; }
            // Setting SelectedItem directly and then calling UpdateSource pushes the container's
            // font class to whatever source the SelectedItem binding points at right away, instead
            // of waiting for the user to pick a font.
            this.fontCombo.SelectedItem = (DataContext as PathTextContainer).FontClass;
            var be = fontCombo.GetBindingExpression(ComboBox.SelectedItemProperty);
            if (be != null)
            {
                be.UpdateSource();
            }

            CreatMenuForTextBox.creatMenu(this.TextWords, null);
        }
        //注意这里实现文本的字数限制功能
        private void TextWords_TextChanged(object sender, TextChangedEventArgs e)
        {
            PathTextContainer tc = DataContext as PathTextContainer;
            if (tc == null)
                return;
            // The limit applies only when the container has IsFixSize set and the view model's
            // IseditingFolder is Collapsed; with a visible IseditingFolder any length is kept.
            if (tc.IsFixSize && MainPage.viewModel.IseditingFolder == System.Windows.Visibility.Collapsed && Helps.Count(this.TextWords.Text) > tc.TextCount)
            {
                // Assigning Text raises TextChanged again, so this handler runs a second time on
                // the shortened text before the rest of this pass continues.
                this.TextWords.Text = this.TextWords.Text.Substring(0, tc.TextCount);
                MessageBox.Show("设计师约束了字符的个数为" + tc.TextCount + "个，如果您需要更多的字符，请编辑图层组");
            }
            // Each tab becomes four spaces. When that changes the text, the assignment fires
            // TextChanged again and that nested pass stores the tab-free text, so tc.Text never
            // receives a tab.
            var _t = this.TextWords.Text.Replace("\t", "    ");
            if (_t != this.TextWords.Text)
                this.TextWords.Text = _t;
            else
                tc.Text = _t;
        }

        private void TextWords_LostFocus(object sender, RoutedEventArgs e)
        {
            UndoManager.isMerge = false;
        }

        /// <summary>
        /// DataContext must implement IAdornedObject. Otherwise the as-cast gives null and the Edit
        /// call throws a NullReferenceException.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (DataContext as IAdornedObject).Edit();
        }
    }
   
}
