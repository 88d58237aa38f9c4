/*
 * Records adding or removing one Paper and replays it at a fixed position. The caller passes the
 * index, or -1 to have it looked up. IsAdd is true for an add, false for a remove, and null after
 * an add is undone. Whenever Index is -1, the item is appended instead of inserted.
 */
using System.Collections.ObjectModel;

namespace ValriLia
{
    internal class UndoablePaperAction : IUndoRedo
    {
        public UndoablePaperAction(ObservableCollection<Paper> listobject, Paper item, bool isadd, int index)
        {
            ListObject = listobject;
            Item = item;
            IsAdd = isadd;
            // Example: removing B from A, B, C and passing 1 lets Undo put B back between A and C.
            // Passing -1 after the removal makes IndexOf return -1, so Undo would append B at the
            // end.
            Index = index == -1 ? ListObject.IndexOf(item) : index;

            if (IsAdd == true)
                Name = "添加一条" + item.GetType();
            else if (IsAdd == false)
                Name = "删除一条" + item.GetType();
        }

        public void PropertysChanged()
        {
        }

        #region IUndoRedo 成员

        public Paper Item { get; set; }
        public ObservableCollection<Paper> ListObject { get; set; }

        public string Name { get; private set; }

        public bool? IsAdd { get; set; }
        private int Index { get; set; }

        public void Undo()
        {
            if (_isDisposed) return;

            if (IsAdd == true)
            {
                ListObject.Remove(Item);
                // Null makes the next Redo re-insert the item at Index and set IsAdd back to true.
                IsAdd = null;

            }
            else if (IsAdd == false)
            {
                if (Index == -1)
                    ListObject.Add(Item);
                else
                    ListObject.Insert(Index, Item);
            }
        }

        public void Redo()
        {
            if (_isDisposed) return;

            if (IsAdd == true)
            {
                if (Index == -1)
                    ListObject.Add(Item);
                else
                    ListObject.Insert(Index, Item);
            }
            else if (IsAdd == false)
            {
                // Remove does nothing if the paper is no longer in the list.
                ListObject.Remove(Item);
            }
            else
            {
                if (Index == -1)
                    ListObject.Add(Item);
                else
                    ListObject.Insert(Index, Item);
                IsAdd = true;
            }
        }

        #endregion

        #region IDisposable 成员

        private bool _isDisposed = false;

        public void Dispose(bool disposing)
        {

            if (!_isDisposed)
            {

                if (disposing)
                {
                    ListObject = null;
                    Item = null;
                }
            }
            _isDisposed = true;

        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
