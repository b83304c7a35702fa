/*
 * Map marker kinds; Marker aliases Pin, 1, so LocationMarker continues at 2.
 */
namespace VelbeRa.Fennofen.Dto
{
    public enum MarkerType
    {
        Cluster,
        Pin,
        Marker = Pin,
        LocationMarker
    }
}
