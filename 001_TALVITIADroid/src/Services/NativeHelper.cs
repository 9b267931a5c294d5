/*
 * Lets shared code end the app through a Xamarin.Forms dependency. CloseApp kills the current
 * process at once.
 */
using Android.Hardware;
using Android.OS;
using Android.Provider;
using Android.Widget;
using AndroidX.Core.View.InputMethod;
using TALVITIA.Core;
using TALVITIA.Droid.Services;

[assembly: Xamarin.Forms.Dependency(typeof(NativeHelper))]
namespace TALVITIA.Droid.Services
{
    /// <summary>
    /// 原生帮助类
    /// </summary>
    public class NativeHelper : INativeHelper
    {
        public void CloseApp()
        {
            var pid = Android.OS.Process.MyPid();
            Android.OS.Process.KillProcess(pid);
        }
    }
}
