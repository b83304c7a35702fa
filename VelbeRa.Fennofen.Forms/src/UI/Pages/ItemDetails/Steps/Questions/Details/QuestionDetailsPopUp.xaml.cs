/*
 * Popup that registers itself and each non-null binding context with ReferenceCounter, and
 * destroys its QuestionDetails content when it disappears. On UWP only, a focus button is shown
 * and takes focus again on every size change while the popup is visible.
 */
using VelbeRa.Controls.Layouts;
using VelbeRa.Fennofen.Forms.MemoryDiagnostics;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionDetailsPopUp : BasePopup
    {
        public QuestionDetailsPopUp()
        {
            InitializeComponent();
            
            ReferenceCounter.Add(this);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                // Each new context is counted when it is assigned; a cleared (null) context is
                // skipped.
                ReferenceCounter.Add(BindingContext);
            }
        }

        protected override void OnAppearing()
        {
            if (Device.RuntimePlatform == Device.UWP)
            {
                FocusButton.IsVisible = true;
                // Paired with the removal in OnDisappearing; without it, every showing would add
                // another handler.
                SizeChanged += QuestionDetailsPopup_SizeChanged;
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (Device.RuntimePlatform == Device.UWP)
            {
                SizeChanged -= QuestionDetailsPopup_SizeChanged;
            }

            base.OnDisappearing();

            // Runs after the base disappearing logic, once the UWP handler is already detached.
            this.QuestionDetails.Destroy();
        }

        private void QuestionDetailsPopup_SizeChanged(object sender, System.EventArgs e)
        {
            this.FocusButton.Focus();
        }
    }
}
