/*
 * Builds the scripting view of an item from an ItemDTO. The constructor wraps each comment,
 * attachment and property DTO in its model and passes itself as their Item, so every child links
 * back to this instance. Children and Parent are not set by the constructor.
 */
using System.Linq;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Data.Models.Scripting
{
    public class Item : BaseScriptingModel<Item>
    {
        private readonly ItemDTO _itemDto;

        public override int Id => _itemDto.Id;

        public virtual ItemField[] ItemFields { get; private set; }
        public Comment[] Comments { get; private set; }
        public Item[] Children { get; private set; }
        public Attachment[] Attachments { get; private set; }
        public virtual Item Parent { get; set; }

        public Item()
        {
        }

        public Item(ItemDTO itemDto)
        {
            _itemDto = itemDto;

            Comments = _itemDto.Comments.Select(p => new Comment(p, this)).ToArray();
            Attachments = _itemDto.Attachments.Select(p => new Attachment(p, this)).ToArray();
            ItemFields = _itemDto.Properties.Select(p => new ItemField(p, this)).ToArray();
        }

        public Item Cast() => this;
    }
}
