/*
 * Holds one property's old and new value on one object and applies them by reflection.
 * Constructors that omit ParentObject or NewValue leave them null. The grouped property entries
 * fill NewValue in later, keep the target object themselves, and use only PropertyName and the
 * values stored here.
 */
using System;

namespace ValriLia
{
    public class UndoableProperty : IUndoRedo
    {
        public object OldValue;
        public object NewValue;

        public string PropertyName;
        public object ParentObject { get; set; }

        public UndoableProperty(string propertyName, object instance, object oldValue, object newValue)
        {
            ParentObject = instance;
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public void PropertysChanged()
        {
        }

        public UndoableProperty(string propertyName, object oldValue)
        {

            PropertyName = propertyName;
            OldValue = oldValue;
        }

        public UndoableProperty(object parentObject, string propertyName, object oldValue)
        {
            ParentObject = parentObject;
            PropertyName = propertyName;
            OldValue = oldValue;
        }

        #region IUndoRedo 成员

        public void Undo()
        {
            if (_isDisposed) return;

            // Writes OldValue without touching UndoManager.IsUndoEnable, and needs ParentObject to
            // be set.
            ParentObject.GetType().GetProperty(PropertyName).SetValue(ParentObject, OldValue, null);
        }

        public void Redo()
        {
            if (!_isDisposed)
            {
                // Turns the flag off while it writes NewValue and adds this entry to UndoManager
                // again, then turns the flag back on.
                UndoManager.IsUndoEnable = false;
                ParentObject.GetType().GetProperty(PropertyName).SetValue(ParentObject, NewValue, null);
                UndoManager.Add(this);

                UndoManager.IsUndoEnable = true;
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
                    ParentObject = null;
                    // With the references dropped, any later Undo or Redo returns at the disposed
                    // check.
                    OldValue = null;
                    NewValue = null;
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
