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
        private static readonly Color[] Palette =
        {
            Color.FromHex("#9E9E9E"), Color.FromHex("#4CAF50"), Color.FromHex("#F44336"), Color.FromHex("#FF9800"),
            Color.FromHex("#2196F3"), Color.FromHex("#9C27B0"), Color.FromHex("#795548"), Color.FromHex("#607D8B")
        };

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

        public override bool IsHasValue => ValueId.HasValue && ValueId != 0;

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
            public string CaptionText => Option.CaptionText;
            public string AutomationId { get; }
            public bool IsVisible => true;
            public bool IsSelected { get; set; }
            public Color BackgroundColor => IsSelected ? Palette[System.Math.Abs(Option.Color) % Palette.Length] : Color.FromHex("#EEEEEE");
            public Color TextColor => IsSelected ? Color.White : Color.Black;
        }
    }
}
