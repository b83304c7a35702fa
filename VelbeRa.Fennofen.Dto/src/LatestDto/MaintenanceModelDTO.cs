/*
 * Version 1 DTO, tagged through DtoVersionAttribute, holding a maintenance message and two
 * DateTime values, DisplayFrom and DisplayTo.
 */
using System;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto.LatestDto
{
    /// <summary>
    /// A datatransferobject withdata on scheduled maintenance
    /// </summary>
    [DtoVersion(typeof(MaintenanceModelDTO), 1)]
    public class MaintenanceModelDTO : BaseDto
    {
        public string MaintenanceMessage { get; set; }
        public DateTime DisplayFrom { get; set; }
        public DateTime DisplayTo { get; set; }
    }
}
