/*
 * Exposes a bindable current step and keeps the StepIndicator element declared in the XAML in line
 * with it. Whenever CurrentStep takes a new value, through a binding or the setter, the static
 * change callback asks StepIndicator to refresh its items.
 */
using System.Runtime.CompilerServices;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.StepProgressControl.StepTabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StepIndicatorView : ContentView
    {
        /// <summary>
        /// Binds TwoWay by default, so setting CurrentStep on this view also updates the bound
        /// source.
        /// </summary>
        public static readonly BindableProperty CurrentStepProperty = BindableProperty.Create(
            propertyName: nameof(CurrentStep),
            returnType: typeof(StepItemViewModel),
            declaringType: typeof(StepIndicatorView),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: HandleCurrentStepPropertyChanged);
       
        public StepItemViewModel CurrentStep
        {
            get => (StepItemViewModel)GetValue(CurrentStepProperty);
            set => SetValue(CurrentStepProperty, value);
        }
        
        public StepIndicatorView()
        {
            InitializeComponent();
        }
    
        /// <summary>
        /// Fires only when the stored value changes, not when the same step is set again.
        /// </summary>
        private static void HandleCurrentStepPropertyChanged(BindableObject bindable, object oldValue, object newValue) 
            => ((StepIndicatorView) bindable).StepIndicator.UpdateItems();
    }
}
