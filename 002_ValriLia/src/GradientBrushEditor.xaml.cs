/*
 * Lets the user edit gradient stops by dragging a marker control (drager) along dragCanvas, and
 * checks a hex colour text box. Pressing the marker captures the mouse and sets draging. While
 * draging is set, mouse moves turn the X position into the held stop's Offset. Dragging far enough
 * below the canvas deletes the stop. The direction button forwards to stops.ChangeDirect. The text
 * box puts back its last key-press text whenever the new text fails to parse.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using Quarafen.CommonControls;
//颜色编辑组件
namespace ValriLia
{
    public partial class GradientBrushEditor : UserControl
    {
        /// <summary>
        /// Holds the GradientStops list that the drag code edits and removes from, and the
        /// ChangeDirect target of the direction button.
        /// </summary>
        GradientStopValues stops;
        /// <summary>
        /// True only between a press on drager and its release or a stop removal;
        /// ClickArea_MouseMove ignores moves while it is false.
        /// </summary>
        bool draging = false;
        public GradientBrushEditor()
        {
            InitializeComponent();
         
        }

        private void GradientBrushEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        private void SliderButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
            
        }

        public void setstops() {
        }
        private void ClickArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           
        }
   
        private void drager_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((FrameworkElement)sender).CaptureMouse();
            draging = true; 
        }

        private void drager_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A button-up without a preceding press on drager is ignored, so capture is released
            // only when this control took it.
            if (draging == false)
                return;
            ((FrameworkElement)sender).ReleaseMouseCapture();
            draging = false;
            
        }

        private void ClickArea_MouseMove(object sender, MouseEventArgs e)
        {
            if (draging == false)
                return;

           

            Point p = e.GetPosition(dragCanvas);
            MyStop st=(MyStop)drager.Content;
            // Offset is X as a fraction of the canvas width, e.g. X = 150 on a 300-wide canvas
            // gives 0.5.
            double offset = p.X/ dragCanvas.Width;

            // A drag more than 30 below the canvas top deletes the held stop, but only while more
            // than two remain, so at least two stops always stay. Dragging then ends, and drager
            // is pointed at the first stop so it never holds a deleted one.
            if (p.Y > 30 && stops.GradientStops.Count>2)
            {
               

                stops.GradientStops.Remove(st);
               
                drager.ReleaseMouseCapture();
                draging = false;
                drager.Content = stops.GradientStops[0];
              
                return;
            }

            // Positions left of the canvas or past its right edge leave the offset as it was,
            // which keeps Offset within 0 to 1.
            if (offset > 1 || offset<0 ) {
               
                return;
            }
            st.Offset = offset;
            
           
               
        }

        private void DirctButton_Click(object sender, RoutedEventArgs e)
        {

           
                stops.ChangeDirect();
            
        }


        /// <summary>
        /// The text as it was at the last key press, put back when the edited text fails to parse.
        /// </summary>
        string dd ;
        private void cc_KeyDown(object sender, KeyEventArgs e)
        {
         // KeyDown comes before the text changes, so dd keeps the text from before this keystroke.
         dd=   cc.Text;
        }

        private void cc_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
              // The parse result is discarded; the call only tests the text, and any exception
              // counts as invalid.
              ColorSpace.colorHx16toRGB (cc.Text);

            }
            catch
            {
                cc.Text = dd;

            
            }


        }

     
    

      
    }
}
