/*
 * Wraps an AttachmentDTO as a scripting model tied to its owning Item, so that id, creation date,
 * creator, filename and size read and write through to the DTO. The DTO stores CreatedBy as a
 * string, which each read of Creator parses, so a non-numeric value throws FormatException.
 * Modified and Modifier keep local overrides and fall back to the creation date and creator while
 * unset. LinkReason, ExternalReference and PhysicalFilename live only on this object.
 */
using System;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Data.Models.Scripting
{
    public class Attachment : BaseScriptingModel<Attachment>
    {
        private readonly AttachmentDTO _attachmentDto;

        public override int Id => _attachmentDto.Id;
        public string LinkReason { get; set; }
        public string ExternalReference { get; set; }

        public Item Item { get; private set; }
        public string PhysicalFilename { get; set; }

        public DateTime Created
        {
            get => _attachmentDto.CreationDate;
            set => _attachmentDto.CreationDate = value;
        }

        public int Creator
        {
            get => int.Parse(_attachmentDto.CreatedBy);
            set => _attachmentDto.CreatedBy = value.ToString();
        }

        private DateTime? _modified;
        private int? _modifier;

        public DateTime Modified
        {
            get => _modified ?? _attachmentDto.CreationDate;
            set => _modified = value;
        }

        public int Modifier
        {
            get => _modifier ?? int.Parse(_attachmentDto.CreatedBy);
            set => _modifier = value;
        }

        public string Filename
        {

            get => _attachmentDto.Filename;
            set => _attachmentDto.Filename = value;
        }

        public int Filesize
        {
            get => _attachmentDto.FileSize;
            set => _attachmentDto.FileSize = value;
        }

        /// <summary>
        /// Satisfies the new() constraint of BaseScriptingModel, but leaves the DTO null, so
        /// DTO-backed members need the two-argument constructor.
        /// </summary>
        public Attachment()
        {
        }

        public Attachment(AttachmentDTO attachmentDto, Item item)
        {
            _attachmentDto = attachmentDto;
            Item = item;
        }
    }
}
