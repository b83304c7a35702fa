/*
 * Small header and page building blocks built in code. LogoView binds its labels, dot and tap
 * gestures to a LogoViewModel it resolves from the app container, so any page can show it without
 * passing a context. ErrorView, LoadingPlaceHolder and PageHeaderView copy their bindable
 * properties into private child controls through propertyChanged callbacks.
 */
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Layouts.PartialView
{
    /// <summary>
    /// The app logo in the header. Its LogoViewModel colours it by connection state and shows a
    /// dot for unread notifications; a tap opens the activity center, a double tap the debug page.
    /// </summary>
    public class LogoView : ContentView
    {
        /// <summary>
        /// Public, so hosting code can reach the stack that carries the labels and the gesture
        /// recognizers.
        /// </summary>
        public readonly StackLayout logoViewStack;

        public LogoView()
        {
            var logo = new Label { Text = "F", FontSize = 22, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
            // Bindings are set by property name and resolve against the BindingContext assigned at
            // the end of the constructor. They stay inert until then, and for good if no view
            // model is resolved.
            logo.SetBinding(Label.TextColorProperty, nameof(LogoViewModel.LogoColor));
            var indicator = new BoxView { WidthRequest = 8, HeightRequest = 8, CornerRadius = 4, Color = Color.OrangeRed, VerticalOptions = LayoutOptions.Start };
            indicator.SetBinding(IsVisibleProperty, nameof(LogoViewModel.IsLogoIndicatorVisible));
            var maintenance = new Label { Text = "!", TextColor = Color.Orange, FontAttributes = FontAttributes.Bold };
            maintenance.SetBinding(IsVisibleProperty, nameof(LogoViewModel.IsLogoMaintenanceVisible));

            logoViewStack = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2, Children = { logo, indicator, maintenance } };
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(LogoViewModel.ShowActivityCenterCommand));
            var doubleTap = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            doubleTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(LogoViewModel.ShowDebugPageCommand));
            logoViewStack.GestureRecognizers.Add(tap);
            logoViewStack.GestureRecognizers.Add(doubleTap);
            Content = logoViewStack;

            // The logo opens the activity center and the debug page from whatever page shows it.
            var viewModel = AppContainer.Container?.Resolve<LogoViewModel>();
            // AppContainer.Container may be null, in which case BindingContext becomes null and no
            // binding resolves. A view model that already has a NavigationService keeps it; only
            // one without gets a service from the container.
            if (viewModel != null && viewModel.NavigationService == null)
                viewModel.NavigationService = AppContainer.Container.Resolve<Prism.Navigation.INavigationService>();
            BindingContext = viewModel;
        }
    }

    /// <summary>Red banner under a form with the last error; hidden while ErrorMessage is empty.</summary>
    public class ErrorView : ContentView
    {
        public static readonly BindableProperty ErrorMessageProperty =
            BindableProperty.Create(nameof(ErrorMessage), typeof(string), typeof(ErrorView), null,
                propertyChanged: (b, o, n) => ((ErrorView)b)._label.Text = (string)n);

        private readonly Label _label = new Label { TextColor = Color.White, AutomationId = "AutomationId_ErrorView_Message" };

        public ErrorView()
        {
            Content = new Frame { BackgroundColor = Color.FromHex("#D32F2F"), Padding = 8, HasShadow = false, Content = _label };
        }

        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }
    }

    /// <summary>Covers the page with a busy indicator while it loads.</summary>
    public class LoadingPlaceHolder : ContentView
    {
        /// <summary>
        /// The constructor also calls Update, because the default of false fires no
        /// propertyChanged. Without that call the placeholder would start visible, since IsVisible
        /// defaults to true, with a stopped indicator.
        /// </summary>
        public static readonly BindableProperty IsLoadingProperty =
            BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(LoadingPlaceHolder), false,
                propertyChanged: (b, o, n) => ((LoadingPlaceHolder)b).Update());

        private readonly ActivityIndicator _indicator = new ActivityIndicator { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };

        public LoadingPlaceHolder()
        {
            BackgroundColor = Color.FromHex("#F2F2F2");
            Content = _indicator;
            Update();
        }

        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        /// <summary>
        /// Visibility and spinning always move together. True shows the grey cover and runs the
        /// indicator; false hides both, so the invisible cover no longer takes part in layout or
        /// input.
        /// </summary>
        private void Update()
        {
            IsVisible = IsLoading;
            _indicator.IsRunning = IsLoading;
        }
    }

    /// <summary>A page title with a line of text under it.</summary>
    public class PageHeaderView : ContentView
    {
        /// <summary>
        /// The labels start empty because a null default fires no callback; the first non-null
        /// HeaderText or LabelText fills them.
        /// </summary>
        public static readonly BindableProperty HeaderTextProperty =
            BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(PageHeaderView), null,
                propertyChanged: (b, o, n) => ((PageHeaderView)b)._header.Text = (string)n);

        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create(nameof(LabelText), typeof(string), typeof(PageHeaderView), null,
                propertyChanged: (b, o, n) => ((PageHeaderView)b)._label.Text = (string)n);

        private readonly Label _header = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold };
        private readonly Label _label = new Label();

        public PageHeaderView()
        {
            Content = new StackLayout { Padding = 8, Children = { _header, _label } };
        }

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set => SetValue(LabelTextProperty, value);
        }
    }
}
