/*
 * Popup that widens its parentStack to the device's scaled screen width whenever its size changes,
 * and passes itself and each non-null binding context to ReferenceCounter. The size handler is
 * attached once in the constructor and removed when the popup disappears.
 */
using System;
using VelbeRa.Fennofen.Forms.MemoryDiagnostics;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.HeaderPopup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderPopup : BasePopup
    {
        public HeaderPopup()
        {
            InitializeComponent();
            // This is the only subscription, so it is made once per instance and removed in
            // OnDisappearing.
            SizeChanged += HeaderPopup_SizeChanged;
        }

        void HeaderPopup_SizeChanged(object sender, EventArgs e)
        {
            var screenSize = Device.Info.ScaledScreenSize;

            // Uses the scaled screen width, not the popup's own size, so the stack spans the whole
            // screen.
            parentStack.WidthRequest = screenSize.Width;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ReferenceCounter.Add(this);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            SizeChanged -= HeaderPopup_SizeChanged;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The binding context can be cleared to null, and only non-null contexts are
            // registered.
            if (BindingContext != null)
            {
                ReferenceCounter.Add(BindingContext);
            }
        }
    }
}
