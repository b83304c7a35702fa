/*
 * Describes a field that holds a list of action buttons, with its id, title and a flag that hides
 * the field.
 */
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(ActionButtonFieldDTO), 1)]
	public class ActionButtonFieldDTO : BaseDto
	{
		#region Public Properties

		public int FieldId { get; set; }

		public string Title { get; set; }

		public List<ActionButtonDTO> ActionButtons { get; set; }

		public bool IsFieldHidden { get; set; }

		#endregion Public Properties
	}
}
