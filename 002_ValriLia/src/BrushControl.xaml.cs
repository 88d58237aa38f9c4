/*
 * Brush editing panel bound to a CustomerBrush DataContext. It takes colours from a sample list,
 * from clicked swatch rectangles and from a hex code pasted off the clipboard. The hex text box
 * pushes its binding on every edit. Dispose unhooks the selection handlers and rebinds the tab
 * control to a new CustomerBrush, stepping its TypeBrush down on a timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
namespace ValriLia
{
    public partial class BrushControl : UserControl
    {
        public BrushControl()
        {
            InitializeComponent();

        }
        void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // UndoManager.isMerge is static, so changing tabs clears the merge flag for the whole
            // app.
            UndoManager.isMerge = false;
        }
        private void samplecolors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (samplecolors.SelectedIndex == -1)
            {
                return;
            }
            // Items in samplecolors must be Color values for this cast to succeed.
            this.colorPicker.SelectedColor = (Color)samplecolors.SelectedItem;
            // Clearing the selection means clicking the same sample again still raises a change.
            this.samplecolors.SelectedIndex = -1;
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CustomerBrush brush2 = this.DataContext as CustomerBrush;
            if (brush2 != null)
            {
                // Does nothing when the DataContext is not a CustomerBrush.
                brush2.AddUsedColor();
            }
        }
        private bool _isDisposed = false;
        private void imagecontrol_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as Control).IsEnabled = true;
            (sender as Control).Loaded-=new RoutedEventHandler(imagecontrol_Loaded);
        }

        /// <summary>
        /// Handlers are removed only when disposing is true, but the _isDisposed flag is set either
        /// way, so a second call does nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    tabControl1.SelectionChanged -= new SelectionChangedEventHandler(tabControl1_SelectionChanged);
                    samplecolors.SelectionChanged -= new SelectionChangedEventHandler(samplecolors_SelectionChanged);
                    CustomerBrush BrushCC = new CustomerBrush(false, Visibility.Collapsed, false);

                    BrushCC.MakeBrush();
                    tabControl1.DataContext = BrushCC;
                    tabControl1.SelectedIndex = 0;

                    // Ticks set TypeBrush to 3, then 2, then 1. On the tick where id is 1, the
                    // timer is stopped before that last value is applied, leaving the brush at 1
                    // after about 300 ms.
                    int id = 3;

                    System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                    timer.Interval = TimeSpan.FromMilliseconds(100);
                    EventHandler windowcloseevent2 = null;
                    windowcloseevent2 = delegate(object ticksender, EventArgs tickargs)
                    {
                        if (id == 1)
                        {
                            timer.Tick -= windowcloseevent2;
                            timer.Stop();
                        }
                        BrushCC.TypeBrush = (TypeBrush)id;
                        
                        id--;
                    };
                    timer.Tick += windowcloseevent2;
                    timer.Start();                
                }
               
            }
            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
        private void Mediacontrol_Loaded(object sender, RoutedEventArgs e)
        {

        }
        private void Colors_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from reading the clipboard is swallowed, and hexc keeps its text.
            try{
            string text = Clipboard.GetText();
            text = text.ToUpper().Replace("#","");
            // IsMatch is unanchored, so the whole text is copied whenever it contains six hex
            // digits in a row anywhere. Writing hexc.Text also fires HexChanged, which pushes the
            // value to the binding.
            if (System.Text.RegularExpressions.Regex.IsMatch(text, @"[0-9A-Fa-f]{6}")){
                hexc.Text = text;
            }

            }
            catch (Exception) { }
        }

        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rectangle = sender as Rectangle;
            // The rectangle's Fill must be a SolidColorBrush and the DataContext a CustomerBrush;
            // neither is checked for null.
            SolidColorBrush newcolort = rectangle.Fill as SolidColorBrush;
            CustomerBrush currentBrush = this.DataContext as CustomerBrush;
            currentBrush.SolidColor = newcolort.Color;
        }

        private void HexChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            BindingExpression be = tb.GetBindingExpression(TextBox.TextProperty);
            if (be != null)
            {
                // Pushes each edit to the source immediately rather than waiting for the box to
                // lose focus.
                be.UpdateSource();
            }           
        }
    }
}
