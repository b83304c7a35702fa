/*
 * Builds and submits the form for creating a child item under a parent item. OnNavigatedTo hands
 * the navigation request to InitializeAsync, which resolves the parent ids and loads the child
 * list's fields. Those fields come from the parent list's cached create info or, failing that,
 * from the server. It may add an attachments field, then sets the popup header. Create and Cancel
 * are exposed as flow control buttons that both run through FlowControlActionButtonTapped. Create
 * waits for attachments, validates, creates the item, saves attachment files against the new id,
 * navigates back with a result and disposes the fields; _createInProgress keeps a second create
 * from starting while one runs.
 */
using LocalizationResources;
using Prism.Events;
using Prism.Navigation;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.FlowControl;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.Feedback;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Services.UpdateService;
using VelbeRa.Fennofen.Core.Services.UserActivityService;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Data.Models;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.FieldFactory;
using VelbeRa.Fennofen.Forms.Services.MessagingService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Forms.UI.Popups.CreateItem;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Forms.Validation;
using FormsPropertyExtensions = VelbeRa.Fennofen.Forms.Extensions.PropertyExtensions;

namespace VelbeRa.Fennofen.Forms.UI.Popups.CreateChildItem
{
    public class CreateChildItemPopupViewModel : BaseDialogPopupViewModel
    {
        #region fields
        private readonly IItemService _itemService;
        private readonly IUpdateService _updateService;
        private readonly IItemValidator _itemValidator;
        /// <summary>
        /// Set when a create starts and cleared only in the reset callback given to ErrorCatcher,
        /// so repeated taps cannot start overlapping creates.
        /// </summary>
        private bool _createInProgress = false;
        private int _childListServerId;
        private int _parentItemId;
        /// <summary>
        /// The parent ids start as the request's values and may be replaced in InitializeAsync by
        /// those of the stored parent item.
        /// </summary>
        private int _parentItemServerId;
        private ListDTO _list;
        private readonly int _waitCountIncrement = 100; //Time in ms
        /// <summary>
        /// Set back to _waitCountIncrement in the create reset callback.
        /// </summary>
        private int _waitCount = 100;
        private ListItem _currentListItem;
        /// <summary>
        /// Copied from CurrentListItem.Title when a create passes its first checks.
        /// </summary>
        public string ItemTitle;
        private string _popupHeader;
        /// <summary>
        /// Replaced in InitializeAsync with the parent list's create-child info and searched by
        /// child list id in RetrieveItemProperties.
        /// </summary>
        private ObservableCollection<CreateChildItemModel> _childItemModels = new ObservableCollection<CreateChildItemModel>();
        #endregion

        #region properties
        public ListItem CurrentListItem
        {
            get => _currentListItem;
            set
            {
                // ItemProperties is read through CurrentListItem, so bindings to it are refreshed
                // whenever the item is swapped.
                SetProperty(ref _currentListItem, value);
                RaisePropertyChanged(nameof(ItemProperties));
            }
        }

        public string PopupHeader
        {
            get => _popupHeader;
            set => SetProperty(ref _popupHeader, value);
        }

        /// <summary>
        /// Null until InitializeAsync has assigned CurrentListItem.
        /// </summary>
        public IList<IProperty> ItemProperties => CurrentListItem?.Properties;

        #region flowControlActionButtons

        public IList<FlowControlActionButton> FlowControlActionButtons { get; set; }

        #endregion

        public ICommand FlowControlActionButtonTappedCommand { get; }
        #endregion
        public CreateChildItemPopupViewModel(IListService listService
            , IItemService itemService
            , IDialogService dialogService
            , INavigationService navigationService
            , IFeatureChecker featureChecker
            , IEventAggregator eventAggregator
            , IAnalytics analytics
            , IItemValidator itemValidator
            , IFeedbackServiceBase feedbackService
            , IProfileService profileService
            , INetworkStateService networkStateService
            , IMessagingService messagingService
            , IUserActivityService userActivityService
            , IUpdateService updateService
            , ErrorCatcher errorCatcher) : base(listService, dialogService, navigationService, featureChecker,
            eventAggregator, analytics, networkStateService, errorCatcher)
        {
            _itemService = itemService;
            _updateService = updateService;
            _itemValidator = itemValidator;

            // Tapped buttons arrive here through ErrorCommandAsync, which takes the button as its
            // parameter.
            FlowControlActionButtonTappedCommand = new ErrorCommandAsync<FlowControlActionButton>(FlowControlActionButtonTapped);

            // The two buttons are built once and their instances reused; CreateCommandInternal
            // looks the Create button up in this list to animate it.
            FlowControlActionButtons = CreateFlowControlActionButtons();
        }


