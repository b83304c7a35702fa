/*
 * Message levels numbered 0 to 5; Info, 0, is the default.
 */
namespace VelbeRa.Fennofen.Dto
{
    public enum LevelIndication
    {
        Info,
        Warning,
        Error,
        Done,
        Clear,
        Refresh
    }
}
