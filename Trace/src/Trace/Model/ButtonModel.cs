/*
 * Holds one annotation toolbar button's look and selection state for data binding. A button is
 * either a glyph marker with a Type or a colour swatch with a Color, and each gets an AutomationId
 * built from what it shows. Only IsSelected raises PropertyChanged, and only when its value really
 * changes. Changes to Text, Type, Color or AutomationId after the item is bound are therefore not
 * seen by the view.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Trace.Model
{
    /// <summary>A marker (Text glyph and Type) or colour swatch (Color) of the annotation toolbars.</summary>
    public class ButtonModel : INotifyPropertyChanged
    {
        private bool _isSelected;
        private string _type;

        public ButtonModel()
        {
        }

        public ButtonModel(Color color)
        {
            Color = color;
            // Named after the Forms colour it shows, e.g. AutomationId_Trace_GoldenrodColor.
            var name = typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.FieldType == typeof(Color) && ((Color)f.GetValue(null)).Equals(color))?.Name
                ?? color.ToHex().Substring(3);
            // A colour that matches no public static Color field falls back to the ToHex text
            // "#AARRGGBB" minus its first three characters, which leaves the RRGGBB digits.
            AutomationId = $"AutomationId_Trace_{name}Color";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Text { get; set; }

        public string Type
        {
            get => _type;
            set
            {
                // Setting Type also overwrites AutomationId, so whichever of the two is assigned
                // last wins.
                _type = value;
                AutomationId = $"AutomationId_Trace_{value}";
            }
        }

        public Color Color { get; set; }

        public string AutomationId { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Equal values return early, so bound views get no needless notification.
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
