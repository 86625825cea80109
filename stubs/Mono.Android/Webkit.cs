// Stand-in for the Android platform: Android.Webkit (the web view). LoadUrl fetches the page over HTTP off the UI thread,
// following redirects itself: OnPageStarted before each page, ShouldOverrideUrlLoading first for each redirect target
// (stopping where it returns true; a target that is no http address is only offered), the client called on the UI thread.
using System;
using System.Net.Http;
using System.Threading.Tasks;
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
        private const int c_maxRedirects = 20;
        private static readonly HttpClient s_http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        private WebViewClient m_client;
        private string m_url;
        private string m_text = "";

        public WebView(Context context) : base(context) { Settings = new WebSettings(); }

        public WebSettings Settings { get; private set; }

        public void SetWebViewClient(WebViewClient client) { m_client = client; }

        /// <summary>
        /// Returns at once, as Android does, but the page is only fetched and its HTML reduced to
        /// plain text for Describe; unlike Android, it is never rendered and no script runs,
        /// whatever JavaScriptEnabled says.
        /// </summary>
        public void LoadUrl(string url) { Task.Run(() => Load(url)); }

        private void Load(string url)
        {
            for (int redirects = 0; redirects <= c_maxRedirects; redirects++)
            {
                // OnPageStarted always gets a null favicon in this stub, where Android may pass
                // the page's icon.
                OnUi(() => { m_url = url; m_text = ""; if (m_client != null) m_client.OnPageStarted(this, url, null); return true; });
                string text;
                try
                {
                    using (var response = s_http.GetAsync(url).Result)
                    {
                        if (response.Headers.Location != null)
                        {
                            var location = response.Headers.Location;
                            string target = location.IsAbsoluteUri ? location.OriginalString : new Uri(new Uri(url), location).AbsoluteUri;
                            if (OnUi(() => m_client != null && m_client.ShouldOverrideUrlLoading(this, target)) || !target.StartsWith("http"))
                                return;
                            url = target;
                            continue;
                        }
                        text = Text.Html.FromHtml(response.Content.ReadAsStringAsync().Result).ToString();
                    }
                }
                catch (Exception e)
                {
                    text = "Webpage not available: " + (e.InnerException ?? e).Message;
                }
                OnUi(() => { m_text = text; return true; });
                return;
            }
        }

        private static bool OnUi(Func<bool> action)
        {
            bool result = false;
            Host.Run(() => result = action());
            return result;
        }

        internal override string Describe()
        {
            string text = m_text.Replace("\n", " ");
            return Name + ": " + m_url + " \"" + (text.Length > 80 ? text.Substring(0, 80) + "..." : text) + "\"";
        }
    }
}
