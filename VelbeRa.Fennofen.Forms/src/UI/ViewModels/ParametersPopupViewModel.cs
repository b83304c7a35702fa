/*
 * Edits a list of properties passed in through navigation parameters and hands the list back as
 * the popup result. On any navigation other than back, Initialize wraps the list in an observable
 * collection, subscribes to each property's ValueChanged and recomputes whether Save is enabled.
 * Saving first checks that required attachment properties hold items, then returns a new list
 * copy. Destroy unsubscribes and disposes every property.
 */
using LocalizationResources;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Services.DialogService;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels
{
    public class ParametersPopupViewModel : BasePopupViewModel
    {
        private bool _canExecute;
        /// <summary>
        /// Is Save button visible
        /// </summary>
        public bool CanExecute
        {
            get => _canExecute;
            set => SetProperty(ref _canExecute, value);
        }

        private ObservableCollection<IProperty> _model;
        public ObservableCollection<IProperty> Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }

        /// <summary>
        ///  save command
        /// </summary>
        public ICommand ExecuteCommannd { get; set; }

        public ParametersPopupViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            IAnalytics analytics,
            ErrorCatcher errorCatcher)
            : base(navigationService, dialogService, analytics, errorCatcher)
        {
            CanExecute = false;

            // The command can run only while CanExecute is true, so its enabled state follows the
            // required-field check in Property_ValueChanged.
            ExecuteCommannd = new SingleClickCommandAsync(
                   OnExecuted,
                   () => CanExecute);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            // Returning back to this popup keeps the existing Model and handlers, so properties
            // are not reloaded and not subscribed twice.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                return;
            }

            Model = parameters.GetData<List<IProperty>>().ToObservableCollection();
            foreach (var property in Model)
            {
                property.ValueChanged += Property_ValueChanged;
            }

            // Runs the check once up front so CanExecute reflects values that were already filled
            // in before any change event fires.
            Property_ValueChanged(this, null);
            base.Initialize(parameters);
        }

        private async Task OnExecuted()
        {
            if (await CheckRequiredAttachmentParameters())
            {
                await SetPopupResult<List<IProperty>>(new List<IProperty>(Model), true);
            }
        }

        private async Task<bool> CheckRequiredAttachmentParameters()
        {
            var requiredAttachmentParams = "";
            foreach (var property in Model)
            {
                // Relies on each property flagged IsAttachment being an AttachmentsProperty, since
                // the cast is unchecked.
                if (
                    property.IsAttachment
                    && property.IsRequired
                    && !((AttachmentsProperty)property).TypedValue.Any()
                    )
                {
                    requiredAttachmentParams = requiredAttachmentParams + property.Label + ", ";
                }
            }

            if (!string.IsNullOrEmpty(requiredAttachmentParams))
            {
                // Drops the trailing ", " separator, so "Photo, Scan, " becomes "Photo, Scan".
                requiredAttachmentParams = requiredAttachmentParams.Remove(requiredAttachmentParams.Length - 2);
                await DialogService.ShowErrorAsync(AppResources.FillRequiredFields + " " + requiredAttachmentParams, "");
                return false;
            }

            return true;
        }

        private async void Property_ValueChanged(object sender, EventArgs e)
        {
            // True when every required property has a value, and also when Model is empty.
            var canExecute = Model.All(p => !p.IsRequired || (p.IsRequired && p.IsHasValue));
            // The result is captured before the 100 ms delay and applied after it.
            await Task.Delay(100);
            CanExecute = canExecute;
        }

        public override void Destroy()
        {
            foreach (var property in Model)
            {
                // Handlers are detached before disposing, so disposed properties no longer call
                // back into this view model.
                property.ValueChanged -= Property_ValueChanged;
                property.Dispose();
            }

            base.Destroy();
        }
    }
}
