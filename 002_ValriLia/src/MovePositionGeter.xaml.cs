/*
 * Lets the user pick a target position for a move or start/end layer animation by clicking over
 * the main page, and stores it as an "x,y" pair of text expressions. The constructor fills the two
 * text boxes from the animation's current position, sets the shared IsColorpicker flag and shows a
 * transparent mask panel whose clicks become paper-relative fractions. OK checks both expressions
 * and writes them back to the animation. Closing removes the mask and clears the flag, so the main
 * page returns to normal only once this window closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ValriLia.Web;
using ValriLia.Model.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Browser;
using ImageTools.IO.Png;
using ValriLia.Model;
namespace ValriLia
{
    /// <summary>
    /// 坐标获取对话框
    /// </summary>
    public partial class MovePositionGeter : ToolTipWindow
    {
        /// <summary>
        /// 打开颜色拾取工具时禁用其他部分
        /// </summary>
        public static bool IsColorpicker = false;

        /// <summary>
        /// Snapshot of the root visual; only its pixel width and height are read, to work out where
        /// the paper sits on screen.
        /// </summary>
        private WriteableBitmap image = null;

        /// <summary>
        /// 坐标获取结果 true 表示获取成功
        /// </summary>
        public bool dialogresult;

        private Panel hitmask;

        /// <summary>
        /// 纸张区域坐标
        /// </summary>
        private System.Windows.Rect paperRect;

        /// <summary>
        /// The animation being edited; positions are read or written only for
        /// LayerStartAndEndAnimation and MoveAnimation.
        /// </summary>
        private AnimationBase amb;

        /// <summary>
        /// Chooses StartPosition over EndPosition for a LayerStartAndEndAnimation; a MoveAnimation
        /// ignores it.
        /// </summary>
        private bool isstarpotion = false;
        public MovePositionGeter(AnimationBase _amb,bool _isstarpotion = false)
        {
            InitializeComponent();

            amb = _amb;
            this.dd.DataContext = amb;
            this.ddd.DataContext = amb;

            // 图像尺寸，是主页面的背景图大小
            ContentControl ccMain = Application.Current.RootVisual as ContentControl;
            UserControl ucCurrentControl = ccMain.Content as UserControl;

            image = new WriteableBitmap(ccMain as UIElement, null);

            double pw = MainPage.viewModel.SelectedPaper.ScaledWidth;
            double ph = MainPage.viewModel.SelectedPaper.ScaledHeight;
            // The paper is centred in the space left after 250 px at the side, with at least a 30
            // px margin; e.g. 1280 px wide and pw 600 gives max(215, 30) = 215. Vertically, 95 px
            // at the top and 100 px at the bottom are reserved.
            double lm = Math.Max((image.PixelWidth - 250 - pw) / 2 ,30);
            double tm = 95 + Math.Max((image.PixelHeight - 100 - 95 - ph) / 2, 30);
            paperRect = new Rect(lm, tm, pw, ph);

            // Set before the mask appears and cleared only in the Closed handler.
            IsColorpicker = true;

            // 透明遮罩
            hitmask = (ucCurrentControl.FindName("dialogGrid") as Panel);

            // The mask is made visible at zero opacity so it catches clicks without hiding the
            // page.
            hitmask.Opacity = 0;
            hitmask.Visibility = Visibility.Visible;
            hitmask.Opacity = 0;

            isstarpotion = _isstarpotion;
            if (_amb is LayerStartAndEndAnimation)
            {
                string startof = _isstarpotion ? (_amb as LayerStartAndEndAnimation).StartPosition : (_amb as LayerStartAndEndAnimation).EndPosition;
                string[] ps = startof.Split(',');
                // A stored value without a comma gives the placeholders "x" and "y", which OK
                // accepts because they evaluate as zero; only the first two comma parts are used.
                if (ps.Length > 1)
                {
                    px.Text = ps[0];
                    py.Text = ps[1];
                }
                else
                {
                    px.Text = "x";
                    py.Text = "y";
                }
            }
            else if (_amb is MoveAnimation)
            {
                string startof = (_amb as MoveAnimation).EndPosition;
                string[] ps = startof.Split(',');
                if (ps.Length > 1)
                {
                    px.Text = ps[0];
                    py.Text = ps[1];
                }
                else
                {
                    px.Text = "x";
                    py.Text = "y";
                }
            }
            // Unsubscribed in the Closed handler so the shared mask does not keep calling into a
            // closed dialog.
            hitmask.MouseLeftButtonDown += new MouseButtonEventHandler(mainpage_MouseLeftButtonDown);
            this.Closed += new EventHandler(ColorGeter_Closed);
        }

        

        void ColorGeter_Closed(object sender, EventArgs e)
        {
            this.Closed -= new EventHandler(ColorGeter_Closed);
            hitmask.MouseLeftButtonDown -= new MouseButtonEventHandler(mainpage_MouseLeftButtonDown);
            UIElement parent = Application.Current.RootVisual;

            // Collapsed and set back to full opacity, so later users of the panel see it normally.
            hitmask.Visibility = Visibility.Collapsed;
            hitmask.Opacity = 1;


            IsColorpicker = false;
        }
        /// <summary>
        /// 获取像素点击坐标
        /// </summary>
        private void mainpage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
            // Position relative to the whole application, the same frame the margins are measured
            // in.
            Point pt = e.GetPosition(null);
                double pw = MainPage.viewModel.SelectedPaper.ScaledWidth;
                double ph = MainPage.viewModel.SelectedPaper.ScaledHeight;

                // Unlike the constructor, this adds the paper's canvas offset, so a moved paper
                // still gives paper-relative values.
                double lm = Math.Max((image.PixelWidth - 250 - pw) / 2, 30) + MainPage.viewModel.SelectedPaper.CanvasLeft;
                double tm = 95 + Math.Max((image.PixelHeight - 100 - 95 - ph) / 2, 30) + MainPage.viewModel.SelectedPaper.CanvasTop;
                paperRect = new Rect(lm, tm, pw, ph);
                
                    


                // Stored as a fraction of paper width rounded to four places; with lm 215, pw 600
                // and a click at X 515, the text becomes "0.5*W".
                string xx = Math.Round((pt.X - lm) / pw, 4)+"*W";
                string yy = Math.Round((pt.Y - tm) / ph,4) + "*H";

                px.Text = xx;
                py.Text = yy;

        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.dialogresult = false;
            this.Close();
        }

        /// <summary>
        /// Validates both boxes before writing anything, so an error in y leaves the animation
        /// unchanged.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            string startpx = px.Text.Trim();
            // Substitutes 0 for x/y and 1 for W/H only to test that the text parses; the
            // unsubstituted text is what gets stored. E.g. "0.5*W+x" is checked as "0.5*1+0".
            string startpxfml = startpx.Replace("x", "0").Replace("X", "0").Replace("Y", "0").Replace("y", "0").Replace("W", "1").Replace("w", "1").Replace("H", "1").Replace("h", "1");
            try
            {
                mymathhelper.FormulaDeal fd = new mymathhelper.FormulaDeal();
                double dl = fd.ExpressionToDouble(startpxfml);
            }
            catch
            {
                // A parse failure returns focus to the bad box and keeps the dialog open.
                MessageBox.Show("坐标x错误!");
                this.px.Focus();
                return;
            }
            string startpy = py.Text.Trim();
            string startpyfml = startpy.Replace("x", "0").Replace("X", "0").Replace("Y", "0").Replace("y", "0").Replace("W", "1").Replace("w", "1").Replace("H", "1").Replace("h", "1");
            try
            {
                mymathhelper.FormulaDeal fd = new mymathhelper.FormulaDeal();
                double dl = fd.ExpressionToDouble(startpyfml);
               
            }
            catch
            {
                MessageBox.Show("坐标y错误!");
                this.py.Focus();
                return;
            }

            if (amb is LayerStartAndEndAnimation)
            {
                if (isstarpotion)
                {
                    (amb as LayerStartAndEndAnimation).StartPosition = startpx + "," + startpy;
                }
                else
                {
                    (amb as LayerStartAndEndAnimation).EndPosition = startpx + "," + startpy;
                }
            }
            else if (amb is MoveAnimation)
            {
                (amb as MoveAnimation).EndPosition = startpx + "," + startpy;
            }
            // Set true only after a successful write; CloseButton sets it false.
            dialogresult = true;
            this.Close();
        }

        /// <summary>
        /// Copies a preset chosen in either combo box into the two boxes.
        /// </summary>
        private void dd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox tb = sender as ComboBox ;
            // A cleared selection raises this with -1, which is ignored.
            if (tb.SelectedIndex == -1)
            {
                return;
            }

            string endof = (tb.SelectedValue).ToString();
            string[] ps = endof.Split(',');
            if (ps.Length > 1)
            {
                px.Text = ps[0];
                py.Text = ps[1];
            }
            else
            {
                px.Text = "x";
                py.Text = "y";
            }


        }
    }

}
