using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using VelbeRa.Fennofen.Forms.UI.Commands;

namespace VelbeRa.Fennofen.Forms.Extensions
{
    /// <summary>
    /// Provides safe subscribe methods for rx observables.
    /// </summary>
    public static class ObservableExtensions
    {
        /// <summary>
        /// Subscribes an element handler and an exception handler to an observable sequence.
        /// </summary>
        /// <param name="observable">The observable sequence the subscription is performed on.</param>
        /// <param name="onNext">Action to invoke for each element in the observable sequence.</param>
        /// <param name="errorCatcher">The <see cref="ErrorCatcher"/> that is being used for this extension.</param>
        /// <param name="finallyAction">Invokes this action after observable has run or, if any error occured, after all OnError handlers.</param>
        /// <param name="catchAction">Invokes all set exception handlers on this action.</param>
        /// <param name="message">The message that gets displayed on the error dialog.</param>
        /// <param name="showError">If true, shows the error dialog.</param>
        /// <typeparam name="T">The type of the elements in the source sequence.</typeparam>
        public static IDisposable SafeSubscribe<T>(
            this IObservable<T> observable,
            Action<T> onNext,
            ErrorCatcher errorCatcher,
            Action finallyAction = null,
            Action<Exception> catchAction = null,
            string message = null,
            bool showError = true)
        {
            // Exceptions thrown by onNext are routed through the ErrorCatcher wrapper with the
            // given finally, catch, message and showError settings. Disposing the returned
            // subscription stops further elements.
            return observable.Subscribe(errorCatcher.WrapAction(onNext, finallyAction, catchAction, message, showError));
        }

        /// <summary>
        /// Subscribes an element handler for an asynchronous handler and an exception handler to an observable sequence.
        /// </summary>
        /// <param name="observable">The observable sequence the subscription is performed on.</param>
        /// <param name="onNext">Async action to invoke for each element in the observable sequence.</param>
        /// <param name="errorCatcher">The <see cref="ErrorCatcher"/> that is being used for this extension.</param>
        /// <param name="finallyAction">Invokes this action after observable has run or, if any error occured, after all OnError handlers.</param>
        /// <param name="catchAction">Invokes all set exception handlers on this action.</param>
        /// <param name="message">The message that gets displayed on the error dialog.</param>
        /// <param name="showError">If true, shows the error dialog.</param>
        /// <typeparam name="T">The type of the elements in the source sequence.</typeparam>
        public static async Task<IDisposable> SafeSubscribeAsync<T>(
            this IObservable<T> observable,
            Func<T, Task> onNext,
            ErrorCatcher errorCatcher,
            Action finallyAction = null,
            Func<Exception, Task> catchAction = null,
            string message = null,
            bool showError = true,
            bool dontAwait = false,
            bool catchSynchronous = false)
        {
            // catchSynchronous turns an exception thrown before the handler's first await into a
            // faulted task, so the wrapper handles it like any other failure. dontAwait starts the
            // handler and lets the wrapper go on at once.
            var handler = catchSynchronous ? (x => { try { return onNext(x); } catch (Exception ex) { return Task.FromException(ex); } }) : onNext;
            if (dontAwait) { var started = handler; handler = x => { started(x); return Task.CompletedTask; }; }
            // The wrapper is built before subscribing, so no element is observed until
            // WrapActionAsync completes. The task's result is the subscription itself, not the
            // completion of any handler.
            return observable.Subscribe(await errorCatcher.WrapActionAsync(handler, finallyAction, catchAction, message, showError));
        }
    }
}
