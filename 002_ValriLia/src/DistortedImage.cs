/*
 * Renders a bitmap warped onto an arbitrary four-cornered shape. It cuts the image into a grid of
 * cells, splits each cell into two slightly overlapping triangles filled with the image, and gives
 * each triangle its own affine matrix. Setting Source records the pixel size, fills in a default
 * Precision and a rectangle-shaped Quadrilateral when they have no local value, and rebuilds the
 * triangles. An image that is still downloading defers this work to DownloadProgress.
 * CreatTransform builds the polygons for a grid size, ApplyTransform only recomputes their
 * matrices, and both rely on the shared Points grid and on the child order of ElementRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Markup;
using System.Windows.Threading;

namespace ValriLia
{
    /// <summary>
    /// Image that can be distorted.
    /// This control contains image distortion algorithms.
    /// </summary>
    public sealed class DistortedImage : Control
    {
        #region Constants

        /// <summary>
        /// Default template for the DistortedImage control.
        /// </summary>
        private const string DistortImageDefaultTemplate = 
            "<ControlTemplate " +
            "xmlns=\"http://schemas.microsoft.com/client/2007\" " +
            "xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" " +
            "xmlns:controls=\"clr-namespace:ValriLia;assembly=ValriLia\" TargetType=\"controls:DistortedImage\">" +
            @"<Canvas  x:Name=""ElementRoot1"" Width=""{TemplateBinding Width}""  Height=""{TemplateBinding Height}"" Cursor=""{TemplateBinding Cursor}"">" +
            @"<Image x:Name=""OriginalImage"" Stretch=""None"" Opacity=""0.0"" />" +
            @"<Canvas x:Name=""ElementRoot""/>" +
            "</Canvas>" +
            "</ControlTemplate>";
		
		/// <summary>
		/// OriginalImage template part name.
		/// </summary>
		private const string OriginalImageName = "OriginalImage";
		
		/// <summary>
		/// ElementRoot template part name.
		/// </summary>
        private const string ElementRootName = "ElementRoot";

        /// <summary>
        /// ElementRoot1 template part name.
        /// </summary>
        private const string ElementRootName1 = "ElementRoot1";

        #endregion

        #region Members
        
		/// <summary>
        /// Original image.
        /// </summary>
        private Image OriginalImage;
        
		/// <summary>
        /// Transform element.
        /// </summary>
        private Canvas ElementRoot;

        /// <summary>
        /// Outer canvas of the template, sized to the control; it holds both the hidden original
        /// image and the polygon canvas, and RemoveOria detaches the image from it.
        /// </summary>
        private Canvas ElementRoot1;
        
		/// <summary>
        /// Control template.
        /// </summary>
        private ControlTemplate ControlTemplate;
        
		/// <summary>
        /// Surrounded points.
        /// </summary>
        private ImagePoints Points;
        
		/// <summary>
        /// True, if image loaded.
        /// </summary>
        private bool IsImageLoaded;
        #endregion

        #region Properties

		/// <summary>
        /// Get or set quadrilateral.
        /// </summary>
        public static readonly DependencyProperty QuadrilateralProperty = DependencyProperty.Register("Quadrilateral",typeof(Quadrilateral),typeof(DistortedImage),
            new PropertyMetadata(new Quadrilateral(),OnQuadrilateralPropertyChanged));

        /// <summary>
        /// Hides the inherited Template behind a private setter so callers of this type cannot
        /// replace the built-in template; a template assigned through the base type is swapped back
        /// in OnApplyTemplate.
        /// </summary>
        public System.Windows.Controls.ControlTemplate Template
        {
            get { return base.Template; }
            private set { base.Template = value; }
        }

		/// <summary>
        /// Get or set quadrilateral.
        /// </summary>
		public Quadrilateral Quadrilateral
        {
            get { return (Quadrilateral)GetValue(QuadrilateralProperty); }
            set { SetValue(QuadrilateralProperty, value); }
        }
		
		/// <summary>
        /// Called when quadrilateral property changed.
        /// </summary>
        /// <param name="d">DistortedImage</param>
        /// <param name="e">Event arguments</param>
        private static void OnQuadrilateralPropertyChanged( DependencyObject d ,DependencyPropertyChangedEventArgs e )
        {
            DistortedImage CurrentControl = d as DistortedImage;
            // Only the matrices are recomputed, because the number of grid cells does not depend
            // on the corners; before an image is loaded the new corners are just stored for the
            // next ApplyTransform.
            if( CurrentControl.IsImageLoaded ) CurrentControl.ApplyTransform();
        }

        /// <summary>
        /// Get or set transform precision.
        /// </summary>
        public static readonly DependencyProperty PrecisionProperty = DependencyProperty.Register("Precision",typeof(Precision),typeof(DistortedImage),
            new PropertyMetadata(new Precision(),OnPrecisionPropertyChanged));

        /// <summary>
        /// Get or set image transform precision.
        /// </summary>
        public Precision Precision
        {
            get { return (Precision)GetValue(PrecisionProperty); }
            set { SetValue(PrecisionProperty,value); }
        }

        /// <summary>
        /// Called when precision property changed.
        /// </summary>
        /// <param name="d">DistortedImage</param>
        /// <param name="e">Event arguments</param>
        private static void OnPrecisionPropertyChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            DistortedImage CurrentControl = d as DistortedImage;
            if( CurrentControl.IsImageLoaded )
            {
                // A new precision changes the number of cells, so the old polygons are cleared and
                // a new grid is built before its matrices are set.
                CurrentControl.RemoveTransform();
                CurrentControl.CreatTransform();
                CurrentControl.ApplyTransform();
            } 
        }

		/// <summary>
        /// Get or set original image.
        /// </summary>
		public static readonly DependencyProperty SourceProperty  = System.Windows.Controls.Image.SourceProperty;

        /// <summary>
        /// Get or set original image.
        /// </summary>
        public ImageSource Source
        {
            // Reads from the hidden template image, so the template must already be applied (the
            // constructor does this) before Source is used.
            get { return (ImageSource)OriginalImage.GetValue(Image.SourceProperty); }
            set
            {
                if( value is System.Windows.Media.Imaging.BitmapImage )
                {
                    BitmapImage ImageSource;
                    try
                    {
                        // Marked loaded before Precision and Quadrilateral are defaulted below, so
                        // any change callbacks they trigger also run; the explicit rebuild after
                        // them then replaces whatever those callbacks produced.
                        this.IsImageLoaded = true;

                        ImageSource = value as BitmapImage;
                        // A BitmapImage that has not finished downloading reports zero pixel
                        // width; throwing here routes it to the catch block, which waits for the
                        // download instead.
                        if( ImageSource.PixelWidth == 0 ) throw new Exception("image is not loaded");
                        OriginalImage.SetValue( Image.SourceProperty, value );
                        OriginalImageWidth = ImageSource.PixelWidth;
                        OriginalImageHeight = ImageSource.PixelHeight;
                        // Defaults apply only when no local value was set, so an explicit
                        // Precision or Quadrilateral survives a new image. Example: an 800x500
                        // image gets precision 12 by 10 and corners (0,0), (800,0), (800,500),
                        // (0,500).
                        if( this.ReadLocalValue(PrecisionProperty) == DependencyProperty.UnsetValue ) 
                            this.Precision = GetDefaultPrecision( OriginalImageWidth, OriginalImageHeight );
                        if( this.ReadLocalValue(QuadrilateralProperty) == DependencyProperty.UnsetValue )
                            this.Quadrilateral = new Quadrilateral( new Point(), new Point( OriginalImageWidth, 0 )
                            , new Point( OriginalImageWidth, OriginalImageHeight ), new Point( 0, OriginalImageHeight ) );
                        // Clears the polygons of the previous image before creating a grid for the
                        // new size.
                        RemoveTransform();
                        CreatTransform();
                        ApplyTransform();

                        if (ImageLoaded != null)
                        {
                            ImageLoaded.Invoke(this, new EventArgs());
                        }
                    }
                    catch
                    {
                        // Any failure, including the zero-width case, leaves the control unloaded
                        // with no polygons; the progress handler is moved from the previous source
                        // to the new one, so only the pending download triggers the deferred
                        // build.
                        IsImageLoaded = false;
                        BitmapImage Image1 = OriginalImage.GetValue( Image.SourceProperty ) as BitmapImage;
                        if( Image1 != null ) 
                            Image1.DownloadProgress -= new EventHandler<DownloadProgressEventArgs>(DistortImage_DownloadProgress);
                        OriginalImage.SetValue( Image.SourceProperty, value );
                        RemoveTransform();
                        if (value != null)
                        {
                            BitmapImage Image2 = (BitmapImage)value;
                            
                            // Subscribes so the deferred build in DistortImage_DownloadProgress
                            // runs when this download completes.
                            Image2.DownloadProgress += new EventHandler<DownloadProgressEventArgs>(DistortImage_DownloadProgress);
                        }
                    }
                }

                else
                {
                    // Any source that is not a BitmapImage is read as a WriteableBitmap for its
                    // pixel size; null or any other source leaves no image loaded.
                    IsImageLoaded = true;
                    OriginalImage.SetValue( Image.SourceProperty, value );
                    WriteableBitmap OriginalImage1 = value as WriteableBitmap;
                    if( OriginalImage1 == null )
                    {
                        IsImageLoaded = false;
                        RemoveTransform();
                        return;
                    }
                    OriginalImageWidth = OriginalImage1.PixelWidth;
                    OriginalImageHeight = OriginalImage1.PixelHeight;
                    if( this.ReadLocalValue(PrecisionProperty) == DependencyProperty.UnsetValue )
                        this.Precision = GetDefaultPrecision( OriginalImageWidth, OriginalImageHeight );
                    if( this.ReadLocalValue(QuadrilateralProperty) == DependencyProperty.UnsetValue )
                        this.Quadrilateral = new Quadrilateral( new Point(), new Point( OriginalImageWidth, 0 )
                        , new Point( OriginalImageWidth, OriginalImageHeight ), new Point( 0, OriginalImageHeight ) );
                    RemoveTransform();
                    CreatTransform();
                    ApplyTransform();
                }
            }
        }

        /// <summary>
        /// At 100 percent progress, queues the deferred build on the dispatcher and unsubscribes
        /// itself from the current source, so the build happens once per download.
        /// </summary>
        private void DistortImage_DownloadProgress( object sender, DownloadProgressEventArgs e )
        {
            if( e.Progress == 100)
            {
                // The queued work takes the size from the hidden image's ActualWidth and
                // ActualHeight rather than from the bitmap's pixel size.
                Dispatcher.BeginInvoke(() => 
                {
                    #region After Image Loaded, to update OriginalImageWidth, OriginalImageHeight

                    OriginalImageWidth = OriginalImage.ActualWidth;
                    OriginalImageHeight = OriginalImage.ActualHeight;
                    // These defaults are set while IsImageLoaded is still false, so their change
                    // callbacks do nothing and the single CreatTransform below builds the grid.
                    if (this.ReadLocalValue(PrecisionProperty) == DependencyProperty.UnsetValue)
                        this.Precision = GetDefaultPrecision(OriginalImageWidth, OriginalImageHeight);
                    if (this.ReadLocalValue(QuadrilateralProperty) == DependencyProperty.UnsetValue)
                        this.Quadrilateral = new Quadrilateral(new Point(), new Point(OriginalImageWidth, 0)
                        , new Point(OriginalImageWidth, OriginalImageHeight), new Point(0, OriginalImageHeight));
                    
                    #endregion

                    IsImageLoaded = true;
                    // No RemoveTransform is called here because the catch block of the Source
                    // setter cleared the polygons before subscribing; CreatTransform also applies
                    // the matrices.
                    CreatTransform();

                    if (ImageLoaded != null)
                    {
                        ImageLoaded.Invoke(this, new EventArgs());
                    }
                });

                ( (BitmapImage)OriginalImage.Source ).DownloadProgress -= new EventHandler<DownloadProgressEventArgs>(DistortImage_DownloadProgress);
            }
        }

        /// <summary>
        /// Width used as the X range of the grid, set by the Source setter or by the download
        /// handler.
        /// </summary>
        private double _originalImageWidth;

        /// <summary>
        /// Get original image width.
        /// </summary>
        public double OriginalImageWidth
        {
            get { return _originalImageWidth; }
            private set { _originalImageWidth = value; }
        }

        /// <summary>
        /// Height used as the Y range of the grid, set alongside the width.
        /// </summary>
        private double _originalImageHeight;

        /// <summary>
        /// Get original image height.
        /// </summary>
        public double OriginalImageHeight
        {
            get { return _originalImageHeight; }
            private set { _originalImageHeight = value; }
        }

        #endregion

        #region Methods
        
		/// <summary>
        /// Constructs a new DistortedImage.
        /// </summary>
        public DistortedImage()
        {
            // Loads the built-in template from the XAML string and applies it at once, so the
            // named parts exist before Source or the change callbacks touch them. The template
            // nests a transparent, unstretched Image and the polygon canvas ElementRoot inside an
            // outer canvas bound to the control's Width and Height.
            this.ControlTemplate = XamlReader.Load( DistortImageDefaultTemplate ) as ControlTemplate;
            this.Template = this.ControlTemplate;
            base.ApplyTemplate();
        }

        /// <summary>
        /// Invoked when the control template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Puts the built-in template back if another one was assigned, because the polygon
            // code looks up its named parts.
            if( this.Template != this.ControlTemplate ) this.Template = this.ControlTemplate;
            base.OnApplyTemplate();
            this.OriginalImage  = GetTemplateChild( OriginalImageName ) as Image;
            this.ElementRoot    = GetTemplateChild( ElementRootName ) as Canvas;
            this.ElementRoot1 = GetTemplateChild(ElementRootName1) as Canvas;
        }

        /// <summary>
        /// Provide points storage.
        /// </summary>
        private class ImagePoints
        {
            /// <summary>
            /// Grid vertices in image coordinates, indexed [column, row]: X is the column times the
            /// cell width and Y is the row times the cell height.
            /// </summary>
            public Point[,] OriginalPoint;
            /// <summary>
            /// The same vertices after mapping into the Quadrilateral; every ApplyTransform
            /// rewrites them.
            /// </summary>
            public Point[,] Point;

            /// <summary>
            /// Constructs a new ImagePoint with initialized points arrays.
            /// </summary>
            /// <param name="hPoints"></param>
            /// <param name="vPoints"></param>
            public ImagePoints( int hPoints, int vPoints )
            {
                OriginalPoint = new Point[ hPoints, vPoints ];
                this.Point = new Point[ hPoints, vPoints ];
            }
        }

        /// <summary>
        /// Create image transform overlay.
        /// </summary>
        private void CreatTransform()
        {
            if( !IsImageLoaded ) return;
            Precision Precision = this.Precision;
            ImageSource Source = this.Source;
            // A grid of H by V cells needs H+1 by V+1 vertices. Example: a 600x400 image at
            // precision 10 by 10 gives cells 60 wide and 40 high.
            Points = new ImagePoints( Precision.HorizontalPrecision + 1, Precision.VerticalPrecision + 1 );
            Point[,] OriPoints = Points.OriginalPoint;
            
            Double NewLengthH = OriginalImageWidth / Precision.HorizontalPrecision;
            Double NewLengthV = OriginalImageHeight / Precision.VerticalPrecision;
            // Altitude of a cell's right triangle onto its diagonal. The values below derive from
            // it how far each triangle is stretched past its corners so that neighbouring
            // triangles overlap along the seams. Example: for 10 by 10 cells the altitude is about
            // 7.07, ScaleH and ScaleV are about 11.41, and LengthDiffH and LengthDiffV come out
            // near 2.41 pixels.
            double NewLengthHypo = NewLengthH * NewLengthV / Math.Sqrt( NewLengthH * NewLengthH + NewLengthV * NewLengthV );
            double ScaleH = NewLengthH / NewLengthHypo + NewLengthH;
            double ScaleV = NewLengthV / NewLengthHypo + NewLengthV;
            double LengthDiffH = ( ScaleV + 1 ) / ScaleV * ScaleH - NewLengthH;
            double LengthDiffV = ( ScaleH + 1 ) / ScaleH * ScaleV - NewLengthV;
            for( int i = 0; i < Precision.HorizontalPrecision + 1; ++i )
                for( int j = 0; j < Precision.VerticalPrecision + 1; ++j )
                {
                    OriPoints[ i, j ].X = i * NewLengthH;
                    OriPoints[ i, j ].Y = j * NewLengthV;
                }

            // Each cell adds exactly two polygons, the top-left triangle and then the bottom-right
            // one, with i in the outer loop. ApplyTransform finds them at child index (j + i*V)*2
            // and that index plus one, so this order must not change.
            for( int i = 0; i < Precision.HorizontalPrecision; ++i )
                for( int j = 0; j < Precision.VerticalPrecision; ++j )
                {
                    #region TL
                    Polygon Pol1 = new Polygon();
                    // The vertices are the cell's top-left, bottom-left and top-right corners,
                    // pushed out by one pixel at the right-angle corner and by LengthDiff at the
                    // two far ends.
                    Pol1.Points.Add( new Point( OriPoints[ i, j ].X - 1, OriPoints[ i, j ].Y - 1 ) );
                    Pol1.Points.Add( new Point( OriPoints[ i, j +1 ].X - 1, OriPoints[ i, j +1].Y + LengthDiffV ) );
                    Pol1.Points.Add( new Point( OriPoints[ i + 1, j ].X + LengthDiffH, OriPoints[ i + 1, j ].Y - 1 ) );
                    Pol1.RenderTransform = new MatrixTransform();
                    // With no stretch and left/top alignment, the brush starts at the polygon's
                    // bounding-box corner; translating by minus that box's left and top, here
                    // i*NewLengthH-1 and j*NewLengthV-1, puts every image pixel at its own image
                    // coordinates.
                    Pol1.Fill = new ImageBrush
                    {
                        ImageSource = Source,
                        Stretch = Stretch.None,
                        AlignmentX = AlignmentX.Left,
                        AlignmentY = AlignmentY.Top,
                        Transform = new TranslateTransform() 
                        { 
                            X = -i * NewLengthH + 1, Y = -j * NewLengthV + 1
                        }
                    };
                    ElementRoot.Children.Add( Pol1 );
                    #endregion

                    #region BR
                    Polygon Pol2 = new Polygon();
                    // Mirror triangle made of the bottom-right, top-right and bottom-left corners,
                    // enlarged the same way; its brush offset again cancels its own bounding-box
                    // left and top.
                    Pol2.Points.Add( new Point( OriPoints[ i + 1, j + 1 ].X + 1, OriPoints[ i + 1, j + 1 ].Y + 1 ) );
                    Pol2.Points.Add( new Point( OriPoints[ i + 1, j ].X + 1, OriPoints[ i + 1, j ].Y - LengthDiffV )  );
                    Pol2.Points.Add( new Point( OriPoints[ i, j + 1 ].X - LengthDiffH, OriPoints[ i, j + 1 ].Y + 1 ) );
                    Pol2.RenderTransform = new MatrixTransform();
                    Pol2.Fill = new ImageBrush
                    {
                        ImageSource = Source,
                        Stretch = Stretch.None,
                        AlignmentX = AlignmentX.Left,
                        AlignmentY = AlignmentY.Top,
                        Transform = new TranslateTransform()
                        {
                            X = -i * NewLengthH + LengthDiffH, Y = -j * NewLengthV + LengthDiffV
                        }
                    };
                    ElementRoot.Children.Add( Pol2 );
                    #endregion
                }

            // Gives the new polygons their matrices for the current Quadrilateral.
            ApplyTransform();
        }

        /// <summary>
        /// Apply transform to all points.
        /// </summary>
        private void ApplyTransform()
        {
            // Nothing to do until CreatTransform has built a grid; RemoveTransform resets Points
            // to null.
            if( Points == null ) return;
            Precision Precision = this.Precision;
            Quadrilateral Current = this.Quadrilateral;
            Point[,] OriginalPoints = Points.OriginalPoint;
            Point[,] TransPoints = Points.Point;
            Matrix CurrentMatrix = new Matrix();
            Matrix OriginalMatrix = new Matrix();

            // Transform points.
            double BTX_TTX = Current.BottomLeftPoint.X - Current.TopLeftPoint.X;
            double BTY_TTY = Current.BottomLeftPoint.Y - Current.TopLeftPoint.Y;
            double BRX_TRX = Current.BottomRightPoint.X - Current.TopRightPoint.X;
            double BRY_TRY = Current.BottomRightPoint.Y - Current.TopRightPoint.Y;
            // Each vertex is mapped bilinearly. Its fractions sx = X/width and sy = Y/height pick
            // the point sy of the way down the left edge and the point sy of the way down the
            // right edge, then go sx of the way between those two points. Example: the image
            // centre lands on the average of the four corners, and a Quadrilateral equal to the
            // image rectangle leaves every vertex in place.
            for( int Line = 0; Line < Precision.HorizontalPrecision + 1; ++Line )
                for( int Column = 0; Column < Precision.VerticalPrecision + 1; ++Column )
                {
                    double ScaleFullX = OriginalPoints[ Line, Column ].X / OriginalImageWidth;
                    double ScaleFullY = OriginalPoints[ Line, Column ].Y / OriginalImageHeight;
                    double LineX1 = Current.TopLeftPoint.X + ScaleFullY * BTX_TTX;
                    double LineY1 = Current.TopLeftPoint.Y + ScaleFullY * BTY_TTY;
                    TransPoints[ Line, Column ].X = LineX1 + ScaleFullX * ( Current.TopRightPoint.X + ScaleFullY * BRX_TRX - LineX1 );
                    TransPoints[ Line, Column ].Y = LineY1 + ScaleFullX * ( Current.TopRightPoint.Y + ScaleFullY * BRY_TRY - LineY1 );
                }

            //apply transform to polygon.
            for( int i = 0; i < Precision.HorizontalPrecision; ++i )
                for( int j = 0; j < Precision.VerticalPrecision; ++j )
                {
                    #region TL

                    // OriginalMatrix maps the unit vectors onto the triangle's two edges from its
                    // right-angle corner, with that corner as the offset, and CurrentMatrix does
                    // the same for the mapped vertices. Inverting the first and concatenating the
                    // second gives the affine map that carries the original triangle onto its
                    // mapped one.
                    OriginalMatrix.OffsetX = OriginalPoints[ i, j ].X;
                    OriginalMatrix.OffsetY = OriginalPoints[ i, j ].Y;
                    OriginalMatrix.M11 = OriginalPoints[ i, j + 1 ].X - OriginalPoints[ i, j ].X;
                    OriginalMatrix.M12 = OriginalPoints[ i, j + 1 ].Y - OriginalPoints[ i, j ].Y;
                    OriginalMatrix.M21 = OriginalPoints[ i + 1, j ].X - OriginalPoints[ i, j ].X;
                    OriginalMatrix.M22 = OriginalPoints[ i + 1, j ].Y - OriginalPoints[ i, j ].Y;
                    CurrentMatrix.OffsetX = TransPoints[ i, j ].X;
                    CurrentMatrix.OffsetY = TransPoints[ i, j ].Y;
                    CurrentMatrix.M11 = TransPoints[ i, j + 1 ].X - TransPoints[ i, j ].X;
                    CurrentMatrix.M12 = TransPoints[ i, j + 1 ].Y - TransPoints[ i, j ].Y;
                    CurrentMatrix.M21 = TransPoints[ i + 1, j ].X - TransPoints[ i, j ].X;
                    CurrentMatrix.M22 = TransPoints[ i + 1, j ].Y - TransPoints[ i, j ].Y;
                    ( (MatrixTransform)( (Polygon)ElementRoot.Children[ ( j + i * Precision.VerticalPrecision ) * 2 ] ).RenderTransform ).Matrix = Concat( Invert( OriginalMatrix ), CurrentMatrix);
                    #endregion

                    #region BR
                    // The bottom-right triangle uses the cell's bottom-right vertex as its origin,
                    // so each half of a cell gets its own affine map and the two halves together
                    // follow the bilinear grid.
                    OriginalMatrix.OffsetX = OriginalPoints[ i + 1, j + 1 ].X;
                    OriginalMatrix.OffsetY = OriginalPoints[ i + 1, j + 1 ].Y;
                    OriginalMatrix.M11 = OriginalPoints[ i + 1, j ].X - OriginalPoints[ i + 1, j + 1 ].X;
                    OriginalMatrix.M12 = OriginalPoints[ i + 1, j ].Y - OriginalPoints[ i + 1, j + 1 ].Y;
                    OriginalMatrix.M21 = OriginalPoints[ i, j + 1 ].X - OriginalPoints[ i + 1, j + 1 ].X;
                    OriginalMatrix.M22 = OriginalPoints[ i, j + 1 ].Y - OriginalPoints[ i + 1, j + 1 ].Y;
                    CurrentMatrix.OffsetX = TransPoints[ i + 1, j + 1 ].X;
                    CurrentMatrix.OffsetY = TransPoints[ i + 1, j + 1 ].Y;
                    CurrentMatrix.M11 = TransPoints[ i + 1, j ].X - TransPoints[ i + 1, j + 1 ].X;
                    CurrentMatrix.M12 = TransPoints[ i + 1, j ].Y - TransPoints[ i + 1, j + 1 ].Y;
                    CurrentMatrix.M21 = TransPoints[ i, j + 1 ].X - TransPoints[ i + 1, j + 1 ].X;
                    CurrentMatrix.M22 = TransPoints[ i, j + 1 ].Y - TransPoints[ i + 1, j + 1 ].Y;
                    ( (MatrixTransform)( (Polygon)ElementRoot.Children[ 1 + ( j + i * Precision.VerticalPrecision ) * 2 ] ).RenderTransform ).Matrix = Concat( Invert( OriginalMatrix ), CurrentMatrix);
                    #endregion
                }
        }


        /// <summary>
        /// Remove transformed polygons.
        /// </summary>
        private void RemoveTransform()
        {
            // Dropping Points makes ApplyTransform do nothing until CreatTransform runs again.
            Points = null;
            ElementRoot.Children.Clear();
        }

        /// <summary>
        /// Raised once an image's size is known and its polygons are built, either by the Source
        /// setter or after a download completes.
        /// </summary>
        public event EventHandler ImageLoaded;

        /// <summary>
        /// Uses 10 cells per axis up to 600 pixels; above that it uses one cell per 60 pixels,
        /// rounded up and capped at 12. Example: width 601 gives ceil(10.02) = 11, and width 800
        /// gives 14, which is capped to 12.
        /// </summary>
        public static Precision GetDefaultPrecision( double width, double height )
        {
            Precision Result = new Precision();
            if( width <= 600 ) Result.HorizontalPrecision = 10;
            if( width > 600 ) Result.HorizontalPrecision = Math.Min( (int)Math.Ceiling( width / 60 ), 12 );
            if( height <= 600 ) Result.VerticalPrecision = 10;
            if( height > 600 ) Result.VerticalPrecision = Math.Min( (int)Math.Ceiling( height / 60 ), 12 );
            return Result;
        }

        /// <summary>
        /// Inverts an affine matrix by dividing its adjugate by the determinant, where the new
        /// offset is minus the old offset run through the inverted 2x2 part. A zero determinant, as
        /// for a triangle collapsed onto a line, returns Identity instead of dividing by zero.
        /// </summary>
        private static Matrix Invert( Matrix m )
        {
            double M11, M12, M21, M22, OffsetX, OffsetY;
            double det = m.M11 * m.M22 - m.M12 * m.M21;
            M11 = m.M22;
            M12 = -m.M12;
            M21 = -m.M21;
            M22 = m.M11;
            OffsetX = m.M21 * m.OffsetY - m.M22 * m.OffsetX;
            OffsetY = m.M12 * m.OffsetX - m.M11 * m.OffsetY;
            if( det == 0 ) return Matrix.Identity;
            return new Matrix( M11 / det, M12 / det, M21 / det, M22 / det, OffsetX / det, OffsetY / det );
        }

        /// <summary>
        /// Composes two affine matrices in the row-vector form used by Matrix, so m1 is applied
        /// first and m2 second: the 2x2 parts multiply, and m1's offset is carried through m2
        /// before m2's offset is added.
        /// </summary>
        private static Matrix Concat( Matrix m1, Matrix m2 )
        {
            return new Matrix
            {
                M11 = m1.M11 * m2.M11 + m1.M12 * m2.M21,
                M12 = m1.M11 * m2.M12 + m1.M12 * m2.M22,
                M21 = m1.M21 * m2.M11 + m1.M22 * m2.M21,
                M22 = m1.M21 * m2.M12 + m1.M22 * m2.M22,
                OffsetX = m1.OffsetX * m2.M11 + m1.OffsetY * m2.M21 + m2.OffsetX,
                OffsetY = m1.OffsetX * m2.M12 + m1.OffsetY * m2.M22 + m2.OffsetY
            };
        }



        /// <summary>
        /// Detaches the hidden original image from the outer canvas; the OriginalImage field still
        /// refers to it.
        /// </summary>
        public void RemoveOria()
        {
            ElementRoot1.Children.Remove(OriginalImage);
        }

        

        #endregion
    }
}
