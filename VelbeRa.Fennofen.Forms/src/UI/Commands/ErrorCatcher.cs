using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using VelbeRa.Fennofen.Core;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Extensions;

using LocalizationResources;
using VelbeRa.Fennofen.Forms.Services.DialogService;

namespace VelbeRa.Fennofen.Forms.UI.Commands
{
    /// <summary>
    /// Runs user actions, logs failures, and shows an error dialog, skipping cancellations and
    /// no-active-profile errors.
    /// </summary>
    public partial class ErrorCatcher
    {
        private readonly IMessagingCenter _messagingCenter;
        private readonly IAnalytics _analytics;
        private readonly IDialogService _dialogService;

        public ErrorCatcher(IMessagingCenter messagingCenter, IAnalytics analytics, IDialogService dialogService)
        {
            _messagingCenter = messagingCenter;
            _analytics = analytics;
            _dialogService = dialogService;
        }

        /// <summary>
        /// Show an error dialog with the given message
        /// text in a safe way
        /// </summary>
        /// <param name="subHeader">Content of the message</param>
        /// <param name="header">Header of the message</param>
        public virtual Task ShowError(string subHeader, string header = "")
        {
            return _dialogService.ShowErrorAsync(subHeader, header);
        }

        /// <summary>
        /// Run and catch exceptions of the provided Task.
        /// </summary>
        /// <param name="commandAction">Task that should be executed</param>
        /// <param name="finallyAction">Action that should be executed after catching exceptions</param>
        /// <param name="catchAction">Action that should be executed when catching exceptions</param>
        /// <returns></returns>
        public Action WrapTask(Func<Task> commandAction, Action finallyAction = null, Func<Exception, Task> catchAction = null)
        {
            // The returned Action is async void: callers cannot await it, and WrapAsync must keep
            // catching everything.
            return async () => { await WrapAsync(commandAction, finallyAction, catchAction); };
        }

        /// <summary>
        /// Run and catch exceptions of the provided Action.
        /// </summary>
        /// <param name="action">Action that should be executed</param>
        /// <param name="finallyAction">Action that should be executed after catching exceptions</param>
        /// <param name="catchAction">Action that should be executed when catching exceptions</param>
        /// <param name="message">Error message</param>
        /// <param name="showError">Show an error popup</param>
        /// <returns></returns>
        public Action<T> WrapAction<T>(Action<T> action, Action finallyAction = null, Action<Exception> catchAction = null, string message = null, bool showError = true)
        {
            return param => { Wrap(action, param, finallyAction, catchAction, message, showError); };
        }

        /// <summary>
        /// Run and catch exceptions of the provided Action.
        /// Awaitable version of <see cref="WrapAction{T}(Action{T}, Action, Action{Exception}, string, bool)"/>
        ///</summary>
        public async Task<Action<T>> WrapActionAsync<T>(Func<T, Task> action, Action finallyAction = null, Func<Exception, Task> catchAction = null, string message = null, bool showError = true)
        {
            // The outer Task completes at once; the wrapped action runs only when the returned
            // delegate is called.
            return async param => { await WrapAsync(action, param, finallyAction, catchAction, message, showError); };
        }

        /// <summary>
        /// Run and catch exceptions of the provided Action.
        /// Use Command<T> if you need Execute(param) or BeginInvokeOnMainThread(param)
        /// For typed Actions, add a parameter to the lambda and use <see cref="WrapAction{T}(Action{T}, Action, Action{Exception}, string, bool)"/>.
        /// </summary>
        /// <param name="action">Action that should be executed</param>
        /// <param name="finallyAction">Action that should be executed after catching exceptions</param>
        /// <param name="catchAction">Action that should be executed when catching exceptions</param>
        /// <param name="message">Error message</param>
        /// <param name="showError">Show an error popup</param>
        /// <returns></returns>
        public Action WrapAction(Action action, Action finallyAction = null, Action<Exception> catchAction = null, string message = null, bool showError = true)
        {
            return () => { Wrap(action, finallyAction, catchAction, message, showError); };
        }

