/*
 * URL templates for web components under the mobile API base URL, with numbered placeholders for
 * composite formatting.
 */
using VelbeRa.Fennofen.Core.MobileApi;

namespace VelbeRa.Fennofen.Forms.MobileApi
{
    public static class PageUrlConstants
    {
        /// <summary>
        /// Doubled braces escape interpolation, so literal {0} placeholders remain; BaseUrl is read
        /// once, when the class is first initialized.
        /// </summary>
        public static string LIST_PAGE_VIEW_URL = $"{MobileApiParameters.BaseUrl}/index.html?component=ListPageView&listId={{0}}";

        public static string CHILD_LIST_VIEW_URL = $"{MobileApiParameters.BaseUrl}/index.html?component=ChildListView&listId={{0}}&listName={{1}}&parentListId={{2}}&parentItemLocalId={{3}}&parentItemServerId={{4}}&isInPopup={{5}}&isCniButtonVisible={{6}}";

        public static string ITEM_RELATION_VIEW_URL = $"{MobileApiParameters.BaseUrl}/index.html?component=ItemRelationView&parentItemServerId={{0}}&fieldId={{1}}";
    }
}
