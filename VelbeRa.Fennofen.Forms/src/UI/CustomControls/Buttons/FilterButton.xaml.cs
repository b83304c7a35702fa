/*
 * Defines a XAML-compiled control exposing two one-way bindable properties, a command and a flag,
 * whose values live in the bindable property store behind plain property wrappers.
 */
using System.Windows.Input;
using VelbeRa.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Buttons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterButton
    {
        /// <summary>
        /// Defaults to null, so no command is set until a binding or caller supplies one.
        /// </summary>
        public static readonly BindableProperty OpenListFilterPopupCommandProperty =
            BindableProperty.Create(nameof(OpenListFilterPopupCommand), typeof(ICommand), typeof(FilterButton), default(ICommand),
                                    BindingMode.OneWay);

        /// <summary>
        /// Defaults to false until bound or set.
        /// </summary>
        public static readonly BindableProperty IsFilterSetProperty =
            BindableProperty.Create(nameof(IsFilterSet), typeof(bool), typeof(FilterButton), default(bool),
                                    BindingMode.OneWay);

        public ICommand OpenListFilterPopupCommand
        {
            get => (ICommand)GetValue(OpenListFilterPopupCommandProperty);
            set => SetValue(OpenListFilterPopupCommandProperty, value);
        }

        public bool IsFilterSet
        {
            get => (bool)GetValue(IsFilterSetProperty);
            set => SetValue(IsFilterSetProperty, value);
        }
        public FilterButton()
        {
            // Builds the control's element tree from its compiled XAML.
            InitializeComponent();
        }
    }
}
