namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    /// Values start at 1, so the default 0 is unnamed. With no string converter here, the numbers
    /// are what is written.
    /// </summary>
    public enum TabType
    {
        Fields = 1,
        Childen = 2,
        Signature = 3
    }
}
