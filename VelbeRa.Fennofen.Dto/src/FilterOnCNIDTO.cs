/*
 * Carries an item update request's fields together with a FilterDTO.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(FilterOnCNIDTO), 1)]
	public class FilterOnCNIDTO : BaseDto
	
		{
		#region Public Properties

		public ItemUpdateRequest ItemFields { get; set; }

		public FilterDTO Filter { get; set; }

		#endregion Public Properties
	}
}
