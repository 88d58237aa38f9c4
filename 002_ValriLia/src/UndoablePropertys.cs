/*
 * Snapshots named properties of one object before an edit and records the edit as one undo entry.
 * The constructor switches UndoManager.IsUndoEnable off, stores each old value by reflection, and
 * collapses a ContainerBase's effect. The caller then edits and must call PropertysChanged, which
 * reads the new values, adds the entry if any differ, shows the effect again and turns the flag
 * back on. Undo and Redo write values back while the object is briefly deselected.
 */
using System.Collections.Generic;

namespace ValriLia
{
    public class UndoablePropertys : IUndoRedo
    {
        private List<UndoableProperty> IUndoRedos { get; set; }
        public object ParentObject;

        public UndoablePropertys(object parenntObject, params string[] propertynames)
        {
            // A null object leaves the entry empty and the flag unchanged. Undo, Redo and
            // PropertysChanged then return early.
            if (parenntObject == null) return;

            UndoManager.IsUndoEnable = false;

            IUndoRedos = new List<UndoableProperty>();
            ParentObject = parenntObject;
            if (ParentObject is GroupContainer)
                (ParentObject as GroupContainer).IsInUndolist = true;

            foreach (string propertyname in propertynames)
            {
                // The two-argument UndoableProperty has no target, so this class applies values to
                // ParentObject itself.
                IUndoRedos.Add(new UndoableProperty(propertyname, ParentObject.GetType().GetProperty(propertyname).GetValue(ParentObject, null)));
            }
            if (ParentObject is ContainerBase)
            {
                (ParentObject as ContainerBase).MakeEffectCollapsed();
            }

        }

        public void PropertysChanged()
        {
            if (_isDisposed || ParentObject == null) return;

            bool isdif = false;
            object newvalue;
            foreach (UndoableProperty prop in IUndoRedos)
            {
                newvalue = ParentObject.GetType().GetProperty(prop.PropertyName).GetValue(ParentObject, null);
                prop.NewValue = newvalue;
                // Values are compared by their ToString text, and only when both are non-null. A
                // change from 10 to 12.5 counts, but a change from null to 10 does not.
                if (prop.NewValue != null && prop.OldValue != null && prop.NewValue.ToString() != prop.OldValue.ToString())
                    isdif = true;
            }

            if (isdif)
                UndoManager.Add(this);


            if (ParentObject is ContainerBase)
            {
                (ParentObject as ContainerBase).MakeEffectVisible(0, 0);
            }

            UndoManager.IsUndoEnable = true;

        }

        #region IUndoRedo 成员

        public void Undo()
        {
            if (_isDisposed || ParentObject == null) return;

            bool isselected = ParentObject == MainPage.viewModel.SelectedContainer;
            // The selection is cleared before writing and restored afterwards, so the selected
            // object is set again with its restored values.
            if (isselected)
                MainPage.viewModel.SelectedContainer = null;

            foreach (UndoableProperty prop in IUndoRedos)
            {
                ParentObject.GetType().GetProperty(prop.PropertyName).SetValue(ParentObject, prop.OldValue, null);
            }
            if (ParentObject is GroupContainer)
            {
                (ParentObject as GroupContainer).UpdateBase();
            }

            if (isselected)
                MainPage.viewModel.SelectedContainer = ParentObject as ContainerBase;
        }

        public void Redo()
        {
            if (_isDisposed || ParentObject == null) return;

            bool isselected = ParentObject == MainPage.viewModel.SelectedContainer;
            if (isselected)
                MainPage.viewModel.SelectedContainer = null;

            // Undo leaves the flag alone, but Redo turns it off here because the PropertysChanged
            // call below turns it back on.
            UndoManager.IsUndoEnable = false;

            foreach (UndoableProperty prop in IUndoRedos)
            {
                ParentObject.GetType().GetProperty(prop.PropertyName).SetValue(ParentObject, prop.NewValue, null);
            }

            if (ParentObject is GroupContainer)
            {
                (ParentObject as GroupContainer).UpdateBase();
            }

            // Re-reads the values just written, adds this entry to UndoManager again if they
            // differ from the old ones, and shows the effect.
            PropertysChanged();

            if (isselected)
                MainPage.viewModel.SelectedContainer = ParentObject as ContainerBase;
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

                    // A GroupContainer that is still selected is kept out of DisposeFromUndolist.
                    if (ParentObject is GroupContainer && MainPage.viewModel.SelectedContainer != ParentObject)
                        (ParentObject as GroupContainer).DisposeFromUndolist();


                    ParentObject = null;

                    foreach (UndoableProperty prop in IUndoRedos)
                    {
                        prop.Dispose();
                    }
                    IUndoRedos.Clear();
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
