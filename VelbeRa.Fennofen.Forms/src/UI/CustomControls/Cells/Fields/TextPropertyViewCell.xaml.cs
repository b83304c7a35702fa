/*
 * A list cell for a text property that exposes a bindable multi-line flag and handles its editor's
 * scan button by resolving analytics and dialog services on each click and passing the editor and
 * the cell's bound IProperty to a BarCodeReader.
 */
using System;
using System.ComponentModel;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextPropertyViewCell : FennofenBaseCell
    {
        /// <summary>
        /// Defaults to true, so multi-line text stays on unless a binding or setter turns it off.
        /// </summary>
        public static readonly BindableProperty IsMultiLineTextEnabledProperty =
            BindableProperty.Create(nameof(IsMultiLineTextEnabled), typeof(bool), typeof(Editor), true,
                BindingMode.OneWay);

        public bool IsMultiLineTextEnabled
        {
            get => (bool) GetValue(IsMultiLineTextEnabledProperty);
            set => SetValue(IsMultiLineTextEnabledProperty, value);
        }

        public TextPropertyViewCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handler is async void because it is an event handler, so an exception from ReadCode
        /// does not reach any awaiting caller.
        /// </summary>
        private async void ScanButton_OnClicked(object sender, EventArgs e)
        {
            // The XAML wires this only to the FennofenEditor's ScanButtonClicked, so sender is that
            // editor and receives the scanned code.
            var sendingEditor = (Editor) sender;

            var analytics = AppContainer.Resolve<IAnalytics>();
            var dialogService = AppContainer.Resolve<IDialogService>();
            var reader = new BarCodeReader(analytics, dialogService);

            // The cast requires BindingContext to be an IProperty; any other context throws
            // InvalidCastException before reading starts.
            await reader.ReadCode(sendingEditor, (IProperty) BindingContext);
        }
    }
}
