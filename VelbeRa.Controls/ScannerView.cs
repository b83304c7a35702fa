using System.Windows.Input;
using Xamarin.Forms;
using ZXing;

namespace VelbeRa.Controls
{
    /// <summary>
    /// Barcode scanner view: while IsScanning (camera on) and IsAnalyzing (frames decoded) a
    /// decoded code becomes Result and runs ScanResultCommand with it. Options holds the
    /// scanner's settings (formats, delays); the camera side belongs to the platform.
    /// </summary>
    public class ScannerView : ContentView
    {
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ScannerView), false);
        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ScannerView), true);
        public static readonly BindableProperty ResultProperty = BindableProperty.Create(nameof(Result), typeof(Result), typeof(ScannerView), null, BindingMode.TwoWay);
        public static readonly BindableProperty ScanResultCommandProperty = BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ScannerView));
        public static readonly BindableProperty OptionsProperty = BindableProperty.Create(nameof(Options), typeof(object), typeof(ScannerView));

        public bool IsScanning { get => (bool)GetValue(IsScanningProperty); set => SetValue(IsScanningProperty, value); }
        public bool IsAnalyzing { get => (bool)GetValue(IsAnalyzingProperty); set => SetValue(IsAnalyzingProperty, value); }
        public Result Result { get => (Result)GetValue(ResultProperty); set => SetValue(ResultProperty, value); }
        public ICommand ScanResultCommand { get => (ICommand)GetValue(ScanResultCommandProperty); set => SetValue(ScanResultCommandProperty, value); }
        public object Options { get => GetValue(OptionsProperty); set => SetValue(OptionsProperty, value); }

        /// <summary>Hands a decoded code in (from the camera); ignored unless scanning and analysing.</summary>
        public void OnScanResult(Result result)
        {
            if (!IsScanning || !IsAnalyzing || result == null)
                return;

            Result = result;
            if (ScanResultCommand?.CanExecute(result) == true)
                ScanResultCommand.Execute(result);
        }
    }
}
