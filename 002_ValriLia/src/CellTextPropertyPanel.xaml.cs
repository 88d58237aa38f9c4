/*
 * Keeps a text box in sync with the TextContainer held as the panel's DataContext. On first load
 * it pushes the container's font through the font combo's binding, attaches a context menu, and
 * hooks the text and focus events. On unload it unhooks them and releases that menu. Each edit
 * passes through TextWords_TextChanged, which may cut the text to a fixed length and turns tabs
 * into spaces before writing it back. The font list is bound to MainPage.viewModel.ClientFonts
 * once that view model exists.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace ValriLia
{
    public partial class CellTextPropertyPanel : UserControl
    {
        public CellTextPropertyPanel()
        {
            InitializeComponent();
            // Both lifecycle handlers remove themselves when they run, so each one takes effect
            // once per panel instance.
            this.Loaded += new RoutedEventHandler(TextPropertyPanel_Loaded);
            this.Unloaded += new RoutedEventHandler(TextPropertyPanel_Unloaded);
        }

        void TextPropertyPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            this.TextWords.TextChanged -= new TextChangedEventHandler(TextWords_TextChanged);
            this.TextWords.LostFocus -= new RoutedEventHandler(TextWords_LostFocus);
            this.cdf.MouseLeftButtonUp -= new MouseButtonEventHandler(Image_MouseLeftButtonUp);
            this.Unloaded -= new RoutedEventHandler(TextPropertyPanel_Unloaded);
            CreatMenuForTextBox.releaseMenu();
        }
        void TextPropertyPanel_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(TextPropertyPanel_Loaded);
            // When the DataContext is not a TextContainer the handler stops here, so the text and
            // focus handlers are never attached for this instance.
            if (!(this.DataContext is TextContainer))
            {
                return;
            }

            // SelectedItem is set in code and then pushed through the combo's SelectedItem
            // binding, if it has one, so the bound source matches the container's font.
            fontCombo.SelectedItem = (this.DataContext as TextContainer).FontClass;
            System.Windows.Data.BindingExpression exp = this.fontCombo.GetBindingExpression(ComboBox.SelectedItemProperty);
            if (exp != null)
            {
                exp.UpdateSource();
            }

            CreatMenuForTextBox.creatMenu(TextWords, null);
            this.TextWords.TextChanged += new TextChangedEventHandler(TextWords_TextChanged);
            this.TextWords.LostFocus += new RoutedEventHandler(TextWords_LostFocus);
        }
        private void TextWords_TextChanged(object sender, TextChangedEventArgs e)
        {
            var TextC = this.DataContext as TextContainer;
            if (TextC == null)//当在编辑的过程中，由于触发了Clip之类的扩展层而设置了DataContext.
            {
                return;
            }
            // The length cap applies only when the container is fixed-size and the view model's
            // IseditingFolder is Visible. For example, with TextCount 5 and a count above 5, the
            // first five characters are stored and the user is told the designer limited the text
            // to 5 characters.
            if (TextC.IsFixSize && MainPage.viewModel. IseditingFolder == Visibility.Visible && Helps.Count(TextWords.Text) > TextC.TextCount)
            {
                TextC.Text = TextWords.Text.Substring(0, TextC.TextCount);
                MessageBox.Show("设计师约束了字符的个数为" + TextC.TextCount + "个，如果您需要更多的字符，请编辑图层组");
            }
            // Tabs become four spaces. When that changes the string, the whole Text property is
            // assigned; otherwise only updateText is called with the unchanged text.
            var s = TextWords.Text.Replace("\t", "    ");
            if (s != TextWords.Text)
            {
                TextC.Text = s;
            }
            else
            {
                TextC.updateText(s);
            }
        }
        private void fontComboLoaded(object sender, RoutedEventArgs e)
        {
            // Until MainPage.viewModel exists this handler stays attached and tries again on the
            // next Loaded. Once the ItemsSource binding is set, it detaches itself.
            if (MainPage.viewModel != null)
            {
                System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
                binding.Path = new PropertyPath("ClientFonts");
                binding.Source = MainPage.viewModel;
                fontCombo.SetBinding(ComboBox.ItemsSourceProperty, binding);
                this.fontCombo.Loaded -= new RoutedEventHandler(fontComboLoaded);
            }
        }
        private void TextWords_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the text box resets the shared static flag UndoManager.isMerge.
            UndoManager.isMerge = false;
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as IAdornedObject).Edit();
        }


    }
}
