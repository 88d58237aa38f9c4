/*
 * Wraps a parameterless action and an optional predicate as an ICommand. CanExecute and Execute
 * both ignore the command parameter.
 */
using System;
using System.Windows.Input;

namespace ValriLia
{
    /// <summary> 
    /// A command whose sole purpose is to  
    /// relay its functionality to other 
    /// objects by invoking delegates. The 
    /// default return value for the CanExecute 
    /// method is 'true'. 
    /// </summary> 
    public class RelayCommand : ICommand
    {

        #region Fields 
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;
        #endregion

        #region Constructors
        public RelayCommand(Action execute)
            : this(execute, null)
        { }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            // The action is required, but the predicate may be null.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;

        }
        #endregion

        #region ICommand Members

        /// <summary>
        /// Backed by the private event below so that RaiseCanExecuteChanged can invoke it. The
        /// command never raises this by itself, so callers must call RaiseCanExecuteChanged after
        /// the predicate's inputs change.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { _canExecuteChanged += value; }
            remove { _canExecuteChanged -= value; }
        }

        private event EventHandler _canExecuteChanged;

        public void RaiseCanExecuteChanged(bool force)
        {
            // Copied to a local so the null check and the call use the same delegate list, even if
            // a handler is removed in between.
            EventHandler handler = _canExecuteChanged;


            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }

        #endregion
    }
}
