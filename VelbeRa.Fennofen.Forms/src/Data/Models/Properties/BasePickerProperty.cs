/*
 * Abstract base for string-valued picker fields that holds the picker model and the parent's
 * server id, and derives its appearance values from ReadOnly and IsLoading. Changing ReadOnly
 * raises change notifications for every dependent binding. The constructors set up the external id
 * list for item or script-parameter sources.
 */
using System;
using System.Collections.Generic;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
	public abstract class BasePickerProperty : Property<string>
	{
		public PickerModel PickerStore;
		public int ParentServerId;

		#region Appearance

		public Xamarin.Forms.Color FrameBackground => !ReadOnly
			? (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources[
				"TransparentCloudGray"]
			: Xamarin.Forms.Color.Transparent;

		/// <summary>
		/// For example, ParentServerId 42 gives "PARENT_42".
		/// </summary>
		public string ParentItemServerId => string.Format("{0}{1}", "PARENT_",
			ParentServerId);

		#endregion

		#region Loading

		private bool _isLoading;

		/// <summary>
		/// Only IsLoading is notified here. ColumnWidth and ShowIcon are refreshed through the
		/// ReadOnly setter.
		/// </summary>
		public bool IsLoading
		{
			get
			{
				return _isLoading;
			}
			set
			{
				if (value == _isLoading)
				{
					return;
				}

				_isLoading = value;
				RaisePropertyChanged(nameof(IsLoading));
			}
		}

		#endregion

		#region ReadOnly

		private bool _readOnly;

		/// <summary>
		/// The column is 38 wide in every case except read-only while not loading, when it
		/// collapses to 0; ShowIcon follows the same rule.
		/// </summary>
		public int ColumnWidth
		{
			get
			{
				if (ReadOnly)
				{
					return IsLoading ? 38 : 0;
				}

				return 38;
			}
		}

		public bool ShowIcon
		{
			get
			{
				if (ReadOnly)
				{
					return IsLoading ? true : false;
				}

				return true;
			}
		}

		public override bool ReadOnly
		{
			get => _readOnly;
			set
			{
				if (value == _readOnly)
				{
					return;
				}

				_readOnly = value;
				RaiseAllPropertyChanged(
					nameof(ReadOnly),
					nameof(IsShowPlaceholder),
					nameof(FrameBackground),
					nameof(ColumnWidth),
					nameof(ShowIcon)
				);
			}
		}

		#endregion

		public override TimeSpan Delay => TimeSpan.FromSeconds(0.5);
		public override string DisplayTypedValue { get; set; }

		public BasePickerProperty(ItemProperty property) : base(property)
		{
			// The ids are copied into a new list, and null becomes an empty list, so the field
			// never shares or lacks this list.
			SelectedExternalIds = property.SelectedExternalIds == null
				? new List<string>()
				: new List<string>(property.SelectedExternalIds);
			IsExternal = property.IsExternal;
		}

		/// <summary>
		/// Script parameters start with no external ids, and IsExternal is left at its default.
		/// </summary>
		public BasePickerProperty(ScriptParameterDTO parameter) : base(parameter)
		{
			SelectedExternalIds = new List<string>();
		}

		/// <summary>
		/// IsLoading is set first so that the notifications raised by the ReadOnly change already
		/// see the new loading state.
		/// </summary>
		public void SetIsLoadingAndReadOnly(bool value)
		{
			IsLoading = value;
			ReadOnly = value;
		}
	}
}
