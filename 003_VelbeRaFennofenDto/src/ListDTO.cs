using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    /// Version 7 adds ItemType on top of everything ListDTOV6 carries.
    /// </summary>
    [DtoVersion(typeof (ListDTO), 7)]
    public class ListDTO : ListDTOV6
    {
        public ListDTO() { }

        public ListDTO(string id, string code, string label)
            : base(id, code, label)
        {
        }

        public ItemType ItemType { get; set; }
    }
}
