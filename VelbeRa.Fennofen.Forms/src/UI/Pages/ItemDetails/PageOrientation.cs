/*
 * Two layout orientations a page can take: portrait or landscape.
 */
namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails
{
    public enum PageOrientation
    {
        Portrait,
        Landscape
    }
}
