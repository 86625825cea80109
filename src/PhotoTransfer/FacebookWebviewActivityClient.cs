/*
 * Watches a WebView's navigations for Facebook's login_success page and turns them into app
 * events. The http form of that URL counts as a finished login: the access token is cut out of the
 * URL, handed to ControllerFacebook, albums are requested, and the hosting WebviewActivity is sent
 * back with a "LoggedInFacebook" condition. The https form counts as a finished logout, which
 * clears the Facebook session and goes back with "LoggedOut". m_backRequested makes either path
 * fire at most once per client.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Views.InputMethods;
using Android.Webkit;
using CommonTools;

namespace PhotoTransfer
{


	public class FacebookWebviewActivityClient : WebViewClient
	{
		private const string c_moduleName = "FacebookWebviewActivityClient";
		private const string c_facebookConnectSuccessUrl = "http://www.facebook.com/connect/login_success.html";
		private const string c_facebookDisconnectSuccessUrl = "https://www.facebook.com/connect/login_success.html";

		/// <summary>
		/// Set once the activity has been told to go back; both branches of
		/// ShouldOverrideUrlLoading check it, so a later matching navigation does nothing.
		/// </summary>
		private bool m_backRequested;
		private WebviewActivity m_activity;
		private const string c_accessTokenTag = "access_token";
		public FacebookWebviewActivityClient(WebviewActivity activity)
			: base()
		{
			m_activity = activity;
			m_backRequested = false;
		}
		public override bool ShouldOverrideUrlLoading(WebView view, string url)
		{
			if (url.StartsWith(c_facebookConnectSuccessUrl) && !m_backRequested)
			{
				int pos = url.IndexOf(c_accessTokenTag);
				if (pos != -1)
				{
					// The token keeps its tag: for "...#access_token=ABC&expires_in=60" this
					// yields "access_token=ABC", and with no '&' the rest of the URL is kept.
					var accessToken = url.Substring(pos);
					var endPos = accessToken.IndexOf('&');
					if (endPos != -1)
					{
						accessToken = accessToken.Substring(0, endPos);
					}
					DebugTrace.Instance.Write(c_moduleName, 0, DebugTrace.DebugLevel.INFO, "Set ControllerFacebook.FacebookAccessToken\r\n");
					ControllerFacebook.Instance.FacebookAccessToken = accessToken;
					ControllerFacebook.Instance.RequestAlbums();
				}

				if (!m_backRequested)
				{
					m_backRequested = true;
					var cond = new ConditionEventArgs("LoggedInFacebook", "");
					DebugTrace.Instance.Write(c_moduleName, 0, DebugTrace.DebugLevel.INFO, "Call OnBackButtonClick with LoggedInFacebook condition\r\n");
					m_activity.OnBackButtonClick(null, cond);
				}
				return true;
			}
			else if (url.StartsWith(c_facebookDisconnectSuccessUrl) && !m_backRequested)
			{
				ControllerFacebook.Instance.CleanSession();
				if (!m_backRequested)
				{
					m_backRequested = true;
					var cond = new ConditionEventArgs("LoggedOut", "");
					DebugTrace.Instance.Write(c_moduleName, 0, DebugTrace.DebugLevel.INFO, "Call OnBackButtonClick with LoggedOut condition\r\n");
					m_activity.OnBackButtonClick(null, cond);
				}
				return true;
			}
			return false;
		}
		public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
		{
			// The login URL is also routed to ShouldOverrideUrlLoading from here, so a load that
			// starts without that callback is still handled. The logout URL gets no base call.
			if (url.StartsWith(c_facebookConnectSuccessUrl))
			{
				DebugTrace.Instance.Write(c_moduleName, 0, DebugTrace.DebugLevel.INFO, "In OnPageStarted, c_facebookConnectSuccessUrl\r\n");
				ShouldOverrideUrlLoading(view, url);
			}
			else if (url.StartsWith(c_facebookDisconnectSuccessUrl))
			{
			}
			else
			{
				base.OnPageStarted(view, url, favicon);
			}
		}

	}
}
