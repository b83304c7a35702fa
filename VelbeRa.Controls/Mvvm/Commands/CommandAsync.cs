/*
 * An ICommand whose work is a Task. ExecuteAsync awaits it when CanExecute allows,
 * ICommand.Execute starts it without waiting, and ExecuteCoreAsync lets subclasses run the
 * function after doing their own checks. CanExecuteChanged is raised only through
 * ChangeCanExecute.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace VelbeRa.Controls.Mvvm.Commands
{
    /// <summary>
    /// Asynchronous command: ExecuteAsync awaits the wrapped function when CanExecute allows it;
    /// ICommand.Execute starts it without waiting.
    /// </summary>
    public class CommandAsync : ICommand
    {
        private readonly Func<object, Task> _execute;
        private readonly Func<object, bool> _canExecute;

        public event EventHandler CanExecuteChanged;

        public CommandAsync(Func<object, Task> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public CommandAsync(Func<Task> execute, Func<bool> canExecute = null)
            : this(o => execute(), canExecute == null ? (Func<object, bool>)null : o => canExecute())
        {
            // The wrapping lambda is never null, so this check is what rejects a null execute.
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }

        public virtual bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        public virtual Task ExecuteAsync(object parameter)
        {
            // A refused call returns an already-completed task, so callers can always await the
            // result.
            return CanExecute(parameter) ? ExecuteCoreAsync(parameter) : Task.CompletedTask;
        }

        /// <summary>Runs the wrapped function without asking CanExecute.</summary>
        protected Task ExecuteCoreAsync(object parameter) => _execute(parameter) ?? Task.CompletedTask;

        /// <summary>
        /// This is async void to fit ICommand, so a failing task cannot be observed by the caller,
        /// and its exception is rethrown from this method.
        /// </summary>
        public async void Execute(object parameter)
        {
            await ExecuteAsync(parameter);
        }

        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
