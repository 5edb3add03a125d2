/*
 * Wraps an execute action and an optional predicate as an ICommand for binding. CanExecuteChanged
 * fires only when RaiseCanExecuteChanged is called, so the owner must call it whenever the
 * predicate's inputs change.
 */
using System;
using System.Windows.Input;

namespace Calvivan.Wpf.Core.Commands
{
    public class DelegateCommand : ICommand
    {
        #region Fields

        /// <summary>
        /// Null means the command can always run.
        /// </summary>
        private readonly Predicate<object> _canExecute;
        private readonly Action<object> _execute;

        #endregion Fields

        #region Constructors

        public DelegateCommand(Action<object> execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        #endregion Constructors

        #region Functions

        /// <summary>
        /// The optional parameter lets code call CanExecute() directly, and the predicate then
        /// receives null.
        /// </summary>
        public bool CanExecute(object parameter = null)
        {
            if (_canExecute == null) return true;
            return _canExecute(parameter);
        }

        public void Execute(object parameter = null)
        {
            // Called without an argument, the action receives null.
            _execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion Functions
    }
}
