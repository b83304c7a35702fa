/*
 * Bindable model for one toggle-selector button: it holds the label, command and automation id,
 * and derives text and background colours from IsSelected. On an unknown device platform it uses
 * fixed greys instead of app resources.
 */
using System.Windows.Input;
using Prism.Mvvm;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.ToggleSelector
{
	public class ToggleSelectorButtonModel : BindableBase
	{
		public string Text { get; set; }

		public ICommand Command { get; set; }

		public string AutomationdId { get; set; }

		public bool IsVisible
		{
			get => _isVisible;
			set => SetProperty(ref _isVisible, value);
		}

		private bool _isSelected;

		public bool IsSelected
		{
			get => _isSelected;
			set
			{
				// SetProperty raises IsSelected only on a real change, but the two colour
				// notifications below fire on every assignment.
				SetProperty(ref _isSelected, value);

				RaisePropertyChanged(nameof(BackgroundColor));
				RaisePropertyChanged(nameof(TextColor));
			}
		}

		/// <summary>
		/// An Unknown platform skips the Application.Current resource lookup.
		/// </summary>
		private Color _unselectedTextColor = Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Unknown ? Color.Gray : (Color)Application.Current.Resources["ShadesOfGray4"];
		private Color _unselectedBackgroundColor = Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Unknown ? Color.LightGray : (Color)Application.Current.Resources["ShadesOfGray5"];

		public Color TextColor => IsSelected ? Color.Black : _unselectedTextColor;
		public Color BackgroundColor => IsSelected ? Color.White : _unselectedBackgroundColor;

		/// <summary>
		/// Defaults to true, so buttons start visible.
		/// </summary>
		private bool _isVisible = true;
	}
}
