/*
 * Android launcher activity that hosts the Xamarin.Forms app: on creation it records itself in
 * Instance, initialises the popup library, Xamarin.Essentials and Forms with this activity, then
 * loads App. Permission results go to Essentials before the base handler, and the back button is
 * offered to the popup library first.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;

namespace TALVITIA.Droid
{
    /// <summary>
    /// Listing these configuration changes stops Android from recreating the activity on rotation,
    /// resize or UI mode change, so the running Forms app is not reloaded.
    /// </summary>
    [Activity(Label = "TALVITIA", Theme = "@style/Theme.MaterialComponents.Light.NoActionBar", MainLauncher = true, Exported = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// 当前的Activity，安装新版本时使用
        /// </summary>
        public static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Instance = this;

            Rg.Plugins.Popup.Popup.Init(this);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnBackPressed()
        {
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }
    }
}
