/*
 * Contract for reading and writing one DTO type as JSON.
 */
namespace VelbeRa.Fennofen.Dto.Processing
{
    public interface ITypeVersionConverter<T>
    {
        T JsonToDto(string json);
        string DtoToJson(T dto);
    }
}
