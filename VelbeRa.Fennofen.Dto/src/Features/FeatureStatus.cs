/*
 * Feature states; Disabled is 0, so an unset status reads as disabled.
 */
namespace VelbeRa.Fennofen.Dto.Features
{
    public enum FeatureStatus
    {
        Disabled,
        Developer,
        Enabled
    }

}
