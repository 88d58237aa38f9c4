/*
 * Models an editable fill that can be a solid color, transparent, a gradient or an image, and
 * exposes the resulting Brush in LayouterBrush for views to bind to. The generic base turns
 * property and collection changes into UndoManager entries, but only while undo is enabled and not
 * initializing. Changing TypeBrush or SolidColor records undo entries. MakeBrush lazily creates
 * both the gradient and the image helper values, then chooses which one feeds LayouterBrush. It
 * subscribes to that helper's PropertyChanged so later changes to the helper flow through.
 * ClearData drops whichever helpers are inactive, and Dispose detaches the handlers and releases
 * both helpers.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Quarafen.ImageEditor;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
namespace ValriLia
{
    /// <summary>
    /// 自定义的画刷
    /// </summary>
    [KnownType(typeof(DropShadowEffectData))]
    [DataContract]
    [KnownType(typeof(ContainerBase))]
    [KnownType(typeof(BlurEffectData))]
    [KnownType(typeof(ReflectionEffectData))]
    public abstract class UndoableViewModelBase<T> : BaseViewModel
    {
        public UndoableViewModelBase() { }

        /// <summary>
        /// Every overload checks the same gate, so values set during loading or with undo off never
        /// become undo steps. This static form takes the owning instance so the entry knows which
        /// object the property belongs to.
        /// </summary>
        protected static void AddUndo(object instance, string property, object oldValue, object newValue)
        {
            if (UndoManager.IsUndoEnable && !UndoManager.IsIniting)
            {
                UndoManager.Add(new UndoableProperty(property, instance, oldValue, newValue));
            }
        }

        protected void AddUndo(string property, object oldValue, object newValue)
        {
            AddUndo(this, property, oldValue, newValue);
        }

        /// <summary>
        /// Records an item being added to or removed from a list; isadd tells the entry which of
        /// the two happened.
        /// </summary>
        protected static void AddUndo(ObservableCollection<T> list, T item, bool isadd)
        {
            if (UndoManager.IsUndoEnable && !UndoManager.IsIniting)
            {
                UndoManager.Add(new UndoableItemAction<T>(list, item, isadd));
            }
        }

        protected static void AddUndo(ObservableCollection<MyStop> list, MyStop item, bool isadd)
        {
            if (UndoManager.IsUndoEnable && !UndoManager.IsIniting)
            {
                UndoManager.Add(new UndoableMyStopAction(list, item, isadd));
            }
        }

        /// <summary>
        /// The container overload records a position instead of an add/remove flag, and the paper
        /// overload records both.
        /// </summary>
        protected static void AddUndo(ObservableCollection<ContainerBase> list, ContainerBase item, int index)
        {
            if (UndoManager.IsUndoEnable && !UndoManager.IsIniting)
            {
                UndoManager.Add(new UndoableContainerBaseAction(list, item, index));
            }
        }

        protected static void AddUndo(ObservableCollection<Paper> list, Paper item, bool isadd, int index)
        {
            if (UndoManager.IsUndoEnable && !UndoManager.IsIniting)
            {
                UndoManager.Add(new UndoablePaperAction(list, item, isadd, index));
            }
        }
    }

    [DataContract]
    public class CustomerBrush : UndoableViewModelBase<CustomerBrush>
    {
        /// <summary>
        /// 是否能平铺
        /// </summary>
        [DataMember]
        public Visibility CanTile = Visibility.Collapsed;

        /// <summary>
        /// 画刷的类型
        /// </summary>
        private TypeBrush brushType;

        /// <summary>
        /// 扎染后的画刷
        /// </summary>
        private Brush layouterBrush;

        /// <summary>
        /// 图片的画刷
        /// </summary>
        private ImageBrushValue imageBrushValue;

        /// <summary>
        /// 纯色画刷的颜色
        /// </summary>
        private Color solidColor = Colors.White;

        /// <summary>
        /// 渐变色画刷的值
        /// </summary>
        private GradientStopValues gradientStopValues;

        /// <summary>
        /// 用于init的构造函数
        /// </summary>
        private CustomerBrush()
        {
            // The init constructor starts the brush as solid black, overriding the White field
            // initializer. The Brush constructor doesn't chain here, so it keeps White.
            solidColor = Colors.Black;
            brushType = TypeBrush.SolidBrush;
        }

        public CustomerBrush(bool istext, Visibility cantile, bool isborder)
            : this()
        {
            IsText = true;
            CanTile = cantile;
            IsBorder = true;
        }

        public bool IsFormatFirst()
        {
            // Rebuilds the brush before asking the image value, so the answer reflects the current
            // image brush; every other brush type answers false.
            if (brushType == TypeBrush.ImageBrush && imageBrushValue != null)
            {
                if (imageBrushValue != null)
                    MakeBrush();
                return ImageBrushValue.IsFormatFirst();
            }
            return false;
        }
        public string getfilename(bool isincludeBrushTypeNotImage)
        {
            // Only a URL containing a dot, such as "photo.png", is returned; a URL without one, or
            // a missing image value, gives null.
            if (ImageBrushValue != null && ImageBrushValue.ImageBrushUrl != null
                && ImageBrushValue.ImageBrushUrl.Contains("."))
            {
                return ImageBrushValue.ImageBrushUrl;
            }
            return null;
        }
        /// <summary>
        /// Derived from the brush type and image value on every read; assignments are ignored, and
        /// the TypeBrush and ImageBrushValue setters raise its change notification.
        /// </summary>
        public Visibility CilpVisibility
        {
            get
            {
                if (TypeBrush == TypeBrush.ImageBrush && ImageBrushValue != null)
                {
                    

                        return Visibility.Visible;
                    
                }
                return Visibility.Collapsed;

            }
            set
            {
            }
        }
        public BaseImage GetImage()
        {
            if (brushType == TypeBrush.ImageBrush && imageBrushValue != null)
            {
                return ImageBrushValue.ImageFrom;
            }

            return null;
        }
        public CustomerBrush(Brush brush)
        {
            // A null brush becomes a transparent color. Only an exact SolidColorBrush (GetType
            // equality, not subclasses) has its color copied, and in those two cases brushType
            // keeps its default enum value.
            if (brush == null)
            {
                SolidColor = Colors.Transparent ;
              
                return;
            }
            if (brush.GetType() == typeof(SolidColorBrush))
            {
                SolidColor = (brush as SolidColorBrush).Color;
            
                return;
            }

            // Any other brush is cast to GradientBrush, which gives null when it isn't one. It is
            // marked RadialGradientBrush whatever its gradient kind.
            GradientStopValues = new GradientStopValues(brush as GradientBrush);

            TypeBrush = TypeBrush.RadialGradientBrush;
        }

        public void needCutImage(Size containerSize)
        {
            // Forwards the container size to the image value's needCutImage, and only for image
            // brushes that have a value.
            if (brushType == TypeBrush.ImageBrush &&
                brushType == TypeBrush.ImageBrush && imageBrushValue != null)
            {
                imageBrushValue.needCutImage(containerSize);
            }
        }

        /// <summary>
        /// 清空图片数据
        /// </summary>
        public void ClearData()
        {
            // Keeps only the helper that matches the current type. After this, the TypeBrush
            // setter stops rebuilding until MakeBrush recreates the dropped helper with default
            // values.
            if (brushType != TypeBrush.ImageBrush)
                imageBrushValue = null;

            if (brushType != TypeBrush.RadialGradientBrush)
                gradientStopValues = null;
        }

        public void SetUsedTime()
        {
            // Any failure while marking the image as used is swallowed.
            try
            {
                if (brushType == TypeBrush.ImageBrush && imageBrushValue != null)
                {
                    imageBrushValue.AddUser();
                }
            }
            catch
            {
            }
        }

        public void SetUsedTime(string imageid, double w, double h)
        {
            // Unlike the parameterless overload, this one forwards whatever the brush type is.
            if (imageBrushValue != null)
            {
                imageBrushValue.SetUsedTime(imageid, w, h);
            }
        }

        /// <summary>
        /// 画刷是不是占用文本框
        /// </summary>
        [DataMember]
        public bool IsText
        {
            get;
            set;
        }

        /// <summary>
        /// 画刷是不是占用文本框边框
        /// </summary>
        [DataMember]
        public bool IsBorder
        {
            get;
            set;
        }

        private void GradientStopValues_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the active gradient updates LayouterBrush, so a leftover helper of another type
            // can't overwrite the brush being shown.
            if (e.PropertyName == "GradientBrush"
                && brushType == TypeBrush.RadialGradientBrush && gradientStopValues != null)
            {
                LayouterBrush = gradientStopValues.GradientBrush;
            }
        }

        private void ImageBrushValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Mirrors the gradient handler for image brushes, copying MyImageBrush into
            // LayouterBrush.
            if (e.PropertyName == "MyImageBrush"
                && brushType == TypeBrush.ImageBrush)
            {
                LayouterBrush = imageBrushValue.MyImageBrush;
            }
        }

        /// <summary>
        /// 画刷的类型
        /// </summary>        
        [DataMember]
        public TypeBrush TypeBrush
        {
            get
            {
                return brushType;
            }
            set
            {
                if (brushType == value)
                    return;

                // The undo entry is taken before the field changes, so it holds the old type.
                AddUndo(this, "TypeBrush", brushType, value);
                brushType = value;


              
                // While either helper is missing, or during undo initialization, the type is
                // stored silently, with no rebuild and no TypeBrush or CilpVisibility
                // notification. For example, a brush built from a SolidColorBrush has no helpers,
                // so setting it to ImageBrush only changes the field until MakeBrush runs.
                if (imageBrushValue == null || gradientStopValues == null)
                    return;
                if (UndoManager.IsIniting)
                    return;
                MakeBrush();
                RaisePropertyChanged("TypeBrush");
                RaisePropertyChanged("CilpVisibility");
            }
        }

        /// <summary>
        /// 扎染后的画刷
        /// </summary>
        public Brush LayouterBrush
        {
            get
            {
                return layouterBrush;
            }
            set
            {
                // Brushes are compared by reference, so a new brush object always notifies, even
                // when its color is the same.
                if (value != layouterBrush)
                {
                    layouterBrush = value;
                    RaisePropertyChanged("LayouterBrush");
                }
            }
        }

        /// <summary>
        /// 生成画刷
        /// </summary>
        public void MakeBrush()
        {
            // Both helpers are created on the first call whatever the current type, so later type
            // switches find data and the TypeBrush setter no longer returns early. IsText,
            // IsBorder and CanTile are set here because the ImageBrushValue setter copies them
            // only when it replaces an existing value.
            if (imageBrushValue == null)
            {
                ImageBrushValue = new ImageBrushValue("nullImage", false);
                imageBrushValue.IsBorder = true;
                imageBrushValue.IsText = true;
                imageBrushValue.CanTile = CanTile;
                imageBrushValue.MakeBrush();
            }

            if (gradientStopValues == null)
            {
                GradientStopValues = new GradientStopValues();
                gradientStopValues.MakeBrush();
            }

            if (TypeBrush == TypeBrush.SolidBrush)
            {
                LayouterBrush = new SolidColorBrush() { Color = SolidColor };
                // Solid colors are added to the shared used-color list each time the brush is
                // built.
                GlobalConfig.AddUsedColor(solidColor);
                return;
            }

            if (TypeBrush == TypeBrush.TransParent)
            {
                LayouterBrush = new SolidColorBrush() { Color = Colors.Transparent };
                return;
            }
            else if (TypeBrush == TypeBrush.RadialGradientBrush)
            {
                // Detaching first keeps exactly one subscription across repeated calls and stops
                // the handler reacting while the helper rebuilds; LayouterBrush is assigned
                // directly instead.
                gradientStopValues.PropertyChanged -= GradientStopValues_PropertyChanged;
                gradientStopValues.MakeBrush();
                LayouterBrush = gradientStopValues.GradientBrush;
                gradientStopValues.PropertyChanged += GradientStopValues_PropertyChanged;
            }
            else
            {

                // Any type other than solid, transparent or radial gradient is built as an image
                // brush.
                imageBrushValue.PropertyChanged -= ImageBrushValue_PropertyChanged;
                imageBrushValue.IsText = true;
                imageBrushValue.IsBorder = true;
                imageBrushValue.MakeBrush();
                LayouterBrush = imageBrushValue.MyImageBrush;
                imageBrushValue.PropertyChanged += ImageBrushValue_PropertyChanged;
            }
        }

        /// <summary>
        /// 图片画刷的值
        /// </summary>
        [DataMember]
        public ImageBrushValue ImageBrushValue
        {
            get
            {
                return imageBrushValue;
            }
            set
            {
                if (imageBrushValue != value)
                {
                    // Settings are copied only when an existing value is replaced; a first
                    // assignment leaves the new value's flags as they are. This setter records no
                    // undo entry.
                    if (imageBrushValue!=null && value != null)
                    {
                        value.IsText = true;
                        value.IsBorder = true;
                        value.CanTile = this.CanTile;
                    }
                    imageBrushValue = value;
                    RaisePropertyChanged("ImageBrushValue");
                    RaisePropertyChanged("CilpVisibility");
                }
            }
        }

        /// <summary>
        /// 纯色画刷的颜色
        /// </summary>
        [DataMember]
        public Color SolidColor
        {
            get
            {
                return solidColor;
            }
            set
            {
                if (solidColor != value)
                {
                    AddUndo(this, "SolidColor", solidColor, value);
                    solidColor = value;
                    // The shown brush is refreshed only for the solid type; for other types the
                    // color is kept for a later switch.
                    if (TypeBrush == TypeBrush.SolidBrush)
                        LayouterBrush = new SolidColorBrush() { Color = solidColor };
                    RaisePropertyChanged("SolidColor");
                }
            }
        }

        public ObservableCollection<Color> UsedColors
        {
            get
            {
                // Every instance returns the same global collection.
                return GlobalConfig.usedColors;
            }
        }

        /// <summary>
        /// 渐变色画刷的值
        /// </summary>
        [DataMember]
        public GradientStopValues GradientStopValues
        {
            get
            {
                return gradientStopValues;
            }
            set
            {
                // There is no equality check and no undo entry, so every assignment notifies,
                // including the null assignment in Dispose.
                gradientStopValues = value;
                RaisePropertyChanged("GradientStopValues");
            }
        }

        internal void AddUsedColor()
        {
            if (TypeBrush == TypeBrush.SolidBrush)
            {
                GlobalConfig.AddUsedColor(solidColor);
            }
        }


        #region IDisposable Members

        private bool _isImageBrushValueDisposed;

        protected void Dispose(bool disposing)
        {
            // The flag is set even when disposing is false, so a later Dispose(true) releases
            // nothing. Handlers are detached before each helper is disposed, and clearing goes
            // through the setters so bindings see the null values.
            if (!_isImageBrushValueDisposed)
            {
                if (disposing)
                {
                    if (gradientStopValues != null)
                    {
                        gradientStopValues.PropertyChanged -= GradientStopValues_PropertyChanged;
                        gradientStopValues.Dispose();
                        GradientStopValues = null;
                    }
                    if (ImageBrushValue != null)
                    {
                        imageBrushValue.PropertyChanged -= ImageBrushValue_PropertyChanged;
                        imageBrushValue.Dispose();
                        ImageBrushValue = null;
                    }
                    LayouterBrush = null;
                }
            }
            _isImageBrushValueDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
