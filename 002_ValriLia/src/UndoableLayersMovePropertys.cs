/*
 * Records named property values of a parent container and of each child object as one undoable
 * step. The constructor turns UndoManager.IsUndoEnable off and stores the current value of each
 * named property through reflection. The caller then makes its changes and calls PropertysChanged,
 * which reads the new values, registers the step with UndoManager if any value differs, and turns
 * undo back on. Undo and Redo write the stored old or new values back, with undo disabled while
 * they do.
 */
using System.Collections.Generic;

namespace ValriLia {
    /// <summary>
    /// 親コンテナと子コンテナを含む Undo/Redo コマンド
    /// </summary>
    public class UndoableLayersMovePropertys : IUndoRedo {
        public ContainerBase ParentObject;
        private bool _isDisposed;

        private List<UndoableProperty> IUndoRedos { get; set; }
        /// <summary>
        /// Each name in parentpropertynames must be a readable public property of the parent's
        /// runtime type, and each name in propertynames one of every child's type, otherwise
        /// GetProperty returns null and the call throws.
        /// </summary>
        public UndoableLayersMovePropertys(ContainerBase parentObject, IEnumerable<object> childcontainers, string[] parentpropertynames, string[] propertynames) {
            UndoManager.IsUndoEnable = false;
            IUndoRedos = new List<UndoableProperty>();
            ParentObject = parentObject;
            //親コンテナのUndo/Redoを記録する
            foreach (var ppn in parentpropertynames) {
                IUndoRedos.Add(new UndoableProperty(parentObject, ppn, parentObject.GetType().GetProperty(ppn).GetValue(parentObject, null)));
            }
            //子コンテナのUndo/Redoを記録する
            foreach (var child in childcontainers) {
                foreach (var pn in propertynames) {
                    IUndoRedos.Add(new UndoableProperty(child, pn, child.GetType().GetProperty(pn).GetValue(child, null)));
                }
            }
        }


        /// <summary>
        /// Must follow the constructor; until it runs, IsUndoEnable stays false.
        /// </summary>
        public void PropertysChanged() {

            if (_isDisposed) return;
            var iscmd = false;
            object v;
            foreach (var ur in IUndoRedos) {
                v = ur.ParentObject.GetType().GetProperty(ur.PropertyName).GetValue(ur.ParentObject, null);
                ur.NewValue = v;
                if (ur.NewValue != ur.OldValue) iscmd = true;
            }
            // With no difference found the step is not registered, but undo is still re-enabled.
            if (iscmd) UndoManager.Add(this);
            UndoManager.IsUndoEnable = true;
        }

        public void Undo() {
            if (_isDisposed) return;
            UndoManager.IsUndoEnable = false;
            foreach (var ur in IUndoRedos) {
                ur.ParentObject.GetType().GetProperty(ur.PropertyName).SetValue(ur.ParentObject, ur.OldValue, null);
            }
            UndoManager.IsUndoEnable = true;
        }

        public void Redo() {
            if (_isDisposed) return;
            UndoManager.IsUndoEnable = false;
            foreach (var ur in IUndoRedos) {
                ur.ParentObject.GetType().GetProperty(ur.PropertyName).SetValue(ur.ParentObject, ur.NewValue, null);
            }
            UndoManager.IsUndoEnable = true;
        }

        /// <summary>
        /// Releases the recorded entries once; afterwards Undo, Redo and PropertysChanged return
        /// without acting.
        /// </summary>
        public void Dispose(bool disposing) {
            if (!_isDisposed) {
                if (disposing) {
                    ParentObject = null;
                    foreach (var prop in IUndoRedos) {
                        prop.Dispose();
                    }
                }
            }
            _isDisposed = true;
        }

        public void Dispose() {
            Dispose(true);
        }
    }
}
