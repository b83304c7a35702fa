/*
 * Answers feature questions from the table DtoConfigurator.GetFeatures returns, looked up by
 * Features value, so an alias such as WelcomeScreen finds the WelcomePage entry. A feature missing
 * from the table counts as Disabled. Check reports the stored status as it is, including
 * Developer, while IsEnabled accepts Developer only when the checker was built in developer mode.
 * The array forms apply the single form to each feature; with an empty array IsEnabled returns
 * true and IsDisabled false.
 */
using System.Linq;
using VelbeRa.Fennofen.Dto.Features;

namespace VelbeRa.Fennofen.Dto.Features
{
    public class FeatureChecker : IFeatureChecker
    {
        readonly bool _developer;

        public FeatureChecker()
        {
            _developer = false;
        }

        public FeatureChecker(bool developerMode)
        {
            _developer = developerMode;
        }

        public FeatureStatus Check(Features feature)
        {
            Feature f;
            return DtoConfigurator.GetFeatures().TryGetValue(feature, out f) ? f.Status : FeatureStatus.Disabled;

        }
        public FeatureStatus[] Check(params Features[] features)
        {
            return features.Select(Check).ToArray();
        }
        public bool IsEnabled(Features feature)
        {
            Feature f;
            return DtoConfigurator.GetFeatures().TryGetValue(feature, out f) &&
                   (f.Status == FeatureStatus.Enabled ||
                   (f.Status == FeatureStatus.Developer && _developer == true));
        }

        public bool IsEnabled(params Features[] features)
        {
            return features.Select(IsEnabled).All(a => a);
        }

        public bool IsDisabled(Features feature)
        {
            return !IsEnabled(feature);
        }

        public bool IsDisabled(params Features[] features)
        {
            return !IsEnabled(features);
        }
    }

}
