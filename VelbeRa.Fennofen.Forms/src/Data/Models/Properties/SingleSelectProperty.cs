/*
 * Holds the single choice of a picker field as display text plus either a ValueId or one external
 * id. The picker view model built in each constructor gets this property and reports the user's
 * choice back through UpdateValue.
 */
using System.Collections.Generic;
using Prism.Events;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Pickers;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    /// <summary>A field with one chosen value (ValueId, or an external id) out of a picker.</summary>
    public class SingleSelectProperty : SelectProperty
    {
        public SingleSelectProperty(ItemProperty property, IEventAggregator eventAggregator, IDialogService dialogService,
            IAnalytics analytics, ErrorCatcher errorCatcher) : base(property)
        {
            ViewModel = new SingleSelectPickerViewModel(this, eventAggregator, dialogService, analytics, errorCatcher);
        }


        public SingleSelectProperty(ScriptParameterDTO parameter, IEventAggregator eventAggregator, IDialogService dialogService,
            IAnalytics analytics, ErrorCatcher errorCatcher) : base(parameter)
        {
            ViewModel = new SingleSelectPickerViewModel(this, eventAggregator, dialogService, analytics, errorCatcher);
        }

        public SingleSelectPickerViewModel ViewModel { get; }

        /// <summary>
        /// Any one of three marks the field filled: a non-zero ValueId, at least one external id,
        /// or non-empty text; a ValueId of 0 alone counts as empty.
        /// </summary>
        public override bool IsHasValue => (ValueId.HasValue && ValueId != 0) || SelectedExternalIds?.Count > 0 || !string.IsNullOrEmpty(TypedValue);

        /// <summary>Takes the value chosen in a picker (all null clears the field) and saves it.</summary>
        public void UpdateValue(string value, int? valueId, string externalValueId)
        {
            ValueId = valueId;
            // An empty external id leaves an empty list rather than null, so IsHasValue then
            // depends on ValueId and the text.
            SelectedExternalIds = string.IsNullOrEmpty(externalValueId) ? new List<string>() : new List<string> { externalValueId };
            TypedValue = value;
            Value = value;
            NotifyValueChanged();
            base.OnValueChanged();
        }
    }
}
