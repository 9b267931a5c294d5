/*
 * Installs a downloaded update package and locates the folder it is read from. The class is
 * registered as a Xamarin.Forms dependency so shared code can resolve it through its interface.
 * Install builds the package path from GetDownloadDirectory plus the fixed name talvitia.apk,
 * wraps it in a view intent, and chooses a content URI or a file URI depending on the Android
 * version.
 */
using System;
using System.IO;
using TALVITIA.Core;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Net;
using AndroidX.Core.Content;
using TALVITIA.Droid;
using System.Runtime.CompilerServices;

[assembly: Xamarin.Forms.Dependency(typeof(TALVITIA.Droid.Services.AndroidUpdateHelper))]
namespace TALVITIA.Droid.Services
{
    public class AndroidUpdateHelper : IAndroidUpdateHelper
    {
        public string GetDownloadDirectory()
        {
            // Gives the external storage root combined with the standard downloads folder name,
            // for example "/storage/emulated/0" plus "/Download".
            var ext = Android.OS.Environment.ExternalStorageDirectory;
            var dir = Android.OS.Environment.DirectoryDownloads;
            return ext.AbsolutePath + $@"/{dir}";
        }

        public void Install()
        {
            var activity = MainActivity.Instance;

            // Install does nothing when there is no current activity to start the installer from.
            if (activity == null) { return; }

            var path = GetDownloadDirectory();
            var apkPath = $@"{path}/talvitia.apk";
            var file = new Java.IO.File(apkPath);

            var data = new Intent(Intent.ActionView);
            data.SetFlags(ActivityFlags.NewTask);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                data.SetFlags(ActivityFlags.GrantReadUriPermission);
                // The authority must match a FileProvider declared for the app, and that provider
                // must cover the downloads path, or GetUriForFile throws.
                var apkUri = FileProvider.GetUriForFile(activity, "com.belrovan.talvitia.fileprovider", file);
                data.SetDataAndType(apkUri, "application/vnd.android.package-archive");
                 
            }
            else
            {
                data.SetDataAndType(Android.Net.Uri.FromFile(file), "application/vnd.android.package-archive");
            }

            activity.StartActivity(data);

        }
    }

}
