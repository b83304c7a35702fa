/*
 * Wraps an ItemPropertyDTO as one field of an Item, passing field id, value and type code through
 * to the DTO. Equality and hashing are keyed on the pair of item id and field id, not on Id.
 */
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Data.Models.Scripting
{
    public class ItemField : BaseScriptingModel<ItemField>
    {
        private readonly ItemPropertyDTO _propertyDto;

        public string FieldId
        {
            get => _propertyDto.PropertyId;
            set => _propertyDto.PropertyId = value;
        }

        public string Type => _propertyDto.Code;

        public object Value
        {
            get => _propertyDto.Value;
            set => _propertyDto.Value = value;
        }

        public int ItemId => _propertyDto.ItemId.GetValueOrDefault();
        public Item Item { get; private set; }

        /// <summary>
        /// For item 7 and field "F3" this hashes the string "(7#F3)", so fields that compare equal
        /// also share a hash.
        /// </summary>
        public override int GetHashCode() => $"({ItemId}#{FieldId})".GetHashCode();

        public override bool Equals(ItemField other) =>
            !ReferenceEquals(other, null) && ItemId == other.ItemId && FieldId == other.FieldId;

        public ItemField()
        {
        }

        public ItemField(ItemPropertyDTO propertyDto, Item item)
        {
            _propertyDto = propertyDto;
            Item = item;
        }
    }
}
