/*
 * Converts an audit model into an audit entity: the Id is copied as is, and the Root is serialized
 * with SerializeHelper into the entity's SerializedQuestions text.
 */
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Serialization;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Extensions
{
    public static class AuditExtensions
    {
        public static AuditEntity ToEntity(this AuditModel auditModel)
        {
            return new AuditEntity
            {
                Id = auditModel.Id,
                SerializedQuestions = SerializeHelper.Serialize(auditModel.Root)
            };
        }
    }
}
