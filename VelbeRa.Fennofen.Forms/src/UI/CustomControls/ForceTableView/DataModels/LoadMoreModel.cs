using System.ComponentModel;
using VelbeRa.Fennofen.Core.Models;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.ForceTableView.DataModels
{
    /// <summary>The "load more" row at the end of a paged picker list; disabled while the server is unreachable.</summary>
    public class LoadMoreModel : IForceTableModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsEnabled { get; set; } = true;
        public Color BackgroundColor { get; set; } = Color.Transparent;
        public double BottomMargin { get; set; }
        public int LeftPadding { get; set; }
        public double HeightRequest => 50d + BottomMargin;
    }
}
