/*
 * Cutout panel. It requires login, offers four cutout modes and has the same three-tool eraser set
 * as the eraser panel, with a cutout-specific first brush. UserCatch refuses images under 32
 * pixels on a side and otherwise raises CatchCommandEvent. UnloadCatch either commits painted
 * edits or adopts the shared MattedImage as EditingImage. In both cases it clears MattedImage and
 * the static NormalBrush.editingImage.
 */
namespace Quarafen.ImageEditor
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using Quarafen.ImageEditor;
    using GeneralInterFace;

    public class MatProperty : EraserPropertyBase
    {
        // Methods
        public override event EventHandler CatchCommandEvent;

        public MatProperty()
        {
            this.MustLogin = true;
            // MatModeClasses and SelectedMatModeClass are static, so each new instance rebuilds
            // the shared list and resets the selection to the first mode.
            MatModeClasses = new List<MatModeClass>();
            MatModeClasses.Add(new MatModeClass("通用抠图", MatMode.Auto));
            MatModeClasses.Add(new MatModeClass("物品抠图", MatMode.Goods));
            MatModeClasses.Add(new MatModeClass("人物抠图", MatMode.Human));
            MatModeClasses.Add(new MatModeClass("图标Logo", MatMode.Logo));
            SelectedMatModeClass = MatModeClasses[0];
            this.tools.Add(new MatNormalBrush() { Title = "橡皮擦", Opacity = 255 });
            this.tools.Add(new MagicBrush() { Title = "背景橡皮擦" });
            this.tools.Add(new RevertBrush() { Title = "还原笔", Opacity = 255 });
        }

        public override bool? IsAutoCatch(PropertyBase newproperty)
        {
            // Always null, whatever state the tools are in.
            return null;
        }

        public override void UnloadCatch()
        {
            if (tools[0].IsPainted != null || tools[1].IsPainted != null || tools[2].IsPainted != null)
            {
                EditorViewModel.isbusy = true;
                CatchCommandEvent(this, null);
            }
            else
            {
                // With no brush strokes, the stored cutout result becomes the editing image; if
                // MattedImage is null, EditingImage becomes null.
                EditingImage = MattedImage;
            }
            // Clearing happens on both branches, so a later unload cannot reuse a previous cutout
            // result.
            MattedImage = null;
            NormalBrush.editingImage = null;
        }

        // Properties
        public static List<MatModeClass> MatModeClasses { get; set; }

        public ICommand OKCommand
        {
            get
            {
                if (this.okCommand == null)
                {
                    this.okCommand = new ExcuteCommand(new Action(this.UserCatch));
                }
                return this.okCommand;
            }
        }

        public static MatModeClass SelectedMatModeClass { get; set; }

        public override void UserCatch()
        {
            // 0x20 is 32; either side below that is refused with a message box and no event.
            if ((base.ImageWidth < 0x20) || (base.ImageHeight < 0x20))
            {
                MessageBox.Show("抠图区域小于32px，无法抠图！");
            }
            else
            {
                this.CatchCommandEvent(this, null);
            }
            
        }

        // Fields
        private ICommand okCommand;
        public static BitmapSource MattedImage { get; set; }
    }
}
