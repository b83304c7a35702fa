/*
 * Code-behind of a XAML control that exposes a bindable sequence of toggle button models, stored
 * through the bindable property system.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.ToggleSelector
{
    public partial class ToggleSelector
    {
        /// <summary>
        /// Bindings to this property are two-way by default, and it is null until a value is set.
        /// </summary>
        public static readonly BindableProperty ButtonsListSourceProperty = BindableProperty.Create(
            nameof(ButtonsListSource),
            typeof(IEnumerable<ToggleSelectorButtonModel>),
            typeof(ToggleSelector),
            defaultBindingMode: BindingMode.TwoWay);

        public IEnumerable<ToggleSelectorButtonModel> ButtonsListSource
        {
            get => (IEnumerable<ToggleSelectorButtonModel>) GetValue(ButtonsListSourceProperty);
            set => SetValue(ButtonsListSourceProperty, value);
        }

        public ToggleSelector()
        {
            // Builds the XAML-declared child elements, so it must run before any code that uses
            // them.
            InitializeComponent();
        }
    }
}
