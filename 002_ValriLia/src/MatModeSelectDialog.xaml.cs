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
            mmclist.Add(new MatModeClass("通用抠图", MatMode.MultiColorBackground));
            mmclist.Add(new MatModeClass("物品抠图", MatMode.SingleColorBackground));
            mmclist.Add(new MatModeClass("人物抠图", MatMode.People));
            mmclist.Add(new MatModeClass("图标Logo", MatMode.Logo));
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
