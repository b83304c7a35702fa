using System.Collections.ObjectModel;
using System.ComponentModel;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Forms.Common;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.ForceTableView.DataModels
{
    /// <summary>
    /// Header row of a group in the picker table: shows the group label, an expand/collapse icon
    /// and, when the group is selectable, a selection icon. Its rows are in GroupItems.
    /// </summary>
    public class ForceTableGroupModel<T> : IForceTableModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int GroupId { get; set; }
        public string Label { get; set; }
        public int SequenceNr { get; set; }
        public bool IsSelectable { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>Groups start open: without headers (a single group) their rows are only shown while expanded.</summary>
        public bool IsExpanded { get; set; } = true;
        public ObservableCollection<T> GroupItems { get; set; } = new ObservableCollection<T>();

        public Color BackgroundColor { get; set; } = Color.Transparent;
        public double BottomMargin { get; set; }
        public int LeftPadding { get; set; }
        public double HeightRequest => 50d + BottomMargin;

        public string ExpansionIconString => IsExpanded ? VelberaFontGlyphs.ItemExpandedIcon : VelberaFontGlyphs.ItemCollapsedIcon;
        public string SelectionIconString => IsSelected ? VelberaFontGlyphs.MultiSelectSelectedIcon : VelberaFontGlyphs.MultiSelectDeselectedIcon;
        public string LabelAutomationId => "AutomationId_Group_" + Label;
        public string ExpansionIconAutomationId => LabelAutomationId + (IsExpanded ? "_Expanded" : "_Collapsed");
        public string SelectionIconAutomationId => LabelAutomationId + (IsSelected ? "_Selected" : "_Deselected");
    }
}
