using Xamarin.Forms.GoogleMaps;

namespace VelbeRa.Fennofen.Forms.Data.Models
{
    public class PinItemModel
    {
        /// <summary>
        /// Item is untyped, so readers must cast it to the model they expect.
        /// </summary>
        public object Item { get; set; }

        // Used when placing the pin
        public Position PinPosition { get; set; }
    }
}
