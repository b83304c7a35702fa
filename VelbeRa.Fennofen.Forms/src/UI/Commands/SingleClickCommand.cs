using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using VelbeRa.Controls.Mvvm.Commands;

namespace VelbeRa.Fennofen.Forms.UI.Commands
{
    /// <summary>
    ///     Represents a ICommand that can only be executed by a single click. Subsequent execution within the following 3
    ///     seconds are ignored.
    /// </summary>
    /// <typeparam name="T">Type of the argument passed in the command.</typeparam>
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    public class SingleClickCommand<T> : SingleClickCommand
    {
        /// <inheritdoc cref="SingleClickCommand{T}" />
        public SingleClickCommand(Action<T> command) : base(o => command((T)o), CommandExtensions.IsValidParameter<T>
        )
        {
            // The null check runs only after the base constructor has stored the wrapping lambda,
            // so a null command still throws here at construction rather than on the first click.
            if (command == null)
                throw new ArgumentNullException(nameof(command));
        }

        /// <inheritdoc cref="SingleClickCommand{T}" />
        public SingleClickCommand(Action<T> command, Func<T, bool> canExecute)
            : base(o => command((T)o), o => CommandExtensions.IsValidParameter<T>(o) && canExecute((T)o))
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            if (canExecute == null)
                throw new ArgumentNullException(nameof(canExecute));
        }
    }

    /// <summary>
    /// Synchronous single-click command; every instance shares one static timestamp, so a tap on
    /// any of these commands blocks all others for the next 3 seconds.
    /// </summary>
    public class SingleClickCommand : ErrorCommand
    {
        /// <summary>
        /// Null means nothing has run yet; it is static, so the window spans every
        /// SingleClickCommand, but it is not shared with SingleClickCommandAsync.
        /// </summary>
        private static DateTime? _lastClick = null;
        
        /// <inheritdoc cref="SingleClickCommand{T}" />
        public SingleClickCommand(Action<object> command, Action<Exception> catchAction = null,
            Action finallyAction = null) : base(command, catchAction, finallyAction)
        { }

        /// <inheritdoc cref="SingleClickCommand{T}" />
        public SingleClickCommand(Action command) : base(command)
        { }

        /// <inheritdoc cref="SingleClickCommand{T}" />
        public SingleClickCommand(Action<object> command, Func<object, bool> canExecute) : base(command, canExecute)
        { }

        /// <inheritdoc cref="SingleClickCommand{T}" />
        public SingleClickCommand(Action command, Func<bool> canExecute) : base(command, canExecute)
        { }

        /// <inheritdoc />
        protected override void ExecuteInternal(object parameter)
        {
            // The check is strictly greater than 3 seconds, so a second tap 3.0 seconds after the
            // first is still ignored; a blocked tap is dropped silently rather than queued.
            if (!_lastClick.HasValue || (DateTime.Now - _lastClick.Value).TotalSeconds > 3)
            {
                // The stamp is taken before execution, so the window starts at the tap, not when
                // the command finishes, and it stays set even if the command throws.
                _lastClick = DateTime.Now;

                base.ExecuteInternal(parameter);
            }
        }
        
        public static void ResetLastClick()
        {
            // MinValue, not null, makes the elapsed time huge, so the next call always passes the
            // check.
            _lastClick = DateTime.MinValue;
        }
    }

    /// <summary>
    ///     Represents an asynchronous ICommand that can only be executed by a single click. Subsequent execution within the
    ///     following 3 seconds are ignored.
    /// </summary>
    /// <typeparam name="T">Type of the argument passed in the command.</typeparam>
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    public partial class SingleClickCommandAsync<T> : SingleClickCommandAsync
    {
        /// <inheritdoc cref="SingleClickCommand{T}" />
        public SingleClickCommandAsync(Func<T, Task> command, bool shouldResetLastClick = false, Func<Exception, Task> catchAction = null, Action finallyAction = null, string message = null, bool showError = true, bool enableDoubleTap = false, bool isRunningSafe = false)
            : base(o => command((T) o), CommandExtensions.IsValidParameter<T>, shouldResetLastClick, catchAction, finallyAction, message, showError)
        {
            EnableDoubleTap = enableDoubleTap;
            IsRunningSafe = isRunningSafe;
            if (command == null)
                throw new ArgumentNullException(nameof(command));
        }

        /// <inheritdoc cref="SingleClickCommand{T}" />
        public SingleClickCommandAsync(Func<T, Task> command, Func<T, bool> canExecute, bool shouldResetLastClick = false)
            : base(o => command((T)o), o => CommandExtensions.IsValidParameter<T>(o) && canExecute((T)o), shouldResetLastClick)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            if (canExecute == null)
                throw new ArgumentNullException(nameof(canExecute));
        }
    }

    /// <summary>
    ///     Represents an asynchronous ICommand that can only be executed by a single click. Subsequent execution within the
    ///     following 3 seconds are ignored.
    /// </summary>
    public partial class SingleClickCommandAsync : ErrorCommandAsync
    {
        /// <summary>
        /// Separate static from the synchronous class: async commands block only each other, for 3
        /// seconds from the start of execution.
        /// </summary>
        private static DateTime? _lastClick = null;
        
        /// <summary>
        ///     SingleClickCommand ctor.
        /// </summary>
        /// <param name="command">Action to execute.</param>
        /// <param name="canExecFunc">Action to execute to determine if the command can execute.</param>
        /// <param name="shouldResetLastClick">true if the "run once" logic should be reset</param>
        /// <param name="catchAction">Action to execute in case of an exception during the execution of the command.</param>
        /// <param name="finallyAction">Action to execute after the catch action was executed.</param>
        /// <param name="message">Progressbar message to show.</param>
        public SingleClickCommandAsync(Func<Task> command, Func<bool> canExecFunc, bool shouldResetLastClick = false, Func<Exception, Task> catchAction = null,
            Action finallyAction = null, string message = null, bool showError = true) : base(command, canExecFunc, catchAction, finallyAction, message, showError)
        {
            Initialize(shouldResetLastClick);
        }

        /// <summary>
        ///     SingleClickCommand ctor.
        /// </summary>
        /// <param name="command">Function that returns the task to execute.</param>
        /// <param name="shouldResetLastClick">true if the "run once" logic should be reset</param>
        /// <param name="catchAction">Action to execute in case of an exception during the execution of the command.</param>
        /// <param name="finallyAction">Action to execute after the catch action was executed.</param>
        /// <param name="message">Progressbar message to show.</param>
        public SingleClickCommandAsync(Func<Task> command, bool shouldResetLastClick = false, Func<Exception, Task> catchAction = null,
            Action finallyAction = null, string message = null, bool showError = true, Action onFinalize = null) : base(command, catchAction, finallyAction ?? onFinalize, message, showError)
        {
            Initialize(shouldResetLastClick);
        }

        /// <summary>
        ///     SingleClickCommand ctor.
        /// </summary>
        /// <param name="command">Function that returns the task to execute.</param>
        /// <param name="canExecute">Function to determine if the command can execute or not.</param>
        /// <param name="shouldResetLastClick">true if the "run once" logic should be reset</param>
        /// <param name="catchAction">Action to execute in case of an exception during the execution of the command.</param>
        /// <param name="finallyAction">Action to execute after the catch action was executed.</param>
        /// <param name="message">Progressbar message to show.</param>
        public SingleClickCommandAsync(Func<object, Task> command, Func<object, bool> canExecute, bool shouldResetLastClick = false, Func<Exception, Task> catchAction = null,
            Action finallyAction = null, string message = null, bool showError = true) : base(command, canExecute, catchAction, finallyAction, message, showError)
        {
            Initialize(shouldResetLastClick);
        }

        /// <summary>
        ///     SingleClickCommand ctor.
        /// </summary>
        /// <param name="command">Function that returns the task to execute.</param>
        /// <param name="shouldResetLastClick">true if the "run once" logic should be reset</param>
        /// <param name="catchAction">Action to execute in case of an exception during the execution of the command.</param>
        /// <param name="finallyAction">Action to execute after the catch action was executed.</param>
        /// <param name="message">Progressbar message to show.</param>
        public SingleClickCommandAsync(Func<object, Task> command, bool shouldResetLastClick = false, Func<Exception, Task> catchAction = null,
            Action finallyAction = null, string message = null, bool showError = true, bool immediate = true) : base(command, catchAction, finallyAction, message, showError)
        {
            Immediate = immediate;
            Initialize(shouldResetLastClick);
        }

        /// <inheritdoc />
        public override async Task ExecuteAsync(object parameter)
        {
            if (EnableDoubleTap || !_lastClick.HasValue || (DateTime.Now - _lastClick.Value).TotalSeconds > 3)
            {
                // Set before awaiting, so a second tap during a long-running command more than 3
                // seconds after the first is allowed through and may run at the same time.
                _lastClick = DateTime.Now;

                await ExecuteGuardedAsync(parameter);
            }
        }

        public static void ResetLastClick()
        {
            _lastClick = DateTime.MinValue;
        }

        /// <summary>
        /// A true flag clears the shared window when the command is constructed, so the first tap
        /// on the newly built command is never swallowed by an earlier tap elsewhere.
        /// </summary>
        private void Initialize(bool shouldResetLastClick = false)
        {
            if (shouldResetLastClick)
            {
                ResetLastClick();
            }
        }
    }
}
