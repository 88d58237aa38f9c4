/*
 * Wraps a pair of delegates as an ICommand. Execute forwards the parameter to the execute
 * delegate, CanExecute asks the optional predicate, and RaiseCanExecuteChanged prompts bound
 * controls to query CanExecute again.
 */
using System;
using System.Windows.Input;

namespace ValriLia
{

    /// <summary>
    /// The delegates receive the binding's CommandParameter. GeneralInterFace.ExcuteCommand is the
    /// parameterless variant.
    /// </summary>
    public class ExcuteParaCommand : ICommand
    {
        private readonly Execute _execute;
        private readonly CanExecute _canExecute;

        public ExcuteParaCommand(Execute execute) : this(execute, null)
        {}

        public ExcuteParaCommand(Execute execute, CanExecute canExecute)
        {
            // The execute delegate is required; the predicate may be null.
            if (execute == null) {
                throw new ArgumentNullException("execute");
            }
            _execute    = execute;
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
            // Copying the handler to a local before the null check avoids invoking null if the
            // last handler is removed between the check and the call.
            EventHandler handler = _canExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled.
            return _canExecute == null ? true : _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        #endregion
    }



}
