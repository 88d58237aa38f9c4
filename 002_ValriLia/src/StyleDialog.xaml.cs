/*
 * Style picker that waits until it is loaded, then unpacks the bundled style archive for the
 * container type it was given. It keeps only templates of exactly that type, resizes them into
 * preview tiles and lists them in UsedDataMenu. After DialogResult is true, the caller reads the
 * chosen template from UsedDataMenu.SelectedItem. OK will not close the dialog while nothing is
 * selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Linq;

namespace ValriLia
{
    /// <summary>
    /// 样式使用窗口
    /// </summary>
    public partial class StyleDialog : FloatableWindow
    {
        /// <summary>
        /// Chooses both the archive to load and which templates are kept; the match is by exact
        /// type, so subclasses are left out.
        /// </summary>
        public Type cbtype;
        /// <summary>
        /// 样式管理对象
        /// </summary>
        /// <param name="_cbtype">对象类型</param>
        public StyleDialog(Type _cbtype)
        {
            InitializeComponent();
            this.cbtype = _cbtype;

            this.Loaded += new RoutedEventHandler(StyleDialog_Loaded);
            this.Unloaded += new RoutedEventHandler(StyleDialog_Unloaded);
        }

        void StyleDialog_Unloaded(object sender, RoutedEventArgs e)
        {

        }

       
        void StyleDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself, so the archive is unpacked only on the first Loaded
            // event.
            this.Loaded-=new RoutedEventHandler(StyleDialog_Loaded);
            ImageBrushValue ibrushv = null;

            // All image templates share one preview brush sized 500 by 491, so every tile shows
            // the same picture.
            if (cbtype == typeof(ImageContainer))
            {
                ibrushv = new ImageBrushValue("homeimage",false);
                ibrushv.Width = 500;
                ibrushv.Height = 491;
            }
          

            string filepath = "";

            if (cbtype == typeof(TextContainer))
            {
                filepath = @"/ValriLia;component/assets/textstyle.tbi";

            }
            else if (cbtype == typeof(ImageContainer))
            {
                filepath = @"/ValriLia;component/assets/imgstyle.tbi";

            }
            else if (cbtype == typeof(SpecialCharContainer))
            {
                filepath = @"/ValriLia;component/assets/charstyle.tbi";

            }
          
            StreamResourceInfo sri = Application.GetResourceStream(new Uri(filepath, UriKind.Relative));
            using (var zipstream = sri.Stream)
            {
                var document = ZipOp.UnZip(sri.Stream, new Paper()) as Paper;
                document.MakeBrush();

                // The busy indicator is cleared once the archive has been unpacked and its brushes
                // built.
                this.loader.IsBusy = false;

                // Templates come from the child document of the first container, which is cast to
                // FolderContainer.
                var allvalues = (document.Containers[0] as FolderContainer).Child.Containers;

                var templates = allvalues.Where(c => c.GetType() == (this.cbtype)).ToList();
               
                foreach (var template in templates)
                {
                    //模板默认大小
                    var newsize = Helps.FitTosize(new Size(template.Width, template.Height), new Size(115, 115));
                    // The size comes from Helps.FitTosize, which fits the template's width and
                    // height against a 115 by 115 box.
                    template.Width = newsize.Width;
                    template.Height = newsize.Height;


                    // Text templates replace that fitted size with a fixed 115 square and a
                    // one-character sample text.
                    if (cbtype == typeof(TextContainer))
                    {
                        template.Width = 115;
                        template.Height = 115;

                        //重置文本
                        (template as TextContainer).Text = "字";
                    }
                    else if (cbtype == typeof(ImageContainer))
                    {
                       ( template as ImageContainer).ForeFill = ibrushv;
                       ( template as ImageContainer).MakeBrush();
                    }

                }
       

                // The adjusted template objects themselves become the list items, so the selected
                // item is one of them.
                this.UsedDataMenu.ItemsSource = templates;
                sri = null;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
           
            // With no selection the dialog stays open and shows a message instead.
            if (this.UsedDataMenu.SelectedItem != null)
            {
                DialogResult = true;
            }
            else {

                MessageBox.Show("没选择任何样式");
            }
        }

   

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
