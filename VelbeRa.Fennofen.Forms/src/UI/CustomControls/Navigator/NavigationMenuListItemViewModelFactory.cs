using Prism.Events;
using System;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator
{
    public static class NavigationMenuListItemViewModelFactory
    {
        /// <summary>
        /// Examines whether the provided <see cref="NavigationMenuItem"/> represents a valid list or smartlist. 
        /// </summary>
        /// <param name="item">Item to be examined.</param>
        /// <returns>True if the item is valid, otherwise False.</returns>
        public static bool IsSupported(NavigationMenuItem item)
        {
            // Throws if the item or its ListId is null; only ids that parse above zero count as
            // supported.
            return item.ListId.GetListOrSmartListId() > 0;
        }

        /// <summary>
        /// Resolves the appropriate <see cref="IBaseNavigationMenuListItemViewModel"/> corresponding to the provided <see cref="NavigationMenuItem"/>.
        /// Caller is responsible for determining the validity of the provided item.
        /// </summary>
        /// <param name="item">Provided <see cref="NavigationMenuItem"/> to be resolved.</param>
        /// <returns>Corresponding <see cref="IBaseNavigationMenuListItemViewModel"/> or null.</returns>
        public static IBaseNavigationMenuListItemViewModel Resolve(NavigationMenuItem item)
        {
            // The smart-list flag decides which entry type is resolved from the container.
            Type itemType = item.IsSmartlist ? typeof(NavigationMenuSmartListItemViewModel) : typeof(NavigationMenuListItemViewModel);
            try
            {
                // Any failure to resolve or cast is swallowed and returns null, so callers must
                // check the result.
                IBaseNavigationMenuListItemViewModel itemViewModel = (IBaseNavigationMenuListItemViewModel)AppContainer.Container.Resolve(itemType);
                // Item is set after resolution, so ListId and Label are null until this line runs.
                itemViewModel.Item = item;
                return itemViewModel;
            }
            catch (Exception) { }
            return null;
        }
    }
}
