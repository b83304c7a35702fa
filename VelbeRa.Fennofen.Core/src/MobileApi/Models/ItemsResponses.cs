using System.Collections.Generic;

namespace VelbeRa.Fennofen.Core.MobileApi.Models
{
    /// <summary>One page of a list's item cards, as the web page reads it.</summary>
    public class ItemsPageResponse
    {
        public string ListId { get; set; }
        public string ListName { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
        public int TotalCount { get; set; }
        public bool HasMore { get; set; }

        /// <summary>True while the list's filter has criteria (the page marks its filter button).</summary>
        public bool IsFiltered { get; set; }

        public List<ItemCard> Items { get; set; } = new List<ItemCard>();
    }

    /// <summary>An item as a card: its ids for the tap, its title and the fields the list shows.</summary>
    public class ItemCard
    {
        public int LocalId { get; set; }
        public int ServerId { get; set; }
        public string Title { get; set; }
        public bool IsSynchronized { get; set; }
        public List<CardField> Fields { get; set; } = new List<CardField>();
    }

    public class CardField
    {
        public string FieldId { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
    }
}
