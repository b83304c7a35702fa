/*
 * Describes one question: its text, a string id, labels, answer fields given as item properties,
 * and the id of a list.
 */
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
    [DtoVersion(typeof(QuestionModel), 1)]
    public class QuestionModel : BaseDto
    {
        public QuestionModel()
        {
            // Labels starts empty so callers can add to it at once; AnswerFields gets no initial
            // value and stays null until set.
            Labels = new List<string>();
        }

        public string Id { get; set; }
        public List<string> Labels { get; set; }
        public string Question { get; set; }
        public List<ItemPropertyDTO> AnswerFields { get; set; }

        public int ListId { get; set; }
    }
}
