/*
 * Metadata for one field: code, label, description, type, a URL for its values, whether it is
 * mandatory or read-only, where it is shown, its list column width and an untyped default value.
 */
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(FieldDTO), 1)]
	public class FieldDTO : BaseDto
	{
		#region Public Properties

		public string Code { get; set; }

		public string Label { get; set; }

		public string Description { get; set; }

		public ItemFieldTypeDTO Type { get; set; }

		public string ValuesUrl { get; set; }

		public bool Mandatory { get; set; }

		public bool ReadOnly { get; set; }

		public bool ShowOnList { get; set; }

		public int ColumnWidth { get; set; }

		public bool ShowOnDetails { get; set; }

		public bool ShowOnCreate { get; set; }

		public object DefaultValue { get; set; }

		#endregion Public Properties
	}
}