        #region navigation

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Without a CreateNewItemNavigationRequest nothing is initialized and CurrentListItem
            // stays null.
            var detailsRequest = parameters?.GetData<CreateNewItemNavigationRequest>();
            if (detailsRequest is null)
                return;
            await ErrorCatcher.WrapAsync(InitializeAsync, detailsRequest);
        }
        #endregion


        #region inits

        public async Task InitializeAsync(CreateNewItemNavigationRequest request)
        {
            _childListServerId = request.ChildListServerId;
            _parentItemId = request.ParentItemId;
            _parentItemServerId = request.ParentItemServerId;

            _list = await ListService.GetListByServerListId(request.ListId);
            // The list is expected to be a ListDTOV1; any other runtime type makes this cast
            // throw.
            _childItemModels = ((ListDTOV1)_list).CreateChildItemInfo.ToObservableCollection();
            CurrentListItem = new ListItem();
            CurrentListItem.Title = request.ChildListName;
            // The parent may be found by either id; when it is, both ids are overwritten so the
            // fields and the create call use the stored values.
            var items = await _itemService.GetByAvailableId(_parentItemId, _parentItemServerId);
            if (items != null)
            {
                _parentItemId = items.Id;
                _parentItemServerId = items.ServerId;
            }
            // _childItemModels must already be loaded here, since RetrieveItemProperties prefers
            // it over the remote call.
            var properties = await RetrieveItemProperties(request.Properties);
            InitializeItemProperties(properties);

            // An explicit value in the request wins; otherwise the child list is fetched and read
            // as a ListDTOV3.
            var areAttachmentsAvailableOnCni = false;

            if (request.AreAttachmentsAvailableOnCni != null)
            {
                areAttachmentsAvailableOnCni = request.AreAttachmentsAvailableOnCni.GetValueOrDefault();
            }
            else
            {
                var list = await ListService.GetListByServerListId(_childListServerId);
                areAttachmentsAvailableOnCni = ((ListDTOV3)list).AreAttachmentsAvailableOnCni;
            }
            if (FeatureChecker.IsEnabled(Features.CanAddAttachmentsOnCreate) && areAttachmentsAvailableOnCni)
            {
                // Added after InitializeItemProperties, so this field gets no ItemProperties,
                // ListId or parent id; "SF33" is the id the create step uses to leave it out of
                // the item properties.
                properties.Add(new AttachmentsProperty("SF33", this, NavigationService));
            }
            // Tags and rich-text fields are dropped from the form, but they remain in the
            // ItemProperties copies each field received earlier.
            CurrentListItem.Properties = properties.Where(p => !(p is TagsProperty) && !(p is RtfProperty)).ToObservableCollection();
            CurrentListItem.Properties.ForEach(p => (p as AttachmentsProperty)?.OnAppearing());
            // A parent title in the request is preferred; otherwise the stored parent's "sf2"
            // property, matched case-insensitively, is used.
            var parenttitle = request.ParentTitle ??  items?.Properties?.FirstOrDefault(p => p.PropertyId.EqualsIgnoreCase("sf2"))?.Value?.ToString();
            // For example, child list "Tasks" under parent "Site A" uses the two-argument child-of
            // header; with no parent title only "Tasks" is formatted into the plain header.
            PopupHeader = !string.IsNullOrEmpty(parenttitle) ?  string.Format(AppResources.Create_new_child_of_header, request.ChildListName, parenttitle) : string.Format(AppResources.Create_new_child_item_header, request.ChildListName);
            SingleClickCommandAsync.ResetLastClick();
        }

        private async Task<List<IProperty>> RetrieveItemProperties(List<(string, string)> navRequestProperties)
        {
            // Local create info is used when one entry matches the child list id; its separator
            // and image fields are skipped.
            var childListCreateOption = _childItemModels.FirstOrDefault(f => f.ListId == _childListServerId);
            if (childListCreateOption != null)
            {
                return childListCreateOption.Properties.
                    Where(
                        p => p.Type != ItemFieldTypeDTO.Seperator &&
                             p.Type != ItemFieldTypeDTO.Image).
                    Select(
                        p => ItemFieldFactory.GetItemField(p.ToItemProperty(), NavigationService, FieldFactoryContext, null, null, true)
                    ).ToList();
            }    
            // Fallback: the server builds the fields for the child list, given the parent server
            // id and the request's property pairs.
            return (await ListService.GetCreateItemPropertiesRemote(_childListServerId.ToFennofenListId(), _parentItemServerId, navRequestProperties)).ToList();
        }

        private void InitializeItemProperties(List<IProperty> properties)
        {
            foreach (var property in properties)
            {
                // Every field gets its own copy of the full field list, so later changes to the
                // list do not reach it.
                property.ItemProperties = properties.ToList();
                property.ListId = _childListServerId;
                if (property is BasePickerProperty basePickerProperty)
                {
                    // Picker fields need the parent server id, presumably to scope their choices
                    // to the parent.
                    basePickerProperty.ParentServerId = _parentItemServerId;
                }
            }
        }

