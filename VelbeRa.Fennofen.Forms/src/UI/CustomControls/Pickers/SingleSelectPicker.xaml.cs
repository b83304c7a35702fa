/*
 * Opens a selection popup when the picker gains focus, unless the bound property is read-only or
 * the popup is already open. Both the Focused event and a focus-change request with Focus set
 * route to ShowPopUp, which runs the view model's ShowPickerCommand. The view model is read from a
 * SingleSelectProperty binding context. When that context changes, the control copies its
 * read-only and has-value state.
 */
using VelbeRa.Controls;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Pickers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Pickers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleSelectPicker : BaseSelectPicker
    {
        public SingleSelectPicker(SingleSelectPickerViewModel pickerProperty)
        {
            InitializeComponent();

            BindingContext = pickerProperty;
        }

        public SingleSelectPicker()
        {
            InitializeComponent();

            // Only this constructor subscribes to the focus events that open the popup.
            Focused += SingleSelectPicker_Focused;
            FocusChangeRequested += SingleSelectPicker_FocusChangeRequested;
        }

        /// <summary>
        /// Yields null unless the binding context is a SingleSelectProperty, so every use goes
        /// through null-conditional access.
        /// </summary>
        private SingleSelectPickerViewModel ViewModel => (BindingContext as SingleSelectProperty)?.ViewModel;
        private void SingleSelectPicker_Focused(object sender, FocusEventArgs e)
        {
           ShowPopUp();
        }

        private void SingleSelectPicker_FocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (e.Focus)
            {
                ShowPopUp();
            }
        }

        private void ShowPopUp()
        {
            // A null view model gives a null comparison result, which is not false, so the popup
            // is skipped.
            if (ViewModel?.ReadOnly == false)
            {
                if (ViewModel?.IsPopupVisible == false)
                {
                    ViewModel?.ShowPickerCommand.Execute(null);
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if(!(BindingContext is SingleSelectProperty singleSelectProperty)) return;
            OnPropertyChanged(nameof(ViewModel));
            
            IsReadOnly = singleSelectProperty.ReadOnly;
            // HasValue is false only for a read-only property without a value; any other
            // combination gives true.
            HasValue = IsReadOnly && !singleSelectProperty.IsHasValue ? false : true;
        }
    }
}
