using System.Collections.Generic;

namespace PhotoTransfer
{
	/// <summary>
	/// Instagram access: sign-in, the user's photos (written for real by the Instagram issue).
	/// </summary>
	public class ControllerInstagram : ControllerSocialNetwork
	{
		private static ControllerInstagram m_instance = null;

		public delegate void WebBrowserNeeded (string url);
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

		public static void Dispose ()
		{
			m_instance = null;
		}

		public override bool IsConnected () { return UserName != null; }
		public override void Authentify () { if (OnWebBrowserNeeded != null) OnWebBrowserNeeded (""); }
		public void SetAuthorizeCode (string url, out InstError error) { error = null; }
		public override void Revoke () { CleanSession (); }
		public override string RequestUserName () { return UserName; }
		public override void RequestAlbums () { }
		public override void RequestImagesUrl () { }
		public override void CleanSession () { UserName = null; }
	}
}
