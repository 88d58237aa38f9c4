/*
 * Records inserting or removing one ContainerBase at a known index and replays it by toggling.
 * Undo and Redo run the same step: they remove the item if the list holds it and otherwise insert
 * it at Index. Both switch off UndoManager.IsUndoEnable around the change.
 */
using System.Collections.ObjectModel;

namespace ValriLia
{
    internal class UndoableContainerBaseAction : IUndoRedo
    {

        public UndoableContainerBaseAction(ObservableCollection<ContainerBase> listobject, ContainerBase item, int index)
        {
            ListObject = listobject;
            Item = item;
            Index = index;

        }

        public void PropertysChanged()
        {
        }

        #region IUndoRedo 成员

        public ContainerBase Item { get; set; }
        public ObservableCollection<ContainerBase> ListObject { get; set; }

        public int Index { get; set; }

        public void Undo()
        {
            if (_isDisposed) return;

            UndoManager.IsUndoEnable = false;
            // Example: an item recorded at Index 2 in a list of five is present, so Undo removes
            // it and leaves four. The next Redo finds it missing and inserts it back at 2. Insert
            // needs Index to be no larger than the list's current count.
            if (ListObject.Contains(Item))
            {
                ListObject.Remove(Item);
            }
            else
            {
                ListObject.Insert(Index, Item);
            }

            UndoManager.IsUndoEnable = true;
        }

        public void Redo()
        {
            if (_isDisposed) return;

            UndoManager.IsUndoEnable = false;
            if (ListObject.Contains(Item))
            {
                ListObject.Remove(Item);
            }
            else
            {
                ListObject.Insert(Index, Item);
            }

            UndoManager.IsUndoEnable = true;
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
