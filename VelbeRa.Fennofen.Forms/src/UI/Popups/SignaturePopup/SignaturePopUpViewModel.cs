/*
 * Backs a popup that shows, draws and stores a signature held in a SignatureProperty passed
 * through navigation parameters. InitializeAsync copies the property's stored image, location and
 * signer into bindable properties. The view then passes drawn image bytes to SetSignatureData,
 * checks them with ValidateSignatureData and CanClosePopup, and calls SaveSignature to write the
 * values back into that same SignatureProperty object. The private _isSignatureAdded flag tells a
 * signature drawn in this popup apart from one loaded at start.
 */
using System;
using System.Threading.Tasks;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Forms.Data.Models;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using LocalizationResources;

namespace VelbeRa.Fennofen.Forms.UI.Popups.SignaturePopup
{
    public class SignaturePopUpViewModel : BasePopupViewModel
    {
        #region Fields

        private bool _isSignatureAdded;
        private bool _isSigned;
        private string _signatureData;
        private SignatureProperty _signatureProperty;
        private string _location;
        private string _whoSigned;
        private string _locationPlaceholder;

        #endregion

        #region Constructors

        public SignaturePopUpViewModel(
            INavigationService navigationService,
            IAnalytics analytics,
            IDialogService dialogService, 
            ErrorCatcher errorCatcher) : base(
            navigationService,
            dialogService,
            analytics, 
            errorCatcher)
        {
            // Every completed stroke marks the signature as drawn here. Validation then demands a
            // signer name, and an empty image from SetSignatureData may clear the data.
            StrokeCompletedCommand = new ErrorCommand(() => { _isSignatureAdded = true; });
        }

        #endregion

        #region Properties

        public bool IsSigned
        {
            get => _isSigned;
            set => SetProperty(ref _isSigned, value);
        }

        public string SignatureData
        {
            get => _signatureData;
            set => SetProperty(ref _signatureData, value);
        }

        public SignatureProperty SignatureProperty
        {
            get => _signatureProperty;
            set => SetProperty(ref _signatureProperty, value);
        }

        public string Location
        {
            get { return _location; }
            set { SetProperty(ref _location, value); }
        }
        
        public string WhoSigned
        {
            get { return _whoSigned; }
            set { SetProperty(ref _whoSigned, value); }
        }
		
		public string LocationPlaceholder
        {
            get { return _locationPlaceholder; }
            set { SetProperty(ref _locationPlaceholder, value); }
        }

        public System.Windows.Input.ICommand StrokeCompletedCommand { get; set; }

        #endregion

        #region Private methods

        private Task InitializeInternalAsync()
        {
            return ErrorCatcher.WrapAsync(async () =>
            {
                // Stored data replaces SignatureData only when it is non-empty, so an empty stored
                // value leaves the current SignatureData as it is.
                if (!string.IsNullOrEmpty(SignatureProperty.TypedValue?.EncodedData))
                {
                    SignatureData = SignatureProperty.TypedValue.EncodedData;
                }

                Location = SignatureProperty.TypedValue?.Location;
                WhoSigned = SignatureProperty.TypedValue?.WhoSigned;
                // The stored location and signer are copied even when there is no image, so
                // IsSigned depends on the image alone.
                IsSigned = !string.IsNullOrEmpty(SignatureData);
                LocationPlaceholder = IsSigned? string.Empty : AppResources.FillInLabel_Location;
            }, null, async exception =>
            {
                // If loading fails, the popup navigates back instead of staying open half-filled.
                await NavigationService.GoBackAsync();
            });
        }

        #endregion

        #region Public methods

        public override Task InitializeAsync(INavigationParameters parameters)
        {
            SignatureProperty = parameters.GetData<SignatureProperty>();

            // SaveSignature and InitializeInternalAsync read SignatureProperty.TypedValue, so they
            // depend on the property found here.
            if (SignatureProperty != null)
            {
                return InitializeInternalAsync();
            }

            return base.InitializeAsync(parameters);
        }

        public bool CanClosePopup(SignatureValidationResult validationResult)
        {
            // An error message is shown as an alert, and the method returns at once. Closing is
            // then allowed only if the result reports IsValid. With no message, the popup may
            // always close.
            if (!string.IsNullOrEmpty(validationResult.ErrorMessage))
            {
                DialogService.ShowAlertAsync(AppResources.Attention, validationResult.ErrorMessage, AppResources.OK);

                return validationResult.IsValid;
            }

            return true;
        }

        public bool SaveSignature()
        {
            return ErrorCatcher.WrapResult(() =>
            {
                // With no image, nothing is written and the property keeps its old values.
                if (string.IsNullOrEmpty(_signatureData)) return false;

                SignatureProperty.TypedValue.EncodedData = _signatureData;
                SignatureProperty.TypedValue.Location = Location;
                SignatureProperty.TypedValue.WhoSigned = WhoSigned;
                // The timestamp is the local time of the save, not the time of drawing.
                SignatureProperty.TypedValue.Timestamp = DateTime.Now;
                SignatureProperty.IsSigned = true;
                SignatureProperty.SignatureSource = _signatureData;

                return true;
            });
        }

        public void SetSignatureData(byte[] imageBytes)
        {
            // For example, the bytes {1, 2, 3} give "data:image/png;base64,AQID".
            if (imageBytes.Length > 0)
            {
                // An empty image clears drawn data but leaves loaded data in place.
                _signatureData = "data:image/png;base64," + Convert.ToBase64String(imageBytes);
            }
            else if (_isSignatureAdded)
            {
                _signatureData = null;
                _isSignatureAdded = false;
            }
        }

        public SignatureValidationResult ValidateSignatureData()
        {
            var result = new SignatureValidationResult();

            // The limit counts the whole data URI, including its 22-character prefix. An image of
            // 49,135 bytes or more therefore reaches 65,536 characters. It is discarded, and the
            // drawn flag is reset.
            if (_signatureData != null && _signatureData.Length >= 65536)
            {
                _signatureData = null;
                _isSignatureAdded = false;

                result.IsSignatureTooLarge = true;
                result.ErrorMessage = AppResources.SignatureIsTooLarge;
            }
            else if (_isSignatureAdded && string.IsNullOrEmpty(WhoSigned))
            {
                // A signature drawn here needs the signer's name.
                result.ErrorMessage = AppResources.FillRequiredFields + " " + AppResources.Person;
            }
            else if (!_isSignatureAdded &&
                     (!string.IsNullOrEmpty(WhoSigned) || !string.IsNullOrEmpty(Location)))
            {
                // Typing a name or location without drawing in this popup asks for a signature.
                // This holds even when a signature was loaded at start, because loading does not
                // set the drawn flag.
                result.ErrorMessage = AppResources.FillInSignature;
            }

            return result;
        }
        #endregion

    }
}
