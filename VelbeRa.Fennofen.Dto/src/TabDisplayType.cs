/*
 * Tab display modes numbered 1 to 7; 0 has no name.
 */
namespace VelbeRa.Fennofen.Dto
{
    public enum TabDisplayType
    {
        Step = 1,
        Tab = 2,
        Panel = 3,
        Closed = 4,
        Opened = 5,
        Default = 6,
        Custom = 7
    }
}
