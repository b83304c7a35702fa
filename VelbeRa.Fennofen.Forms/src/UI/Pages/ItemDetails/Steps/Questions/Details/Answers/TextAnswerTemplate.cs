/*
 * Code-behind of a XAML-defined ContentView with one handler that resolves analytics and dialog
 * services from the app container, builds a barcode reader from them, and passes it the sending
 * editor and bound property.
 */
using System;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using VelbeRa.Controls.Localization;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.UIFramework.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details.Answers
{
    public partial class TextAnswerTemplate : ContentView
    {
        public TextAnswerTemplate()
        {
            InitializeComponent();
        }

        private async void ScanButton_OnClicked(object sender, EventArgs e)
        {
            // Throws InvalidCastException unless the event comes from an Editor; likewise
            // BindingContext must hold an IProperty.
            Xamarin.Forms.Editor editor = (Xamarin.Forms.Editor)sender;
            var analytics = Core.DI.AppContainer.Resolve<Core.Analytics.IAnalytics>();
            var dialogService = Core.DI.AppContainer.Resolve<Services.DialogService.IDialogService>();
            BarCodeReader barCodeReader = new Forms.Common.BarCodeReader(analytics,dialogService);

            await barCodeReader.ReadCode(editor, (Core.Models.IProperty)BindingContext);
        }
    }
}
