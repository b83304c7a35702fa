/*
 * Adds the data services to the Prism container. Every registration is a single instance for the
 * app's life except IItemStreaming, which gets a new ItemStreaming on each resolve. ItemStore and
 * ListScripts are registered as their own classes, so every service that takes them shares one
 * instance. AttachmentService is registered under its interface, and ItemService casts it back to
 * the class.
 */
using Prism.Ioc;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Core.Services.AttachmentService;
using VelbeRa.Fennofen.Core.Services.BookmarkService;
using VelbeRa.Fennofen.Core.Services.GridService;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ItemService.InfiniteLoading;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.LocationService;
using VelbeRa.Fennofen.Core.Services.MapService;
using VelbeRa.Fennofen.Core.Services.MapService.MapServiceRemote;
using VelbeRa.Fennofen.Core.Services.PickerService;
using VelbeRa.Fennofen.Core.Services.ShortcutService;
using VelbeRa.Fennofen.Core.Services.UpdateService;

namespace VelbeRa.Fennofen.Core
{
    /// <summary>Registers the list, item, picker, attachment, tile, search and map services (part of CoreInitializer.Register).</summary>
    public static class CoreDataServices
    {
        public static void Register(IContainerRegistry registry)
        {
            registry.RegisterSingleton<ItemStore>();
            registry.RegisterSingleton<ListScripts>();
            registry.RegisterSingleton<IListService, ListService>();
            registry.RegisterSingleton<IItemService, ItemService>();
            registry.RegisterSingleton<IUpdateService, UpdateService>();
            registry.RegisterSingleton<IPickerService, PickerService>();
            registry.RegisterSingleton<IAttachmentService, AttachmentService>();
            registry.RegisterSingleton<IBookmarkService, BookmarkService>();
            registry.RegisterSingleton<IGridService, GridService>();
            registry.RegisterSingleton<IShortcutService, ShortcutService>();
            // This is a transient registration, so each resolve creates a new ItemStreaming.
            registry.Register<IItemStreaming, ItemStreaming>();
            registry.RegisterSingleton<IMapService, MapService>();
            registry.RegisterSingleton<IMapServiceRemote, MapServiceRemote>();
            registry.RegisterSingleton<ILocationService, LocationService>();

            // Reads the features the loaded profile's server reported (DtoConfigurator.UpdateFeaturesList).
            registry.RegisterInstance<IFeatureChecker>(new FeatureChecker());
        }
    }
}
