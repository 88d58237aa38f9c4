/*
 * Captures the same named properties on several objects before an edit and records the change
 * afterwards as one undo entry. The constructor switches UndoManager.IsUndoEnable off and
 * snapshots each property on each child by reflection. The caller then makes its edit and must
 * call PropertysChanged, which reads the new values, adds the entry to UndoManager if any changed,
 * and switches the flag back on. Undo and Redo write the old or new values back and refresh a
 * GroupContainer parent.
 */
using System.Collections.Generic;

namespace ValriLia
{

    public class UndoableObjectsPropertys : IUndoRedo
    {
        /// <summary>
        /// Holds one entry per child and property name, so 3 children and 2 names give 6 entries.
        /// </summary>
        private List<UndoableProperty> IUndoRedos { get; set; }
        public ContainerBase ParentObject;

        public UndoableObjectsPropertys(ContainerBase parentObject, IEnumerable<object> childcontainers, params string[] propertynames)
        {
            UndoManager.IsUndoEnable = false;
            IUndoRedos = new List<UndoableProperty>();
            ParentObject = parentObject;
            if (ParentObject != null)
                ParentObject.IsInUndolist = true;
            foreach (object cb in childcontainers)
            {
                foreach (string propertyname in propertynames)
                {
                    // Each name must be a public readable property of every child, or GetProperty
                    // returns null and the lookup fails.
                    IUndoRedos.Add(new UndoableProperty(cb, propertyname, cb.GetType().GetProperty(propertyname).GetValue(cb, null)));
                }
            }
        }

        public void PropertysChanged()
        {
            if (_isDisposed) return;

            bool isdif = false;
            object newvalue;
            foreach (UndoableProperty prop in IUndoRedos)
            {
                newvalue = prop.ParentObject.GetType().GetProperty(prop.PropertyName).GetValue(prop.ParentObject, null);
                prop.NewValue = newvalue;
                // Both values are typed object, so != compares references. Two separately boxed 5s
                // count as different, while one string instance read twice counts as the same.
                if (prop.NewValue != prop.OldValue)
                    isdif = true;
            }

            if (isdif)
                UndoManager.Add(this);

            // Runs even when nothing changed, which ends the window the constructor opened.
            UndoManager.IsUndoEnable = true;

        }

        #region IUndoRedo 成员

        public void Undo()
        {
            if (_isDisposed) return;

            UndoManager.IsUndoEnable = false;
            foreach (UndoableProperty prop in IUndoRedos)
            {
                prop.ParentObject.GetType().GetProperty(prop.PropertyName).SetValue(prop.ParentObject, prop.OldValue, null);
            }
            if (ParentObject is GroupContainer)
            {
                (ParentObject as GroupContainer).UpdateBase(true);
            }

            UndoManager.IsUndoEnable = true;
        }

        public void Redo()
        {
            if (_isDisposed) return;

            UndoManager.IsUndoEnable = false;
            foreach (UndoableProperty prop in IUndoRedos)
            {
                prop.ParentObject.GetType().GetProperty(prop.PropertyName).SetValue(prop.ParentObject, prop.NewValue, null);
            }

            if (ParentObject is GroupContainer)
            {
                (ParentObject as GroupContainer).UpdateBase(true);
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
                    // A GroupContainer parent that is still selected is not removed from the undo
                    // list here.
                    if (MainPage.viewModel.SelectedContainer != ParentObject)
                        if (ParentObject is GroupContainer)
                            (ParentObject as GroupContainer).DisposeFromUndolist();

                    ParentObject = null;

                    foreach (UndoableProperty prop in IUndoRedos)
                    {
                        prop.Dispose();
                    }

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
