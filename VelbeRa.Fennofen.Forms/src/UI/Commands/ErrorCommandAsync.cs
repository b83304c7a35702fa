/*
 * Runs asynchronous bindable commands so that their exceptions are awaited and handled by
 * ErrorCatcher.WrapAsync. The parameterless, predicate-less and typed constructors all chain down
 * to the one taking object delegates. ExecuteAsync awaits the base execution inside WrapAsync.
 * Cancellation is therefore ignored, and NoActiveProfileException only reaches the catch action.
 * Any other exception is logged, passed to the awaited catch action, then shown as a popup when
 * showError is true. The finally action runs last in every case.
 */
using System;
using System.Threading.Tasks;

using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Extensions;


using VelbeRa.Controls.Mvvm.Commands;

namespace VelbeRa.Fennofen.Forms.UI.Commands
{
	public class ErrorCommandAsync<T> : ErrorCommandAsync
    {
        public ErrorCommandAsync(Func<T, Task> command, 
                                 Func<Exception, Task> catchAction = null,
                                 Action finallyAction = null,
                                 string message = null,
                                 bool showError = true) : 
            base(o => command((T)o), 
                 o => o.IsValidParameter<T>(), 
                 catchAction,
                 finallyAction,
                 message,
			     showError)
        {
            // The lambda passed to base only calls command when executed, so null is still caught
            // here before any use.
            if (command == null)
                throw new ArgumentNullException(nameof(command));
        }

		/// <summary>
		/// The &amp;&amp; evaluates canExecute, and its cast to T, only once
		/// IsValidParameter&lt;T&gt; has returned true.
		/// </summary>
		public ErrorCommandAsync(Func<T, Task> command,
								 Func<T, bool> canExecute,
                                 Func<Exception, Task> catchAction = null,
                                 Action finallyAction = null,
                                 string message = null,
                                 bool showError = true)
			: base(o => command((T)o),
				   o => o.IsValidParameter<T>() && canExecute((T)o), 
				   catchAction,
				   finallyAction, 
				   message,
				   showError)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			if (canExecute == null)
				throw new ArgumentNullException(nameof(canExecute));
		}
	}


    public class ErrorCommandAsync : CommandAsync
    {
        private readonly Func<Exception, Task> _catchAction;
        private readonly Action _finallyAction;
		/// <summary>
		/// Custom popup text; when null, ErrorCatcher picks the exception message for known
		/// exceptions or a generic unknown-error text.
		/// </summary>
		private string _message;
        /// <summary>
        /// False suppresses the popup, but logging and the catch action still happen.
        /// </summary>
        private bool _showError;
        /// <summary>
        /// Field initializers run before the base constructor, so the catcher is resolved once per
        /// command instance at construction time.
        /// </summary>
        private readonly ErrorCatcher _errorCatcher = AppContainer.Resolve<ErrorCatcher>();

		public ErrorCommandAsync(Func<object, Task> command, Func<object, bool> canExecute, Func<Exception, Task> catchAction = null, Action finallyAction = null, string message = null, bool showError = true)
            : base(command, canExecute)
        {
            _catchAction = catchAction;
			_finallyAction = finallyAction;
			_message = message;
            _showError = showError;
		}

        /// <summary>
        /// Adapts parameterless delegates by ignoring the command parameter.
        /// </summary>
        public ErrorCommandAsync(Func<Task> command, Func<bool> canExecute, Func<Exception, Task> catchAction = null, Action finallyAction = null, string message = null, bool showError = true)
            : this(o => command(), o => canExecute(), catchAction, finallyAction, message, showError)
        {
        }

        /// <summary>
        /// With no predicate supplied the command is always executable.
        /// </summary>
        public ErrorCommandAsync(Func<object, Task> command, Func<Exception, Task> catchAction = null, Action finallyAction = null, string message = null, bool showError = true)
            : this(command, o => true, catchAction, finallyAction, message, showError)
        {
        }

        /// <summary>
        /// Chains through the predicate-less object overload, ending at the main constructor with
        /// an always-true predicate.
        /// </summary>
        public ErrorCommandAsync(Func<Task> command, Func<Exception, Task> catchAction = null, Action finallyAction = null, string message = null, bool showError = true)
            : this(o => command(), catchAction, finallyAction, message, showError)
        {
        }


        public override async Task ExecuteAsync(object parameter)
        {
            // finallyAction runs after the command completes or after the exception has been
            // handled, including when the exception is a cancellation.
            await _errorCatcher.WrapAsync(
                async o => await base.ExecuteAsync(o), 
                parameter, 
                _finallyAction, 
                _catchAction,
                _message,
                _showError);
        }
    }
}
