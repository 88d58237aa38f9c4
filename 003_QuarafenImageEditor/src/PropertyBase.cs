/*
 * Base view model for tool properties; image, size, colour, save and payment state live in static
 * fields, so every instance reads and writes the same values. Setting DefaultImage also sets
 * editingImage and the image size. The EditingImage setter updates the size and drops
 * NormalBrush.editingImage when its pixel size no longer matches. UpdateImage is the path after a
 * tool applies: it stores the new image, resets size and the catch flag, calls SetToDefault, and
 * schedules delayed garbage collections. UnloadCatch and SetToDefault set and clear
 * EditorViewModel.isbusy, and subclasses extend both.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Quarafen.ImageEditor
{
    public abstract class PropertyBase : BaseViewModel
    {

        /// <summary>
        /// 窗口关闭
        /// </summary>
        public static bool AppUnloading { get; set; }

        #region 付费功能
        /// <summary>
        /// 必须要登陆之后才能使用
        /// </summary>
        public virtual bool MustLogin { get; set; }

        /// <summary>
        /// Static, so setting MustPay on one tool changes it for all, though the change notice is
        /// raised only on that instance.
        /// </summary>
        public static bool mustPay = false;
        /// <summary>
        /// 必须要付费才能使用
        /// </summary>
        public virtual bool MustPay
        {
            get { return mustPay; }
            set
            {
                mustPay = value;
                RaisePropertyChanged("MustPay");
            }
        }
        #endregion

        #region 控制
        /// <summary>
        /// Backed by the static effectControl, so every property instance shares one control.
        /// </summary>
        public virtual ListEraserableEffectControl EffectControl
        {
            get { return effectControl; }
            set
            {
                effectControl = value;
                RaisePropertyChanged("EffectControl");
            }
        }
        #endregion

        #region CatchBefore
        /// <summary>
        /// 拦截Before
        /// </summary>
        public static ListEraserableEffectControl effectControl;

        /// <summary>
        /// 拦截事件,整个工具里面,只允许有一个工具有这个事件
        /// </summary>
        public virtual event EventHandler CatchCommandEvent;
        /// <summary>
        /// 提示用户,可不可以抛弃,如果用户选择Yes,则UnloadCatch,如果用户选择No,用可以返回,此时selectionChange应该为false
        /// 用户选择Yes和No后,均会将EditorViewodel.isbusy=false;
        /// </summary>
        public virtual void UserCatch() 
        {
            
        }
        /// <summary>
        /// 拦截完成
        /// </summary>
        public virtual void UnloadCatch()
        {
            // The base marks the editor busy; overrides decide whether pending paint calls for
            // this.
            EditorViewModel.isbusy = true;
        }
        /// <summary>
        /// 操作完成
        /// </summary>
        public virtual void SetToDefault()
        {
            // The base clears the busy flag; overrides call it before resetting their own state.
            EditorViewModel.isbusy = false;
        }
       #endregion

        #region ImageSize
        /// <summary>
        /// 工具应用的图片宽度
        /// </summary>
        public static int imageWidth = 100;

        /// <summary>
        /// 工具应用的图片高度
        /// </summary>
        public static int imageHeight = 100;

        /// <summary>
        /// 工具处理的图片宽度
        /// </summary>
        public virtual int ImageWidth
        {
            get { return imageWidth; }
            set
            {
                // Zero maps to 100, so this setter never stores a width of 0; other values,
                // negative ones included, are stored as given.
                if (value == 0)
                { imageWidth = 100; }
                else
                { imageWidth = value; }
                RaisePropertyChanged("ImageWidth");
            }
        }
        /// <summary>
        /// 工具处理的图像高度
        /// </summary>
        public virtual int ImageHeight
        {
            get { return imageHeight; }
            set 
            {
                if (value == 0)
                { imageHeight = 100; }
                else
                { imageHeight = value; }
                RaisePropertyChanged("ImageHeight");
            }
        }

        /// <summary>
        /// 将工具属性的图片宽度匹配到默认
        /// </summary>
        public static void SetToDefaultSize()
        {
            // Without an editing image the previous size stays.
            if (editingImage != null)
            {
                imageWidth = editingImage.PixelWidth;
                imageHeight = editingImage.PixelHeight;
            }
        }
        #endregion

        #region 颜色属性
        public static bool isColor = true;

        /// <summary>
        /// 当前应用是彩色还是灰度
        /// </summary>
        public virtual bool IsColor
        {
            get { return isColor; }
            set 
            {
                if (!value)
                { isColor = false; }
                else
                { isColor = value; }
                RaisePropertyChanged("IsColor"); 
            }
        }

        /// <summary>
        /// 是否保存过
        /// </summary>
        public static bool isSave = false;
        /// <summary>
        /// 是否保存过
        /// </summary>
        public virtual bool IsSave
        {
            get { return isSave; }
            set 
            {
                if (!value)
                { isSave = false; }
                else
                { isSave = value; }
                RaisePropertyChanged("IsSave"); 
            }
        }

        /// <summary>
        /// 是否是彩色
        /// </summary>
        public static bool isColorImage = false;
        /// <summary>
        /// 当前应用是彩色还是灰度
        /// </summary>
        public virtual bool IsColorImage
        {
            get { return isColorImage; }
            set
            {
                if (!value)
                { isColorImage = false; }
                else
                { isColorImage = value; }
                RaisePropertyChanged("IsColorImage"); 
            }
        }
        #endregion

        #region 工具属性
        /// <summary>
        /// 这个属性，会作为图片处理工具的标题显示在编辑器管理器窗口上。
        /// </summary>
        public virtual string Title { get; set; }
        #endregion

        #region Image
        private static BitmapSource defaultImage;

        /// <summary>
        /// 应用初始图片,用于工具处理整个图片
        /// </summary>
        internal static BitmapSource DefaultImage
        {
            get { return defaultImage; }
            set
            {
                // Setting the default also replaces the editing image; a null value leaves the
                // last width and height in place.
                defaultImage = value;
                editingImage = value;
                if (value == null) return;
                imageWidth = value.PixelWidth;
                imageHeight = value.PixelHeight;
            }
        }
        /// <summary>
        /// 工具正在处理的图像
        /// 在工具成功应用同时更新到整个应用
        /// 为了保证其他工具链接到最新的图片
        /// 并且撤销恢复正常的时候，能够显示上一步的图片
        /// </summary>
        internal static BitmapSource editingImage;

        /// <summary>
        /// <see cref="PropertyBase.editingImage"/>的包装，以便绑定。
        /// </summary>
        public virtual BitmapSource EditingImage
        {
            get { return editingImage; }
            set
            {
                editingImage = value;
                if (editingImage != null)
                {
                    // Goes through the ImageWidth and ImageHeight setters, so a null image gives
                    // the 100 by 100 fallback.
                    ImageWidth = value.PixelWidth;
                    ImageHeight = value.PixelHeight;
                }
                else
                {
                    ImageWidth = 100;
                    ImageHeight = 100;
                }
                if (NormalBrush.editingImage != null)
                {
                    // The brushes' cached image survives only when its pixel size matches: an
                    // 800x600 cache stays for an 800x600 image but is dropped for 600x800 or for
                    // null.
                    if (editingImage == null || NormalBrush.editingImage.PixelWidth != editingImage.PixelWidth || NormalBrush.editingImage.PixelHeight != editingImage.PixelHeight)
                    {
                        NormalBrush.editingImage = null;
                    }
                }
                // Every image change ends with the busy flag cleared.
                RaisePropertyChanged("EditingImage"); EditorViewModel.isbusy = false;
            }
        }
        /// <summary>
        /// 是否自动应用之前挂起的属性
        /// </summary>
        /// <param name="newproperty">新的属性，或者空，空代表鼠标点Image。可以根据这个属性判断对这样的改变，是否应用效果。其中后者已经考虑为改变。</param>
        public virtual bool? IsAutoCatch(PropertyBase newproperty)
        {
            // The base never decides either way; subclasses return true or false when they can.
            return null;
        }
        /// <summary>
        /// 提示用户是否要应用之前挂起的属性。
        /// </summary>
        public virtual bool IsCatchBeforeUnload
        {
            get;
            set;
        }
        /// <summary>
        /// 从工具应用完成后图片更新整个应用
        /// 为所有工具提供最新图片
        /// 注意：由于是替换，就不会再显示到工具监控窗口了。
        /// </summary>
        /// <param name="image">把这个图像，设定为editingImage</param>
        public virtual void UpdateImage(BitmapSource image)
        {
            // image must not be null, since PixelWidth is read right after; SetToDefault then
            // resets each subclass's pending state.
            EditingImage = image; IsCatchBeforeUnload = false;
            ImageWidth = image.PixelWidth; ImageHeight = image.PixelHeight;
            SetToDefault();
            clearMemory();
        }

        private void clearMemory()
        {
            // The first tick fires 2000 ms after the call and raises the interval to 3000; the
            // second tick fires 3000 ms later, sees 3000 and stops, so GC.Collect runs twice,
            // about 2 s and 5 s after the call.
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            timer.Tick += new EventHandler((sender, e) =>
            {
                GC.Collect();
                if (timer.Interval == TimeSpan.FromMilliseconds(3000))
                {
                    timer.Stop();
                }
                timer.Interval += TimeSpan.FromMilliseconds(1000);
            });
            timer.Interval = TimeSpan.FromMilliseconds(2000);
            timer.Start();
        }
        #endregion
    }
}
