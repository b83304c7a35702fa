/*
 * Pairs a feature with its status under the short JSON keys n and s; the empty constructor leaves
 * both at 0, which is Basic and Disabled.
 */
using Newtonsoft.Json;

namespace VelbeRa.Fennofen.Dto.Features
{
    public class Feature
    {
        public Feature()
        {

        }

        public Feature(Features feature, FeatureStatus status)
        {
            this.FeatureName = feature;
            this.Status = status;
        }

        [JsonProperty("n")]
        public Features FeatureName { get; set; }

        [JsonProperty("s")]
        public FeatureStatus Status { get; set; }
    }
}
