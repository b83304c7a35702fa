using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Pickers;
using VelbeRa.Fennofen.Forms.UI.ViewModels;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    /// <summary>A field with several chosen values (SelectedValueIds, or external ids) out of a picker.</summary>
    public class MultiSelectProperty : SelectProperty
    {
        public MultiSelectProperty(ItemProperty property, IEventAggregator eventAggregator, IDialogService dialogService,
            IAnalytics analytics, ErrorCatcher errorCatcher) : base(property)
        {
            ViewModel = new MultiSelectPickerViewModel(this, eventAggregator, dialogService, analytics, errorCatcher);
        }


        public MultiSelectProperty(ScriptParameterDTO parameter, IEventAggregator eventAggregator, IDialogService dialogService,
            IAnalytics analytics, ErrorCatcher errorCatcher) : base(parameter)
        {
            ViewModel = new MultiSelectPickerViewModel(this, eventAggregator, dialogService, analytics, errorCatcher);
        }

        public MultiSelectPickerViewModel ViewModel { get; }

        /// <summary>Shows the chosen labels on one line, cut at the end, instead of wrapping.</summary>
        public bool TruncateLabel { get; set; }

        public override bool IsHasValue => SelectedValueIds?.Count > 0 || SelectedExternalIds?.Count > 0;

        /// <summary>Tells listeners (the save pipeline) that the chosen values changed.</summary>
        public new void OnValueChanged() => base.OnValueChanged();

        /// <summary>The field's text from a value picker: the labels of the chosen values.</summary>
        public void MakeTypedValue(PickerModelCore model)
        {
            var values = model?.Values ?? new List<PickerValueModelCore>();
            TypedValue = string.Join(", ", values.Where(v => IsExternal
                    ? SelectedExternalIds?.Contains(v.Label) == true
                    : v.Id.HasValue && SelectedValueIds?.Contains(v.Id.Value) == true)
                .Select(v => v.Label));
        }

        /// <summary>The field's text from an item picker: the titles of the chosen records.</summary>
        public void MakeTypedValue(List<ListItemViewModel> items)
        {
            TypedValue = string.Join(", ", (items ?? new List<ListItemViewModel>()).Select(i => i.Value));
        }
    }
}
