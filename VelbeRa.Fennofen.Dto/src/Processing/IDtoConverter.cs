/*
 * Contract for the DTO converter: JSON to and from DTOs, plain serialization, conversion to latest
 * or compatible classes, lookup of a BaseConverter, and a registration check.
 */
using VelbeRa.Fennofen.Dto.Processing.Converters;

namespace VelbeRa.Fennofen.Dto.Processing
{
    public interface IDtoConverter
    {
        T JsonToDto<T>(string json) where T : class;
        string DtoToJson<T>(T dto) where T : class;
        string JsonSerialize(object obj);
        T JsonDeserialize<T>(string json);
        T ConvertToLatest<T>(BaseDto dto) where T : BaseDto;
        T ConvertToCompatible<T>(BaseDto dto) where T : BaseDto;
        BaseConverter GetConverter(System.Type dtoType);
        BaseConverter GetConverter<T>() where T : BaseDto;
        BaseConverter GetConverter<T>(T dto) where T : BaseDto;

        bool TypeIsRegistered(System.Type type);
    }
}
