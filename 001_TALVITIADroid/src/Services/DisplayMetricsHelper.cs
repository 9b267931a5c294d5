/*
 * Gives the screen size in physical pixels, not density-independent units. Both values are read
 * afresh from the application context's display metrics on each call.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TALVITIA.Core;

[assembly: Xamarin.Forms.Dependency(typeof(TALVITIA.Droid.Services.DisplayMetricsHelper))]
namespace TALVITIA.Droid.Services
{
    public class DisplayMetricsHelper : IDisplayMetricsHelper
    {
        public int GetWidth()
        {
            var context = Android.App.Application.Context;
            var metrics = context.Resources.DisplayMetrics;

            return metrics.WidthPixels;
        }

        public int GetHeight()
        {
            var context = Android.App.Application.Context;
            var metrics = context.Resources.DisplayMetrics;

            return metrics.HeightPixels;
        }
    }
}
