/*
 * An audit with id, title and finished flag, whose content hangs off a root TopicModel.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(AuditModel), 1)]
	public class AuditModel : BaseDto
	{
		public int Id { get; set; }

		public string Title { get; set; }

		public bool IsFinished { get; set; }

		public TopicModel Root { get; set; }
	}
}
