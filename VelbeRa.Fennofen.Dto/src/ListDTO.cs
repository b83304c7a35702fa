/*
 * List data object marked as version 7, adding two constructors on top of the members inherited
 * from ListDTOV6.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
    [DtoVersion(typeof (ListDTO), 7)]
    public partial class ListDTO : ListDTOV6
    {
        public ListDTO() { }

        /// <summary>
        /// Sets only Id, Code and Label; all other inherited members keep their default values.
        /// </summary>
        public ListDTO(int id, string code, string label)
        {
            Id = id;
            Code = code;
            Label = label;
        }
    }
}
