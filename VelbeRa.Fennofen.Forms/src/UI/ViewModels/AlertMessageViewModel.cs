/*
 * A popup view model that shows a header, an optional subheader and a background color, all passed
 * in through navigation parameters, with a single OK button. The constructor builds the button
 * list and wires the tap command to GoBack. Initialize fills the text and color properties from a
 * Tuple<string, string, Color>. The property setters go through SetPropertyOnUiThread, and the two
 * text setters strip HTML tags before storing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using LocalizationResources;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models.FlowControl;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels
{
    public class AlertMessageViewModel : BasePopupViewModel
    {
        public AlertMessageViewModel(INavigationService navigationService, IDialogService dialogService,
            IAnalytics analytics, ErrorCatcher errorCatcher)
            : base(navigationService, dialogService, analytics, errorCatcher)
        {
            FlowControlActionButtons = CreateFlowControlActionButtons();
            FlowControlActionButtonTappedCommand = new Command(GoBack);
        }

        private Color _backgroundColor;
        private string _subHeader;
        private string _header;
        private bool _isSubHeaderVisible;

        public Color BackgroundColor
        {
            get => _backgroundColor;
            set => SetPropertyOnUiThread(ref _backgroundColor, value);
        }

        /// <summary>
        /// Declared with new, so it hides the base SubHeader; code that holds this object as the
        /// base type reads the base member, not this one.
        /// </summary>
        new public string SubHeader
        {
            get => _subHeader;
            set => SetPropertyOnUiThread(ref _subHeader, value.StripHtmlTags());
        }

        public string Header
        {
            get => _header;
            set => SetPropertyOnUiThread(ref _header, value.StripHtmlTags());
        }
        
        public bool IsSubHeaderVisible
        {
            get => _isSubHeaderVisible;
            set => SetPropertyOnUiThread(ref _isSubHeaderVisible, value);
        }

        public IList<FlowControlActionButton> FlowControlActionButtons { get; set; }
        public ICommand FlowControlActionButtonTappedCommand { get; }


        public override void Initialize(INavigationParameters parameters)
        {
            // The tuple carries the header, the subheader and the color in that order; when
            // GetData yields null, every property keeps its previous value.
            var alertData = parameters.GetData<Tuple<string, string, Color>>();
            if (alertData != null)
            {
                Header = alertData.Item1;
                SubHeader = alertData.Item2;
                BackgroundColor = alertData.Item3;
                // Reads the stored, tag-stripped subheader, so visibility follows the text that
                // will actually be shown.
                IsSubHeaderVisible = !SubHeader.IsNullOrEmpty();
            }
        }

        /// <summary>
        /// The base implementation is not called, so closing this popup does nothing here.
        /// </summary>
        public override void PopupOnClosed(bool withoutSelection = true)
        {
        }
        
        /// <summary>
        /// Builds exactly one positive button labelled with the localized OK text; tapping it only
        /// goes back.
        /// </summary>
        private IList<FlowControlActionButton> CreateFlowControlActionButtons()
        {
            var okFcab = new FlowControlActionButton
            {
                ScreenLabel = AppResources.OK,
                ActionButtonType = ActionButtonType.Positive
            };

            return new List<FlowControlActionButton>
            {
                okFcab
            };
        }
    }
}
