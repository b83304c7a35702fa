/*
 * Runs bindable commands so that any exception thrown while executing is routed through
 * ErrorCatcher instead of escaping to the UI. The base ErrorCommand stores optional catch and
 * finally actions and hands them to ErrorCatcher.Wrap on each Execute. ErrorCommand<T> adapts a
 * typed Action<T> by casting the object parameter to T. It also gates CanExecute on
 * IsValidParameter<T>.
 */
using System;

using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Extensions;

using VelbeRa.Controls.Mvvm.Commands;

namespace VelbeRa.Fennofen.Forms.UI.Commands
{
    public class ErrorCommand<T> : ErrorCommand
    {
        public ErrorCommand(Action<T> command) : 
            base(o => command((T)o),
                 o => o.IsValidParameter<T>(),
                 null,
                 null)
        {
            // The base constructor only stores a lambda that calls command later, so this check
            // still rejects null before the delegate is ever invoked.
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }
        }

        /// <summary>
        /// Because &amp;&amp; short-circuits, canExecute and its cast to T run only after
        /// IsValidParameter&lt;T&gt; has accepted the parameter.
        /// </summary>
        public ErrorCommand(Action<T> command, Func<T, bool> canExecute)
            : base(o => command((T) o),
                   o => o.IsValidParameter<T>() && canExecute((T) o),
                   null,
                   null)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            if (canExecute == null)
                throw new ArgumentNullException(nameof(canExecute));
        }
    }

    public partial class ErrorCommand : Command
    {
        /// <summary>
        /// Both actions may be null; the typed subclasses always pass null for them.
        /// </summary>
        private readonly Action<Exception> _catchAction;
        private readonly Action _finallyAction;

        public ErrorCommand(Action<object> command, Func<object, bool> canExecute, Action<Exception> catchAction, Action finallyAction)
            : base(command, canExecute)
        {
            _catchAction = catchAction;
            _finallyAction = finallyAction;
        }

        public override void Execute(object parameter)
        {
            // ErrorCatcher is resolved from the container on every Execute call rather than kept
            // in a field.
            var errorCatcher = AppContainer.Resolve<ErrorCatcher>();

            // The message and showError arguments are left at Wrap's defaults, so a handled
            // exception shows the generic or known-exception text in a popup. The exceptions are
            // OperationCanceledException and NoActiveProfileException.
            errorCatcher.Wrap(o => base.Execute(o), parameter, _finallyAction, _catchAction);
        }
    }
}
