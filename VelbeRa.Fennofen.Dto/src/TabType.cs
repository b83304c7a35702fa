/*
 * Tab kinds numbered 1 to 9; Child aliases Childen, 2.
 */
namespace VelbeRa.Fennofen.Dto
{
    public enum TabType
    {
        Fields = 1,
        Childen = 2,
        Signature = 3,
        Child = Childen,
        Summary = 4,
        Custom = 5,
        List = 6,
        Info = 7,
        Job = 8,
        Map = 9
    }
}
