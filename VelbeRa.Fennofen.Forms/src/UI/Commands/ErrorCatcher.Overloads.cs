using System;
using System.Threading.Tasks;

namespace VelbeRa.Fennofen.Forms.UI.Commands
{
    public partial class ErrorCatcher
    {
        /// <summary>As WrapAsync, but the exception is thrown on to the caller after it was handled and shown.</summary>
        public async Task WrapAsync(Func<Task> commandAction, Action finallyAction, bool rethrow)
        {
            try
            {
                await commandAction();
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, null, null);
                if (rethrow)
                    throw;
            }
            finally
            {
                finallyAction?.Invoke();
            }
        }

        /// <summary>Runs the task; a failure is logged and, unless silent, shown; the result is then the default.</summary>
        public async Task<TResult> WrapAsync<TResult>(Func<Task<TResult>> commandAction, bool silent)
        {
            try
            {
                return await commandAction();
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, null, null, !silent);
                return default;
            }
        }

        /// <summary>Runs the function; a failure is logged and, unless silent, shown; the result is then the default.</summary>
        public TResult WrapResult<TResult>(Func<TResult> commandAction, bool silent)
        {
            try
            {
                return commandAction();
            }
            catch (Exception ex)
            {
                HandleException(ex, null, null, !silent);
                return default;
            }
        }

        /// <summary>Runs the task; a failure is shown and handed to catchAction.</summary>
        public Task WrapAsync(Func<Task> commandAction, Func<Exception, Task> catchAction)
        {
            return WrapAsync(commandAction, null, catchAction);
        }

        /// <summary>Runs action; a failure is shown and handed to onError, and onFinalize runs in any case.</summary>
        public async void Wrap(Action action, Func<Exception, Task> onError, Action onFinalize = null)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, onError, null);
            }
            finally
            {
                onFinalize?.Invoke();
            }
        }
    }
}
