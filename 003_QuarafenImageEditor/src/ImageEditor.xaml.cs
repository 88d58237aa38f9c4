/*
 * Hosts an image editing surface in which a page element (pageRoot) sits inside a viewport
 * (BgForclick) and can be panned in two ways: by dragging frontclick while Space is held, or by
 * dragging a small rectangle in a floating navigator window that shows a scaled snapshot of the
 * page. Navigator scale, rectangle position and page offset are kept in step, with page offset
 * equal to minus the rectangle offset divided by daohanscale. Size-change handlers recompute that
 * scale, and they close the navigator when the page fits the viewport within 2 pixels. Results
 * come from the static PropertyBase.editingImage or are rendered from currenteditor. The later
 * types are menu and effect models: a list property tracks one selected effect and resets it when
 * that effect is cancelled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Linq;
using LoginInterFace;
using ImageTools.IO;
using ImageTools.IO.Png;
using Quarafen.ImageEditor.Config;
using GeneralInterFace;
namespace Quarafen.ImageEditor
{
    public partial class ImageEditor : UserControl 
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, which is why
        /// BgForclick_SizeChanged branches on it.
        /// </summary>
        EditorViewModel viewModel = null;
        /// <summary>
        /// Rectangle inside the navigator that marks the visible part of the page; updatescaleAll
        /// sets its size to the viewport size times daohanscale.
        /// </summary>
        private Rectangle showArea = new Rectangle() { Name = "showArea", Fill = new SolidColorBrush(Colors.White), Opacity = 0.5, StrokeThickness = 1, Stroke = new SolidColorBrush(Colors.Blue) };
        /// <summary>
        /// Holds showArea and the snapshot brush; catchscaleImage sizes it to the snapshot's
        /// pixels, so valitadata clamps the rectangle against the snapshot's bounds.
        /// </summary>
        private Canvas daohanContainer = new Canvas();
        FloatableWindow daohanborder;
        /// <summary>
        /// True only between a left-button press and release on showArea.
        /// </summary>
        private bool isshouareachanging = false;
        /// <summary>
        /// Last pointer position in root coordinates, shared by the navigator drag and the page
        /// drag; each move takes its delta from it and then overwrites it.
        /// </summary>
        private Point currentshowpointer;
        /// <summary>
        /// Navigator-to-page ratio, recomputed in updatescaleAll as 140 divided by the page's
        /// larger side, so a 1400x700 page gives 0.1.
        /// </summary>
        private double daohanscale = 0.1;
 
        /// <summary>
        /// Static, so a page drag started in one editor instance is visible to every instance.
        /// </summary>
        static bool movingPageStart = false;
        /// <summary>
        /// Lowest allowed Canvas.Top of pageRoot during a page drag (viewport height minus page
        /// height), computed when the drag starts.
        /// </summary>
        private double  minpageheight;
        private double minpagewidth;
        static bool movingPage = false;
        public static LoginInterFace.ILogin Login = null;
        public StackPanel st
        {
            get { return rooter; }
        }
        public Border loginstatus
        {
            get { return loginContainer; }
        }
        public static bool isNotPlus = false;
        public static string orderno = "";
        /// <summary>
        /// True while Ctrl is held down; see UserControl_KeyDown and UserControl_KeyUp.
        /// </summary>
        public static bool isGettingClonePoint = false;
        
        /// <summary>
        /// Skips InitializeComponent, the view model and InitPaper, so viewModel and daohanborder
        /// remain null.
        /// </summary>
        public ImageEditor()
        {
          
        }
        /// <summary>
        /// Resets the static flags shared by all instances, stores the cache path in static config,
        /// builds the view model from a bitmap, and then builds the navigator.
        /// </summary>
        public ImageEditor(BitmapSource image, string catchimagepath, int actionindex)
        {
            InitializeComponent();
         
            PropertyBase.AppUnloading = false;
            PropertyBase.mustPay = false;
            orderno = "";
            ImageEditorConfig.Cache_Img=catchimagepath;
            
            viewModel = new EditorViewModel(image, actionindex);
            this.DataContext = viewModel;
      
            InitPaper();
            
        }
        /// <summary>
        /// Same sequence as the bitmap constructor, but the view model loads its image from a path.
        /// </summary>
        public ImageEditor(string sourceimagePath, string catchimagepath, int actionindex)
        {
            InitializeComponent();
         
            PropertyBase.AppUnloading = false;
            PropertyBase.mustPay = false;
            orderno = "";
 
            ImageEditorConfig.Cache_Img=catchimagepath;
            viewModel = new EditorViewModel(sourceimagePath, actionindex);
            this.DataContext = viewModel;

            InitPaper();
        }

        /// <summary>
        /// Capturing the mouse keeps move events coming even after the pointer leaves the small
        /// rectangle during a fast drag.
        /// </summary>
        void showArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isshouareachanging = true;
            showArea.MouseMove += new MouseEventHandler(showArea_MouseMove);
            showArea.CaptureMouse();
            currentshowpointer = e.GetPosition(null);
        }

        /// <summary>
        /// Removing a newly built delegate works because delegate equality compares target and
        /// method, so this detaches the handler added on button-down.
        /// </summary>
        void showArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isshouareachanging = false;
            showArea.MouseMove -= new MouseEventHandler(showArea_MouseMove);
            showArea.ReleaseMouseCapture();
        }

        /// <summary>
        /// Adds the pointer delta since the last event to the rectangle's position; for example, a
        /// pointer moving from x 100 to x 104 with Left at 10 asks for Left 14, which valitadata
        /// then clamps.
        /// </summary>
        void showArea_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isshouareachanging)
                return;
            var area = (Rectangle)sender;
            double changey, changex, newTop, newLeft;
            changey = e.GetPosition(null).Y - currentshowpointer.Y;
            changex = e.GetPosition(null).X - currentshowpointer.X;
            newTop = changey + Canvas.GetTop(area);
            newLeft = changex + Canvas.GetLeft(area);

            valitadata(newTop, newLeft);
            currentshowpointer = e.GetPosition(null);
         

        }

        /// <summary>
        /// Clamps showArea inside the navigator canvas, then moves pageRoot the opposite way,
        /// scaled up by 1/daohanscale; with a scale of 0.1, a rectangle Left of 5 puts the page at
        /// Left -50.
        /// </summary>
        private void valitadata(double newTop, double newLeft)
        {
            var canvasparent = daohanContainer;
            if (newTop > canvasparent.Height - showArea.Height)
                newTop = canvasparent.Height - showArea.Height;
            if (newTop < 0)
                newTop = 0;
            if (newLeft > canvasparent.Width - showArea.Width)
                newLeft = canvasparent.Width - showArea.Width;
            if (newLeft < 0)
                newLeft = 0;
            showArea.SetValue(Canvas.TopProperty, newTop);
            showArea.SetValue(Canvas.LeftProperty, newLeft);

            pageRoot.SetValue(Canvas.TopProperty, -newTop / daohanscale);
            pageRoot.SetValue(Canvas.LeftProperty, -newLeft / daohanscale);




        }


        /// <summary>
        /// Compares exact runtime types, so derived types never match, and it descends only through
        /// child index 0 at each level.
        /// </summary>
        private DependencyObject GetClickedItem(DependencyObject clickSource, Type itemType)
        {
            if (clickSource != null && clickSource.GetType() == itemType)
                return clickSource;

            else
                return GetClickedItem(VisualTreeHelper.GetChild(clickSource, 0), itemType);
        }

        /// <summary>
        /// Creates the 150x165 navigator window without showing it, wires the drag handlers, and
        /// then syncs pageRoot to the rectangle's starting position through valitadata.
        /// </summary>
        private void InitPaper()
        {

            daohanborder = new FloatableWindow()
            {
                Width = 150,
                Height = 165,
                HasCloseButton = false,
                IsResizable = false,
                Title = "导航器",
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top

            };
            daohanborder.FontFamily = FontFamily;
            daohanContainer.Children.Add(showArea);
            showArea.MouseLeftButtonDown += new MouseButtonEventHandler(showArea_MouseLeftButtonDown);
            showArea.MouseLeftButtonUp += new MouseButtonEventHandler(showArea_MouseLeftButtonUp);
            showArea.Cursor = Cursors.Hand;
            daohanborder.Content = daohanContainer;
            valitadata(Canvas.GetTop(showArea), Canvas.GetLeft(showArea));

        }


        /// <summary>
        /// The larger ratio shows which side limits the fit; for a 200x100 child in a 400x400
        /// parent, 4 &gt; 2, so the height becomes 100*400/200 = 200 and the width becomes 400.
        /// </summary>
        public static Size FitTosize(Size childSize, Size parentSize)
        {
            if (parentSize.Height / childSize.Height > parentSize.Width / childSize.Width)
            {
                childSize.Height = childSize.Height * parentSize.Width / childSize.Width;
                childSize.Width = parentSize.Width;


            }
            else
            {
                childSize.Width = childSize.Width * parentSize.Height / childSize.Height;
                childSize.Height = parentSize.Height;
            }
            return childSize;
        }
        /// <summary>
        /// Passes the viewport size to the view model, or uses it as the page minimum when there is
        /// none; errors are swallowed, and the finally block makes sure the navigator is rescaled
        /// either way.
        /// </summary>
        public void BgForclick_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {

                try
                {
                    if (viewModel == null)
                    {
                        pageRoot.MinWidth = BgForclick.ActualWidth;
                        pageRoot.MinHeight = BgForclick.ActualHeight;
                    }
                    else
                    {
                        viewModel.WindowWidth = BgForclick.ActualWidth;
                        viewModel.WindowHeight = BgForclick.ActualHeight;
                    }
                }
                catch { }
            }
            finally
            {
                updatescaleAll();
            }
           


        }


        /// <summary>
        /// The rectangle is repositioned from the current page offset first, so updatescaleAll then
        /// works from matching positions.
        /// </summary>
        private void pageRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            Updatesclacanvasleftanddtop();
            updatescaleAll();

        }
        /// <summary>
        /// When the page fits inside the viewport (with 2 pixels of slack), there is nothing to
        /// navigate, so the window is closed and positions are left unchanged.
        /// </summary>
        void Updatesclacanvasleftanddtop()
        {

         
            
            if (pageRoot.ActualWidth <= BgForclick.ActualWidth + 2 &&
                pageRoot.ActualHeight <= BgForclick.ActualHeight + 2)
            {
                if (daohanborder != null)
                {
                    daohanborder.Close();
                }
                return;
            }
            // Inverse of the mapping in valitadata: a page Left of -300 with a scale of 0.1 puts
            // the rectangle at Left 30.
            showArea.SetValue(Canvas.TopProperty, -Canvas.GetTop(pageRoot) * daohanscale);
            showArea.SetValue(Canvas.LeftProperty, -Canvas.GetLeft(pageRoot) * daohanscale);
        }

        /// <summary>
        /// With isfobiddenupdate false, the snapshot is skipped while the navigator is closed; true
        /// forces the render.
        /// </summary>
        void catchscaleImage(bool isfobiddenupdate)
        {
            if (!isfobiddenupdate)
                if (!daohanborder.IsOpen)
                    return;
            var sct = new ScaleTransform()
                 {
                     ScaleX = daohanscale,
                     ScaleY = daohanscale

                 };

            // Renders pageRoot through the scale transform, so the bitmap's pixel size is roughly
            // the page size times daohanscale.
            WriteableBitmap newimg = new WriteableBitmap(this.pageRoot, sct);
            daohanContainer.Width = newimg.PixelWidth;
            daohanContainer.Height = newimg.PixelHeight;
            daohanContainer.Background = new ImageBrush() { ImageSource = newimg, Stretch = Stretch.None };
    
        }

        /// <summary>
        /// When the page fits, it resets both page and rectangle to 0 and closes the navigator;
        /// otherwise it rescales, re-snapshots, resizes the rectangle, places the window 50 pixels
        /// in from the bottom-right corner and shows it.
        /// </summary>
        private void updatescaleAll()
        {

           

           
            if (pageRoot.ActualWidth <= BgForclick.ActualWidth + 2 &&
                pageRoot.ActualHeight <= BgForclick.ActualHeight + 2)
            {
                if (daohanborder != null)
                {
                    daohanborder.Close();
                }
                pageRoot.SetValue(Canvas.TopProperty, 0.0);
                pageRoot.SetValue(Canvas.LeftProperty, 0.0);
                showArea.SetValue(Canvas.TopProperty, 0.0);
                showArea.SetValue(Canvas.LeftProperty, 0.0);

                return;


            }

            var maxValue = Math.Max(pageRoot.ActualWidth, pageRoot.ActualHeight);

            // 140 leaves the snapshot's larger side inside the 150-pixel-wide window; a 700x2800
            // page gives 0.05.
            daohanscale = 140 / maxValue;
            catchscaleImage(true);
            showArea.Width = BgForclick.ActualWidth * daohanscale;
            showArea.Height = BgForclick.ActualHeight * daohanscale;
            daohanborder.VerticalOffset = this.ActualHeight - daohanborder.Height - 50;
            daohanborder.HorizontalOffset = this.ActualWidth - daohanborder.Width - 50;
            if (!daohanborder.IsOpen)
            {
                daohanborder.Show();
            }

        }

        /// <summary>
        /// Returns null while the editing image is still the default image, so callers can tell
        /// that no edit was made.
        /// </summary>
        public BitmapSource GetResultImage()
        {
            if (PropertyBase.editingImage!= PropertyBase.DefaultImage)
            {
                return PropertyBase.editingImage;

            }
            else
                return null;
        }
        /// <summary>
        /// Returns the current editing image even when it is the default one.
        /// </summary>
        public BitmapSource GetResultImage1()
        {

        

            return PropertyBase.editingImage ;
        }

        /// <summary>
        /// Unhooks handlers and clears the static images shared across instances; the 1x1
        /// placeholder view model gives the bindings a harmless context before the layout children
        /// are removed.
        /// </summary>
        public void Dispose()
        {
          
               if (daohanborder != null)
                      daohanborder.Close();

               pageRoot.MouseEnter -= new MouseEventHandler(BgForclick_MouseEnter);

               pageRoot.SizeChanged -= new SizeChangedEventHandler(pageRoot_SizeChanged);

               currenteditor.SizeChanged -= new SizeChangedEventHandler(currenteditor_SizeChanged);

           


               
               frontclick.MouseLeftButtonDown -= new MouseButtonEventHandler(frontclick_MouseLeftButtonDown);

               currenteditor.DataContext = null;

               NormalBrush.editingImage = null;






               PropertyBase.editingImage = null;
               PropertyBase.DefaultImage = null;
               MatProperty.MattedImage = null;


               viewModel = null;
               this.DataContext = new EditorViewModel(new WriteableBitmap(1, 1), 0);
      
                   LayoutRoot.Children.Clear();
          
        }

        /// <summary>
        /// Only the cut tool reacts: each CutAdorner found under currenteditor gets the new scale
        /// so it stays aligned with the scaled image.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (currenteditor == null)
                return;
            var p = currenteditor.Content as PropertyBase;
            if (p != null)
                if (p.GetType() == typeof(CutProperty))
                {

                    foreach (CutAdorner ad in Helps.GetVisuals(this.currenteditor).OfType<CutAdorner>())
                        ad.UpdateByScaleChanged(e.NewValue);
                }
        }

        /// <summary>
        /// Brings a newly loaded cut control's adorner in line with the scale that is already set.
        /// </summary>
        private void CutControl_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as CutControl).ad.UpdateByScaleChanged(viewModel.ScaleValue);
        }

        /// <summary>
        /// Makes bindings to the scaled size re-read their values after the editor area resizes.
        /// </summary>
        private void currenteditor_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            viewModel.RaisePropertyChanged("ScaledHeight");
            viewModel.RaisePropertyChanged("ScaledWidth");
        }

        /// <summary>
        /// Clears the static Login and detaches the login element, so the next instance starts
        /// without a login.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

            if (daohanborder != null)
            {
                daohanborder.Close();
            }
           
            loginstatus.Child = null;
            Login = null;

        }
        public void unloadCatch()
        {

            viewModel.EditingProperty.UnloadCatch();
        }
        /// <summary>
        /// The cut, pen and paint tools return the shared editing image (null if it is not a
        /// WriteableBitmap); any other tool's result is rendered from the visible currenteditor.
        /// </summary>
        public WriteableBitmap GetResult()
        {
            unloadCatch();
           
            if (currenteditor.DataContext is CutProperty ||
                currenteditor.DataContext is PenProperty ||
                currenteditor.DataContext is PaintProperty)
            {


                return PropertyBase.editingImage as WriteableBitmap;
            }
            else
            {
                var output = new WriteableBitmap(currenteditor, null);
                output.Invalidate();
                return output;
            }

        }


        /// <summary>
        /// Minimum offsets are negative: a 1000-pixel-wide page in a 600-pixel-wide viewport gives
        /// -400, so Left is then kept between -400 and 0.
        /// </summary>
        private void frontclick_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            movingPageStart = true;
            minpageheight = -pageRoot.ActualHeight + BgForclick.ActualHeight;
            minpagewidth = -pageRoot.ActualWidth + BgForclick.ActualWidth;

            currentshowpointer = e.GetPosition(null); 
        }
        /// <summary>
        /// Moves the page by the pointer delta, clamps it so no gap appears at any edge, and
        /// mirrors the result onto the navigator rectangle.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs args)
        {
            if (movingPageStart)
            {


                double changeY, changeX, newTop, newLeft;
                changeY = args.GetPosition(null).Y - currentshowpointer.Y;
                changeX = args.GetPosition(null).X - currentshowpointer.X;
                newTop = changeY + Canvas.GetTop(pageRoot);
                newLeft = changeX + Canvas.GetLeft(pageRoot);
                if (newTop < minpageheight)
                    newTop = minpageheight;
                if (newTop >0)
                    newTop = 0;
                if (newLeft < minpagewidth)
                    newLeft = minpagewidth;
                if (newLeft > 0)
                    newLeft = 0;
                pageRoot.SetValue(Canvas.TopProperty, newTop);
                pageRoot.SetValue(Canvas.LeftProperty, newLeft);

                showArea.SetValue(Canvas.TopProperty, -newTop * daohanscale);
                showArea.SetValue(Canvas.LeftProperty, -newLeft * daohanscale);
                currentshowpointer = args.GetPosition(null);
            }
        }
        /// <summary>
        /// Any left-button release inside the control ends a page drag.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs args)
        {

            movingPageStart = false;
            base.OnMouseLeftButtonUp(args);

        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
            this.Focus();
        }

        /// <summary>
        /// Holding Space makes frontclick hit-testable so a press lands on it and starts a page
        /// drag; Ctrl turns on the clone-point flag.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
          
            if (e.Key == Key.Space)
                {
                    frontclick.IsHitTestVisible = true;
                    return;
                }
            if (e.Key == Key.Ctrl)
            {
                isGettingClonePoint = true;
            }
        }

        /// <summary>
        /// Undoes what KeyDown set, one key at a time.
        /// </summary>
        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Ctrl)
            {
                isGettingClonePoint = false;
            }

            if (e.Key == Key.Space)
            {
                frontclick.IsHitTestVisible = false;
            }

            

        }

        /// <summary>
        /// Gives the color picker the layout root to sample from, and takes keyboard focus so the
        /// Space and Ctrl handlers receive keys.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Quarafen.CommonControls.PainterColorGeter.pickerpage = LayoutRoot;
            this.Focus();
        }

        private void BgForclick_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Focus();
        }


        /// <summary>
        /// Reports the static mustPay flag, which the constructors reset to false.
        /// </summary>
        public bool IsPayed()
        {
            return PropertyBase.mustPay;
        }

        /// <summary>
        /// Reverts the current tool's image to the default image.
        /// </summary>
        private void ddd(object sender, RoutedEventArgs e)
        {
                viewModel.EditingProperty.EditingImage = PropertyBase.DefaultImage;
        }

        /// <summary>
        /// Runs on the finalizer thread when the instance is collected; it only writes to the
        /// console.
        /// </summary>
        ~ImageEditor()
        {
            System.Console.Write("aaaaa");
            
        }
    }

  
    public class NavMenu
    {
        public string Text { get; set; }
        public string ICO { get; set; }
        public PropertyBase p { get; set; }

        /// <summary>
        /// Returns the stored instance itself, so every call hands out the same object.
        /// </summary>
        public PropertyBase GetNewProperty()
        {
            return p;
        }
    }

 


    /// <summary>
    /// Pairs a display title with a bitmap.
    /// </summary>
    public class StyleImage
    {
   

        public string Title
        {
            get;set;
        }
        public BitmapSource imgSource
        {
            get;set;
        }
    }
    /// <summary>
    /// Holds a list of effects with at most one selected; UpdateImage sets the new image, resets
    /// the selected effect's parameters and clears the selection.
    /// </summary>
    public class ListEffectProperty : PropertyBase
    {

        public List<EffectProperty> Effects { get; set; }
        public override void UpdateImage(BitmapSource image)
        {
            this.EditingImage = image;
            this.IsCatchBeforeUnload = false;
            if (SelectedEffect != null)
                SelectedEffect.Effect.SetToDefault();
            SelectedEffect = null;
        }
        /// <summary>
        /// Answers false when no effect is selected and null while one is selected.
        /// </summary>
        public override bool? IsAutoCatch(PropertyBase newproperty)
        {
          
            if (SelectedEffect == null)
              return false;
            else
                return null;
        }
        private EffectProperty selectedEffect;
        public EffectProperty SelectedEffect
        {
            get
            {
                return selectedEffect;

            }
            // Moves the cancel subscription from the old effect to the new one, so only the
            // selected effect's cancel reaches this list.
            set
            {
                if (selectedEffect != null)
                    selectedEffect.CancelCommandEvent -= selectedEffect_CancelCommandEvent;
                selectedEffect = value;
                if (selectedEffect != null)
                    selectedEffect.CancelCommandEvent += selectedEffect_CancelCommandEvent;
                this.RaisePropertyChanged("SelectedEffect");
            }
            
        }

        /// <summary>
        /// Going through the setter with null also unsubscribes from the cancelled effect.
        /// </summary>
        void selectedEffect_CancelCommandEvent(object sender, EventArgs e)
        {
            SelectedEffect.Effect.SetToDefault();
            SelectedEffect = null;
        }
    }
    /// <summary>
    /// Wraps an ICustomEffect with OK and cancel commands that signal the owner through events.
    /// </summary>
    public class EffectProperty : PropertyBase
    {



        public ICustomEffect Effect { get; set; }
        public event EventHandler CommandEvent;
        public event EventHandler CancelCommandEvent;

        private ICommand okCommand;
        /// <summary>
        /// After the base update, the effect's parameters go back to their defaults, so a new image
        /// starts unmodified.
        /// </summary>
        public override void UpdateImage(BitmapSource image)
        {
            base.UpdateImage(image);
            Effect.SetToDefault();
        }
        /// <summary>
        /// Created on first access and then reused, so bindings always get the same command object.
        /// </summary>
        public ICommand OKCommand
        {

            get
            {
                if (okCommand == null)
                    okCommand = new ExcuteCommand(this.ok);
                return okCommand;
            }

        }
        /// <summary>
        /// Sets IsCatchBeforeUnload before raising CommandEvent, so handlers already see the flag
        /// as set.
        /// </summary>
        void ok()
        {
            IsCatchBeforeUnload = true;
            CommandEvent(this, null);
        }

        private ICommand cancelCommand;
        public ICommand CancelCommand
        {

            get
            {
                if (cancelCommand == null)
                    cancelCommand = new ExcuteCommand(this.cancel);
                return cancelCommand;
            }

        }
        /// <summary>
        /// ListEffectProperty subscribes to this event for its selected effect and clears the
        /// selection when it fires.
        /// </summary>
        void cancel()
        {
            CancelCommandEvent(this, null);
        }
        public override string Title { get; set; }
    }

}
