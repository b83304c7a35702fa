/*
 * Hosts a XAML-compiled filter view exposing two bindable properties: a reset command and a flag
 * for showing a reset button. Both CLR properties read and write the BindableObject value store,
 * so parent bindings reach them.
 */
using System.Windows.Input;
using VelbeRa.Fennofen.Forms.UI.Popups.CollectionSettingsPopup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Popups.CollectionSettingsPopup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvancedFilter : ContentView
    {
        /// <summary>
        /// Unset or unbound, the value is false; OneWay bindings copy source changes into this view
        /// only.
        /// </summary>
        public static readonly BindableProperty IsResetButtonVisibleProperty = BindableProperty.Create("IsResetButtonVisible", typeof(bool), typeof(AdvancedFilter), default(bool), BindingMode.OneWay);
        /// <summary>
        /// Unset, the command is null.
        /// </summary>
        public static readonly BindableProperty ResetFilterCommandProperty = BindableProperty.Create("ResetFilterCommand", typeof(ICommand), typeof(AdvancedFilter), default(ICommand), BindingMode.OneWay);

        public ICommand ResetFilterCommand
        {
            get { return (ICommand)GetValue(ResetFilterCommandProperty); }
            set { SetValue(ResetFilterCommandProperty, value); }
        }

        public bool IsResetButtonVisible
        {
            get { return (bool)GetValue(IsResetButtonVisibleProperty); }
            set { SetValue(IsResetButtonVisibleProperty, value); }
        }

        public AdvancedFilter()
        {
            // Builds the XAML-defined child elements.
            InitializeComponent();
        }
    }
}
