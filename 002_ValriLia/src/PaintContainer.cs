/*
 * A container that pairs a Paper with a WriteableBitmap used as its painting surface. The bitmap
 * is created in the constructor from the paper's size. BMP and Child notify bindings when they are
 * replaced.
 */
using System.Windows.Media.Imaging;
using System.Runtime.Serialization;
namespace ValriLia
{
    [DataContract]
    public class PaintContainer:ContainerBase
    {
        WriteableBitmap bmp;
        Paper child;
        /// <summary>
        /// paper must not be null. Its Width and Height are cut to whole pixels, so 90.7 becomes
        /// 90. Setting Child later does not resize BMP.
        /// </summary>
        public PaintContainer(Paper paper)
        {
            UndoManager.IsUndoEnable = false;
            child = paper;
            BMP=new WriteableBitmap((int)this.child.Width, (int)this.child.Height);
            UndoManager.IsUndoEnable = true;
        }
        #region public WriteableBitmap BMP{get;set;}
        public WriteableBitmap BMP
        {
            get
            {
                return bmp;
            }
            set
            {
                bmp = value;
                // Raised on every assignment, even when the same bitmap is assigned again.
                RaisePropertyChanged("BMP");
            }
        }
        #endregion
         #region public Paper Child{get;set;}
        public Paper Child
        {
            get
            {
                return child;
            }
            set
            {
                // Notifies only when the reference actually changes.
                if (child != value)
                {
                    child = value;
                    RaisePropertyChanged("Child");
                }
            }
        }
        #endregion
    }
}
