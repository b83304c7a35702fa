/*
 * Code-behind for a popup where the user draws a signature and fills in who signed and where.
 * Closing the popup reads the pad as PNG bytes, hands them to the view model for validation and
 * saving, and reports whether the popup may close. On UWP a focus button is shown and refocused
 * whenever the popup resizes, and the close check runs in the background while closing is reported
 * as allowed at once. On other platforms closing waits for that check's result.
 */
using FFImageLoading.Forms;
using SignaturePad.Forms;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Data.Models;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;
using VelbeRa.UIFramework.Controls;
using Image = Xamarin.Forms.Image;

namespace VelbeRa.Fennofen.Forms.UI.Popups.SignaturePopup
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignaturePopUp
    {
        /// <summary>
        /// The cast throws if the binding context is set to any other type.
        /// </summary>
        public SignaturePopUpViewModel Model => (SignaturePopUpViewModel)BindingContext;

        public SignaturePopUp()
        {
            InitializeComponent();
        }


        // Focus doesn't work on Signature Pad using UWP, Workaround
        protected override void OnAppearing()
        {
            if (Device.RuntimePlatform == Device.UWP)
            {
                FocusButton.IsVisible = true;
                // This handler is removed in OnDisappearing, so repeated showings don't stack up
                // handlers.
                this.SizeChanged += SignaturePopup_SizeChanged;
            }
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (Device.RuntimePlatform == Device.UWP)
            {
                this.SizeChanged -= SignaturePopup_SizeChanged;
            }
            base.OnDisappearing();
        }

        void SignaturePopup_SizeChanged(object sender, EventArgs e)
        {
            FocusButton.Focus();
            return;
        }

        public override bool OnClosePopup(bool setNullResult = true)
        {
            ViewModel?.PopupOnClosed(true);

            if (Device.RuntimePlatform == Device.UWP)
            {
                // The task is not awaited, so UWP reports the popup as closable even if validation
                // or saving later fails.
                Task.Run(OnClosePopupInternal);
                return true;
            }
            // Blocks the caller until the background check decides whether the popup may close.
            return Task.Run(OnClosePopupInternal).Result;
        }

        private async Task<bool> OnClosePopupInternal()
        {
            await Task.Delay(100);

            // An existing signature lets the popup close without capturing the pad again.
            if (this.Model.IsSigned)
                return true;

            // A completely empty form closes without saving anything.
            if (SignatureBox.IsBlank && string.IsNullOrEmpty(WhoSignedField.Text) &&
                string.IsNullOrEmpty(LocationField.Text))
                return true;

            byte[] imageBytes;

            if (Device.RuntimePlatform == Device.UWP)
            {
                // On UWP the pad is read on the main thread.
                imageBytes = await Device.InvokeOnMainThreadAsync(GetSignatureImageBytesFromStream);
            }
            else
            {
                imageBytes = await GetSignatureImageBytesFromStream();
            }

            Model.SetSignatureData(imageBytes);

            var result = this.ValidateModel() as SignatureValidationResult;

            // An oversized signature clears the pad, and the same result still goes to
            // CanClosePopup.
            if (result.IsSignatureTooLarge)
            {
                Device.BeginInvokeOnMainThread(() => { SignatureBox.Clear(); });
            }

            // Because of the && operator, SaveSignature runs only when CanClosePopup agrees, and a
            // false result keeps the popup open.
            if (Model.CanClosePopup(result) && Model.SaveSignature())
            {
                Model.SignatureProperty.OnCloseSignaturePopUp();
                return true;
            }

            return false;
        }

        public override ValidationResult ValidateModel()
        {
            return Model.ValidateSignatureData();
        }

        private async Task<byte[]> GetSignatureImageBytesFromStream()
        {
            // If the pad returns no stream, the method returns this empty array.
            byte[] imageBytes = new byte[0];

            // Black strokes on a transparent background, scaled by 0.8.
            using (Stream stream = await SignatureBox.GetImageStreamAsync(
                SignatureImageFormat.Png,
                Color.Black,
                Color.Transparent,
                0.8f,
                true,
                true)
            )
            {
                if (stream != null)
                {
                    imageBytes = ReadFully(stream);
                }
            }

            return imageBytes;
        }

        private async void ScannButton_OnClicked(object sender, EventArgs e)
        {
            // Assumes the handler is attached to an Editor, and any other sender makes the cast
            // throw.
            var editor = (Xamarin.Forms.Editor) sender;

            var scan = new BarCodeReader(this.Model.Analytics, this.Model.DialogService);
            await scan.ReadCode(editor, null);
        }

        private static byte[] ReadFully(Stream input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Copies from the stream's current position to its end.
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
