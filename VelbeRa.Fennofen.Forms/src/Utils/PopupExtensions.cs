/*
 * Reports whether any popup on the stack has a binding context of exactly the given type;
 * instances of derived types do not count.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;

namespace VelbeRa.Fennofen.Forms.Utils
{
    public static class PopupExtensions
    {
        public static bool IsInPopupNavigationStack(this Type viewModelType)
        {
            return PopupNavigation.Instance.PopupStack.Any(p => p?.BindingContext?.GetType() == viewModelType);
        }
    }
}