        /// <summary>
        /// Run and catch exceptions of the provided Action.
        /// Awaitable version of <see cref="WrapAction(Action, Action, Action{Exception}, string, bool)"/>
        /// </summary>
        public async Task<Action> WrapActionAsync(Func<Task> action, Action finallyAction = null, Func<Exception, Task> catchAction = null, string message = null, bool showError = true)
        {
            // The task from WrapAsync is neither awaited nor observed; failures are still handled
            // inside it.
            return () => { WrapAsync(action, finallyAction, catchAction, message, showError); };
        }

        /// <summary>
        /// Run and catch exceptions of the provided Action.
        /// </summary>
        /// <param name="action">Action that should be executed</param>
        /// <param name="finallyAction">Action that should be executed after catching exceptions</param>
        /// <param name="catchAction">Action that should be executed when catching exceptions</param>
        /// <param name="message">Error message</param>
        /// <param name="showError">Show an error popup</param>
        public void Wrap(Action action, Action finallyAction = null, Action<Exception> catchAction = null, string message = null, bool showError = true)
        {
            // Runs through the generic overload with a null parameter so both share one handling
            // path.
            Wrap<object>(o => action(), null, finallyAction, catchAction, message, showError);
        }

        /// <summary>
        /// Run and catch exceptions of the provided <see cref="Action{T}"/>.
        /// </summary>
        /// <param name="action">Action that should be executed.</param>
        /// <param name="param">Action parameter.</param>
        /// <param name="finallyAction">Action that should be executed after catching exceptions.</param>
        /// <param name="catchAction">Action that should be executed when catching exceptions.</param>
        /// <param name="message">Error message.</param>
        /// <param name="showError">Show an error popup.</param>
        public void Wrap<T>(Action<T> action, T param = default(T), Action finallyAction = null, Action<Exception> catchAction = null, string message = null, bool showError = true)
        {
            try
            {
                // Any exception is routed to HandleException; it never reaches the caller.
                action.Invoke(param);
            }
            catch (Exception ex)
            {
                HandleException(ex, catchAction, message, showError);
            }
            finally
            {
                // Runs on success, failure and cancellation alike.
                finallyAction?.Invoke();
            }
        }

        /// <summary>
        /// Run and catch exceptions of the provided Action.
        /// Use CommandAsync<T> if you require Awaitable BeginInvokeOnMainThread
        ///
        /// </summary>
        /// <param name="commandAction">Action that should be executed</param>
        /// <param name="finallyAction">Action that should be executed after catching exceptions</param>
        /// <param name="catchAction">Action that should be executed when catching exceptions</param>
        /// <param name="message">Error message</param>
        /// <param name="showError">Show an error popup</param>
        /// <returns></returns>
        public Task WrapAsync(Func<Task> commandAction, Action finallyAction = null, Func<Exception, Task> catchAction = null, string message = null, bool showError = true)
        {
            // Forwards to the generic overload with a null parameter.
            return WrapAsync<object>(o => commandAction(), null, finallyAction, catchAction, message, showError);
        }

        /// <summary>
        /// Run and catch exceptions of the provided Task.
        /// </summary>
        /// <param name="commandAction">Task that should be executed</param>
        /// <param name="param">Task parameter</param>
        /// <param name="finallyAction">Action that should be executed after catching exceptions</param>
        /// <param name="catchAction">Action that should be executed when catching exceptions</param>
        /// <param name="message">Error message</param>
        /// <param name="showError">Show an error popup</param>
        /// <returns></returns>
        public async Task WrapAsync<T>(Func<T, Task> commandAction, T param = default(T), Action finallyAction = null, Func<Exception, Task> catchAction = null, string message = null, bool showError = true)
        {
            try
            {
                // Awaited inside try so faults from the task, not only from starting it, are
                // caught.
                await commandAction.Invoke(param);
            }
            catch (Exception ex)
            {
                // Awaited so catchAction completes before finallyAction runs.
                await HandleExceptionAsync(ex, catchAction, message, showError);
            }
            finally
            {
                finallyAction?.Invoke();
            }
        }

