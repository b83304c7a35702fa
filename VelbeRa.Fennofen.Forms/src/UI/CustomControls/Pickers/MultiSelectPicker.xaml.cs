/*
 * Shows a multi-select picker field that opens a selection popup when it gains focus, and sets its
 * label wrapping, read-only flag and value state from the bound property. Both focus events lead
 * to ShowPopUp, which runs the view model's show command only when the field is editable and no
 * popup is open yet. A new MultiSelectProperty binding context updates the state and raises change
 * notice for ViewModel.
 */
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Pickers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiSelectPicker : BaseSelectPicker
    {
        public MultiSelectPicker(MultiSelectPickerViewModel pickerProperty)
        {
            InitializeComponent();
            BindingContext = pickerProperty;
        }
        
        public MultiSelectPicker() : base()
        {
            InitializeComponent();
            this.Focused += MultiSelectPicker_Focused; ;
            this.FocusChangeRequested += MultiSelectPicker_FocusChangeRequested; ;
        }

        /// <summary>
        /// Resolves only through a MultiSelectProperty context; any other context gives null.
        /// </summary>
        private MultiSelectPickerViewModel ViewModel => (BindingContext as MultiSelectProperty)?.ViewModel;

        private void MultiSelectPicker_Focused(object sender, FocusEventArgs e)
        {
            ShowPopUp();
        }

        private void MultiSelectPicker_FocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (e.Focus) ShowPopUp();
        }

        private void ShowPopUp()
        {
            // A null view model fails both checks, so nothing runs.
            if (ViewModel?.ReadOnly == false)
            {
                // Stops repeated focus events from reopening an already visible popup.
                if (ViewModel?.IsPopupVisible == false)
                {
                    ViewModel?.ShowPickerCommand.Execute(null);
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var property = this.BindingContext as MultiSelectProperty;
            if (property == null) return;
            
            ValueLabel.LineBreakMode = property.TruncateLabel ? LineBreakMode.TailTruncation : LineBreakMode.WordWrap;
            OnPropertyChanged(nameof(ViewModel));

            IsReadOnly = property.ReadOnly;
            bool hasValue = property?.IsHasValue ?? false;
            // Only a read-only field without a value shows no value: ReadOnly true with IsHasValue
            // false gives false, while ReadOnly false with IsHasValue false still gives true.
            if (IsReadOnly && !hasValue)
            {
                HasValue = false;
            }
            else
            {
                HasValue = true;
            }
        }
    }
}
