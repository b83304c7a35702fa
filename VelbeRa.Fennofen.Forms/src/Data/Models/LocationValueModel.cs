/*
 * Carries a location field's value data; ToEditablePin reads MarkerCode to pick a custom icon, and
 * it prefixes Color with '#'.
 */
namespace VelbeRa.Fennofen.Forms.Data.Models
{
    public class LocationValueModel
    {
        public int CustomFieldLocationId { get; set; }

        public string MarkerCode { get; set; }

        public int ID { get; set; }

        public bool Saving { get; set; }

        public bool IsDeleted { get; set; }

        public string Color { get; set; }
    }
}
