/*
 * Builds the editable property list for an advanced filter popup from a list's filter criteria,
 * and reports whether the user has changed it. InitializeAsync turns each criterion into a
 * property through the field factory and drops image list, people picker, signature and subform
 * fields. If the device is offline, it makes every property read-only. Each time Properties is
 * replaced, a serialized snapshot of its values is taken, and IsFilterChanged compares the current
 * values against that snapshot. Server status changes either refetch the filter and rebuild the
 * list or lock it, until Unsubscribe detaches the handler.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;
using Prism.Navigation;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.UI.Commands;
using Xamarin.Forms.Internals;

namespace VelbeRa.Fennofen.Forms.UI.Popups.CollectionSettingsPopup
{
    public class AdvancedFilterViewModel : BaseViewModel
    {
        private readonly IListService _listService;
        private readonly IItemFieldFactory _itemFieldFactory;
        private readonly INetworkStateService _networkStateService;
        private readonly ErrorCatcher _errorCatcher;

        private bool _isNetworkConnected;
        private ObservableCollection<IProperty> _properties;
        /// <summary>
        /// Serialized property values captured when Properties was last assigned; this is the
        /// baseline that IsFilterChanged compares against.
        /// </summary>
        private string _initialPropertyValues;

        private string ListId { get; set; }

        public bool IsNetworkConnected
        {
            get => _isNetworkConnected;
            set => SetProperty(ref _isNetworkConnected, value);
        }

        public ObservableCollection<IProperty> Properties
        {
            get => _properties;
            set
            {
                if (SetProperty(ref _properties, value))
                {
                    // Recreate the initial values each time it set, filter scenario refresh.
                    _initialPropertyValues = value.SerializePropertyValues();
                }
            }
        }
        public string ResetSettingsIcon { get; } = VelberaFontGlyphs.ResetSettings;

        public AdvancedFilterViewModel(IListService listService, IItemFieldFactory itemFieldFactory, 
            INetworkStateService networkStateService, ErrorCatcher errorCatcher)
        {
            _listService = listService;
            _itemFieldFactory = itemFieldFactory;
            _networkStateService = networkStateService;
            _errorCatcher = errorCatcher;

            // Read once here, so InitializeAsync's offline check sees the state at construction
            // until a status event updates it.
            IsNetworkConnected = networkStateService.IsNetworkConnectedAndServerReachable();
        }

        public override Task InitializeAsync(INavigationParameters parameters)
        {
            var data = parameters.GetData<CollectionSettingsPopupParameters>();
            // Without a filter model nothing is built, ListId stays unset and no status handler is
            // attached.
            if (data.FilterModel == null)
                return Task.CompletedTask;
            
            ListId = data.ListId;
            var filterModel = data.FilterModel;
            Properties = GetPropertiesFromFilter(filterModel)
                .Where(p =>
                       p.DtoType != ItemFieldTypeDTO.IMAGELIST
                       && p.DtoType != ItemFieldTypeDTO.PEOPLE_PICKER_LIST
                       && p.DtoType != ItemFieldTypeDTO.SIGNATURE
                       && p.DtoType != ItemFieldTypeDTO.SUBFORM)
                .ToObservableCollection();

            // Runs after Properties is assigned, so the locked state is applied to the final list
            // and captured in the snapshot.
            if (!IsNetworkConnected)
            {
                DisableProperties();
            }

            _networkStateService.ServerStatusChanged += OnServerStatusChanged;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Compares serialized strings, so any edit followed by restoring the original value counts
        /// as unchanged.
        /// </summary>
        public bool IsFilterChanged()
        {
            var currentValues = Properties.SerializePropertyValues();
            return _initialPropertyValues != currentValues;
        }

        public void Unsubscribe()
        {
            _networkStateService.ServerStatusChanged -= OnServerStatusChanged;
        }

        private void DisableProperties()
        {
            // Only ever called while offline or after a failed reachability check, so in practice
            // this sets every property to read-only.
            Properties.ForEach(x => x.ReadOnly = !IsNetworkConnected);
            // Assigning a new collection with the same items makes the UI rebind to the updated
            // flags, and also retakes the baseline snapshot with the locked values.
            Properties = Properties.Select(x => x).ToObservableCollection();
        }

        private ObservableCollection<IProperty> GetPropertiesFromFilter(FilterModel filter)
        {
            // Criteria that yield null or an already read-only property are excluded before the
            // type filter in the callers.
            return filter.Criteria.Select(ConvertToFilterProperty)
                .Where(x => x != null && !x.ReadOnly)
                .ToObservableCollection();
        }

        private IProperty ConvertToFilterProperty(ItemProperty itemProperty)
        {
            return _errorCatcher.WrapResult(() =>
            {
                var property = _itemFieldFactory.GetItemField(itemProperty);

                // Field groups are still kept in the list but are not marked as filter criteria.
                property.IsFilterCriteria = itemProperty.ItemFieldType != ItemFieldTypeDTO.VIEW_FIELDGROUP
                                            && itemProperty.ItemFieldType != ItemFieldTypeDTO.FIELDGROUP;

                if (property is MultiSelectProperty multiSelectProperty)
                {
                    // Multi-select labels are truncated so long selections fit the popup.
                    multiSelectProperty.TruncateLabel = true;
                }

                return property;
            });
        }
        /// <summary>
        /// When the server becomes reachable and a list is known, the filter is fetched again and
        /// the list is rebuilt from fresh property objects, which also resets the change baseline.
        /// A null result leaves the current properties as they are. In every other case the
        /// existing properties are locked.
        /// </summary>
        private async void OnServerStatusChanged(object sender, ConnectivityChangedEventArgs e)
        {
            IsNetworkConnected = _networkStateService.IsNetworkConnectedAndServerReachable();

            if (IsNetworkConnected && !string.IsNullOrWhiteSpace(ListId))
            {
                var filter = await _errorCatcher.WrapResult(async () => await _listService.UpdateFilter(ListId));

                if (filter == null)
                    return;

                // Same type exclusions as InitializeAsync, so a refreshed list has the same shape
                // as the first one.
                Properties = GetPropertiesFromFilter(filter).Where(p =>
                                                                   p.DtoType != ItemFieldTypeDTO.IMAGELIST
                                                                   && p.DtoType != ItemFieldTypeDTO.PEOPLE_PICKER_LIST
                                                                   && p.DtoType != ItemFieldTypeDTO.SIGNATURE
                                                                   && p.DtoType != ItemFieldTypeDTO.SUBFORM)
                                                            .ToObservableCollection();
            }
            else
            {
                DisableProperties();
            }
        }
    }
}
