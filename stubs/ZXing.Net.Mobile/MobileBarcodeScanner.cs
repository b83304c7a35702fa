// Stands in for ZXing.Net.Mobile's scanning core (MobileBarcodeScanningOptions, MobileBarcodeScanner) on the served ZXing.Net.
// The camera is the device's: ScannerCamera.FrameSource returns the frame it sees now (or null). Frames are decoded with
// ZXing.Net as the options say. With no camera (FrameSource unset) a scan ends at once with null, which callers read as
// "cancelled"; otherwise it runs until a code is read or Cancel() is called.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZXing;

namespace ZXing.Mobile
{
    public static class ScannerCamera
    {
        /// <summary>The current camera frame, or null when there is nothing in view; unset means no camera.</summary>
        public static Func<LuminanceSource> FrameSource { get; set; }

        /// <summary>
        /// Analyses frames every DelayBetweenAnalyzingFrames ms while analyze() is true (after the initial delay). A read
        /// code goes to onResult; continuous scans go on after DelayBetweenContinuousScans, single ones stop.
        /// </summary>
        internal static async Task RunAsync(MobileBarcodeScanningOptions options, Func<bool> analyze, Func<Result, bool> onResult, CancellationToken token)
        {
            options = options ?? MobileBarcodeScanningOptions.Default;
            var reader = options.BuildBarcodeReader();
            try
            {
                await Task.Delay(options.InitialDelayBeforeAnalyzingFrames, token).ConfigureAwait(false);
                while (!token.IsCancellationRequested)
                {
                    var frame = analyze() ? FrameSource?.Invoke() : null;
                    var result = frame == null ? null : reader.Decode(frame);
                    if (result != null)
                    {
                        if (!onResult(result)) return;
                        await Task.Delay(options.DelayBetweenContinuousScans, token).ConfigureAwait(false);
                    }
                    else
                        await Task.Delay(Math.Max(options.DelayBetweenAnalyzingFrames, 1), token).ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException)
            {
            }
        }
    }

    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public bool? TryHarder { get; set; }
        public bool? PureBarcode { get; set; }
        public bool? AutoRotate { get; set; }
        public bool? UseCode39ExtendedMode { get; set; }
        public string CharacterSet { get; set; }
        public bool TryInverted { get; set; }
        public bool? UseFrontCameraIfAvailable { get; set; }
        public bool DisableAutofocus { get; set; }
        public bool UseNativeScanning { get; set; }
        public int DelayBetweenAnalyzingFrames { get; set; } = 150;
        public int InitialDelayBeforeAnalyzingFrames { get; set; } = 300;
        public int DelayBetweenContinuousScans { get; set; } = 1000;

        public static MobileBarcodeScanningOptions Default => new MobileBarcodeScanningOptions();

        public BarcodeReaderGeneric BuildBarcodeReader()
        {
            var reader = new BarcodeReaderGeneric { AutoRotate = AutoRotate ?? false, TryInverted = TryInverted };
            if (TryHarder.HasValue) reader.Options.TryHarder = TryHarder.Value;
            if (PureBarcode.HasValue) reader.Options.PureBarcode = PureBarcode.Value;
            if (UseCode39ExtendedMode.HasValue) reader.Options.UseCode39ExtendedMode = UseCode39ExtendedMode.Value;
            if (!string.IsNullOrEmpty(CharacterSet)) reader.Options.CharacterSet = CharacterSet;
            if (PossibleFormats?.Count > 0) reader.Options.PossibleFormats = PossibleFormats;
            return reader;
        }
    }

    public class MobileBarcodeScanner
    {
        private CancellationTokenSource _scan;

        public string TopText { get; set; }
        public string BottomText { get; set; }
        public string CancelButtonText { get; set; }
        public string FlashButtonText { get; set; }
        public bool UseCustomOverlay { get; set; }
        public bool IsScanning => _scan != null;

        public Task<Result> Scan() => Scan(MobileBarcodeScanningOptions.Default);

        /// <summary>The first code read, or null when cancelled (or when the device has no camera).</summary>
        public async Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            if (ScannerCamera.FrameSource == null) return null;
            Result found = null;
            _scan = new CancellationTokenSource();
            try
            {
                await ScannerCamera.RunAsync(options, () => true, r => { found = r; return false; }, _scan.Token).ConfigureAwait(false);
            }
            finally
            {
                _scan = null;
            }
            return found;
        }

        /// <summary>Reads codes until Cancel(), handing each to scanHandler.</summary>
        public void ScanContinuously(MobileBarcodeScanningOptions options, Action<Result> scanHandler)
        {
            if (ScannerCamera.FrameSource == null) return;
            _scan = new CancellationTokenSource();
            _ = ScannerCamera.RunAsync(options, () => true, r => { scanHandler(r); return true; }, _scan.Token);
        }

        public void Cancel() => _scan?.Cancel();
    }
}

namespace ZXing.Net.Mobile.Android
{
    /// <summary>Android's permission answers arrive here; the scanner stand-in asks for none.</summary>
    public static class PermissionsHandler
    {
        public static void OnRequestPermissionsResult<TResult>(int requestCode, string[] permissions, TResult[] grantResults) { }
    }
}
