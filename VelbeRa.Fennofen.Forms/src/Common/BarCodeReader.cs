/*
 * Takes a photo with MediaPicker, decodes it into an SKBitmap and hands that to the static Decode,
 * which runs ZXing over an RGBA copy. Any exception during capture or decoding is reported to
 * analytics and then handled the same as finding no code, so the user gets the error dialog.
 * Analytics and the dialog service may be null; each is skipped when absent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LocalizationResources;
using SkiaSharp;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.UIFramework.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;
using ZXing.Common;

namespace VelbeRa.Fennofen.Forms.Common
{
    /// <summary>
    /// Reads a barcode or QR code with the camera: a photo is taken and decoded with ZXing. The code
    /// found is written into the given text field and text property and returned; null when the
    /// user cancels or no code is found (the latter with an error message).
    /// </summary>
    public class BarCodeReader
    {
        private readonly IAnalytics _analytics;
        private readonly IDialogService _dialogService;

        public BarCodeReader(IAnalytics analytics, IDialogService dialogService)
        {
            _analytics = analytics;
            _dialogService = dialogService;
        }

        public async Task<string> ReadCode(object target = null, IProperty property = null)
        {
            string code;
            try
            {
                var photo = await MediaPicker.CapturePhotoAsync();
                // No photo means nothing was captured; returning here skips the error dialog.
                if (photo == null)
                    return null;

                // The stream and bitmap are disposed before the code is used; a bitmap that fails
                // to decode arrives at Decode as null.
                using (var stream = await photo.OpenReadAsync())
                using (var bitmap = SKBitmap.Decode(stream))
                {
                    code = Decode(bitmap);
                }
            }
            catch (Exception exception)
            {
                _analytics?.Exception(exception, methodName: nameof(ReadCode));
                code = null;
            }

            if (string.IsNullOrEmpty(code))
            {
                if (_dialogService != null)
                    await _dialogService.ShowErrorAsync(AppResources.ScanBarcodeError);
                return null;
            }

            // Only these two control types receive the text; any other target is ignored, and the
            // property is set whatever the target.
            if (target is InputView inputView)
                inputView.Text = code;
            else if (target is SingleLineEditor editor)
                editor.Text = code;
            if (property is IProperty<string> textProperty)
                textProperty.TypedValue = code;

            return code;
        }

        /// <summary>Finds the first barcode in the picture; null when there is none.</summary>
        public static string Decode(SKBitmap bitmap)
        {
            if (bitmap == null)
                return null;

            // The copy's bytes match the RGBA32 layout passed to RGBLuminanceSource, whatever
            // colour type the photo decoded to.
            using (var rgba = bitmap.Copy(SKColorType.Rgba8888))
            {
                var source = new RGBLuminanceSource(rgba.Bytes, rgba.Width, rgba.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
                // AutoRotate, TryHarder and TryInverted make each read slower but find codes that
                // are rotated or light-on-dark; only the listed formats are searched.
                var reader = new BarcodeReaderGeneric
                {
                    AutoRotate = true,
                    Options = new DecodingOptions
                    {
                        TryHarder = true,
                        TryInverted = true,
                        PossibleFormats = new List<BarcodeFormat>
                        {
                            BarcodeFormat.QR_CODE, BarcodeFormat.DATA_MATRIX, BarcodeFormat.EAN_13,
                            BarcodeFormat.EAN_8, BarcodeFormat.CODE_128, BarcodeFormat.CODE_39, BarcodeFormat.UPC_A
                        }
                    }
                };
                // ZXing returns null when nothing matches, which becomes a null code here.
                return reader.Decode(source)?.Text;
            }
        }
    }
}
