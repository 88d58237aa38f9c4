/*
 * Lets the user choose output pixel dimensions for saving an image while keeping its aspect ratio.
 * It offers four preset sizes and two linked numeric inputs. The GIF-only options are hidden for
 * other formats. Changing one input recomputes the other through the ratio stored in bl. Each
 * handler detaches its partner's handler while it writes, so the two do not trigger each other
 * without end.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace ValriLia
{
    public partial class SaveMediaDialog : FloatableWindow
    {
       
        /// <summary>
        /// Width divided by height of the source image, fixed at construction.
        /// </summary>
        private double bl;
        public SaveMediaDialog(Size imgsize,string format)
        {
            InitializeComponent();

            if (format!=".gif")
            {
                fps.Visibility = Visibility.Collapsed;
                colormode.Visibility = Visibility.Collapsed;
                used.Visibility = Visibility.Collapsed;
            }

          bl=  imgsize.Width / imgsize.Height;
          List<MoldType> _sizeList = new List<MoldType>();
          MoldType tj = new MoldType();
          tj.Title = "推荐";
          Size sc;
            // The recommended preset keeps the original size unless either side exceeds 1024, in
            // which case Helps.FitTosize scales it into a 1024×1024 box.
            if (imgsize.Width>1024||imgsize.Height>1024)
            {
               sc= Helps.FitTosize(imgsize, new Size(1024, 1024));
               tj.Width = sc.Width;
               tj.Height = sc.Height;
            }
            else
            {
                tj.Width = imgsize.Width;
                tj.Height = imgsize.Height;
            }
           
          _sizeList.Add(tj);

          MoldType gz = new MoldType();
          gz.Title = "公众号";
          // Fixed 640 width with proportional height: a 1280×720 image gives a scale of 0.5 and a
          // height of 360.
          var scale = (double)640 / imgsize.Width; ;
          int he = (int)(imgsize.Height * scale);
          gz.Width = 640; ;
          gz.Height = he;
          _sizeList.Add(gz);
         
         
          MoldType bq = new MoldType();
          bq.Title = "表情";

          Size scc= Helps.FitTosize(imgsize, new Size(240, 240));
          bq.Width = (int)scc.Width;
          bq.Height = (int)scc.Height;
          _sizeList.Add(bq);

          MoldType tx = new MoldType();
          tx.Title = "头像";

          Size sccf = Helps.FitTosize(imgsize, new Size(200, 200));
          tx.Width = (int)sccf.Width;
          tx.Height = (int)sccf.Height;
          _sizeList.Add(tx);

          sizelist.ItemsSource = _sizeList;

          // Initial values are set before the handlers are attached, so the starting size is not
          // recomputed through the ratio.
          PXWidth.Value = tj.Width;
          PXHeight.Value = tj.Height;
          PXWidth.ValueChanged += new RoutedPropertyChangedEventHandler<double>(PXWidth_ValueChanged);
          PXHeight.ValueChanged += new RoutedPropertyChangedEventHandler<double>(PXHeight_ValueChanged);
        }

        void PXWidth_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int newheight=(int)(e.NewValue/bl);
            // Over the limit, the height is set to 1920 with its handler still attached.
            // PXHeight_ValueChanged then sets the width to 1920×bl, and detaches this handler
            // while doing so.
            if (newheight > 1920)
            {
                // This write goes through PXHeight_ValueChanged, which sets the width from the
                // capped height.
                PXHeight.Value = 1920;    
            }
            else
            {
                // Detaching stops PXHeight_ValueChanged from firing in response and writing back
                // to the width. Example: with bl ≈ 1.778, a width of 640 gives a height of 360.
                PXHeight.ValueChanged -= PXHeight_ValueChanged;
                PXHeight.Value = newheight;
                PXHeight.ValueChanged += new RoutedPropertyChangedEventHandler<double>(PXHeight_ValueChanged);

            }
           
        }
        void PXHeight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int newWidth=(int)(e.NewValue*bl);
            // Mirrors the width handler. Over the limit, the width is set to 1920 and the width
            // handler then recalculates the height.
            if (newWidth > 1920)
            {
                PXWidth.Value = 1920;
            }
            else
            { 
                PXWidth.ValueChanged -= PXWidth_ValueChanged;
                PXWidth.Value = newWidth;
                PXWidth.ValueChanged += new RoutedPropertyChangedEventHandler<double>(PXWidth_ValueChanged);

            } 
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void sizelist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(sizelist.SelectedIndex == -1)
                return;
            MoldType mt = sizelist.SelectedItem as MoldType;
            PXWidth.Value = mt.Width;  //这样改变会自动进行比例换算
            // Clearing the selection lets the same preset be picked again. The nested
            // SelectionChanged call returns at the -1 check.
            sizelist.SelectedIndex = -1;
        }
    }
}
