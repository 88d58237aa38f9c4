/*
 * A table whose cells show images instead of text. Every cell is switched to an image brush with
 * empty text when the table is built. Edit opens the selected cell's image editor rather than a
 * text editor.
 */
using System.Windows.Media;
using System.Runtime.Serialization;

namespace ValriLia
{
    [DataContract]
    public class ImageTableContainer : TableContainer
    {
        #region public ImageTableContainer(int rowcount, int columncount, double tablewidth, double tableheight)
        public ImageTableContainer(int rowcount, int columncount, double tablewidth, double tableheight)
            : base(rowcount, columncount, tablewidth, tableheight)
        {
            // Undo recording is switched off while the new cells are changed and switched back on
            // once every cell is done.
            UndoManager.IsUndoEnable = false;
            foreach (GridTextContainer cell in Containers)
            {
                cell.Fill.TypeBrush = TypeBrush.ImageBrush;
                cell.Text = "";
                
            }
            UndoManager.IsUndoEnable = true;
        }
        #endregion
        #region public override void Edit()
        /// <summary>
        /// Acts on SelectedCell, so a cell must be selected before this is called.
        /// </summary>
        public override void Edit()
        {
            SelectedCell.EditImage();
            
        }
        #endregion
        #region public override bool IsFormatFirst()
        /// <summary>
        /// Returns the same value as the base implementation: true when the base gives true,
        /// otherwise false.
        /// </summary>
        public override bool IsFormatFirst() { 
            bool flag = base.IsFormatFirst();
            if (flag)
            {
                return flag;
            }
            return false;
        }
        #endregion
    }
}
