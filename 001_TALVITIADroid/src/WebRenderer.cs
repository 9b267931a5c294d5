/*
 * Replaces the default Xamarin.Forms WebView renderer on Android with a native WebView that runs
 * JavaScript and hands link handling to the custom WebViewClient. Whenever the element's Renderer
 * property changes, its URL source is loaded with an added Referer header.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Xamarin.Forms.WebView;
using Android.Webkit;
using WVClient = Android.Webkit.WebViewClient;

[assembly: ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(TALVITIA.Droid.WebRenderer))]

namespace TALVITIA.Droid
{
    public class WebRenderer : ViewRenderer<WebView, Android.Webkit.WebView>
    {
        Context _context;
        public WebRenderer(Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);

            // The native view is built only once per renderer, so later element changes keep the
            // same view and its client.
            if (Control == null)
            {
                var webView = new Android.Webkit.WebView(_context);

                // The custom client intercepts weixin links, which the WebView cannot load itself.
                webView.SetWebViewClient(new WebViewClient(_context));

                webView.Settings.JavaScriptEnabled = true;

                SetNativeControl(webView);

            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Control != null)
            {
                // Loading happens when the Renderer property changes, not when Source changes, so
                // setting a new source afterwards does not reload it here.
                if (e.PropertyName == "Renderer")
                {
                    // Source must be a UrlWebViewSource at this point, because its Url is read
                    // without a check.
                    var urlWebViewSource = Element.Source as Xamarin.Forms.UrlWebViewSource;

                    var headers = new Dictionary<string, string> { { "Referer", "https://m.belrovan.example" } };

                    Control.LoadUrl(urlWebViewSource.Url, headers);
                }
            }
        }
    }
}
