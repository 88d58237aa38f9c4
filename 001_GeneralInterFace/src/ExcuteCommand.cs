/*
 * Adapts an Action and an optional Func<bool> to ICommand, ignoring the command parameter.
 * CanExecuteChanged is backed by a private event that only RaiseCanExecuteChanged fires, so
 * callers must call it themselves whenever the predicate's answer may have changed.
 */
using System;
using System.Windows.Input;

namespace GeneralInterFace
{
    /// <summary>
    /// Parameterless variant of ExcuteParaCommand: the CommandParameter is ignored by both delegates.
    /// </summary>
    public class ExcuteCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public ExcuteCommand(Action execute) : this(execute, null)
        { }

        public ExcuteCommand(Action execute, Func<bool> canExecute)
        {
            // A null action is rejected at construction, so Execute never has to check it; a null
            // predicate is allowed.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        #region ICommand Members

        private event EventHandler _canExecuteChanged;
        public event EventHandler CanExecuteChanged
        {
            add { _canExecuteChanged += value; }
            remove { _canExecuteChanged -= value; }
        }

        public void RaiseCanExecuteChanged(bool force)
        {
            // Copying the delegate to a local first means an unsubscribe between the check and the
            // call cannot leave a null to invoke.
            EventHandler handler = _canExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate this always returns true.
            return _canExecute == null ? true : _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }

        #endregion
    }
}
