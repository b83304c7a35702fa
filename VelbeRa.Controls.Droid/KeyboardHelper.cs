/*
 * Registered with the Forms DependencyService, it finds the focused view through
 * Utils.Helpers.TryGetContextAsActivity on the application context. It hides the soft keyboard for
 * that view's window and then clears its focus. If there is no focused view or no input manager,
 * it does nothing.
 */
using Android.Content;
using Android.Views.InputMethods;
using VelbeRa.Controls.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(KeyboardHelper))]
namespace VelbeRa.Controls.Droid
{
    /// <summary>Closes the on-screen keyboard of the current activity and takes the focus off its text field.</summary>
    public class KeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard()
        {
            var context = global::Android.App.Application.Context;
            var focused = Utils.Helpers.TryGetContextAsActivity(context)?.CurrentFocus;
            var inputManager = context.GetSystemService(Context.InputMethodService) as InputMethodManager;
            if (focused == null || inputManager == null)
            {
                return;
            }

            // The focused view's window token tells the input manager which window's keyboard to
            // close.
            inputManager.HideSoftInputFromWindow(focused.WindowToken, HideSoftInputFlags.None);
            focused.ClearFocus();
        }
    }
}
