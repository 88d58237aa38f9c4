/*
 * Shows a dialog whose list box offers four cutout modes, each pairing a display label with a
 * MatMode value. OK and Cancel only set DialogResult, so the chosen MatModeClass stays in
 * modeListbox.SelectedItem.
 */
using System.Windows;
using System.Windows.Controls;
using Quarafen.ImageEditor;
using System.Collections.Generic;


namespace ValriLia
{
    public partial class MatModeSelectDialog : FloatableWindow
    {
        public MatModeSelectDialog()
        {
            InitializeComponent();
           List<MatModeClass> mmclist= new List<MatModeClass>();
            mmclist.Add(new MatModeClass("通用抠图", MatMode.Auto));
            mmclist.Add(new MatModeClass("物品抠图", MatMode.Goods));
            mmclist.Add(new MatModeClass("人物抠图", MatMode.Human));
            mmclist.Add(new MatModeClass("图标Logo", MatMode.Logo));
            // The list is bound once in the constructor, and its order is the order shown.
            modeListbox.ItemsSource = mmclist;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancleButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
