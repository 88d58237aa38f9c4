/*
 * Builds a Cut, Copy, Paste and Select All context menu for one TextBox at a time, keeping the
 * menu, the box and an optional target box in static fields that every method shares. creatMenu
 * takes the menu away from any previous box through releaseMenu and listens for selection changes
 * to enable Cut and Copy. A click runs execute by the item's header. Cut and Paste then call
 * textchange, which copies the text to the target box, enforces a character limit and updates the
 * binding source.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValriLia
{
    public static class CreatMenuForTextBox
    {
        private static ContextMenu menu;
        private static TextBox textbox;
        private static TextBox targettextbox;
        /// <summary>
        /// Calling this again for the box that already has the menu does nothing. Any other box
        /// first takes the menu away from the previous owner.
        /// </summary>
        public static void creatMenu(TextBox textBox, TextBox targettextBox = null)
        {
            if (textbox == textBox) return;
            releaseMenu();
            textbox = textBox;
            targettextbox = targettextBox;
            menu = new ContextMenu();
            menu.FontFamily = new FontFamily(GlobalConfig.DefaultFontFamily);

            // Other methods rely on this order by index: 0 Cut, 1 Copy, 2 Paste, 3 separator, 4
            // Select All. Cut and Copy start disabled until text is selected.
            menu.Items.Add(getItem("剪切", "CutHS.png",false));
            menu.Items.Add(getItem("复制", "CopyHS.png",false));
            
            // Paste follows the clipboard only at the moment the menu is built. After that, only
            // Cut or Copy turn it back on.
            menu.Items.Add(getItem("粘贴", "PasteHS.png", Clipboard.ContainsText()) );
            menu.Items.Add(new Separator());
            menu.Items.Add(getItem("选择全部",null,true));
            ContextMenuService.SetContextMenu(textBox, menu);
            textbox.SelectionChanged += new RoutedEventHandler(textbox_SelectionChanged);
        }
        public static void releaseMenu()
        {
            if (textbox != null)
                textbox.SelectionChanged -= new RoutedEventHandler(textbox_SelectionChanged);
            // With no menu attached, only the fields are cleared. Otherwise every item's Click
            // handler is removed and the box loses its menu before the fields are cleared.
            if (menu == null)
            {
                textbox = null;
                targettextbox = null;
                return;
            }
            foreach (Object menuItem in menu.Items)
            {
                if (menuItem is MenuItem)
                    (menuItem as MenuItem).Click -= new RoutedEventHandler(item_Click);
            }
            menu.Items.Clear();
            menu = null;
            ContextMenuService.SetContextMenu(textbox, null);
            textbox = null;
            targettextbox = null;
            
        }
        static void textbox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Any non-empty selection enables Cut and Copy, items 0 and 1.
            if (textbox.SelectedText == "")
            {
                (menu.Items[0] as MenuItem).IsEnabled = false;
                (menu.Items[1] as MenuItem).IsEnabled = false;
                return;
            }
            (menu.Items[0] as MenuItem).IsEnabled = true;
            (menu.Items[1] as MenuItem).IsEnabled = true;

        }
        private static MenuItem getItem(string header, string imageFileName, bool isenabled)
        {
            MenuItem menuItem = new MenuItem() ;
            menuItem.Header = header;
            if (imageFileName != null)
            {
                // 创建图标
                string fileName = "/ValriLia;component/images/" + imageFileName;
                BitmapImage src = new BitmapImage(new Uri(fileName, UriKind.Relative));
                src.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                // 创建图像
                Image image = new Image();
                image.Source = src;
                //设置图标为创建的图像
                menuItem.Icon = image;
            }
            //元素的点击事件
            menuItem.Click += item_Click;
            menuItem.IsEnabled = isenabled;
            return menuItem;
        }

        /// <summary>
        /// The header text is the command key passed to execute. An exception from the action is
        /// swallowed, so focus still returns to the box and the menu still closes.
        /// </summary>
        static void item_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem senderControl = (System.Windows.Controls.MenuItem)sender;
            try
            {
                execute(senderControl.Header.ToString());
            }
            catch (System.Exception)
            {

            }  
            textbox.Focus();
            menu.IsOpen = false;
        }
        /// <summary>
        /// With a target box, the text is copied there and the limit applies to the target;
        /// otherwise it applies to the box itself. The limit holds only when the data context has
        /// IsFixSize set and folder editing is collapsed. If Helps.Count exceeds TextCount, say 5,
        /// text such as "abcdefg" is cut to "abcde" and a message states the limit.
        /// </summary>
        private static void textchange()
        {
            if (targettextbox != null)
            {
                targettextbox.Text = textbox.Text;
                var textmodel = targettextbox.DataContext as ITextContainer;
   
                if (textmodel.IsFixSize && MainPage.viewModel.IseditingFolder == Visibility.Collapsed && Helps.Count(targettextbox.Text) > textmodel.TextCount)
                {
                    targettextbox.Text = targettextbox.Text.Substring(0,textmodel.TextCount);
                    MessageBox.Show("设计师约束了字符的个数为" + textmodel.TextCount + "个，如果您需要更多的字符，请编辑图层组");
                }
                // The text was set in code, so the bound source is updated explicitly.
                var exb = targettextbox.GetBindingExpression(TextBox.TextProperty);
                if (exb != null)
                {
                    exb.UpdateSource();
                }
                return;
            }
            var textmodelnotarget = textbox.DataContext as ITextContainer;
            if (textmodelnotarget.IsFixSize && MainPage.viewModel.IseditingFolder == Visibility.Collapsed && Helps.Count(textbox.Text) > textmodelnotarget.TextCount)
            {
                textbox.Text = textbox.Text.Substring(0, textmodelnotarget.TextCount);
                MessageBox.Show("设计师约束了字符的个数为" + textmodelnotarget.TextCount + "个，如果您需要更多的字符，请编辑图层组");
            }
            var expression = textbox.GetBindingExpression(TextBox.TextProperty);
            if (expression != null)
            {
                expression.UpdateSource();
            }
        }
        private static void execute(string selected)
        {
            switch (selected)
            {
                case "剪切":
                    {
                        // Cut copies the selection, removes it by setting SelectedText to empty,
                        // then enables Paste, item 2.
                        Clipboard.SetText(textbox.SelectedText);
                        textbox.SelectedText = "";
                        textchange();
                        (menu.Items[2] as MenuItem).IsEnabled = true;
                        break;
                    }
                case "复制":
                    {
                        Clipboard.SetText(textbox.SelectedText);
                        (menu.Items[2] as MenuItem).IsEnabled = true;
                        break;
                    }
                case "粘贴":
                    {
                        try
                        {
                            string textCopied = Clipboard.GetText();
                            // Tabs are turned into four spaces on the clipboard itself before the
                            // clipboard text replaces the selection. If the clipboard throws, the
                            // insert is skipped but textchange still runs.
                            if (textCopied.Contains("\t"))
                            {
                                Clipboard.SetText(textCopied.Replace("\t", "    "));
                            }
                            textbox.SelectedText = Clipboard.GetText();
                        }
                        catch { }
                      
                        textchange();
                        break;
                    }
                case "选择全部":
                    {
                        textbox.SelectAll();
                        break;
                    }
            }
        }

    }
}
