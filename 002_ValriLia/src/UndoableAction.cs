/*
 * Turns a pair of caller-supplied delegates into an undo entry. The constructor can run the
 * forward delegate at once, with UndoManager.IsUndoEnable switched off around the call. Undo runs
 * the reverse delegate, and Redo runs the forward one and adds this entry back to UndoManager;
 * each does so with the same flag off and can clear the selected container first. After Dispose
 * both delegates are dropped, and Undo and Redo do nothing.
 */
using System;

namespace ValriLia
{
    public class UndoableAction : IUndoRedo
    {
        public Action ExecuteDelegate { get; set; }
        public Action UnexecuteDelegate { get; set; }

        /// <summary>
        /// When true, Undo and Redo set MainPage.viewModel.SelectedContainer to null before running
        /// a delegate.
        /// </summary>
        private bool _isunselectcontainer = true;

        /// <summary>Whether UndoManager may merge this entry with a repeat of it (see MoldViewModel.MoveLayer).</summary>
        public bool RedoCanMerge { get; private set; }
        public bool UndoCanMerge { get; private set; }


        /// <summary>
        /// With dofirst false nothing runs here, and the entry only stores the delegates.
        /// </summary>
        public UndoableAction(Action execute, Action unexecute, bool isunselectcontainer = true, bool dofirst = true, bool redocanmerge = false, bool undocanmerge = false)
        {
            RedoCanMerge = redocanmerge;
            UndoCanMerge = undocanmerge;
            _isunselectcontainer = isunselectcontainer;
            ExecuteDelegate = execute;
            UnexecuteDelegate = unexecute;
            if (dofirst)
            {
                UndoManager.IsUndoEnable = false;
                ExecuteDelegate();
                UndoManager.IsUndoEnable = true;
            }
        }

        public void PropertysChanged()
        {
        }

        #region IUndoRedo 成员

        public void Undo()
        {
            if (_isDisposed) return;
            UndoManager.IsUndoEnable = false;

            if (_isunselectcontainer)
                MainPage.viewModel.SelectedContainer = null;



            if (UnexecuteDelegate != null)
                UnexecuteDelegate();
            UndoManager.IsUndoEnable = true;
        }

        public void Redo()
        {
            if (_isDisposed) return;
            UndoManager.IsUndoEnable = false;

            if (_isunselectcontainer)
                MainPage.viewModel.SelectedContainer = null;

            if (ExecuteDelegate != null)
                ExecuteDelegate();

            // Redo adds this entry to UndoManager again; Undo makes no such call.
            UndoManager.Add(this);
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
                    ExecuteDelegate = null;
                    UnexecuteDelegate = null;
                }
            }
            // This is set even when disposing is false, so any Dispose call ends replays. The
            // delegates are dropped only when disposing is true.
            _isDisposed = true;

        }

        public void Dispose()
        {
            Dispose(true);
        }

        public void Dispose(ContainerBase cb)
        {
        }

        #endregion
    }


}
