/*
 * Holds the icon-font characters as string constants that views set as label or button text; each
 * renders as an icon only in a control whose font family is the icon font. Being const, the values
 * are copied into every assembly that uses them at build time, so changing one needs those callers
 * rebuilt too.
 */
namespace VelbeRa.Fennofen.Forms.Common
{
    /// <summary>
    /// Code points of the app's icon font (FontAwesome layout), shown as text in labels and
    /// buttons that use the icon font family.
    /// </summary>
    public static class VelberaFontGlyphs
    {
        public const string ItemCollapsedIcon = "\uf105";
        public const string ItemExpandedIcon = "\uf107";
        public const string SingleSelectSelectedIcon = "\uf192";
        public const string SingleSelectDeselectedIcon = "\uf10c";
        public const string MultiSelectSelectedIcon = "\uf14a";
        public const string MultiSelectDeselectedIcon = "\uf096";
        public const string AllItemsViewIcon = "\uf03a";
        public const string SelectedItemsViewIcon = "\uf046";
        public const string StepsPanelIcon = "\uf0cb";
        public const string OverviewPanelIcon = "\uf022";
        public const string CommentsAndAttachmentsIcon = "\uf086";
        public const string Cards = "\uf009";
        public const string Map = "\uf279";
        public const string ResetSettings = "\uf0e2";
        public const string AscendingOrder = "\uf160";
        public const string DescendingOrder = "\uf161";
        public const string Alerts = "\uf0f3";
        public const string ItemDueDate = "\uf073";
        public const string ItemCreated = "\uf067";
        public const string ItemOwnerChanged = "\uf007";
        /// <summary>
        /// Same character as PencilMarkerIcon below, so item-changed entries and the pencil marker
        /// tool show one identical glyph; changing one constant does not change the other.
        /// </summary>
        public const string ItemChanged = "\uf040";
        public const string TimesheetDueDate = "\uf017";
        public const string TimesheetRejected = "\uf05e";
        public const string ItemStatusChanged = "\uf021";
        public const string ItemCommentCreated = "\uf075";
        public const string InProgress = "\uf110";
        public const string FinishedAndFailed = "\uf071";
        public const string FileText = "\uf15c";
        public const string RtfIcon = "\uf1c2";
        /// <summary>
        /// ClearTextFieldIcon and CancelIcon hold the same character, yet are separate constants,
        /// so changing one leaves the other's glyph as it is.
        /// </summary>
        public const string ClearTextFieldIcon = "\uf00d";
        public const string CancelIcon = "\uf00d";
        public const string AdvancedFilterIcon = "\uf0b0";
        public const string AdvancedFilterIndicatorCircleIcon = "\uf111";
        public const string LoadMoreIcon = "\uf141";
        public const string SaveIcon = "\uf0c7";
        public const string CursorIcon = "\uf245";
        public const string PencilMarkerIcon = "\uf040";
        public const string HighlighterMarkerIcon = "\uf1fc";
        public const string TextMarkerIcon = "\uf031";
    }
}
