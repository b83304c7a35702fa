/*
 * Shows the splash theme, forwards to MainActivity with any incoming extras and then finishes;
 * NoHistory keeps it off the back stack.
 */
using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;

namespace VelbeRa.Fennofen.Android
{
    [Activity(Label = "VelbeRa", Theme = "@style/MyTheme.Splash", MainLauncher = false, NoHistory = true)]
    public class SplashScreenActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Intent startupActivity = new Intent(this, typeof(MainActivity));
            if (Intent.Extras != null)
            {
                startupActivity.PutExtras(Intent.Extras);
            }
            
            // MainActivity is started only when this activity is the task's root, so relaunching
            // into an existing task just closes the splash.
            if (IsTaskRoot)
            {
                StartActivity(startupActivity);
            }

            Finish();
        }
    }
}