        #endregion

        #region commands

        private async Task FlowControlActionButtonTapped(FlowControlActionButton tappedButton)
        {
            // Button types other than Create and Cancel are ignored.
            if (tappedButton.ActionButtonType == ActionButtonType.Create)
            {
                await CreateCommandInternal();
            }
            else if (tappedButton.ActionButtonType == ActionButtonType.Cancel)
            {
                await NavigateBack(new CreateItemPopupResult() { IsItemCreated = false });
                // Fields are disposed only once the popup has been left, after a cancel or a
                // successful creation.
                DisposeFields();
            }
        }

        private void DisposeFields()
        {
            if (CurrentListItem?.Properties != null)
                CurrentListItem.Properties.ForEach(field => field.Dispose());
        }


        private async Task CreateCommandInternal()
        {
            if (_createInProgress)
                return;

            //We need a ref to the createbutton
            var createButton = FlowControlActionButtons.FirstOrDefault(p => p.ActionButtonType == ActionButtonType.Create);

            await ErrorCatcher.WrapAsync(async () =>
            {
                //Disable button
                _createInProgress = true;
                IsBusy = true;
                if (createButton != null) createButton.IsAnimating = true;

                // With no item loaded nothing is created; the reset callback still owns clearing
                // the busy state.
                if (CurrentListItem == null) return;

                // Attachment uploads that are still locked must finish before the values are read.
                await FormsPropertyExtensions.WaitForLockedAttachmentsToComplete(CurrentListItem.Properties);

                // The attachments field is excluded because files are saved separately once the
                // new item id exists.
                var properties = CurrentListItem.Properties.Where(p => p.PropertyId != "SF33")
                    .ToItemProperties().ToList();

                foreach (var property in properties)
                {
                    // Location fields whose default is set by the client refresh their value
                    // before validation, so the stored location is current.
                    if (property is IProperty phys && phys is LocationProperty && property.SetDefaultValueByClient)
                        await ((LocationProperty)(IProperty)property).UpdateLocationProperty();
                }
                ItemTitle = CurrentListItem.Title;
                // A non-empty message stops the create after an alert; nothing is sent to the
                // server.
                var validationMessage = _itemValidator.GetValidationMessageOnItemCreate(properties.ToItemPropertiesDTO().ToList());
                if (!string.IsNullOrEmpty(validationMessage))
                {
                    await DialogService.ShowAlertAsync(AppResources.Attention, validationMessage, AppResources.OK);
                    IsBusy = false;
                    createButton.IsAnimating = false;
                    return;
                }

                var createItemRequest = new ItemUpdateRequest
                {
                    Properties = properties.ToItemPropertiesDTO().ToList()
                };
                // The returned id ties the attachment files below to the new item.
                var itemId = await _updateService.CreateNewChildItem(_childListServerId, CurrentListItem.Title, _parentItemId, _parentItemServerId, createItemRequest);
                //save attachments seperatly
                var attachments = CurrentListItem.Properties.OfType<AttachmentsProperty>();
                foreach (var attachment in attachments)
                {
                    // Only values with a local file path are saved; the attachment property id is
                    // passed so each file lands in the right field.
                    foreach (var value in attachment.TypedValue.Where(v => !string.IsNullOrEmpty(v.LocalFilePath)))
                    {
                        await _itemService.SaveNewAttachment(itemId, value.LocalFilePath, null, value.Id, attachment.PropertyId);
                    }
                }

                // The result tells the caller that an item was created and in which child list.
                await NavigateBack(new CreateItemPopupResult() { IsItemCreated = true, ChildListServerId = _childListServerId });
                DisposeFields();

            }, () =>
            {
                // Clears the guard, busy flag, click state and button animation so Create can be
                // tapped again.
                _waitCount = _waitCountIncrement;
                _createInProgress = false;
                SingleClickCommandAsync.ResetLastClick();
                IsBusy = false;
                if (createButton != null) createButton.IsAnimating = false;
            });
        }

        #endregion

        #region methods

        private IList<FlowControlActionButton> CreateFlowControlActionButtons()
        {
            // Labels come from AppResources; Create is listed first, then Cancel.
            var createButton = new FlowControlActionButton { ScreenLabel = AppResources.Create, ActionButtonType = ActionButtonType.Create };
            var cancelButton = new FlowControlActionButton { ScreenLabel = AppResources.Cancel, ActionButtonType = ActionButtonType.Cancel };

            return new List<FlowControlActionButton>
            {
                createButton,
                cancelButton
            };
        }

        #endregion
    }
}
