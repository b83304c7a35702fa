/*
 * A synchronous ICommand. Execute asks CanExecute and then calls the virtual ExecuteInternal,
 * which runs the wrapped action, so subclasses can override either step. CanExecuteChanged is
 * raised only when ChangeCanExecute is called.
 */
using System;
using System.Windows.Input;

namespace VelbeRa.Controls.Mvvm.Commands
{
    /// <summary>
    /// Synchronous command: Execute runs ExecuteInternal, which runs the wrapped action, when
    /// CanExecute allows it. Subclasses wrap either step.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public event EventHandler CanExecuteChanged;

        public Command(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// The wrapping lambda is never null, so this check is what rejects a null execute.
        /// </summary>
        public Command(Action execute, Func<bool> canExecute = null)
            : this(o => execute(), canExecute == null ? (Func<object, bool>)null : o => canExecute())
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }

        /// <summary>
        /// Without a predicate the command can always execute, whatever the parameter.
        /// </summary>
        public virtual bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        public virtual void Execute(object parameter)
        {
            // The check happens here, so direct ICommand.Execute calls also respect CanExecute.
            if (CanExecute(parameter))
                ExecuteInternal(parameter);
        }

        /// <summary>
        /// This runs only after CanExecute has passed, so overrides need not check it again.
        /// </summary>
        protected virtual void ExecuteInternal(object parameter)
        {
            _execute(parameter);
        }

        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
