/*
 * The Android launcher activity starts the MAUI app, keeps content laid out inside the system
 * bars, and hands activity results to MSAL so interactive sign-in can finish.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.View;

namespace TelviRia
{
    /// <summary>
    /// SingleTop reuses the running instance when relaunched, and the listed configuration changes
    /// are handled without recreating the activity.
    /// </summary>
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
    public class MainActivity : MauiAppCompatActivity
    {
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            WindowCompat.SetDecorFitsSystemWindows(Window!, true);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent? data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Runs after the base handling for every result, so a pending MSAL interactive token
            // request can resume when the sign-in activity returns.
            Microsoft.Identity.Client.AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
        }
    }
}
