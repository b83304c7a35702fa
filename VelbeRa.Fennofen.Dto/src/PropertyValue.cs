/*
 * Holds one property value typed as object, with an optional location value and a nullable id.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
    [DtoVersion(typeof(PropertyValue), 1)]
    public class PropertyValue : BaseDto
    {
        public LocationValue LocationValue { get; set; }
        public object Value { get; set; }
        public int? Id { get; set; }
    }
}
