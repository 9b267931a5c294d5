/*
 * Passes links that use the weixin scheme to whichever installed app handles them, and lets the
 * WebView load every other link. Android calls the string overload on versions before 7 and the
 * request overload from 7 on, so both apply the same rule.
 */
using System;
using Android.Content;
using Android.Net;
using WVClient = Android.Webkit.WebViewClient;
using Android.Webkit;
using Xamarin.Forms.Internals;

namespace TALVITIA.Droid
{
    public class WebViewClient : WVClient
    {
		private Context _context;

		public WebViewClient(Context context)
		{
			_context = context;
		}

        [Obsolete]
		public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
		{
			// This is a prefix test on the whole URL, so a URL whose scheme is weixin matches, and
			// so does any other URL that starts with those letters.
			if (url.StartsWith("weixin"))
			{
				Intent intent = new Intent();
				intent.SetAction(Intent.ActionView);

				intent.SetData(Android.Net.Uri.Parse(url));

				// With no app that handles the link the page stays as it is.
				try
				{
					_context.StartActivity(intent);
				}
				catch (ActivityNotFoundException)
				{
				}

				// Returning true stops the WebView from trying to load the link itself, even when
				// no app could open it.
				return true;
			}

			return base.ShouldOverrideUrlLoading(view, url);

		}

		public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
		{
            // Here the parsed scheme must equal "weixin" exactly, unlike the prefix test in the
            // string overload.
            if (request.Url.Scheme == "weixin")
            {
                Intent intent = new Intent();
                intent.SetAction(Intent.ActionView);
                intent.SetData(request.Url);

                try
                {
                    _context.StartActivity(intent);
                }
                catch (ActivityNotFoundException)
                {
                }
                return true;
            }

            return base.ShouldOverrideUrlLoading(view, request);

        }
	}
}
