/*
 * Sets up an eraser tool for the image editor. The constructor registers one white, fully opaque
 * brush and requires login, and two commands do the work. OK runs UserCatch, which raises
 * CatchCommandEvent only when something has been painted on the editing image, then resets the
 * painted state and tells the selected tool to clear. Clear resets the shared changed flag and the
 * painted state and raises "Clear" notifications. The static flag is shared by every instance and
 * decides what IsAutoCatch returns.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GeneralInterFace;

namespace Quarafen.ImageEditor
{
    public class DewaterProperty : EraserPropertyBase
    {
        //图像是否被修改过
        public static bool isImageChanged = false;
        public override event EventHandler CatchCommandEvent;//捕获图像事件
        private int selectedIndex=0;
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { selectedIndex = value; RaisePropertyChanged("SelectedIndex"); }
        }

        /// <summary>
        /// Returns null while the shared flag is set and false otherwise; the flag is not reset
        /// here, so null keeps coming back until clearPoints runs.
        /// </summary>
        public override bool? IsAutoCatch(PropertyBase newproperty)//是否自动捕获图像改变事件
        {
            if (isImageChanged)
            {
                return null;
            }
            return false;
        }
        #region "属性"
        private double width = 0;
        public double Width//源图像宽
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
                RaisePropertyChanged("Width");
            }
        }

        private double height = 0;
        public double Height//源图像高
        {
            get { return height; }
            set
            {
                height = value;
                RaisePropertyChanged("Height");
            }
        }

        public DewaterProperty()
        {
            // Opacity 255 is the byte maximum, so strokes from this brush are fully opaque.
            this.tools.Add(new MatBrush()
            {
                Title = "消除笔",
                Opacity = 255,
                BrushColor = Colors.White,
                Hardness = 1
            });
            this.MustLogin = true;
        }
        private ICommand okCommand;
        public ICommand OKCommand
        {
            get
            {
                if (okCommand == null)
                {
                    okCommand = new ExcuteCommand(this.UserCatch);
                }

                return okCommand;
            }
        }

        private ICommand clearCommand;
        public ICommand ClearCommand
        {
            get
            {
                if (clearCommand == null)
                {
                    clearCommand = new ExcuteCommand(clearPoints);
                }
                return clearCommand;
            }
        }

        private void clearPoints()
        {
            // The flag and painted state are reset before the notifications, so listeners handling
            // "Clear" already see the cleared state.
            DewaterProperty.isImageChanged = false;
            SetUnPainted();
            RaisePropertyChanged("Clear");
            if(SelectedTool!=null)
            SelectedTool.RaisePropertyChanged("Clear");
        }

        #region "函数"
        //绘制路径落定
        public override void UserCatch()
        {
                if (this.EditingImage == null) return;//为空则返回

            // The event is raised before SetUnPainted so handlers still see the painted strokes;
            // with no strokes the user is asked to paint the object to remove first.
            bool isPainted = this.IsPainted();
            if (isPainted)
            {
                this.CatchCommandEvent(this,null);
                SetUnPainted();
                if (SelectedTool != null)
                    SelectedTool.RaisePropertyChanged("Clear");
            }
            else
            {
                MessageBox.Show("请在画布涂出要去除的对象");
            }
        }

        //文件移除后清除缓冲
        public override void UnloadCatch()
        {
            // Changes no state here; it only raises an "UpdateImage" notification.
            RaisePropertyChanged("UpdateImage");
        }
        #endregion
        #endregion
    }
}
