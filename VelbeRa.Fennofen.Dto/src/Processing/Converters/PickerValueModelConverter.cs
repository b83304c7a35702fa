/*
 * Converts picker value DTOs between version 1 (PickerValueModelV1) and the later PickerValueModel
 * through four BaseConverter overrides. One types an incoming DTO by its DtoVersion, and one
 * creates an empty target for a requested version. The other two copy fields onto that target: Id,
 * GroupId, Label and SequenceNr for every version, and ExternalId only after version 1.
 */
using System.Collections.Generic;

namespace VelbeRa.Fennofen.Dto.Processing.Converters
{
    internal class PickerValueModelConverter : BaseConverter<PickerValueModel, PickerValueModelV1>
    {
        public PickerValueModelConverter()
        {
        }

        public PickerValueModelConverter(Dictionary<int, System.Type> classes, System.Type latest, int version) : base(
            classes, latest, version)
        {
        }

        internal override PickerValueModelV1 GetFromDto(BaseDto dto)
        {
            // Any DtoVersion other than 1 is read as the latest class.
            return dto.DtoVersion == 1 ? dto.ToType<PickerValueModelV1>() : dto.ToType<PickerValueModel>();
        }

        internal override PickerValueModelV1 GetToDto(int version, PickerValueModelV1 fromDto)
        {
            // Any version other than 1, including 0 or a negative number, gets a PickerValueModel.
            return version == 1 ? new PickerValueModelV1() : new PickerValueModel();
        }

        internal override void SetCommonProperties(PickerValueModelV1 fromDto, PickerValueModelV1 toDto)
        {
            toDto.Id = fromDto.Id;
            toDto.GroupId = fromDto.GroupId;
            toDto.Label = fromDto.Label;
            toDto.SequenceNr = fromDto.SequenceNr;
        }

        internal override void SetVersionSpecificProperties(int version, PickerValueModelV1 fromDto,
            PickerValueModelV1 toDto)
        {
            if (version > 1)
            {
                // Only a version 1 source gets here (a conversion to the source's own version
                // returns it unchanged), and it has no ExternalId.
                toDto.ToType<PickerValueModel>().ExternalId = null;
            }
        }
    }
}
