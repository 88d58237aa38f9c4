/*
 * Property panel for the selected text layer, bound to a TextContainer or another IAdornedObject
 * as DataContext. Typing in TextWords reaches the container only while the box has focus, after a
 * character-limit check and tab expansion. Losing focus clears UndoManager.isMerge. Load and
 * unload attach and release the text box menu and finish any open edit. The font list binding is
 * attached once the view model exists.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
namespace ValriLia
{
    public partial class TextPropertyPanel : UserControl
    {
        static bool isbinding = false;
        static bool iscreatemenu = false;
        /// <summary>
        /// True between GotFocus and LostFocus of TextWords; TextChanged ignores every change made
        /// while it is false.
        /// </summary>
        bool isediting = false;
        public TextPropertyPanel()
        {
            // Required to initialize variables
            InitializeComponent();
            Loaded += new RoutedEventHandler(TextPropertyPanel_Loaded);
            Unloaded += new RoutedEventHandler(TextPropertyPanel_Unloaded);
            DataContextChanged += new DependencyPropertyChangedEventHandler(TextPropertyPanel_DataContextChanged);
        }


        /// <summary>
        /// The check runs against the context being replaced when the handler fires, so only a
        /// TextContainer has its edit closed.
        /// </summary>
        void TextPropertyPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is TextContainer)
            {
                ((TextContainer)e.OldValue).FinishEdit();
            }
        }

        void TextPropertyPanel_Unloaded(object sender, RoutedEventArgs e)
        {
           
            CreatMenuForTextBox.releaseMenu();
            if (this.DataContext is TextContainer)
            {
                ((TextContainer)this.DataContext).FinishEdit();
            }
        }

        void TextPropertyPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (TextWords != null)
            {
                CreatMenuForTextBox.creatMenu(TextWords, null);
            }
            if (this.DataContext is TextContainer)
            {
                // Setting SelectedItem and then calling UpdateSource pushes the container's
                // FontClass back through the SelectedItem binding, when one is set.
                fontCombo.SelectedItem = (this.DataContext as TextContainer).FontClass;
                BindingExpression be = fontCombo.GetBindingExpression(ComboBox.SelectedItemProperty);
                if (be != null)
                {
                    be.UpdateSource();
                }
                // A SizeMarkContainer context hides the orient and wrap buttons, and any other
                // TextContainer shows them.
                var data = this.DataContext as SizeMarkContainer;
                if (data != null)
                {
                    orient.Visibility = System.Windows.Visibility.Collapsed;
                    wrapbutton.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    orient.Visibility = System.Windows.Visibility.Visible;
                    wrapbutton.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

       
        private void TextWords_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(!isediting)
            {
                
                return;
            }
            var data = this.DataContext as TextContainer;
            if (data == null)
            {
                
                return;
            }
            // The limit applies only to fixed-size text while no layer folder is being edited.
            // Text longer than TextCount, as counted by Helps.Count, is cut to its first TextCount
            // characters and the user is told the limit.
            if (data.IsFixSize && MainPage.viewModel.IseditingFolder == Visibility.Collapsed && Helps.Count(TextWords.Text) > data.TextCount)
            {
                data.Text = TextWords.Text.Substring(0, data.TextCount);
                System.Windows.MessageBox.Show("设计师约束了字符的个数为" + data.TextCount + "个，如果您需要更多的字符，请编辑图层组");
                return;
            }
            // Tabs become four spaces. When any were replaced, the converted text is set on the
            // container and this event stops without calling updateText.
            string changeText = TextWords.Text.Replace("\t", "    ");
            if(changeText!=TextWords.Text)
            {
                data.Text = changeText;
                return;
            }
            data.updateText(changeText);
            
        }

        private void TextWords_LostFocus(object sender, RoutedEventArgs e)
        {
            isediting = false;
            UndoManager.isMerge = false;
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var data = this.DataContext as TextContainer;
            if (data != null)
            {
                // A TextContainer is edited through its dialog; any other context is cast to
                // IAdornedObject and asked to Edit.
                data.EditByDialog();
            }
            else
            {
                (this.DataContext as IAdornedObject).Edit();
            }
        }

        private void TextWords_GotFocus(object sender, RoutedEventArgs e)
        {
            
            isediting = true;
        }

        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            // The handler waits until MainPage.viewModel exists and binds fontCombo's items to its
            // ClientFonts. It then unsubscribes, so the binding is made only once.
            if (MainPage.viewModel != null)
            {
                Binding font = new Binding();
                font.Path = new PropertyPath("ClientFonts");
                font.Source = MainPage.viewModel;
                fontCombo.SetBinding(ComboBox.ItemsSourceProperty, font);
                LayoutUpdated -= this.UserControl_LayoutUpdated;
            }
        }

        private void TextBlock_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            var data = this.fontCombo.SelectedItem as FontClass;
            if (data != null)
            {
                // Copies the font name of the selected FontClass; nothing is copied when none is
                // selected.
                Clipboard.SetText(data.FontName); 
            }
        }
    }
}
