/*
 * Request model whose only data is an email address.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
    [DtoVersion(typeof(RestorePasswordModel), 1)]
    public class RestorePasswordModel : BaseDto
    {
        public string Email { get; set; }
    }
}
