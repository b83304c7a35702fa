/*
 * Shows a framed view that forwards taps as a CurrentLocationRequested event and ties its frame
 * background to a read-only state. Setting IsReadOnly runs a static callback that makes
 * FrameBackground transparent when true, or restores the TransparentCloudGray application resource
 * when false.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.UIFramework.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Location : ContentView
    {
        public event EventHandler CurrentLocationRequested;

        /// <summary>
        /// The default is read from Application.Current.Resources when this static field is
        /// initialized, so the application and the resource must exist before the first Location is
        /// used.
        /// </summary>
        public static readonly BindableProperty FrameBackgroundProperty = BindableProperty.Create(
            nameof(FrameBackground),
            typeof(Xamarin.Forms.Color),
            typeof(Location),
            (Xamarin.Forms.Color)Application.Current.Resources["TransparentCloudGray"],
            defaultBindingMode: BindingMode.TwoWay);

        public Xamarin.Forms.Color FrameBackground
        {
            get => (Xamarin.Forms.Color)GetValue(FrameBackgroundProperty);
            set => SetValue(FrameBackgroundProperty, value);
        }

        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(
            nameof(IsReadOnly),
            typeof(bool),
            typeof(Location),
            false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnIsReadOnlyPropertyChanged);

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public Location()
        {
            InitializeComponent();
        }

        private static void OnIsReadOnlyPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is Location txtSelector)
            {
                // IsReadOnly already holds the new value here, and this overwrites any
                // FrameBackground set earlier.
                txtSelector.FrameBackground = txtSelector.IsReadOnly
                    ? Xamarin.Forms.Color.Transparent
                    : (Xamarin.Forms.Color)Application.Current.Resources["TransparentCloudGray"];
            }
        }

        private void OnLocationButtonTapped(object sender, EventArgs e)
        {
            // Handlers receive the tapped element as sender, not this Location.
            CurrentLocationRequested?.Invoke(sender, e);
        }
	}
}
