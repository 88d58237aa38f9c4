/*
 * Backs a resizable editing dialog. It holds the edited ContainerBase and keeps a percentage zoom
 * (ScaleValue) clamped between 1 and a maximum derived from the content size. It also exposes the
 * content size scaled by that zoom. Zoom changes also update the static DialogScale, which holds
 * the same zoom as a fraction and is reset to 1 by each constructor. The first change of
 * WindowHeight lowers the zoom to fit the window when the content is too large, so WindowWidth
 * should be set before it. Commands step the zoom by a factor of 1.1 and set DialogResult on the
 * edited object.
 */
using GeneralInterFace;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ValriLia
{
    public class DialogViewModel : BaseViewModel
    {
        /// <summary>
        /// Object being edited; the zoom commands notify it of ScaleValue changes, and the OK and
        /// cancel commands set its DialogResult.
        /// </summary>
        ContainerBase editingProperty;
        public ContainerBase EditingProperty
        {
            get { return editingProperty; }
            set
            {
                if (editingProperty == value) return;
                editingProperty = value;
                this.RaisePropertyChanged("EditingProperty");
            }
        }
        /// <summary>
        /// Static, so one value is shared by every instance; it holds ScaleValue divided by 100 (a
        /// zoom of 150 gives 1.5).
        /// </summary>
        public static double DialogScale = 1;
        /// <summary>
        /// Unscaled content size passed to the constructor; ScaledWidth and ScaledHeight multiply
        /// these by the zoom.
        /// </summary>
        double width { get; set; }
        double height { get; set; }
        /// <summary>
        /// Zoom in percent; 100 shows the content at its own size.
        /// </summary>
        double scaleValue = 100;
        double windowWidth = 100;
        public double CanvasLeft {
            get { return canvasLeft; }
            set
            {
                if (canvasLeft == value) return;
                canvasLeft = value;
                RaisePropertyChanged("CanvasLeft");
            }
        }
        public double CanvasTop
        {
            get { return canvasTop; }
            set
            {
                if (canvasTop == value) return;
                canvasTop = value;
                RaisePropertyChanged("CanvasTop");
            }
        }
        double canvasLeft;
        double canvasTop;
        /// <summary>
        /// Set after the first WindowHeight change, so the fit-to-window zoom runs only once.
        /// </summary>
        bool isinit;

        double windowHeight = 100;
        public DialogViewModel(ContainerBase cb, double _width, double _height)
        {
            DialogScale = 1;
            this.editingProperty = cb;
            this.width = _width;
            this.height = _height;
            // Caps the zoom so the longer side scales to at most 10000: for 500 by 200 this gives
            // 10000 / 500 * 100 = 2000 percent, and 500 * 2000 / 100 = 10000.
            MaxScale = 10000 / Math.Max(_width, _height) * 100;
        }
        /// <summary>
        /// Recomputed on each read; since the scaled sizes have no setters, ScaleValue raises their
        /// change notifications.
        /// </summary>
        public double ScaledHeight { get { return this.height * scaleValue / 100; } }
        public double ScaledWidth { get { return this.width * scaleValue / 100; } }
        public double MaxScale { get; set; }
        public double ScaleValue
        {
            get { return this.scaleValue; }
            set
            {
                if (this.scaleValue == value) return;
                try
                {
                    // Values from 1 to MaxScale are taken as given. Larger ones are clamped to
                    // MaxScale, and smaller ones to 1, where DialogScale gets .011 rather than
                    // value / 100.
                    if (value <= MaxScale && value >= 1)
                    {
                        this.scaleValue = value;
                        DialogScale = value / 100;
                    }
                    else if (value > MaxScale)
                    {
                        this.scaleValue = MaxScale;
                        DialogScale = this.scaleValue / 100;
                    }
                    else
                    {
                        this.scaleValue = 1;
                        DialogScale = .011;
                    }
                }
                catch
                {
                    // On any exception the zoom falls back to 100 percent.
                    this.scaleValue = 100;
                    DialogScale = 1;
                }
                finally
                {
                    // Runs on every accepted change, clamped or not, so bindings to the scaled
                    // sizes refresh together with the zoom.
                    RaisePropertyChanged("ScaleValue");
                    RaisePropertyChanged("ScaledHeight");
                    RaisePropertyChanged("ScaledWidth");
                }
            }
        }
        public double WindowWidth
        {
            get
            {
                return windowWidth;
            }
            set
            {
                if (this.windowWidth != value)
                {
                    this.windowWidth = value;
                    this.RaisePropertyChanged("WindowWidth");
                }
            }
        }
        public double WindowHeight
        {
            get
            {
                return windowHeight;
            }
            set
            {
                if (this.windowHeight != value)
                {
                    this.windowHeight = value;
                    this.RaisePropertyChanged("WindowHeight");
                    // Only the first height change fits the content. The fit runs when the window,
                    // less a 60 unit margin on each axis, is smaller than the content.
                    if (!this.isinit)
                    {
                        if ((WindowHeight - 60 < this.height) || (WindowWidth - 60 < this.width))
                        {
                            Size newOrign = Helps.FitTosize(new Size(width, height), new Size(WindowWidth - 60, WindowHeight - 60));
                            // Zoom becomes the fitted width as a percentage of the content width:
                            // with content 800 wide and a fit width of 540, ScaleValue = 540 / 800
                            // * 100 = 67.5.
                            ScaleValue = newOrign.Width / width * 100;
                        }
                    }
                    // Set even when no fit was needed, so later resizes never change the zoom.
                    isinit = true;
                }
            }
        }
        ICommand biggerScale;
        public ICommand BiggerScale
        {
            get
            {
                // Created once on first read and cached for later bindings.
                if (this.biggerScale == null)
                {
                    this.biggerScale = new ExcuteCommand(this.scalebiggr);
                }
                return this.biggerScale;
            }
        }
        private void scalebiggr()
        {
            // Multiplies the zoom by 1.1 (100 becomes 110) through the clamping setter, then
            // notifies the edited object. Any exception from that notification, including one from
            // a null EditingProperty, is swallowed.
            this.ScaleValue = this.ScaleValue * 1.1;
            try { EditingProperty.RaisePropertyChanged("ScaleValue"); }
            catch { }
        }

        ICommand smallerScale;
        public ICommand SmallerScale
        {
            get
            {
                if (this.smallerScale == null)
                {
                    this.smallerScale = new ExcuteCommand(this.scalesmallr);
                }
                return this.smallerScale;
            }
        }
        private void scalesmallr()
        {
            // Inverse step: 110 becomes 100, and the setter stops at 1.
            this.ScaleValue = this.ScaleValue / 1.1;
            try { EditingProperty.RaisePropertyChanged("ScaleValue"); }
            catch { }
        }
        ICommand okCommand;
        public ICommand OKCommand
        {
            get
            {
                if (this.okCommand == null)
                {
                    this.okCommand = new ExcuteCommand(this.ok);
                }
                return this.okCommand;
            }
        }
        private void ok()
        {
            // Accepts the dialog by setting the edited object's DialogResult to true; cancle sets
            // it to false.
            EditingProperty.DialogResult = true;
        }

        ICommand cancleCommand;
        public ICommand CancleCommand
        {
            get
            {
                if (this.cancleCommand == null)
                {
                    this.cancleCommand = new ExcuteCommand(this.cancle);
                }
                return this.cancleCommand;
            }
        }
        private void cancle()
        {
            EditingProperty.DialogResult = false;
        }
    }
}
