/*
 * Paints freehand strokes onto inkPresenter using the NormalBrush found in DataContext, then
 * flattens them into a bitmap. A left-button press captures the mouse and starts a stroke sized
 * and coloured from the brush. Each move while captured appends stylus points, and release ends
 * the stroke. When the mouse leaves the control, Catch renders inkPresenter to a WriteableBitmap,
 * assigns it to im.Source and clears the strokes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Quarafen.ImageEditor
{
    public partial class EffectPaintingControl : UserControl
    {
       
        /// <summary>
        /// 当前笔画
        /// </summary>
        Stroke _newStroke;
        /// <summary>
        /// True from button press to release; MouseMove appends points only while it is set.
        /// </summary>
        bool _isCapture;

        public EffectPaintingControl()
        {
            this.InitializeComponent();
            this.MouseLeave += new MouseEventHandler(EffectPaintingControl_MouseLeave);
        }

        void EffectPaintingControl_MouseLeave(object sender, MouseEventArgs e)
        {
            Catch();
        }

        private void inkPresenter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.inkPresenter.CaptureMouse();
            this._isCapture = true;
            this._newStroke = new Stroke();

            NormalBrush pb = this.DataContext as NormalBrush;
            _newStroke = new Stroke();
            // Width and height both take Diameter, so the tip is round and sized by the brush.
            _newStroke.DrawingAttributes.Width = ( pb as NormalBrush).Diameter;
            _newStroke.DrawingAttributes.Height = ( pb as NormalBrush).Diameter;

            Color color = ( pb as NormalBrush).BrushColor;
            double opacity = ( pb as NormalBrush).Opacity;
            
            // Opacity is cast straight to the alpha byte, so a value of 200 gives alpha 200 and
            // the outline alpha 195.
            _newStroke.DrawingAttributes.Color = Color.FromArgb((Byte)opacity,color.R, color.G, color.B);
            _newStroke.DrawingAttributes.OutlineColor = Color.FromArgb((Byte)(opacity - 5), color.R, color.G, color.B);
         
            _newStroke.StylusPoints.Add(e.StylusDevice.GetStylusPoints(this.inkPresenter));
            this.inkPresenter.Strokes.Add(_newStroke);
            ( pb as NormalBrush).IsPainted = true;
        }

        private void inkPresenter_MouseMove(object sender, MouseEventArgs e)
        {
            if (this._isCapture)
            {
                if (this._newStroke != null)
                {
                    _newStroke.StylusPoints.Add(e.StylusDevice.GetStylusPoints(this.inkPresenter));
                }
            }
        }

        private void inkPresenter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.inkPresenter.ReleaseMouseCapture();
            this._newStroke = null;
            _isCapture = false;
        }
        /// <summary>
        /// 解决原做笔刷效果功能，替换笔刷功能后，造成的缺陷
        /// </summary>
        private void Catch()
        {
            WriteableBitmap writeableBitmap = new WriteableBitmap(this.inkPresenter, null);
            writeableBitmap.Invalidate();
            this.im.Source = null;
            this.im.Source = writeableBitmap;
            // Clearing after the snapshot leaves the painted result only in the bitmap given to
            // im.
            this.inkPresenter.Strokes.Clear();
        }
        private void inkPresenter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            re.Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);
        }
    }
}
