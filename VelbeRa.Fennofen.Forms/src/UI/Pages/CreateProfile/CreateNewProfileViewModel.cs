/*
 * Runs a camera barcode scanner page that registers or logs in a profile from the scanned code, or
 * lets the user switch to manual profile creation. The scanner view is driven by IsScanning and
 * IsAnalyzing, which are switched on when the page appears and off when it disappears.
 * AuthenticateProfile pauses analysis and sends the scanned Result, as a string, to the profile
 * loading page. Camera permission is checked again on navigation to the page and on each app
 * resume.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Plugin.Permissions;
using Prism.Navigation;
using VelbeRa.Fennofen.Forms.Common.PermissionHelper;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfileLoading;
using ZXing;
using ZXing.Mobile;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace VelbeRa.Fennofen.Forms.UI.Pages.CreateProfile
{
	public class CreateNewProfileViewModel : BaseProfileAuthenticationViewModel
	{
		#region fields

		/// <summary>
		/// Set to true only when manual creation is chosen, and reported to the next page as
		/// "IsNavigatingBetweenPopups" when this page is left.
		/// </summary>
		private bool _isNavigating;
		private bool _isScanning;
		private bool _isAnalyzing;
		private bool _hasCameraPermission;

		private readonly ISettingsService _settingsService;

		#endregion

		#region properties
		public bool IsScanning
		{
			get => _isScanning;
			set => SetProperty(ref _isScanning, value);
		}

		public bool IsAnalyzing
		{
			get => _isAnalyzing;
			set => SetProperty(ref _isAnalyzing, value);
		}

		public bool HasCameraPermission
		{
			get => _hasCameraPermission;
			set => SetProperty(ref _hasCameraPermission, value);
		}

		public Result Result { get; set; }

		/// <summary>
		/// Null while no code has been scanned.
		/// </summary>
		public string QrString => Result?.ToString();

		public ICommand CreateProfileManuallyCommand { get; set; }
		public ICommand OnCameraPermissionCommand { get; set; }

		public MobileBarcodeScanningOptions MobileBarcodeScanningOptions { get; }

		#endregion

		#region constructors

		public CreateNewProfileViewModel(INavigationService navigationService,
								   IDialogService dialogService,
								   IAnalytics analytics,
								   ISettingsService settingsService,
								   ErrorCatcher errorCatcher) : base(navigationService, dialogService, analytics, errorCatcher)
		{
			// Uses the back camera and accepts QR, Data Matrix and EAN-13 codes, also trying
			// inverted images. The delays are in milliseconds, so frames are analysed almost
			// continuously while repeat continuous scans wait 10 seconds.
			MobileBarcodeScanningOptions = new MobileBarcodeScanningOptions
			{
				UseFrontCameraIfAvailable = false,
				PossibleFormats = new List<BarcodeFormat>
				{
					BarcodeFormat.QR_CODE,
					BarcodeFormat.DATA_MATRIX,
					BarcodeFormat.EAN_13
				},
				TryHarder = true,
				AutoRotate = false,
				TryInverted = true,
				UseNativeScanning = true,
				DelayBetweenContinuousScans = 10000,
				DelayBetweenAnalyzingFrames = 1
			};

			_settingsService = settingsService;

			CreateProfileManuallyCommand = new Command(OnCreateProfileManuallyClicked);
			OnCameraPermissionCommand = new Command(OnCameraPermissionClick);
		}

		#endregion

		#region methods

		protected override void AuthenticateProfile()
		{
			using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity("User interacted with UI.", default, OpenTelemetryUtils.GetLogProperties("Create New Profile Popup", "User scanned QR code."));
			// Stops frame analysis and sets IsBusy before navigating, so further frames are not
			// analysed while the request is handled.
			PauseScanner();
			var profileLoadingRequest = new ProfileLoadingRequest
			{
				RequestType = ExistingProfile == null ? ProfileLoadingRequestType.RegisterNewUser : ProfileLoadingRequestType.LoginAsSuppliedUser,
				Profile = ExistingProfile,
				QrString = QrString
			};
			NavigateTo<ProfileLoadingViewModel>(profileLoadingRequest);
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			IsScanning = true;
			IsAnalyzing = true;

			// The subscription is tied to OnAppearingDisposables, so it lasts only while the page
			// is shown. The emitted bool goes to CheckCameraStatus's unused parameter.
			_settingsService.OnAppResume
				.Subscribe(CheckCameraStatus)
				.DisposeWith(OnAppearingDisposables);
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();

			IsScanning = false;
			IsAnalyzing = false;
		}

		private void ResumeScanner()
		{
			IsBusy = false;
			IsAnalyzing = true;
		}

		private void PauseScanner()
		{
			IsBusy = true;
			IsAnalyzing = false;
		}

		public override void OnNavigatingTo(INavigationParameters parameters)
		{
			base.OnNavigatingTo(parameters);

			CheckCameraStatus();
		}

		public override void OnNavigatedFrom(INavigationParameters parameters)
		{
			// Added before the base call, so the flag is already in the parameters when the base
			// handling runs.
			parameters.Add("IsNavigatingBetweenPopups", _isNavigating);

			base.OnNavigatedFrom(parameters);
		}

		private async void OnCreateProfileManuallyClicked()
		{
			using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity("User interacted with UI.", default, OpenTelemetryUtils.GetLogProperties("Create New Profile Popup", "User has chosen to manually create a new profile."));
			_isNavigating = true;
			// Popups are cleared first so the validation page does not open on top of this popup.
			await NavigationService.ClearPopupStackAsync();
			await NavigateTo<ProfileUrlValidationViewModel>();
		}

		private void OnCameraPermissionClick(object obj)
		{
			// On UWP the scanner is stopped before opening the system settings. CheckCameraStatus
			// turns it back on when the app resumes, if permission was granted.
			if (Device.RuntimePlatform == "UWP")
			{
				IsScanning = false;
				IsAnalyzing = false;
			}
			AppInfo.ShowSettingsUI();
		}
		
		private async void CheckCameraStatus(bool unitValue = false)
		{
			HasCameraPermission = await PermissionHelperWrapper.CheckIfPermissionIsEnabled<CameraPermission>();
			// On other platforms only HasCameraPermission changes; scanning state is left as it
			// is.
			if (Device.RuntimePlatform == "UWP")
			{
				if (HasCameraPermission)
				{
					IsScanning = true;
					IsAnalyzing = true;
				}
			}
		}
		#endregion
	}
}
