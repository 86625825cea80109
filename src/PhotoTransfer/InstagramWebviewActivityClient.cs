/*
 * Watches page loads in the login web view for the Instagram flow. When the redirect carrying the
 * authorization code appears, it hands that URL to the Instagram controller and waits for the
 * controller's user-images request. On success it navigates back with "LoggedInInstagram" and the
 * "Instagram" album selected. When the logout page loads, it clears the session and navigates back
 * with "LoggedOut". m_backRequested makes sure at most one of these back navigations is fired.
 */
using System;
using Android.App;
using Android.Webkit;
using System.Collections.Generic;

namespace PhotoTransfer
{
	public class InstagramWebviewActivityClient : WebViewClient
	{
		/// <summary>
		/// Prefix of the redirect URL that carries the authorization code after login.
		/// </summary>
		const string c_ConnectSuccessUrl = "ixnemex://instagram?code=";
		const string c_DisconnectSuccessUrl = "https://instagram.com/";
		const string c_accessTokenTag = "code";

		WebviewActivity m_activity;
		/// <summary>
		/// Set once a back navigation has been issued, so later loads or callbacks cannot navigate
		/// back a second time.
		/// </summary>
		bool m_backRequested;
		string m_lastUrl = "";

		public InstagramWebviewActivityClient(WebviewActivity activity)
		{
			m_activity = activity;
			m_backRequested = false;
		}

		/// <summary>
		/// Drops the activity reference before the base disposal.
		/// </summary>
		public new void Dispose ()
		{
			m_activity = null;
			base.Dispose ();
		}

		public override bool ShouldOverrideUrlLoading (WebView view, string url)
		{
			// save image request and save access token -> connected
			if (url.StartsWith (c_ConnectSuccessUrl))
			{
				CommonTools.DebugTrace.Instance.Write (GetType ().Name, 0, CommonTools.DebugTrace.DebugLevel.INFO, "In ShouldOverrideUrlLoading, unregister events\r\n");
				// Removing before adding keeps a single subscription to each event when the
				// redirect is seen more than once.
				ControllerInstagram.Instance.OnUserImagesUrlRequestFinished -= OnInstagramUserImagesUrlRequestFinished;
				ControllerInstagram.Instance.OnUserImagesUrlRequestFailed -= OnInstagramUserImagesUrlRequestFailed;

				CommonTools.DebugTrace.Instance.Write (GetType ().Name, 0, CommonTools.DebugTrace.DebugLevel.INFO, "In ShouldOverrideUrlLoading, register events\r\n");
				ControllerInstagram.Instance.OnUserImagesUrlRequestFinished += OnInstagramUserImagesUrlRequestFinished;
				ControllerInstagram.Instance.OnUserImagesUrlRequestFailed += OnInstagramUserImagesUrlRequestFailed;
				InstError error;
				// The result of the login reaches this class through the two events subscribed
				// above.
				ControllerInstagram.Instance.SetAuthorizeCode (url, out error);

				m_lastUrl = url;
				// Returning true keeps the web view from trying to load the redirect itself.
				return true;
			}
			// logout success
			else if (url == c_DisconnectSuccessUrl)
			{
				// clear Instagram cookies and authentication variable
				ControllerInstagram.Instance.CleanSession ();
				if (!m_backRequested)
				{
					// go to pictures album selection
					m_backRequested = true;
					var conditionArgs = new CommonTools.ConditionEventArgs ("LoggedOut", "");
					CommonTools.DebugTrace.Instance.Write (GetType ().Name, 0, CommonTools.DebugTrace.DebugLevel.INFO, "Call OnBackButtonClick with LoggedOut condition\r\n");
					m_activity.OnBackButtonClick (null, conditionArgs);
				}
				return true;
			}
			// Every other URL loads normally in the web view.
			return false;
		}

		void OnInstagramUserImagesUrlRequestFinished (List<StatedImage> images)
		{
			// Both handlers are removed on the first result, so one request leads to at most one
			// navigation.
			ControllerInstagram.Instance.OnUserImagesUrlRequestFinished -= OnInstagramUserImagesUrlRequestFinished;
			ControllerInstagram.Instance.OnUserImagesUrlRequestFailed -= OnInstagramUserImagesUrlRequestFailed;

			if (!m_backRequested)
			{
				m_backRequested  = true;
				var e = new CommonTools.ConditionEventArgs ("LoggedInInstagram", "");
				e.AddExtraData ("SelectedAlbum", "Instagram");
				CommonTools.DebugTrace.Instance.Write (GetType ().Name, 0, CommonTools.DebugTrace.DebugLevel.INFO, "Call OnBackButtonClick from OnInstagramUserImagesUrlRequestFinished with SelectedAlbum = Instagram condition\r\n");
				m_activity.OnBackButtonClick (null, e);
			}
		}

		/// <summary>
		/// A failure only logs and unsubscribes; the web view stays open and no navigation takes
		/// place.
		/// </summary>
		void OnInstagramUserImagesUrlRequestFailed (int statusCode, string error)
		{
			CommonTools.DebugTrace.Instance.Write (GetType ().Name, 0, CommonTools.DebugTrace.DebugLevel.INFO, 
				"OnInstagramUserImagesUrlRequestFailed called with error = " + error + " and statusCode + " + statusCode + "\r\n");
			ControllerInstagram.Instance.OnUserImagesUrlRequestFailed -= OnInstagramUserImagesUrlRequestFailed;
			ControllerInstagram.Instance.OnUserImagesUrlRequestFinished -= OnInstagramUserImagesUrlRequestFinished;
		}
	}
}
