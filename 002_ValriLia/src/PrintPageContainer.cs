/*
 * Wraps a PaperContainer so the paper appears on the design canvas with a transparent fill. Size
 * is copied from the paper at construction, and both reset methods clear rotation, return to the
 * canvas origin and take the paper's size again.
 */
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using ImageTools;
namespace ValriLia {
    /// <summary>
    /// デザイン画面に表示される、用紙を表します
    /// </summary>
    [DataContract]
    public class PrintPageContainer : ContainerBase {
        private PaperContainer child;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="p">表示する用紙</param>
        public PrintPageContainer(PaperContainer p) {
            this.Fill = new CustomerBrush(false, Visibility.Visible, false);
            // Set on the brush just created above, so Fill must be assigned first.
            this.Fill.TypeBrush = TypeBrush.TransParent;
            child = p;
            // Copied once; later changes to the paper's size show only after a reset.
            Width = p.Width;
            Height = p.Height;
        }
        /// <summary>
        /// リサイズされた際に使用されます。
        /// サイズを用紙のサイズに戻します。
        /// </summary>
        public override void resetsize() {
            RotateAngle = 0;
            // Reads through Child, so a replaced paper's size is used.
            Width = Child.Width;
            Height = Child.Height;
            CanvasLeft = 0;
            CanvasTop = 0;
        }
        /// <summary>
        /// 回転と座標を戻し、サイズを用紙のサイズに戻します。
        /// </summary>
        public override void resetFitSize() {
            RotateAngle = 0;
            Width = Child.Width;
            Height = Child.Height;
            CanvasLeft = 0;
            CanvasTop = 0;
        }
        /// <summary>
        /// ブラシを作成します
        /// </summary>
        public override void MakeBrush() {
            base.MakeBrush();
        }

        /// <summary>
        /// Setting this does not resize the container until a reset is called.
        /// </summary>
        public PaperContainer Child {
            get { return child; }
            set { child = value; }
        }
    }
}
