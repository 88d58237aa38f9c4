using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Quarafen.ImageEditor
{
    /// <summary>
    /// The editor's shared view model: the tool menu, the tool being used (EditingProperty) and
    /// the zoom. The image itself lives in PropertyBase's static fields, so every tool works on
    /// the same picture.
    /// </summary>
    public class EditorViewModel : BaseViewModel
    {
        /// <summary>
        /// Busy state of the editor's waiting indicator, shown while a remote tool works.
        /// </summary>
        public static StaticLoader Loader = new StaticLoader();

        /// <summary>
        /// Loader for the editor's busy indicator to bind to.
        /// </summary>
        public StaticLoader BusyLoader
        {
            get { return Loader; }
        }

        /// <summary>
        /// Set while a tool applies its pending work; UpdateImage and SetToDefault clear it.
        /// </summary>
        public static bool isbusy = false;

        /// <summary>
        /// Zoom factor of the editing view (1 = 100%). Static so that the tool controls can keep
        /// their handles at a constant screen size.
        /// </summary>
        public static double scale = 1;

        public EditorViewModel(BitmapSource image, int actionindex)
            : this(image, CreateMenus(), actionindex)
        {
        }

        public EditorViewModel(string sourceimagePath, int actionindex)
            : this(LoadImage(sourceimagePath), CreateMenus(), actionindex)
        {
        }

        protected EditorViewModel(BitmapSource image, List<NavMenu> menus, int actionindex)
        {
            isbusy = false;
            scale = 1;
            PropertyBase.DefaultImage = image;
            Menus = menus;
            if (actionindex < 0 || actionindex >= menus.Count)
                actionindex = 0;
            SelectedMenu = menus[actionindex];
        }

        /// <summary>
        /// The editor's tools, in the order that actionindex counts.
        /// </summary>
        private static List<NavMenu> CreateMenus()
        {
            return new List<NavMenu>
            {
                new NavMenu { Text = "裁剪", p = new CutProperty() },
                new NavMenu { Text = "旋转", p = new RotateProperty() },
                new NavMenu { Text = "调色", p = new ColorProperty() },
                new NavMenu { Text = "魔棒", p = new MagicProperty() },
                new NavMenu { Text = "橡皮擦", p = new EraserProperty() },
                new NavMenu { Text = "画笔", p = new PaintProperty() },
                new NavMenu { Text = "特效", p = new ListEffectProperty
                    {
                        Effects = new List<EffectProperty>
                        {
                            new EffectProperty { Title = "马赛克", Effect = new PixelateEffect() },
                            new EffectProperty { Title = "径向模糊", Effect = new ZoomBlurEffect() },
                        }
                    } },
                new NavMenu { Text = "抠图", p = new MatProperty() },
                new NavMenu { Text = "美肤", p = new SkinProperty() },
                new NavMenu { Text = "换天空", p = new SkyChangeProperty() },
                new NavMenu { Text = "消除笔", p = new DewaterProperty() },
            };
        }

        private static BitmapSource LoadImage(string path)
        {
            BitmapImage image = new BitmapImage();
            using (Stream stream = File.OpenRead(path))
            {
                image.SetSource(stream);
            }
            return image;
        }

        public List<NavMenu> Menus { get; private set; }

        private NavMenu selectedMenu;
        private NavMenu pendingMenu;
        /// <summary>
        /// Choosing another tool first settles the current tool's pending work: IsAutoCatch true
        /// applies it, false drops nothing, null asks the user (CatchConfirm); answering no keeps
        /// the current tool.
        /// </summary>
        public NavMenu SelectedMenu
        {
            get { return selectedMenu; }
            set
            {
                if (value == null || value == selectedMenu || pendingMenu != null)
                    return;
                PropertyBase current = EditingProperty;
                bool? autocatch = current == null ? false : current.IsAutoCatch(value.GetNewProperty());
                if (autocatch == true)
                {
                    current.UnloadCatch();
                }
                else if (autocatch == null)
                {
                    pendingMenu = value;
                    CatchConfirm confirm = new CatchConfirm();
                    EventHandler closed = null;
                    closed = delegate(object s, EventArgs e)
                    {
                        confirm.Closed -= closed;
                        NavMenu next = pendingMenu;
                        pendingMenu = null;
                        if (confirm.DialogResult == true)
                        {
                            current.UnloadCatch();
                            ChangeMenu(next);
                        }
                        else
                        {
                            isbusy = false;
                            RaisePropertyChanged("SelectedMenu");
                        }
                    };
                    confirm.Closed += closed;
                    confirm.Show();
                    return;
                }
                ChangeMenu(value);
            }
        }

        private void ChangeMenu(NavMenu menu)
        {
            if (EditingProperty != null)
                EditingProperty.PropertyChanged -= EditingProperty_PropertyChanged;
            selectedMenu = menu;
            // The brushes' shared image is the last tool's (画笔 leaves a blank one); the new tool's brushes fill it afresh.
            NormalBrush.editingImage = null;
            EditingProperty = menu.GetNewProperty();
            if (EditingProperty != null)
                EditingProperty.PropertyChanged += EditingProperty_PropertyChanged;
            RaisePropertyChanged("SelectedMenu");
            RaisePropertyChanged("EditingProperty");
            RaisePropertyChanged("ScaledWidth");
            RaisePropertyChanged("ScaledHeight");
        }

        private void EditingProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ImageWidth" || e.PropertyName == "ImageHeight" || e.PropertyName == "EditingImage")
            {
                RaisePropertyChanged("ScaledWidth");
                RaisePropertyChanged("ScaledHeight");
            }
        }

        /// <summary>
        /// The tool being used; its control and panel are bound to it.
        /// </summary>
        public PropertyBase EditingProperty { get; private set; }

        /// <summary>
        /// Zoom in percent (100 = actual size), the value the adorners take.
        /// </summary>
        public double ScaleValue
        {
            get { return scale * 100; }
            set
            {
                if (value <= 0)
                    return;
                scale = value / 100;
                RaisePropertyChanged("ScaleValue");
                RaisePropertyChanged("ScaledWidth");
                RaisePropertyChanged("ScaledHeight");
            }
        }

        /// <summary>
        /// Size of the image on screen at the current zoom.
        /// </summary>
        public double ScaledWidth
        {
            get { return PropertyBase.imageWidth * scale; }
        }

        public double ScaledHeight
        {
            get { return PropertyBase.imageHeight * scale; }
        }

        private double windowWidth;
        /// <summary>
        /// Size of the view that shows the image; a new size zooms the image to fit in it (never
        /// above 100%).
        /// </summary>
        public double WindowWidth
        {
            get { return windowWidth; }
            set
            {
                windowWidth = value;
                RaisePropertyChanged("WindowWidth");
                FitToWindow();
            }
        }

        private double windowHeight;
        public double WindowHeight
        {
            get { return windowHeight; }
            set
            {
                windowHeight = value;
                RaisePropertyChanged("WindowHeight");
                FitToWindow();
            }
        }

        private void FitToWindow()
        {
            if (windowWidth <= 0 || windowHeight <= 0 || PropertyBase.imageWidth <= 0 || PropertyBase.imageHeight <= 0)
                return;
            double fit = Math.Min(windowWidth / PropertyBase.imageWidth, windowHeight / PropertyBase.imageHeight);
            ScaleValue = Math.Min(1, fit) * 100;
        }
    }
}
