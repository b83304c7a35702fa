/*
 * Turns the field's toggle options into chip models and keeps them in step with ValueId. The
 * constructor marks the chip of the stored id, and each tap through ToggleCommand sets or clears
 * ValueId, re-marks every chip, stores the chip's caption as TypedValue and raises the value
 * change.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    /// <summary>
    /// A choice shown as a row of toggle chips. Tapping a chip chooses its option (ValueId = the
    /// option's server id); tapping the chosen chip again clears the choice.
    /// </summary>
    public class ToggleButtonProperty : Property<string>
    {
        /// <summary>
        /// An option's Color number indexes this list after Math.Abs and modulo its length, so 10
        /// gives entry 2 and -3 gives entry 3.
        /// </summary>
        private static readonly string[] Palette = { "#9E9E9E", "#4CAF50", "#F44336", "#FF9800", "#2196F3", "#9C27B0", "#795548", "#607D8B" };

        public ToggleButtonProperty(ItemProperty property) : base(property)
        {
            var options = property.ToggleButtonOptions ?? new List<ToggleButtonOption>();
            Buttons = new ObservableCollection<ToggleButtonModel>(options.Select(o => new ToggleButtonModel(o, Label)));
            ToggleCommand = new Command<ToggleButtonModel>(Toggle);
            UpdateSelection();
        }

        public ObservableCollection<ToggleButtonModel> Buttons { get; }

        public ICommand ToggleCommand { get; }

        public override string DisplayTypedValue { get; set; }

        public override string AutomationId => "AutomationId_ToggleField_" + Label;

        /// <summary>
        /// A ValueId of 0 counts as no choice, like null.
        /// </summary>
        public override bool IsHasValue => ValueId.HasValue && ValueId != 0;

        /// <summary>Server id of the chosen option; null when none is chosen.</summary>
        public int? SelectedValueId => IsHasValue ? ValueId : null;

        /// <summary>
        /// With chips A (id 5, chosen) and B (id 7), tapping B sets ValueId to 7 and re-marking
        /// turns A off and B on; tapping B again clears ValueId and the text, leaving no chip on.
        /// </summary>
        private void Toggle(ToggleButtonModel button)
        {
            if (button == null || ReadOnly)
                return;

            var choose = !button.IsSelected;
            ValueId = choose ? button.Option.ServerId : (int?)null;
            UpdateSelection();
            TypedValue = choose ? button.CaptionText : null;
            OnValueChanged();
        }

        /// <summary>
        /// Only a chip whose ServerId equals ValueId is on; with no ValueId every chip is off.
        /// </summary>
        private void UpdateSelection()
        {
            foreach (var button in Buttons)
            {
                button.IsSelected = ValueId.HasValue && button.Option.ServerId == ValueId.Value;
            }
        }

        /// <summary>One chip of the toggle row.</summary>
        public class ToggleButtonModel : INotifyPropertyChanged
        {
            public ToggleButtonModel(ToggleButtonOption option, string fieldLabel)
            {
                Option = option;
                AutomationId = $"AutomationId_Toggle_{fieldLabel}_{option.CaptionText}";
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public ToggleButtonOption Option { get; }
            public int Id => Option.ServerId;
            public string CaptionText => Option.CaptionText;

            /// <summary>The option's colour as a hex string.</summary>
            public string Color => Palette[System.Math.Abs(Option.Color) % Palette.Length];
            public string AutomationId { get; }
            public bool IsVisible => true;
            public bool IsSelected { get; set; }
            /// <summary>
            /// A chosen chip is filled with its option colour and white text; an unchosen one uses
            /// one fixed background and black text.
            /// </summary>
            public Xamarin.Forms.Color BackgroundColor => Xamarin.Forms.Color.FromHex(IsSelected ? Color : "#EEEEEE");
            public Xamarin.Forms.Color TextColor => IsSelected ? Xamarin.Forms.Color.White : Xamarin.Forms.Color.Black;
        }
    }
}
