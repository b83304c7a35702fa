/*
 * Two item-page controls and a helper that run an item's action-button scripts. Both controls lay
 * out their ItemSource through BindableLayout and send every tap to one command.
 * ActionButtonRunner.Prepare then checks the network, fetches the script's parameters, asks for
 * them in the page's popup and uploads attachment parameters. ActionButtons hands the result to
 * its bound ExecuteItemScriptCommand, while InlineActionButtons runs it itself through the item
 * service.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationResources;
using Prism.Common;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.Synchronization;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls
{
    /// <summary>
    /// A row of the item's action buttons. A tap asks for the script's parameters (when it has any)
    /// and hands the button with them to ExecuteItemScriptCommand.
    /// </summary>
    public class ActionButtons : ContentView
    {
        /// <summary>
        /// Setting ItemSource replaces the inner stack's items; the stack is filled only through
        /// this callback.
        /// </summary>
        public static readonly BindableProperty ItemSourceProperty =
            BindableProperty.Create(nameof(ItemSource), typeof(IEnumerable), typeof(ActionButtons), null,
                propertyChanged: (b, o, n) => BindableLayout.SetItemsSource(((ActionButtons)b)._stack, (IEnumerable)n));

        public static readonly BindableProperty CurrentItemProperty =
            BindableProperty.Create(nameof(CurrentItem), typeof(Item), typeof(ActionButtons));

        public static readonly BindableProperty ExecuteItemScriptCommandProperty =
            BindableProperty.Create(nameof(ExecuteItemScriptCommand), typeof(ICommand), typeof(ActionButtons));

        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(ActionButtons), false);

        private readonly StackLayout _stack = new StackLayout { Orientation = StackOrientation.Horizontal };

        /// <summary>
        /// Each generated button passes its own ActionButton as the command parameter, hides when
        /// IsButtonHidden is true through the inverting converter, and shares the one tap command.
        /// </summary>
        public ActionButtons()
        {
            TapActionButtonCommand = new SingleClickCommandAsync<ActionButton>(Run);
            BindableLayout.SetItemTemplate(_stack, new DataTemplate(() =>
            {
                var button = new Button();
                button.SetBinding(Button.TextProperty, nameof(ActionButton.ButtonCaption));
                button.SetBinding(Button.CommandParameterProperty, ".");
                button.SetBinding(IsVisibleProperty, nameof(ActionButton.IsButtonHidden), converter: new Converters.InvertBoolenConverter());
                button.Command = TapActionButtonCommand;
                return button;
            }));
            Content = _stack;
        }

        public IEnumerable ItemSource { get => (IEnumerable)GetValue(ItemSourceProperty); set => SetValue(ItemSourceProperty, value); }
        public Item CurrentItem { get => (Item)GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public ICommand ExecuteItemScriptCommand { get => (ICommand)GetValue(ExecuteItemScriptCommandProperty); set => SetValue(ExecuteItemScriptCommandProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }

        public ICommand TapActionButtonCommand { get; }

        /// <summary>
        /// A busy control ignores taps; the bound command receives an ActionButtonWithParameters
        /// rather than the button, and nothing runs when Prepare returns null or the command
        /// refuses it.
        /// </summary>
        private async Task Run(ActionButton button)
        {
            if (IsBusy)
                return;

            var request = await ActionButtonRunner.Prepare(button, CurrentItem);
            if (request != null && ExecuteItemScriptCommand?.CanExecute(request) == true)
                ExecuteItemScriptCommand.Execute(request);
        }
    }

    /// <summary>The action buttons of an action-button field; a tap runs the button's script on the item.</summary>
    public class InlineActionButtons : ContentView
    {
        public static readonly BindableProperty ItemSourceProperty =
            BindableProperty.Create(nameof(ItemSource), typeof(IEnumerable), typeof(InlineActionButtons), null,
                propertyChanged: (b, o, n) => BindableLayout.SetItemsSource(((InlineActionButtons)b)._stack, (IEnumerable)n));

        public static readonly BindableProperty CurrentItemProperty =
            BindableProperty.Create(nameof(CurrentItem), typeof(Item), typeof(InlineActionButtons));

        /// <summary>
        /// Inline buttons stack vertically with small spacing, unlike the horizontal row of
        /// ActionButtons.
        /// </summary>
        private readonly StackLayout _stack = new StackLayout { Spacing = 4 };

        public InlineActionButtons()
        {
            TapActionButtonCommand = new SingleClickCommandAsync<ActionButton>(Run);
            // The selector picks each button's template, so the inline row's look is set there,
            // not here.
            BindableLayout.SetItemTemplateSelector(_stack, new InlineActionButtonDataTemplateSelector());
            Content = _stack;
        }

        public IEnumerable ItemSource { get => (IEnumerable)GetValue(ItemSourceProperty); set => SetValue(ItemSourceProperty, value); }
        public Item CurrentItem { get => (Item)GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }

        public ICommand TapActionButtonCommand { get; }

        /// <summary>
        /// Unlike ActionButtons there is no IsBusy check; the item service runs the script, and a
        /// false result is shown as the script already being executed.
        /// </summary>
        private async Task Run(ActionButton button)
        {
            var request = await ActionButtonRunner.Prepare(button, CurrentItem);
            if (request == null)
                return;

            if (!await AppContainer.Container.Resolve<IItemService>().TryExecuteActionButton(CurrentItem, request))
                await AppContainer.Container.Resolve<IDialogService>().ShowErrorAsync(AppResources.ScriptIsAlreadyBeingExecuted);
        }
    }

    /// <summary>Collects what an action button's script needs before it runs.</summary>
    internal static class ActionButtonRunner
    {
        /// <summary>
        /// The button with its parameters, asked from the user in the parameters popup (attachment
        /// parameters uploaded first); null when offline or when the user cancels.
        /// </summary>
        public static async Task<ActionButtonWithParameters> Prepare(ActionButton button, Item item)
        {
            var dialogService = AppContainer.Container.Resolve<IDialogService>();
            // Services are resolved from the container on each call. A null button or item returns
            // null without a message, while being offline shows an error before returning null.
            if (button == null || item == null)
                return null;
            if (!AppContainer.Container.Resolve<INetworkStateService>().IsNetworkConnected)
            {
                await dialogService.ShowErrorAsync(AppResources.CannotExecuteActionButtonWhileOffline);
                return null;
            }

            var itemService = AppContainer.Container.Resolve<IItemService>();
            var parameters = await itemService.GetScriptParameters(button.ListScriptId, item);
            var request = new ActionButtonWithParameters { ActionButton = button };
            // Without parameters the request goes out with only the button set, skipping the popup
            // and the uploads.
            if (parameters.Count == 0)
                return request;

            // The popup belongs to the current page's view model; when that is not a
            // NavigationViewModel the action stops with null and no message.
            var page = PageUtilities.GetCurrentPage(Application.Current.MainPage);
            if (!(page?.BindingContext is NavigationViewModel viewModel))
                return null;

            request.ScriptParameters = await viewModel.GetScriptParametersFromPopup(parameters);
            // A null result from the popup means the user cancelled.
            if (request.ScriptParameters == null)
                return null;

            // Walks the same parameter objects given to the popup; each attachments parameter has
            // its picked files uploaded with its code, one after another, and each upload receives
            // the request and the item before the request is returned.
            foreach (var attachments in parameters.OfType<AttachmentsProperty>().Select(p => p.ViewModel))
            {
                await itemService.UpdateScriptParametersAndUploadFiles(new AttachmentScriptParameterData
                {
                    Attachments = attachments.MediaStore.ToList(),
                    Code = attachments.Property.Code
                }, request, item);
            }

            return request;
        }
    }
}
