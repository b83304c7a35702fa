using ZXing.Net.Mobile.Forms;

namespace VelbeRa.Controls
{
    /// <summary>
    /// The app's barcode scanner view: ZXing's scanner view (IsScanning, IsAnalyzing, Options,
    /// Result, ScanResultCommand) under the library's name.
    /// </summary>
    public class ScannerView : ZXingScannerView
    {
    }
}
