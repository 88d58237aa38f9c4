/*
 * Lists the layout's images that are in use and lets the user pick one to replace. Clicking a
 * row's button records that image as SourceResultFile and opens LoadResourceWindow; when the
 * picker closes with a true result, its ResultFile becomes TargetResultFile and this window closes
 * with true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ValriLia.Web;
using ValriLia.Web.Models;
using LoginInterFace;

namespace ValriLia
{
    /// <summary>
    /// 图片替换窗体
    /// </summary>
    public partial class ReplaceImageWindow : ChildWindow
    {
        public List<IResource> jj;
        public ReplaceImageWindow()
        {
            InitializeComponent();

            //绑定数据源
            var bindImages = MoldViewModel.LayouterImages.Where(p => p.RT == ResourceTypeEnum.Image && p.Usedto != null && p.Usedto.Count > 0 && p.ID != "unfound");
            DataMenu.ItemsSource = bindImages;
            
        }
        public IResource TargetResultFile { get; set;}
        public IResource SourceResultFile { get; set; }
        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling clears SourceResultFile and leaves TargetResultFile as it was.
            SourceResultFile = null;
            this.DialogResult = false;
        }

        private void rebutton_Click(object sender, RoutedEventArgs e)
        {
            var cuData = (sender as Button).DataContext as BaseImage;
            SourceResultFile = cuData;
            LoadResourceWindow secondWindow = new LoadResourceWindow(cuData);
            EventHandler windowcloseevent = null;
            windowcloseevent = (ss, ee) =>  //事件处理，封装新页面的返回结果
            {
                LoadResourceWindow pickerwindow = ss as LoadResourceWindow;
                // The handler detaches itself first, so it runs once per picker. If the picker
                // closes without a true result, this window stays open and SourceResultFile keeps
                // the clicked image.
                pickerwindow.Closed -= windowcloseevent;
                if (pickerwindow.DialogResult.GetValueOrDefault() && pickerwindow.DialogResult != null)
                {
                    var file = pickerwindow.ResultFile;
                    if (file != null)
                    {
                        TargetResultFile = file;
                    }
                    pickerwindow.ResultFile = null;
                    this.DialogResult = true;
                }
            };
            secondWindow.Closed += windowcloseevent;
            secondWindow.Show();

        }
        ~ReplaceImageWindow()
        {
            Console.Write("aa");
        }

    }
}
