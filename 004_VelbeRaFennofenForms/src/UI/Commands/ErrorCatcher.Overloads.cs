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
