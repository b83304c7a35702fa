// Stand-in for what the phone's camera sees: `camera <text>` holds a QR code of the text before it (the live scanner,
// ZXing.Mobile.ScannerCamera, reads it; a photo taken through the gallery-backed camera shows it); `camera` alone takes it away.
using System.IO;
using SkiaSharp;
using ZXing;
using ZXing.Mobile;
using ZXing.QrCode;

namespace Phone
{
    public partial class TextPhone
    {
        void HoldBeforeCamera(string text)
        {
            if (text.Length == 0)
            {
                ScannerCamera.FrameSource = () => null;
                return;
            }
            const int size = 300;
            var matrix = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, size, size);
            var gray = new byte[size * size];
            using (var photo = new SKBitmap(size, size))
            {
                for (var y = 0; y < size; y++)
                    for (var x = 0; x < size; x++)
                    {
                        gray[y * size + x] = matrix[x, y] ? (byte)0 : (byte)255;
                        photo.SetPixel(x, y, matrix[x, y] ? SKColors.Black : SKColors.White);
                    }
                var gallery = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim).Path;
                Directory.CreateDirectory(gallery);
                using (var png = File.Create(Path.Combine(gallery, "camera-view.png")))
                    photo.Encode(png, SKEncodedImageFormat.Png, 100);
            }
            ScannerCamera.FrameSource = () => new RGBLuminanceSource(gray, size, size, RGBLuminanceSource.BitmapFormat.Gray8);
        }
    }
}
