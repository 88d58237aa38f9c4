/*
 * Holds beauty-filter settings for sharpen, smooth and whiten (defaults 1, 0.8 and 1) plus the
 * source width and height, each raising a change notification when set. OK runs UserCatch, which
 * marks the image changed and raises CatchCommandEvent. IsAutoCatch then reports that change once:
 * it returns null and clears the flag, and it returns false on every later call until the next
 * UserCatch.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GeneralInterFace;
namespace Quarafen.ImageEditor
{
    public class SkinProperty:PropertyBase
    {
        private double sharp = 1;//锐化等级
        private double smooth = 0.8;//磨皮
        private double white = 1;//美白
        public override event EventHandler CatchCommandEvent;//触发捕获图像事件
        /// <summary>
        /// Per instance; only UserCatch sets it, and the first IsAutoCatch that sees it resets it.
        /// </summary>
        private bool isImageChanged = false;
        public override bool? IsAutoCatch(PropertyBase newproperty)//获取更新时机
        {
            if (isImageChanged)
            {
                isImageChanged = false;
                return null;
            }
            return false;
        }

        #region "属性"
        private double width;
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

        private double height;
        public double Height//源图像高
        {
            get { return height; }
            set { height = value;
            RaisePropertyChanged("Height");
            }
        }
        public double Sharp//锐化
        {
            get
            {
                return sharp;
            }
            set
            {
                sharp = value;

                RaisePropertyChanged("Sharp");
            }
        }

        public double Smooth//光滑
        {
            get
            {
                return smooth;
            }
            set
            {
                smooth = value;
                RaisePropertyChanged("Smooth");
            }
        }
        public double White//白
        {
            get
            {
                return white;
            }
            set
            {
                white = value;
                RaisePropertyChanged("White");
            }
        }
        private ICommand okCommand;//保存命令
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

        #endregion
        #region "函数"
        public override void UserCatch()
        {
            // The flag is set before the event, so an IsAutoCatch call during or after the
            // handlers already returns null.
            isImageChanged = true;
           CatchCommandEvent(this, null);
        }
        public override void UnloadCatch()
        {
            // Changes no state here; it only raises an "UpdateImage" notification.
            RaisePropertyChanged("UpdateImage");
        }
        #endregion
    }
}
