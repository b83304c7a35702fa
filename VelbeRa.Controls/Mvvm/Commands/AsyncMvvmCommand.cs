/*
 * Adds a running flag to CommandAsync. ExecuteAsync sets the flag and raises CanExecuteChanged,
 * awaits the task, then clears the flag and raises CanExecuteChanged again in a finally block, so
 * bound controls stay disabled while the task runs. The generic subclass checks and casts the
 * parameter before the user's functions see it.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace VelbeRa.Controls.Mvvm.Commands
{
    /// <summary>
    /// Asynchronous ICommand running a task; taps while it runs are ignored, and CanExecute is
    /// false until it finishes.
    /// </summary>
    public class AsyncMvvmCommand : CommandAsync
    {
        private bool _isExecuting;

        /// <summary>
        /// The wrapping lambda is never null, so the base constructor accepts it even when execute
        /// is null. This null check is what actually rejects a null execute.
        /// </summary>
        public AsyncMvvmCommand(Func<Task> execute, Func<bool> canExecute = null) : this(o => execute(), canExecute == null ? (Func<object, bool>)null : o => canExecute())
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }

        public AsyncMvvmCommand(Func<object, Task> execute, Func<object, bool> canExecute = null) : base(execute, canExecute)
        {
        }

        public bool IsExecuting => _isExecuting;

        public override bool CanExecute(object parameter) => !_isExecuting && base.CanExecute(parameter);

        public override async Task ExecuteAsync(object parameter)
        {
            // A second tap while the task runs fails CanExecute and returns at once, without
            // starting another run.
            if (!CanExecute(parameter))
                return;

            _isExecuting = true;
            ChangeCanExecute();
            try
            {
                await ExecuteCoreAsync(parameter);
            }
            finally
            {
                // Because this runs in finally, a task that throws still re-enables the command
                // before the exception reaches the caller.
                _isExecuting = false;
                ChangeCanExecute();
            }
        }

        /// <summary>
        /// Returns the command typed as ICommand, ready to assign to a bindable command property.
        /// </summary>
        public static ICommand FromTask(Func<Task> execute) => new AsyncMvvmCommand(execute);
    }

    /// <summary>AsyncMvvmCommand on a parameter of type T; other parameters cannot execute.</summary>
    public class AsyncMvvmCommand<T> : AsyncMvvmCommand
    {
        public AsyncMvvmCommand(Func<T, Task> execute, Func<T, bool> canExecute = null)
            : base(o => execute((T)o), o => o.IsValidParameter<T>() && (canExecute == null || canExecute((T)o)))
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }
    }
}
