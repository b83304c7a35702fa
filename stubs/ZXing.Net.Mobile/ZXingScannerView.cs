// Stands in for ZXing.Net.Mobile.Forms ZXingScannerView (and its Android Platform.Init): while IsScanning, it reads the
// device camera (ScannerCamera) and, while IsAnalyzing, decodes frames; each code read sets Result and raises OnScanResult
// and ScanResultCommand.
using System.Threading;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(ZXing.Result result);

    public class ZXingScannerView : View
    {
        public static readonly BindableProperty OptionsProperty = BindableProperty.Create(nameof(Options), typeof(MobileBarcodeScanningOptions), typeof(ZXingScannerView), MobileBarcodeScanningOptions.Default);
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
            propertyChanged: (b, o, n) => ((ZXingScannerView)b).OnIsScanningChanged((bool)n));
        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);
        /// <summary>
        /// Changing this does nothing in the stub, while ZXing.Net.Mobile switches the camera
        /// torch.
        /// </summary>
        public static readonly BindableProperty IsTorchOnProperty = BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false);
        public static readonly BindableProperty ResultProperty = BindableProperty.Create(nameof(Result), typeof(ZXing.Result), typeof(ZXingScannerView), null, BindingMode.TwoWay);
        public static readonly BindableProperty ScanResultCommandProperty = BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView));

        private CancellationTokenSource _scan;
        private volatile bool _isAnalyzing = true;

        public MobileBarcodeScanningOptions Options { get => (MobileBarcodeScanningOptions)GetValue(OptionsProperty); set => SetValue(OptionsProperty, value); }
        public bool IsScanning { get => (bool)GetValue(IsScanningProperty); set => SetValue(IsScanningProperty, value); }
        public bool IsAnalyzing { get => (bool)GetValue(IsAnalyzingProperty); set => SetValue(IsAnalyzingProperty, value); }
        public bool IsTorchOn { get => (bool)GetValue(IsTorchOnProperty); set => SetValue(IsTorchOnProperty, value); }
        public ZXing.Result Result { get => (ZXing.Result)GetValue(ResultProperty); set => SetValue(ResultProperty, value); }
        public ICommand ScanResultCommand { get => (ICommand)GetValue(ScanResultCommandProperty); set => SetValue(ScanResultCommandProperty, value); }

        public event ScanResultDelegate OnScanResult;

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsAnalyzingProperty.PropertyName) _isAnalyzing = IsAnalyzing;
        }

        private void OnIsScanningChanged(bool scanning)
        {
            _scan?.Cancel();
            _scan = null;
            if (!scanning) return;
            _scan = new CancellationTokenSource();
            _ = ScannerCamera.RunAsync(Options, () => _isAnalyzing, r =>
            {
                // This stub raises results on the main thread. ZXing.Net.Mobile raises
                // OnScanResult on its scanning thread, so handlers there move to the main thread
                // themselves.
                Device.BeginInvokeOnMainThread(() => RaiseScanResult(r));
                return true;
            }, _scan.Token);
        }

        private void RaiseScanResult(ZXing.Result result)
        {
            if (!IsScanning) return;
            Result = result;
            OnScanResult?.Invoke(result);
            if (ScanResultCommand?.CanExecute(result) == true) ScanResultCommand.Execute(result);
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>There are no native scanner views to register here.</summary>
        public static void Init() => IsInitialized = true;
    }
}
