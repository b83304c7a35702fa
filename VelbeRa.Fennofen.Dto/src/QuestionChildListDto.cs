/*
 * Names a list by id and title and carries that list's items as item data objects.
 */
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
    [DtoVersion(typeof(QuestionChildListDto), 1)]
    public class QuestionChildListDto : BaseDto
    {
        public int ListId { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Not initialised here, so it stays null until a caller assigns it.
        /// </summary>
        public List<ItemDTO> Items { get; set; }
    }
}
