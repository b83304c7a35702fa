/*
 * Grid for a person's dashboard cover page; the constructor fixes GridType, so callers need not
 * set it.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(DashboardCoverPageGridDTO), 1)]
	public class DashboardCoverPageGridDTO : GridDTO
	{
		public DashboardCoverPageGridDTO()
		{
			GridType = GridType.DashboardCoverPage;
		}

		public int PersonId { get; set; }
	}
}
