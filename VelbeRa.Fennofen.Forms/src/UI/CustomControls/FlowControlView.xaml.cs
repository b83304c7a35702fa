/*
 * Declares a XAML-compiled view with two bindable properties, an item list and a command, each
 * stored in a static BindableProperty that its wrapper property reads and writes through GetValue
 * and SetValue.
 */
namespace VelbeRa.Fennofen.Forms.UI.CustomControls
{
    using System.Collections;
    using System.Windows.Input;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlowControlView : ContentView
    {
        #region Properties

        /// <summary>
        /// The default is null and the mode is TwoWay, so anything reading ItemsSource must handle
        /// null until a list is bound.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource),
            typeof(IList),
            typeof(FlowControlView),
            null,
            BindingMode.TwoWay);

        public IList ItemsSource
        {
            // The cast requires any bound value to implement IList.
            get { return (IList)GetValue(ItemsSourceProperty); }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Registered like ItemsSource: null until bound, two-way, and read back with a cast to
        /// ICommand.
        /// </summary>
        public static readonly BindableProperty ActionButtonTappedCommandProperty = BindableProperty.Create(
            nameof(ActionButtonTappedCommand),
            typeof(ICommand),
            typeof(FlowControlView),
            null,
            BindingMode.TwoWay);

        public ICommand ActionButtonTappedCommand
        {
            get { return (ICommand)GetValue(ActionButtonTappedCommandProperty); }
            set { SetValue(ActionButtonTappedCommandProperty, value); }
        }

        #endregion Properties

        #region Constructor

        public FlowControlView()
        {
            // Loads the compiled XAML layout, so elements it defines exist only after this call.
            this.InitializeComponent();
        }
                
        #endregion Constructor
    }
}