        /// <summary>
        /// Run and catch exceptions of the provided Action.
        /// </summary>
        /// <param name="commandAction">Action that should be executed</param>
        /// <param name="finallyAction">Action that should be executed after catching exceptions</param>
        /// <param name="catchAction">Action that should be executed when catching exceptions</param>
        /// <param name="message">Error message</param>
        /// <param name="showError">Show an error popup</param>
        /// <returns></returns>
        public TResult WrapResult<TResult>(Func<TResult> commandAction, Action finallyAction = null, Action<Exception> catchAction = null, string message = null, bool showError = true)
        {
            try
            {
                // The finally block still runs on return.
                return commandAction();
            }
            catch (Exception ex)
            {
                HandleException(ex, catchAction, message, showError);
            }
            finally
            {
                finallyAction?.Invoke();
            }

            // On any caught exception, the caller gets default(TResult), such as null or 0,
            // instead of an error.
            return default(TResult);
        }

        /// <summary>
        /// Run and catch exceptions of the provided Task.
        /// </summary>
        /// <param name="commandAction">Task that should be executed</param>
        /// <param name="finallyAction">Action that should be executed after catching exceptions</param>
        /// <param name="catchAction">Action that should be executed when catching exceptions</param>
        /// <param name="message">Error message</param>
        /// <param name="showError">Show an error popup</param>
        /// <returns></returns>
        public async Task<TResult> WrapAsync<TResult>(Func<Task<TResult>> commandAction, Action finallyAction = null, Func<Exception, Task> catchAction = null, string message = null, bool showError = true)
        {
            try
            {
                return await commandAction();
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, catchAction, message, showError);
            }
            finally
            {
                finallyAction?.Invoke();
            }
            // Failure yields default(TResult), so null cannot tell an error from a real null
            // result.
            return default(TResult);
        }

        /// <summary>
        /// Order matters: cancellation is ignored entirely, no-active-profile only runs
        /// catchAction, others are logged, then catchAction, then the dialog.
        /// </summary>
        private void HandleException(Exception ex, Action<Exception> catchAction, string customMessage, bool showError = true)
        {
            // task has been cancelled, don't catch this
            if (ex is System.OperationCanceledException)
                return;

            // otherwise call extra functions if set
            if (ex is NoActiveProfileException)
            {
                // Not logged and no dialog; only the caller's own handler sees it.
                if (catchAction != null)
                {
                    catchAction(ex);
                }
                return;
            }

            LogException(ex);
            if (catchAction != null)
            {
                catchAction(ex);
            }
            if (showError)
            {
                // The dialog is not awaited, so the wrapped call returns before it closes.
                ShowError(ex, customMessage).SafeFireAndForget();
            }
        }

        /// <summary>
        /// Same order as HandleException, plus a no-access title for unauthorized API errors.
        /// </summary>
        private async Task HandleExceptionAsync(Exception ex, Func<Exception, Task> catchAction, string customMessage, bool showError = true)
        {
            // task has been cancelled, don't catch this
            if (ex is OperationCanceledException)
                return;

            // otherwise call extra functions if set
            if (ex is NoActiveProfileException)
            {
                if (catchAction != null)
                {
                    await catchAction(ex);
                }
                return;
            }

            LogException(ex);
            if (catchAction != null)
            {
                await catchAction(ex);
            }
            if (showError)
            {
                // Unauthorized API errors show only the no-access text as the header and ignore
                // customMessage.
                if (ex is FennofenApiException fennofenApiException &&
                    fennofenApiException.ErrorType == FennofenApiException.ErrorEnum.Unauthorized)
                {
                    ShowError(string.Empty, LocalizationResources.AppResources.NoAccess).SafeFireAndForget();
                    
                }
                else
                {
                    ShowError(ex, customMessage).SafeFireAndForget();
                }
            }
        }

        /// <summary>
        /// Reports to analytics and broadcasts the message under "error" with this catcher as
        /// sender.
        /// </summary>
        private void LogException(Exception ex)
        {
            _analytics.Exception(ex);
            _messagingCenter.Send(this, "error", ex.Message);
        }

        /// <summary>
        /// A custom message wins; otherwise known exceptions show their own message and others a
        /// generic one.
        /// </summary>
        private Task ShowError(Exception ex, string customMessage = null)
        {
            return ShowError(
                customMessage ?? (ex.IsKnownException() ? ex.Message : AppResources.UnknownErrorMessage),
                string.Empty
            );
        }
    }
}
