using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json;

using CommonTools;

namespace PhotoTransfer
{
	/// <summary>
	/// Facebook access through the Graph API: sign-in (in a web page), the user's name, albums and their photos.
	/// The Graph and sign-in addresses and the application id are read from the "Facebook" section of the configuration.
	/// </summary>
	public class ControllerFacebook : ControllerSocialNetwork
	{
		private const string c_moduleName = "ControllerFacebook";
		private const string c_section = "Facebook";
		// where the sign-in page sends the token (FacebookWebviewActivityClient catches it)
		private const string c_redirectUri = "http://www.facebook.com/connect/login_success.html";
		/// <summary>
		/// Timeout in milliseconds (10 s), used for every Graph request.
		/// </summary>
		private const int c_webTimeout = 10000;
		private int m_dbgCount = 0;

		/// <summary>
		/// Created on first use of Instance. Dispose only clears the reference, so the next
		/// Instance builds a new controller with no token.
		/// </summary>
		private static ControllerFacebook m_instance = null;

		public delegate void WebBrowserNeeded (string url);
		public event WebBrowserNeeded OnWebBrowserNeeded;

		/// <summary>
		/// The "access_token=..." part of the sign-in answer, appended to the Graph calls.
		/// </summary>
		public string FacebookAccessToken { get; set; }
		public string UserName { get; private set; }
		public Dictionary<string, FacebookAlbum> Albums { get; private set; }

		public static ControllerFacebook Instance
		{
			get
			{
				if (m_instance == null)
				{
					m_instance = new ControllerFacebook ();
				}
				return m_instance;
			}
		}

		public static void Dispose ()
		{
			m_instance = null;
		}

		private string GraphUrl
		{
			get { return ActivityConfigurationManager.Instance.GetParameter (c_section, "GraphUrl", "https://graph.facebook.com"); }
		}

		// Graph call with the access token; throws on failure (a refused token included)
		private JsonElement QueryGraph (string path)
		{
			// The token already reads "access_token=...", so it is joined with '?' or '&'. For
			// example, "/me?fields=id,name" becomes GraphUrl +
			// "/me?fields=id,name&access_token=...".
			string url = GraphUrl + path + (path.Contains ("?") ? "&" : "?") + FacebookAccessToken;
			return JsonDocument.Parse (ControllerNetConnection.Instance.QueryWeb (url, c_webTimeout)).RootElement;
		}

		public override bool IsConnected ()
		{
			// True as soon as a token is set. The token is not checked against the Graph here.
			return FacebookAccessToken != null;
		}

		/// <summary>
		/// Asks for the sign-in page (OnWebBrowserNeeded); its answer comes back to FacebookWebviewActivityClient.
		/// </summary>
		public override void Authentify ()
		{
			string url = ActivityConfigurationManager.Instance.GetParameter (c_section, "LoginUrl", "https://www.facebook.com/dialog/oauth")
				+ "?client_id=" + Uri.EscapeDataString (ActivityConfigurationManager.Instance.GetParameter (c_section, "AppId", "0"))
				+ "&redirect_uri=" + Uri.EscapeDataString (c_redirectUri) + "&response_type=token&scope=user_photos";
			DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Authentify: sign-in page " + url + "\r\n");
			// With no subscriber the sign-in address is only logged.
			if (OnWebBrowserNeeded != null)
			{
				OnWebBrowserNeeded (url);
			}
		}

		/// <summary>
		/// Revokes the application's permissions for the token, then forgets the session.
		/// </summary>
		public override void Revoke ()
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create (GraphUrl + "/me/permissions?" + FacebookAccessToken);
				request.Method = "DELETE";
				request.Timeout = c_webTimeout;
				// The response is closed without being read. Any failure is only logged.
				request.GetResponse ().Close ();
			}
			catch (Exception e)
			{
				DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In Revoke, Exception: " + e.Message + "\r\n");
			}
			// Runs even when the DELETE failed, so the local session is always cleared.
			CleanSession ();
		}

		public override string RequestUserName ()
		{
			return UserName;
		}

		/// <summary>
		/// Reads the user's name and albums (name, photo count, cover); none when the Graph refuses the token.
		/// </summary>
		public override void RequestAlbums ()
		{
			try
			{
				// Any failure in either query or in parsing leaves both UserName and Albums null.
				UserName = QueryGraph ("/me?fields=id,name").GetProperty ("name").GetString ();
				var albums = new Dictionary<string, FacebookAlbum> ();
				foreach (JsonElement item in QueryGraph ("/me/albums?fields=id,name,count,cover_photo").GetProperty ("data").EnumerateArray ())
				{
					var album = new FacebookAlbum ();
					album.Id = item.GetProperty ("id").GetString ();
					album.Name = item.GetProperty ("name").GetString ();
					album.NbPhotosInAlbum = item.GetProperty ("count").GetInt32 ();
					album.CoverPhotoId = item.GetProperty ("cover_photo").GetProperty ("id").GetString ();
					album.CoverPhotoThumbnailUrl = GraphUrl + "/" + album.CoverPhotoId + "/picture?" + FacebookAccessToken;
					// Albums replaces the old list only after every item parses. Every item needs
					// id, name, count and cover_photo.id. A missing field, or a duplicate id
					// passed to Dictionary.Add, throws and leaves no albums.
					albums.Add (album.Id, album);
				}
				Albums = albums;
				DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "RequestAlbums: " + UserName + " has " + albums.Count + " albums\r\n");
			}
			catch (Exception e)
			{
				DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In RequestAlbums, Exception: " + e.Message + "\r\n");
				UserName = null;
				Albums = null;
			}
		}

		public override void RequestImagesUrl ()
		{
		}

		/// <summary>
		/// Fills the album's placeholders of ThumbnailManager with the photos' ids, thumbnail and full-size urls.
		/// </summary>
		public void RequestImagesUrl (string albumId)
		{
			try
			{
				// The number of placeholders bounds both the request limit and the loop. With 24
				// placeholders the request asks for limit=24 and fills at most indexes 0 to 23.
				// With fewer photos, the remaining placeholders keep their old values.
				int count = ThumbnailManager.Instance.GetThumbnailCount ();
				int index = 0;
				foreach (JsonElement item in QueryGraph ("/" + albumId + "/photos?fields=id,picture,source&limit=" + count).GetProperty ("data").EnumerateArray ())
				{
					if (index == count)
					{
						break;
					}
					StatedImage image = ThumbnailManager.Instance.GetThumbnail (index++);
					image.ImageFacebookId = item.GetProperty ("id").GetString ();
					image.FullSizeImageSource = item.GetProperty ("source").GetString ();
					image.ImageThumbnailUrl = item.GetProperty ("picture").GetString ();
				}
				DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "RequestImagesUrl: " + index + " photos in album " + albumId + "\r\n");
			}
			catch (Exception e)
			{
				// Placeholders filled before the exception keep their new values.
				DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In RequestImagesUrl, Exception: " + e.Message + "\r\n");
			}
		}

		public override void CleanSession ()
		{
			FacebookAccessToken = null;
			UserName = null;
			Albums = null;
		}
	}
}
