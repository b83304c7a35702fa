/*
 * Pairs a child list's id with the count of its items.
 */
namespace VelbeRa.Fennofen.Forms.Data.Models
{
    public class TabInfo
    {
        public int ChildListId { get; set; }
        public int NumberOfChildItems { get; set; }
    }
}
