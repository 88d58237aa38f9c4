/*
 * Code-behind for a user control that edits an image brush bound through DataContext as an
 * ImageBrushValue, with Prisoner as the movable, resizable frame inside Prison. Mouse-down and
 * mouse-up on Prisoner bracket a drag so that its size and translation changes are tracked
 * together. Dropped files are routed by IsMask and by file count: mask drops and single non-GIF
 * images replace the current image through MainPage.viewModel, while GIFs and multi-file drops go
 * to AddPages. The IsMask and IsFormat dependency properties only toggle which buttons show and
 * what ChangeButton passes as its command parameter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Controls.Primitives;
using ZXing;
using ValriLia.Web.Models;


namespace ValriLia
{
    public partial class ImageBrushControl : UserControl
    {

        public ImageBrushControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Created on each mouse-down, so each drag has its own tracker of Width, Height, TranX
        /// and TranY on the current DataContext.
        /// </summary>
        UndoablePropertys undops;


        /// <summary>
        /// Runs when the fixed-size box is ticked: Prisoner's current size is fitted against the
        /// selected container if one exists, otherwise against the selected paper, and the fitted
        /// size replaces Prisoner's size.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // With no bound image there is nothing to fit, so Prisoner keeps its size and
            // IsFixSize stays unchanged.
            if (DataContext == null)
                return;
            Size s;
            if (MainPage.viewModel.SelectedContainer != null)
            {
                s = MainPage.viewModel.SelectedContainer.FitSize(new Size(Prisoner.Width, Prisoner.Height), DataContext as ImageBrushValue);
            }
            else
            {
                 s = MainPage.viewModel.SelectedPaper.FitSize(new Size(Prisoner.Width, Prisoner.Height), DataContext as ImageBrushValue);
            }
            Prisoner.Width = s.Width;
            Prisoner.Height = s.Height;
            // IsFixSize is set after the fitted size is applied; the unchecked handler clears it.
            Prisoner.IsFixSize = true;
        }

        public bool IsMask
        {
            get { return (bool)GetValue(IsMaskProperty); }
            set { SetValue(IsMaskProperty, value); }
        }
        public static readonly DependencyProperty IsMaskProperty =
            DependencyProperty.Register("IsMask", typeof(bool), typeof(ImageBrushControl), new PropertyMetadata(false, IsMaskPropertyChanged));

        /// <summary>
        /// True shows the fx panel and ChangeMaskButton and hides ChangeButton; false does the
        /// reverse, so exactly one of the two change buttons is visible.
        /// </summary>
        private static void IsMaskPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            
            ImageBrushControl con = d as ImageBrushControl;
            con.fx.Visibility = (bool)e.NewValue ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            con.ChangeMaskButton.Visibility = (bool)e.NewValue ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            con.ChangeButton.Visibility = (bool)e.NewValue ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        public bool IsFormat
        {
            get { return (bool)GetValue(IsFormatProperty); }
            set { SetValue(IsFormatProperty, value); }
        }
        public static readonly DependencyProperty IsFormatProperty =
            DependencyProperty.Register("IsFormat", typeof(bool), typeof(ImageBrushControl), new PropertyMetadata(false, IsFormatChanged));

        /// <summary>
        /// ChangeButton's CommandParameter mirrors the new IsFormat value, so whatever command it
        /// triggers receives true or false.
        /// </summary>
        private static void IsFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageBrushControl con = d as ImageBrushControl;
            if ((bool)e.NewValue)
            {
                con.ChangeButton.CommandParameter = true;
            }
            else
            {
                con.ChangeButton.CommandParameter = false;
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            Prisoner.IsFixSize = false;
        }

        /// <summary>
        /// Prison and Prison1 are both kept at the floor's exact size, so the two overlaid layers
        /// always cover the same area.
        /// </summary>
        private void PrisonFloor_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Prison.Width = e.NewSize.Width;
            Prison.Height = e.NewSize.Height;
            Prison1.Width = e.NewSize.Width;
            Prison1.Height = e.NewSize.Height;
        }

        /// <summary>
        /// Passes the ratio of the image size to the Prison size, so Prisoner's handles can be
        /// scaled; for example a 400-wide image in a 200-wide Prison gives a horizontal factor of
        /// 2.
        /// </summary>
        private void Imagebase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (DataContext != null)
                Prisoner.UpdateButtonSize(Imagebase.Width / Prison.Width, Imagebase.Height / Prison.Height);
        }

        private void Prisoner_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The tracker snapshots the four properties before the drag starts, so mouse-up can
            // compare against these starting values.
            undops = new UndoablePropertys(Prisoner.DataContext, new string[] { "Width", "Height", "TranY", "TranX" });
        }

        /// <summary>
        /// Mouse-up closes the drag started on mouse-down; a release with no earlier press in this
        /// control finds undops null and records nothing.
        /// </summary>
        private void Prisoner_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (undops != null)
                undops.PropertysChanged();
        }

        /// <summary>
        /// Routing: in mask mode only files[0] is used; otherwise one GIF or several files become
        /// pages, and a single non-GIF file replaces the current image.
        /// </summary>
        private void PrisonFloor_Drop(object sender, DragEventArgs e)
        {
            if (e.Data != null)
            {
                FileInfo[] files = e.Data.GetData(DataFormats.FileDrop) as FileInfo[];
                if (IsMask)
                {
                    // The image is registered as a mask resource, with 1500 passed as given to
                    // AddBaseImage.
                    BaseImage img = MoldViewModel.AddBaseImage(files[0], 1500, ResourceTypeEnum.ImageMask);
                    // A NaN or zero width or height means the image could not be loaded, so the
                    // user is told it is too large or memory ran out, and the brush is left
                    // unchanged.
                    if (img != null && (double.IsNaN(img.Width) || double.IsNaN(img.Height) || img.Height == 0d || img.Width == 0d))
                    {
                        MessageBox.Show("图片太大或内存不足");
                        return;
                    }
                    if (img != null)
                    {
                        MainPage.viewModel.ChangeImageByImageName(DataContext as ImageBrushValue, img.ID, ResourceTypeEnum.Image);
                    }
                }
                else
                {
                    if (Helps.Count(files) == 1)
                    {
                        if (System.IO.Path.GetExtension(files.First().Name).ToLower() == ".gif")
                        {
                            MainPage.viewModel.AddPages(DataContext as ImageBrushValue,files,IsMask);
                        }
                        else
                        {
                            insertbyinfocreatepaperorlayer(files.First());
                        }
                    }
                    else
                    {
                        MainPage.viewModel.AddPages(DataContext as ImageBrushValue, files, IsMask);
                    }
                }
            }

        }

        /// <summary>
        /// Replaces the bound brush's image with the given file, reusing an already-registered
        /// image, registering a file that already sits in the resource image folder, or importing
        /// and, if needed, cropping it first.
        /// </summary>
        private void insertbyinfocreatepaperorlayer(FileInfo file)
        {
            try
            {
                ImageBrushValue nowimage = DataContext as ImageBrushValue;

                string extension = file.Extension.ToLower();
                // Normalises the extension: ".JPEG", ".bmp", ".tif" and ".tiff" all become ".jpg",
                // and anything other than ".jpg" or ".png" falls back to ".jpg", so ".gif" also
                // becomes ".jpg".
                extension = extension.Replace(".jpeg", ".jpg").Replace(".bmp", ".jpg").Replace(".tiff", ".jpg").Replace(".tif", ".jpg");
                if (extension != ".jpg" && extension != ".png")
                {
                    extension = ".jpg";
                }
                // A fresh GUID name keeps each imported copy from overwriting an earlier one in
                // the resource store.
                string filename = Guid.NewGuid().ToString() + extension;
                if (!MoldViewModel.IsInLayouterImages(file, ResourceTypeEnum.Image))
                {
                    // A file already inside the resource image folder is registered under its own
                    // name rather than copied again.
                    if (file.DirectoryName.ToLower() == (Config.resourcePath + "\\image").ToLower() && Helps.IsImage(file.Extension))
                    {
                        // It becomes a mask resource only in mask mode and when the brush cannot
                        // tile; otherwise it is a plain image.
                        BaseImage img = new BaseImage(file.Name, (IsMask && nowimage.CanTile == System.Windows.Visibility.Collapsed) ? ResourceTypeEnum.ImageMask : ResourceTypeEnum.Image);
                        MoldViewModel.AddToLayouterImages(img);
                        MainPage.viewModel.ChangeImageByImageName(DataContext as ImageBrushValue, img.ID, ResourceTypeEnum.Image);
                    }
                    else
                    {

                        // Copies the file into the store under the new name and returns a value
                        // that selects one of four outcomes in the branches below.
                        double per = LoadUtils.InsertImageFromFileInfo(file, filename, ResourceTypeEnum.Image, GlobalConfig.FixPX, false);
                        // A result above 0.9, or any positive result while FixPX is other than -1,
                        // is accepted as is; 0 means a bad or empty file, -1 means too large, and
                        // any other value opens the crop dialog.
                        if (per > 0.9 || (GlobalConfig.FixPX != -1 && per > 0))
                        {
                            BaseImage img = new BaseImage(filename, ResourceTypeEnum.Image);
                            img.LocalFileName = file.FullName;
                            img.Length = file.Length;
                            MoldViewModel.AddToLayouterImages(img);
                            MainPage.viewModel.ChangeImageByImageName(DataContext as ImageBrushValue, img.ID, ResourceTypeEnum.Image);
                        }
                        else
                        {
                            if (per == 0d)
                            {
                                MessageBox.Show("错误的文件格式或文件为空！");
                            }
                            else
                            {
                                if (per == -1d)
                                {
                                    MessageBox.Show("文件过大！");
                                }
                                else
                                {
                                    // The crop dialog is given the generated name, source path,
                                    // extension, length and the returned value, and writes its
                                    // result under the generated name.
                                    var icc = new ImageCutControl(filename, file.FullName, file.Extension, file.Length, per, ResourceTypeEnum.Image);
                                    // The handler is declared as null first so the lambda can
                                    // refer to itself and unsubscribe when the dialog closes.
                                    EventHandler windowcloseevent = null;
                                    windowcloseevent = (closedsender, closedargs) =>
                                    {


                                        icc.Closed -= windowcloseevent;
                                        icc = null;
                                        // The image is reloaded from the generated name once the
                                        // dialog has written it; a zero width or height means it
                                        // could not be loaded into memory.
                                        BaseImage img = new BaseImage(filename, ResourceTypeEnum.Image);
                                        if (img.Width == 0d || img.Height == 0d)
                                        {
                                            MessageBox.Show("您的内存不足，无法加载图片!重启软件后再试看看！");
                                            img = null;
                                            return;
                                        }
                                        MoldViewModel.AddToLayouterImages(img);
                                        MainPage.viewModel.ChangeImageByImageName(DataContext as ImageBrushValue, img.ID, ResourceTypeEnum.Image);
                                    };
                                    icc.Closed += windowcloseevent;
                                    icc.ShowDialog();
                                }

                            }

                        }
                    }
                }
                else
                {
                    // The file was imported before, so the existing resource's ID is reused
                    // instead of importing a second copy.
                    MainPage.viewModel.ChangeImageByImageName(DataContext as ImageBrushValue, MoldViewModel.isuploaded(file, ResourceTypeEnum.Image).ID, ResourceTypeEnum.Image);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
