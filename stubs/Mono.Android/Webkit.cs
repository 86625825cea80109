// Stand-in for the Android platform: Android.Webkit (the web view).
using System;
using Android.Content;
using Android.Runtime;

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) { return false; }

        public virtual void OnPageStarted(WebView view, string url, Graphics.Bitmap favicon) { }
    }

    public class WebView : Views.View
    {
        private WebViewClient m_client;

        public WebView(Context context) : base(context) { Settings = new WebSettings(); }

        public WebSettings Settings { get; private set; }

        public void SetWebViewClient(WebViewClient client) { m_client = client; }

        public void LoadUrl(string url) { }
    }
}
