/*
 * Builds a fixed black header bar: a 56-high grid with the back button on the left and a LogoView
 * centred in the same cell. HasBackButton only toggles the button's visibility, and a tap on the
 * button pops the view's navigation stack.
 */
using VelbeRa.Fennofen.Forms.UI.Layouts.PartialView;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Headers
{
    /// <summary>The black header bar of pages outside a profile: the logo and, optionally, a back button.</summary>
    public class CustomHeaderView : ContentView
    {
        /// <summary>
        /// True is also the default and fires no propertyChanged, so the button's own initial
        /// IsVisible of true must match it.
        /// </summary>
        public static readonly BindableProperty HasBackButtonProperty =
            BindableProperty.Create(nameof(HasBackButton), typeof(bool), typeof(CustomHeaderView), true,
                propertyChanged: (b, o, n) => ((CustomHeaderView)b)._backButton.IsVisible = (bool)n);

        private readonly Button _backButton = new Button
        {
            Text = "<", TextColor = Color.White, BackgroundColor = Color.Transparent,
            AutomationId = "AutomationId_Header_Back", HorizontalOptions = LayoutOptions.Start
        };

        public CustomHeaderView()
        {
            _backButton.Clicked += async (s, e) => await Navigation.PopAsync();
            BackgroundColor = Color.Black;
            LogoIndicatorView = new LogoView { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            // Both children share the grid's single cell; the logo's Center options keep it in the
            // middle whether or not the button is shown.
            Content = new Grid { HeightRequest = 56, Children = { _backButton, LogoIndicatorView } };
        }

        public LogoView LogoIndicatorView { get; }

        public bool HasBackButton
        {
            get => (bool)GetValue(HasBackButtonProperty);
            set => SetValue(HasBackButtonProperty, value);
        }
    }
}
