/*
 * Version 2 list bookmark data adding an ItemType; Newtonsoft serializes it through
 * ListBookmarkDataDTOConverter.
 */
using Newtonsoft.Json;
using VelbeRa.Fennofen.Dto.Attributes;
using VelbeRa.Fennofen.Dto.Processing.Converters.BookmarkDataConverters;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(ListBookmarkDataDTO), 2)]
	[JsonConverter(typeof(ListBookmarkDataDTOConverter))]
	[Processing.Converters.ConverterKey("listBookmarkDataDTO")]
	public class ListBookmarkDataDTO : ListBookmarkDataDTOV1
	{
		#region Public Properties

		public ItemType ItemType { get; set; }

		#endregion Public Properties

		#region Constructors

		/// <summary>
		/// Leaves ItemType at its enum default; the other constructor sets it at creation.
		/// </summary>
		public ListBookmarkDataDTO()
		{

		}
		public ListBookmarkDataDTO(ItemType itemType)
		{
			ItemType = itemType;
		}
		#endregion Constructors
	}

}
