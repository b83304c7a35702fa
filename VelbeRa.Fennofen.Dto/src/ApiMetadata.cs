/*
 * Holds the API version, 3, as a const compiled into its callers.
 */
namespace VelbeRa.Fennofen.Dto
{
    public static class ApiMetadata
    {
        public const int Version = 3;
    }
}
