using Android.App;
using Android.Provider;

namespace VelbeRa.Fennofen.Android.Services
{
    /// <summary>The device's id: Android's ANDROID_ID, fixed per device, user and app signing key.</summary>
    public class UniqueIdAndroid
    {
        public string GetIdentifier()
        {
            return Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }
    }
}
