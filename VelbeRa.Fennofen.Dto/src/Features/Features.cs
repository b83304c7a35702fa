namespace VelbeRa.Fennofen.Dto.Features
{
    /// <summary>
    /// Basic, SignalR and ItemUpdatedFeedback take 0, 1 and 2 by position, so inserting a member
    /// before them shifts their values. The number is what Feature writes unless the serializer
    /// adds a string enum converter.
    /// </summary>
    public enum Features
    {
        /// <summary>
        /// This feature is mandatory
        /// </summary>
        Basic,

        /// <summary>
        /// We will not set this feature to 'Disabled: lossless productivity!!!
        /// </summary>
        SignalR,

        /// <summary>
        /// This feature is available by default nowadays, we will not set this feature to 'Disabled: lossless productivity!!!
        /// </summary>
        ItemUpdatedFeedback,
        /// <summary>
        /// Fixed at 5, which leaves 3 and 4 unused. Members from here on are grouped in numbered
        /// ranges such as 50s, 100s and 300s.
        /// </summary>
        OfflinePickerMode = 5,
        WelcomePage = 50,
        Bookmarks = 51,
        WorkspaceCoverPage = 52,
        Cni = 100,
        OnCniOpen = 101,
        OnFieldOpenOnCni = 102,
        ActionScript = 200,

        /// <summary>
        /// Values must stay fixed once in use, because stored and transmitted feature lists refer
        /// to these numbers.
        /// </summary>
        Map = 300,
        CustomMapMarker = 301,
        MapOnItemDetails = 302,
        NewClusterFunctionality = 303,

        AttachmentsOnCni = 400,
        InlineAttachments = 401,
        DeleteAttachments = 402,
        InlineActionButtons = 410,
        Signature = 500,

        BearerAuthentication = 600,
        RemoteSearch = 700,
        AdvancedListFiltering = 701,
        ListActionButtons = 710,
        ItemSelectFields = 800,
        AdvancedItemSelectFields = 801,
        ChildItemPagination = 802,
        LastVisitedListOnHomePage = 803,
        ItemRelation = 804,
        StateTransitions = 805,
        FloatingStateTransitions = 806,
        UserInactivity = 807,
        RTF = 808,
        StateTransitionsWithOfflineParameters = 809,
        Tags = 810,
        InlineChildItems = 811,
        GlobalSearch = 812,
        HierarchicalItemPickers = 813,
        OrderedGridTiles = 814,
        MaintenanceMessage = 815,
        Notifications = 816,
        ImageAnnotation = 817,
        WorkspaceCoverPrivs = 818,
        SimpleUserSetup = 819,
        PickerWithParentItemId = 820,
        Shortcuts = 821,
        /// <summary>
        /// New members need a number not used above. The last members jump to 833 and 840.
        /// </summary>
        RequiredFields = 822,

        /// <summary>
        /// Will not set this to disabled except when there are premature calls to our backend
        /// </summary>
        ItemTypesSupport = 833,
        /// <summary>
        ///     Sorting per column on List page
        /// </summary>
        SortingOnListPage = 840,

        /// <summary>
        /// Names the app reads. Most name a server feature above and share its number; the
        /// others (900 on) are switches the server sends under those numbers.
        /// </summary>
        WelcomeScreen = WelcomePage,
        ENABLE_WELCOME_MESSAGES = WelcomePage,
        ENABLE_WORKSPACE_COVER_PAGE = WorkspaceCoverPage,
        ENABLE_WORKSPACE_COVER_PAGE_REGULAR_USER_VIEW = WorkspaceCoverPrivs,
        MobileCoverPagesPrivilegesV1 = WorkspaceCoverPrivs,
        Mobile_Bug_362_Ios_Grid_Tiles_Order = OrderedGridTiles,
        Shortcut = Shortcuts,
        NOTIFICATIONS = Notifications,
        ACTIVITY_CENTER = Notifications,
        MapView = Map,
        Geomap = Map,
        InactivityCounter = UserInactivity,
        InactivityTimer = UserInactivity,
        ForceLoggedInUserOut = UserInactivity,
        LastVisitedHomePage = LastVisitedListOnHomePage,
        CheckForRequiredFild = RequiredFields,
        FDeviceImageAnnotation = ImageAnnotation,
        ANNOTATE_PICTURES_ENABLED = ImageAnnotation,
        INTERACTIVE_ATTACHMENT_DELETE = DeleteAttachments,
        ATTACHMENTS_UPLOAD = AttachmentsOnCni,
        CanAddAttachmentsOnCreate = AttachmentsOnCni,
        UFF_69 = StateTransitions,
        UFF_72 = StateTransitionsWithOfflineParameters,
        actionButtons = ListActionButtons,
        EasySortCollections = SortingOnListPage,
        AbdKveri = 900,
        DisableConfirmationPopup = 901,
        FFennofenModelActions = 902,
        Mobile_Bug_481_Don_t_show_Cover_page_if_coverpage_option_is_turned_off_in_portal = 903,
        NewItemAddition = 904,
        PickerSimpleFilter = 905,
        USE_BACKEND_CREATE_PENDING_ITEM_PROPERTIES_2 = 906
    }
}
