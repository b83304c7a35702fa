/*
 * A labelled picker group with an id and a sequence number.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
    [DtoVersion(typeof(PickerGroupModel), 1)]
    public class PickerGroupModel : BaseDto
    {
        public int Id { get; set; }
        public string Label { get; set; }
        public int SequenceNr { get; set; }

        public PickerGroupModel()
        {
        }

        /// <summary>
        /// Leaves Id at 0; sequenceNr is 0 when omitted.
        /// </summary>
        public PickerGroupModel(string label, int sequenceNr = 0)
        {
            this.Label = label;
            this.SequenceNr = sequenceNr;
        }
    }
}
