using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using SkiaSharp;
using VelbeRa.Fennofen.Android.Utils;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Services;
using Uri = Android.Net.Uri;

namespace VelbeRa.Fennofen.Android.Services
{
    /// <summary>
    /// Picks several photos with the system's picker, whose answer comes back through
    /// MainActivity.OnActivityResult, and draws the map's cluster markers.
    /// </summary>
    public class AndroidImageService : IImageService
    {
        public const int PickPhotosRequestCode = 4301;
        private const int ClusterImageSize = 96;
        private static readonly SKColor ClusterColor = SKColor.Parse("#2E6DB4");

        private TaskCompletionSource<List<MediaFile>> _pick;

        /// <summary>
        /// The picked photos as file paths (content the picker hands out without a path is copied
        /// to the cache by MediaResolver); empty when the user backs out.
        /// </summary>
        public Task<List<MediaFile>> PickPhotosAsync()
        {
            // A pick still waiting (its picker was closed without an answer) ends with nothing picked.
            _pick?.TrySetResult(new List<MediaFile>());
            var pick = _pick = new TaskCompletionSource<List<MediaFile>>();
            var intent = new Intent(Intent.ActionGetContent).SetType("image/*").PutExtra(Intent.ExtraAllowMultiple, true);
            Xamarin.Essentials.Platform.CurrentActivity.StartActivityForResult(intent, PickPhotosRequestCode);
            return pick.Task;
        }

        public async Task OnActivityResult(int requestCode, int resultCode, object data)
        {
            var pick = _pick;
            if (requestCode != PickPhotosRequestCode || pick == null)
            {
                return;
            }

            _pick = null;
            var photos = new List<MediaFile>();
            try
            {
                if (resultCode == (int)Result.Ok && data is Intent intent)
                {
                    var resolver = new MediaResolver();
                    foreach (var uri in PickedUris(intent))
                    {
                        var path = await resolver.GetActualPathForFile(uri, Application.Context);
                        if (!string.IsNullOrEmpty(path))
                        {
                            photos.Add(new MediaFile(path));
                        }
                    }
                }
            }
            finally
            {
                pick.TrySetResult(photos);
            }
        }

        /// <summary>A round marker with the cluster's count on it, as PNG.</summary>
        public Stream GetClusterImage(string clusterSize)
        {
            const float half = ClusterImageSize / 2f;
            using (var surface = SKSurface.Create(new SKImageInfo(ClusterImageSize, ClusterImageSize)))
            using (var fill = new SKPaint { IsAntialias = true, Color = ClusterColor })
            using (var text = new SKPaint { IsAntialias = true, Color = SKColors.White, TextSize = half * 0.8f, TextAlign = SKTextAlign.Center, FakeBoldText = true })
            {
                var canvas = surface.Canvas;
                canvas.Clear(SKColors.Transparent);
                canvas.DrawCircle(half, half, half, fill);
                canvas.DrawText(clusterSize ?? string.Empty, half, half - (text.FontMetrics.Ascent + text.FontMetrics.Descent) / 2, text);
                using (var image = surface.Snapshot())
                using (var png = image.Encode(SKEncodedImageFormat.Png, 100))
                {
                    return new MemoryStream(png.ToArray());
                }
            }
        }

        /// <summary>Several picked items come as the intent's clip data, a single one as its data.</summary>
        private static IEnumerable<Uri> PickedUris(Intent intent)
        {
            if (intent.ClipData == null)
            {
                if (intent.Data != null)
                {
                    yield return intent.Data;
                }

                yield break;
            }

            for (var i = 0; i < intent.ClipData.ItemCount; i++)
            {
                yield return intent.ClipData.GetItemAt(i).Uri;
            }
        }
    }
}
