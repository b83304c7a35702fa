/*
 * Prepares the data for the rich-text popup from navigation parameters. It finds the item, builds
 * an authenticated URL to one of its HTML fields, and exposes that URL as Source along with the
 * field label. When the fetched HTML mentions a PDF, it also derives PDFUri from an embedded data
 * path. The auth query string is built once and reused for both URLs, so GetAuthString must run
 * before PopulatePDFUriString. If no item is found, an error dialog is shown and Source stays
 * unset.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using LocalizationResources;
using Prism.Navigation;
using VelbeRa.Fennofen.Core;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.ViewModels;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.RtfWebView
{
    public class RtfWebViewModel : BasePopupViewModel
    {
        private readonly IProfileService _profileService;
        private readonly IItemService _itemService;
        /// <summary>
        /// Read once in the constructor, so a later change of the service's current profile does
        /// not reach this field; PopulatePDFUriString, however, reads the base URL from the service
        /// again.
        /// </summary>
        private readonly Core.Entities.Profile _currentProfile;
        private string _authString;
        private RtfProperty _rtfProperty;
        private string _source;
        private string _pdfUri;
        private string _propertyLabel;

        public RtfWebViewModel(
            INavigationService navigationService,
            IItemService itemService,
            IDialogService dialogService,
            IAnalytics analytics,
            IProfileService profileService,
            ErrorCatcher errorCatcher) : base(
            navigationService,
            dialogService,
            analytics,
            errorCatcher)
        {
            _profileService = profileService;
            _itemService = itemService;
            _currentProfile = _profileService.CurrentProfile;
        }

        public string Source
        {
            get => _source;
            set => SetProperty(ref _source, value);
        }

        public string PDFUri
        {
            get => _pdfUri;
            set => SetProperty(ref _pdfUri, value);
        }

        public string PropertyLabel
        {
            get => _propertyLabel;
            set => SetProperty(ref _propertyLabel, value);
        }

        /// <summary>
        /// Because this is async void, the caller resumes at the first await, and
        /// base.OnNavigatingTo runs only after the item lookup and HTML fetch finish.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            var baseUrl = _currentProfile.ApiInfo.ApiUrl;
            _rtfProperty = parameters.GetData<RtfProperty>();
            if (_rtfProperty != null)
            {
                _authString = GetAuthString();
                var item = await _itemService.GetById(_rtfProperty.ItemId.Value, true, true);

                // The same ItemId is tried first through GetById and then through GetByServerId.
                if (item == null)
                {
                    item = await _itemService.GetByServerId(_rtfProperty.ItemId.Value, true);
                }

                if (item != null)
                {
                    // The base URL is joined with no separator, so with base B, server id 12 and
                    // property 5 the result is B + "fennofen/api/items/12/fields/5.html?" + the
                    // auth string.
                    var rtfUrl = string.Format("{0}fennofen/api/items/{1}/fields/{2}.html?{3}",
                        baseUrl, item.ServerId, _rtfProperty.PropertyId, _authString);
                    Source = rtfUrl;
                    PropertyLabel = _rtfProperty.Label;

                    // The page is downloaded here a second time, apart from the web view, and the
                    // text is used only to look for a PDF content type and its data path.
                    string htmlContent = await GetHTMLContent();
                    if (htmlContent.Contains("application/pdf"))
                    {
                        PopulatePDFUriString(htmlContent);
                    }
                }
                else
                {
                    await DialogService.ShowErrorAsync(AppResources.UnknownErrorMessage, "");
                }
            }

            base.OnNavigatingTo(parameters);
        }

        private string GetAuthString()
        {
            var token = _currentProfile.ProfileInfo.Token;

            var bToken = Config.Oauth2HeaderPrefix + " " + token;

            // Desktop profiles pass the raw token as ctoken, and all others pass the escaped
            // "prefix token" pair as btoken.
            var authString = _currentProfile.ProfileType == Core.Entities.ProfileType.Desktop
                ? "ctoken=" + token
                : "btoken=" + Uri.EscapeDataString(bToken);

            // Cuts at the first ';' after the start, so ctoken=abc;x gives ctoken=abc; in the
            // btoken branch escaping has already turned any ';' into %3B.
            var semicolon = authString.IndexOf(';');
            if (semicolon > 0) authString = authString.Substring(0, semicolon);

            return authString;
        }

        private async Task<string> GetHTMLContent()
        {
            HttpClient client = new HttpClient();
            var response = await client.GetAsync(Source);
            var htmlContent = await response.Content.ReadAsStringAsync();
            return htmlContent;
        }

        private void PopulatePDFUriString(string htmlContent)
        {
            // Skips the seven-character marker data="~ plus the character after it. The path then
            // runs up to the first '#' after that point.
            var markerIndex = htmlContent.IndexOf("data=\"~");
            if (markerIndex < 0 || markerIndex + 8 > htmlContent.Length) return;
            var tokenIndex = markerIndex + 8;
            var hashIndex = htmlContent.IndexOf("#", tokenIndex);
            if (hashIndex < 0) return;
            // For example, data="~/docs/a.pdf?id=3&amp;v=1#page yields docs/a.pdf?id=3&amp;v=1,
            // the replace below turns it into docs/a.pdf?id=3&v=1, and then the API base URL goes
            // in front and "&" plus the auth string is added at the end.
            string uriString = htmlContent.Substring(tokenIndex, hashIndex - tokenIndex);
            // The path is taken from HTML, so "&amp;" is turned back into '&' for a usable query
            // string.
            uriString = uriString.Replace("&amp;", "&");
            uriString = _profileService.CurrentProfile.ApiInfo.ApiUrl + uriString;

            uriString = uriString + "&" + _authString;
            PDFUri = uriString;
        }
    }
}
