/*
 * Looks up an app resource holding an OnPlatform<string> and returns the font name set for the
 * platform the app runs on. In a designer, or on any platform other than iOS, Android or UWP, it
 * returns the requested name unchanged.
 */
using System.Linq;
using Prism;
using Prism.Ioc;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Essentials.DevicePlatform;

namespace VelbeRa.Fennofen.Forms.Utils
{
    public static class FontUtils
    {
        public static string GetFontFromResources(string fontName)
        {
            // when used inside a designer we don't have a supported platform so the font
            // name is returned. 
            if (DeviceInfo.Platform == Unknown)
            {
                return fontName;
            }
            var result = Xamarin.Forms.Application.Current.Resources[fontName];
            // Throws when the resource is not an OnPlatform<string>.
            var font = (OnPlatform<string>)result;

            switch (Device.RuntimePlatform)
            {
                case "iOS":
                    // Only the first name in each entry's Platform list is compared, so an entry
                    // listing "Android, iOS" matches only Android; First throws when no entry
                    // matches.
                    return font.Platforms.First(p => p.Platform[0] == "iOS").Value.ToString();
                case "Android":
                    return font.Platforms.First(p => p.Platform[0] == "Android").Value.ToString();
                case "UWP":
                    return font.Platforms.First(p => p.Platform[0] == "UWP").Value.ToString();
                default:
                    return fontName;
            }
        }
    }
}
