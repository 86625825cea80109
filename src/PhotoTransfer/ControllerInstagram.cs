/*
 * Signs a user in to Instagram and reads their recent images through one lazily created instance.
 * Authentify raises OnWebBrowserNeeded with the authorize page. The page's redirect goes to
 * SetAuthorizeCode, which trades its code for an access token by a form POST and then calls
 * RequestImagesUrl. Both HTTP calls go through Send, which turns a failure into a null body plus a
 * status code and error text, and each failure is reported by its own event. The token, user name
 * and image list form the session that CleanSession clears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

using CommonTools;

namespace PhotoTransfer
{
	/// <summary>
	/// Instagram access: sign-in (the authorize page in a web view, then its code exchanged for an access token),
	/// the user's name and recent images. The addresses, the application id and secret are read from the "Instagram"
	/// section of the configuration.
	/// </summary>
	public class ControllerInstagram : ControllerSocialNetwork
	{
		private const string c_moduleName = "ControllerInstagram";
		private const string c_section = "Instagram";
		private const int c_webTimeout = 10000;
		/// <summary>
		/// Passed to every DebugTrace.Write of this module and incremented each time.
		/// </summary>
		private int m_dbgCount = 0;

		private static ControllerInstagram m_instance = null;

		/// <summary>
		/// Set only by SetAuthorizeCode after a successful token answer and cleared by
		/// CleanSession; IsConnected tests it for null.
		/// </summary>
		private string m_accessToken = null;

		public delegate void WebBrowserNeeded (string url);
		/// <summary>
		/// statusCode is 0 when no HTTP answer arrived, for example on a timeout, and error is then
		/// the exception message instead of an answer body.
		/// </summary>
		public delegate void AccessTokenRequestFailed (int statusCode, string error);
		public delegate void Disconnected ();
		public delegate void UserImagesUrlRequestFinished (List<StatedImage> images);
		public delegate void UserImagesUrlRequestFailed (int statusCode, string error);

		public event WebBrowserNeeded OnWebBrowserNeeded;
		public event AccessTokenRequestFailed OnAccessTokenRequestFailed;
		public event Disconnected OnDisconnected;
		public event UserImagesUrlRequestFinished OnUserImagesUrlRequestFinished;
		public event UserImagesUrlRequestFailed OnUserImagesUrlRequestFailed;

		public string UserName { get; private set; }
		public List<StatedImage> ImagesList { get; private set; }

		public static ControllerInstagram Instance
		{
			get
			{
				if (m_instance == null)
				{
					m_instance = new ControllerInstagram ();
				}
				return m_instance;
			}
		}

		/// <summary>
		/// Drops the instance: the next Instance starts with no token and no event handlers.
		/// </summary>
		public static void Dispose ()
		{
			m_instance = null;
		}

		private static string GetParameter (string name, string defaultValue)
		{
			return ActivityConfigurationManager.Instance.GetParameter (c_section, name, defaultValue);
		}

		/// <summary>
		/// The authorize page and the token request both send this same value.
		/// </summary>
		private static string RedirectUri
		{
			get { return GetParameter ("RedirectUri", "ixnemex://instagram"); }
		}

		// The body of the answer, or null with the status code and the error answer's body when the request fails
		private string Send (HttpWebRequest request, out int statusCode, out string error)
		{
			statusCode = 0;
			error = null;
			request.Timeout = c_webTimeout;
			// Only WebException is caught; other exceptions reach the caller.
			try
			{
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse ())
				using (StreamReader reader = new StreamReader (response.GetResponseStream ()))
				{
					statusCode = (int)response.StatusCode;
					return reader.ReadToEnd ();
				}
			}
			catch (WebException e)
			{
				// An HTTP error status still comes with a response whose body holds the service's
				// error text; without a response only the exception message is left.
				HttpWebResponse response = e.Response as HttpWebResponse;
				if (response != null)
				{
					statusCode = (int)response.StatusCode;
					using (StreamReader reader = new StreamReader (response.GetResponseStream ()))
					{
						error = reader.ReadToEnd ();
					}
				}
				else
				{
					error = e.Message;
				}
				DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "Request " + request.RequestUri.AbsolutePath + " failed: " + statusCode + " " + error + "\r\n");
				return null;
			}
		}

		public override bool IsConnected ()
		{
			return m_accessToken != null;
		}

		/// <summary>
		/// Asks for the authorize page (OnWebBrowserNeeded); its answer comes back to InstagramWebviewActivityClient.
		/// </summary>
		public override void Authentify ()
		{
			// response_type=code makes the redirect carry a code rather than a token, so
			// SetAuthorizeCode must exchange it.
			string url = GetParameter ("AuthorizeUrl", "https://api.instagram.com/oauth/authorize/")
				+ "?client_id=" + Uri.EscapeDataString (GetParameter ("ClientId", "0"))
				+ "&redirect_uri=" + Uri.EscapeDataString (RedirectUri) + "&response_type=code";
			DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Authentify: authorize page " + url + "\r\n");
			if (OnWebBrowserNeeded != null)
			{
				OnWebBrowserNeeded (url);
			}
		}

		/// <summary>
		/// Takes the answer of the authorize page (the redirect address): its code is exchanged for an access token,
		/// then the user's images are requested; an error answer is given back in error.
		/// </summary>
		public void SetAuthorizeCode (string url, out InstError error)
		{
			error = null;
			var answer = new Dictionary<string, string> ();
			// With no '?', IndexOf gives -1 and the whole url is split; for ...?code=ab%2Bc&x,
			// answer holds code = "ab+c" and x = "", and a repeated name keeps its last value.
			foreach (string parameter in url.Substring (url.IndexOf ('?') + 1).Split ('&'))
			{
				// At most two parts, so a value containing '=' stays whole.
				string[] pair = parameter.Split (new char[] { '=' }, 2);
				answer [pair [0]] = pair.Length > 1 ? WebUtility.UrlDecode (pair [1]) : "";
			}

			string code;
			// No code means the page answered with an error; its error, reason and description
			// parameters, each null when absent, go back to the caller and no request is made.
			if (!answer.TryGetValue ("code", out code))
			{
				error = new InstError ();
				string value;
				error.Error = answer.TryGetValue (InstError.KError, out value) ? value : null;
				error.ErrorReason = answer.TryGetValue (InstError.KErrorReason, out value) ? value : null;
				error.ErrorDescription = answer.TryGetValue (InstError.KErrorDescription, out value) ? value : null;
				DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "SetAuthorizeCode: " + error + "\r\n");
				return;
			}

			// the code for an access token
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create (GetParameter ("AccessTokenUrl", "https://api.instagram.com/oauth/access_token"));
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			byte[] form = Encoding.UTF8.GetBytes ("client_id=" + Uri.EscapeDataString (GetParameter ("ClientId", "0"))
				+ "&client_secret=" + Uri.EscapeDataString (GetParameter ("ClientSecret", ""))
				+ "&grant_type=authorization_code&redirect_uri=" + Uri.EscapeDataString (RedirectUri) + "&code=" + Uri.EscapeDataString (code));
			// The form is written to the request stream first; Send's GetResponse then sends it
			// and reads the answer.
			using (Stream stream = request.GetRequestStream ())
			{
				stream.Write (form, 0, form.Length);
			}
			int statusCode;
			string failure;
			string body = Send (request, out statusCode, out failure);
			// A failed exchange leaves the instance not connected; only the event reports it, and
			// error stays null.
			if (body == null)
			{
				if (OnAccessTokenRequestFailed != null)
				{
					OnAccessTokenRequestFailed (statusCode, failure);
				}
				return;
			}
			// The answer must be JSON with access_token and user.username; otherwise Parse or
			// GetProperty throws to the caller before the token is stored.
			JsonElement token = JsonDocument.Parse (body).RootElement;
			m_accessToken = token.GetProperty ("access_token").GetString ();
			UserName = token.GetProperty ("user").GetProperty ("username").GetString ();
			DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "SetAuthorizeCode: connected as " + UserName + "\r\n");

			// The images are requested at once, so the sign-in is followed by one of the image
			// events.
			RequestImagesUrl ();
		}

		/// <summary>
		/// Forgets the session (Instagram has no call to revoke a token).
		/// </summary>
		public override void Revoke ()
		{
			// The session is cleared before OnDisconnected, so its handlers already see
			// IsConnected false.
			CleanSession ();
			if (OnDisconnected != null)
			{
				OnDisconnected ();
			}
		}

		public override string RequestUserName ()
		{
			return UserName;
		}

		public override void RequestAlbums ()
		{
		}

		/// <summary>
		/// Reads the user's recent images (thumbnail and full-size urls) into ImagesList.
		/// </summary>
		public override void RequestImagesUrl ()
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create (GetParameter ("ApiUrl", "https://api.instagram.com/v1") + "/users/self/media/recent/?access_token=" + m_accessToken);
			int statusCode;
			string failure;
			string body = Send (request, out statusCode, out failure);
			if (body == null)
			{
				if (OnUserImagesUrlRequestFailed != null)
				{
					OnUserImagesUrlRequestFailed (statusCode, failure);
				}
				return;
			}
			var images = new List<StatedImage> ();
			// Each entry of data must have images.standard_resolution.url and
			// images.thumbnail.url; a missing one throws out of the loop.
			foreach (JsonElement item in JsonDocument.Parse (body).RootElement.GetProperty ("data").EnumerateArray ())
			{
				StatedImage image = new StatedImage ("Instagram", StatedImage.EImageType.Instagram);
				image.FullSizeImageSource = item.GetProperty ("images").GetProperty ("standard_resolution").GetProperty ("url").GetString ();
				image.ImageThumbnailUrl = item.GetProperty ("images").GetProperty ("thumbnail").GetProperty ("url").GetString ();
				images.Add (image);
			}
			// ImagesList is replaced only once the whole answer is read, so a failure keeps the
			// previous list.
			ImagesList = images;
			DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "RequestImagesUrl: " + images.Count + " images\r\n");
			if (OnUserImagesUrlRequestFinished != null)
			{
				OnUserImagesUrlRequestFinished (images);
			}
		}

		public override void CleanSession ()
		{
			// Event subscriptions are kept.
			m_accessToken = null;
			UserName = null;
			ImagesList = null;
		}
	}
}
