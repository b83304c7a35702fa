/*
 * Shared base for PIN-entry popup view models. It holds bindable name, environment, hint and error
 * text, and it trims entered PINs to PinLength. OnError logs an exception to telemetry and
 * analytics and shows its message to the view. Setting ErrorMessage also sets ShouldDisplayError,
 * so subclasses only set the message. Closing the popup also clears the navigation popup stack.
 */
using System;
using System.Diagnostics;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ProfilesPinManagement
{
    public abstract class BasePinViewModel : ViewModels.BasePopupViewModel
    {
        /// <summary>
        /// Only stored here for subclasses; nothing in this base class reads it.
        /// </summary>
        protected readonly IFennofenScheduler _scheduler;

        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private string _environment;
        public string Environment
        {
            get => _environment;
            set => SetProperty(ref _environment, value);
        }

        /// <summary>
        /// A plain auto-property, so changing it raises no change notification; FormatPin reads the
        /// current value on each call.
        /// </summary>
        public int PinLength { get; set; } = 4;


        private string _pinEntryHint;
        public string PinEntryHint
        {
            get => _pinEntryHint;
            set => SetProperty(ref _pinEntryHint, value);
        }

        /// <summary>
        /// Should display error
        /// </summary>
        private bool _shouldDisplayError;

        /// <summary>
        /// Should display error
        /// </summary>
        public bool ShouldDisplayError
        {
            get => _shouldDisplayError;
            set => SetProperty(ref _shouldDisplayError, value);
        }

        /// <summary>
        /// Error message
        /// </summary>
        private string _errorMessage;

        /// <summary>
        /// Error message
        /// </summary>
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                SetProperty(ref _errorMessage, value);
                // The flag is set after the message, so null or "" hides the error and any
                // non-empty text shows it.
                ShouldDisplayError = !string.IsNullOrEmpty(value);
            }
        }

        public BasePinViewModel(INavigationService navigationService, IDialogService dialogService, IFennofenScheduler scheduler, IAnalytics analytics, ErrorCatcher errorCatcher) :
            base(navigationService, dialogService, analytics, errorCatcher)
        {
            _scheduler = scheduler;
        }

        public override void PopupOnClosed(bool withoutSelection = true)
        {
            base.PopupOnClosed(withoutSelection);
            // The returned task is not awaited, so PopupOnClosed returns before the popup stack
            // has been cleared.
            NavigationService.ClearPopupStackAsync();
        }

        /// <summary>
        /// Reports an error 
        /// </summary>
        protected void OnError(Exception ex)
        {
            // ex must not be null, since ex.Message is read here and again below.
            var properties = OpenTelemetryUtils.GetLogProperties("Pin Input Popup", "OnError", ex.Message);
            // With "using var", the activity is disposed when the method ends, so it spans the
            // ErrorMessage update and the analytics call.
            using var activity =
                OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal, default(ActivityContext),
                    properties, name: "Error caught.");
            ErrorMessage = ex.Message;
            Analytics.Exception(ex);
        }

        /// <summary>
        /// Makes sure any extra characters are removed from the pin number
        /// </summary>
        protected string FormatPin(string value)
        {
            //If for some reason more than the limit is inputed, remove the extra characters
            if (value.Length > PinLength)
            {
                // With PinLength 4, "123456" becomes "1234"; shorter or equal input is returned
                // unchanged, and a null value throws on Length.
                return value.Substring(0, PinLength);
            }

            return value;
        }
    }
}
