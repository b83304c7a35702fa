/*
 * Declares a base header button type and two derived button types, each with only a parameterless
 * constructor and no state.
 */
namespace VelbeRa.Fennofen.Forms.UI.Headers.Buttons
{
    public class HeaderButton
    {
        public HeaderButton()
        {
        }
    }

    /// <summary>
    /// Both derived types can be used wherever a HeaderButton is expected.
    /// </summary>
    public class ListViewHeaderButton: HeaderButton
    {
        public ListViewHeaderButton()
        {
        }
    }

    public class MapViewHeaderButton : HeaderButton
    {
        public MapViewHeaderButton()
        {
        }
    }
}
