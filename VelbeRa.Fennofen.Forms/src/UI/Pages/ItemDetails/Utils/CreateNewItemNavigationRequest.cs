/*
 * Carries what a page needs to create a new item in a child list under a parent item. It holds
 * list and parent ids, names, a collection to call back into, attachment availability on Cni, and
 * extra key/value pairs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VelbeRa.Fennofen.Forms.Data.Models;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils
{
    public class CreateNewItemNavigationRequest
    {
        public int ListId { set; get; }
        public int ChildListServerId { set; get; }
        public int ParentItemId { set; get; }
        public int ParentItemServerId { set; get; }
        public string ChildListName { set; get; }
        public ObservableCollection<ListItem> CallBackCollection { set; get; } 
        
        public string ParentTitle { set; get; }
        
        public bool? AreAttachmentsAvailableOnCni { set; get; }
        /// <summary>
        /// A list of string pairs; nothing here sets it, so it may be null.
        /// </summary>
        public List<(string, string)> Properties { get; set; } 
    }
}
