/*
 * Contract for querying feature status, for one feature or several, as a raw status or a yes/no
 * answer.
 */
namespace VelbeRa.Fennofen.Dto.Features
{
    public interface IFeatureChecker
    {
        FeatureStatus Check(Features feature);
        FeatureStatus[] Check(params Features[] features);
        bool IsEnabled(Features feature);
        bool IsEnabled(params Features[] features);
        bool IsDisabled(Features feature);
        bool IsDisabled(params Features[] features);
    }
}
