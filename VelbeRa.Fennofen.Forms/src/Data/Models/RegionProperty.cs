/*
 * Pairs a camera zoom with a map span; ToVisibleRegion reads only Span.
 */
using Xamarin.Forms.GoogleMaps;

namespace VelbeRa.Fennofen.Forms.Data.Models
{
    public class RegionProperty
    {
        public double CameraZoom { get; set; }
        public MapSpan Span { get; set; }
    }
}
