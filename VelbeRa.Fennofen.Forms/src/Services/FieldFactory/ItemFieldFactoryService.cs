/*
 * Instance wrapper over the static ItemFieldFactory that holds the event aggregator and navigation
 * service and serves field requests through IItemFieldFactory. Regular item fields use the factory
 * defaults: no audit id, no current item and showOnCni false. Create-item fields differ only in
 * passing showOnCni as true, which reaches attachment properties alone.
 */
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Services;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Services.FieldFactory
{
    public class ItemFieldFactoryService : IItemFieldFactory
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly INavigationService _navigationService;

        public ItemFieldFactoryService(IEventAggregator eventAggregator,
            INavigationService navigationService)
        {
            _eventAggregator = eventAggregator;
            _navigationService = navigationService;
        }

        public IProperty GetItemField(ItemProperty itemProperty)
        {
            // The stored services are passed in each static method's own parameter order, which
            // differs between GetItemField and GetScriptParameter.
            return ItemFieldFactory.GetItemField(itemProperty, _navigationService, _eventAggregator);
        }

        public IProperty GetScriptParameter(ScriptParameterDTO scriptParameterDTO)
        {
            return ItemFieldFactory.GetScriptParameter(scriptParameterDTO, _eventAggregator, _navigationService);
        }

        public IProperty GetCreateItemField(ItemProperty itemProperty)
        {
            return ItemFieldFactory.GetItemField(itemProperty, _navigationService, _eventAggregator, showOnCni: true);
        }
    }
}
