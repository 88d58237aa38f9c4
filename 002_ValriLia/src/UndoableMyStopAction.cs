/*
 * Same add/remove replay as the generic item entry, fixed to MyStop items. IsAdd is true for an
 * add, false for a remove, and null once an add has been undone. Dispose also drops the item
 * reference.
 */
using System.Collections.ObjectModel;

namespace ValriLia
{
    internal class UndoableMyStopAction : IUndoRedo
    {
        public UndoableMyStopAction(ObservableCollection<MyStop> listobject, MyStop item, bool isadd)
        {
            ListObject = listobject;
            Item = item;
            IsAdd = isadd;
            // Index is the item's position at construction, or -1 if it is not yet in the list.
            // Only the Redo branch for the null state uses it.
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

        public MyStop Item { get; set; }
        public ObservableCollection<MyStop> ListObject { get; set; }

        public string Name { get; private set; }

        public bool? IsAdd { get; set; }
        private int Index { get; set; }

        public void Undo()
        {
            if (_isDisposed) return;

            if (IsAdd == true)
            {
                // Setting IsAdd to null sends the next Redo to the Insert branch, which restores
                // the item at Index instead of appending it.
                ListObject.Remove(Item);
                IsAdd = null;

            }
            else if (IsAdd == false)
            {
                // An undone remove appends, so the stop ends up last even if it was removed from
                // the middle.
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
