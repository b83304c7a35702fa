/*
 * Paints a QR code of the given text onto a white bitmap and checks that BarCodeReader.Decode
 * returns that text, or null for a photo with no code.
 */
using SkiaSharp;
using VelbeRa.Fennofen.Forms.Common;
using Xunit;
using ZXing;
using ZXing.QrCode;

namespace Fennofen.Tests.FormsApp
{
    public class BarCodeReaderTests
    {
        [Theory]
        [InlineData("WO-1042")]
        [InlineData(null)]
        public void APhotoOfACodeGivesItsTextAndAPhotoWithoutOneGivesNothing(string code)
        {
            using var photo = new SKBitmap(240, 240);
            photo.Erase(SKColors.White);
            if (code != null)
            {
                // The 200×200 matrix is drawn at an offset of 20 in a 240×240 image, leaving a
                // 20-pixel white border on every side.
                var matrix = new QRCodeWriter().encode(code, BarcodeFormat.QR_CODE, 200, 200);
                for (var x = 0; x < matrix.Width; x++)
                    for (var y = 0; y < matrix.Height; y++)
                        if (matrix[x, y])
                            photo.SetPixel(x + 20, y + 20, SKColors.Black);
            }

            Assert.Equal(code, BarCodeReader.Decode(photo));
        }
    }
}
