/*
 * Records that an item was added to or removed from an ObservableCollection and replays that
 * change. State is kept in a three-valued IsAdd: true for an add, false for a remove, and null for
 * an add that has been undone. Undo and Redo here leave UndoManager.IsUndoEnable as it is.
 */
using System.Collections.ObjectModel;

namespace ValriLia
{
    internal class UndoableItemAction<T> : IUndoRedo
    {
        public UndoableItemAction(ObservableCollection<T> listobject, T item, bool isadd)
        {
            ListObject = listobject;
            Item = item;
            IsAdd = isadd;
            // IndexOf runs at construction, so Index is the item's position only if the item is
            // already in the list then, and -1 otherwise. The item must be non-null for the
            // GetType calls below.
            Index = ListObject.IndexOf(item);

            if (IsAdd == true)
                Name = "添加一条" + item.GetType();
            else if (IsAdd == false)
                Name = "删除一条" + item.GetType();
        }

        public void PropertysChanged()
        {
        }

        #region IUndoRedo 成员

        public T Item { get; set; }
        public ObservableCollection<T> ListObject { get; set; }

        public string Name { get; private set; }

        public bool? IsAdd { get; set; }
        private int Index { get; set; }

        public void Undo()
        {
            if (_isDisposed) return;

            if (IsAdd == true)
            {
                ListObject.Remove(Item);
                IsAdd = null;

            }
            else if (IsAdd == false)
            {
                // An undone remove appends the item at the end rather than at its old position.
                ListObject.Add(Item);
            }
        }

        public void Redo()
        {
            if (_isDisposed) return;

            if (IsAdd == true)
            {
                ListObject.Add(Item);
            }
            else if (IsAdd == false)
            {
                ListObject.Remove(Item);
            }
            else
            {
                // Reached after an undone add: this puts the item back at its recorded index and
                // sets IsAdd to true again, so the next Undo removes it again.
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
