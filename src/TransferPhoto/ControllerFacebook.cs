using System.Collections.Generic;

namespace PhotoTransfer
{
	/// <summary>
	/// Facebook access: sign-in, the user's albums and their photos (written for real by the Facebook issue).
	/// </summary>
	public class ControllerFacebook : ControllerSocialNetwork
	{
		private static ControllerFacebook m_instance = null;

		public delegate void WebBrowserNeeded (string url);
		public event WebBrowserNeeded OnWebBrowserNeeded;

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

		public override bool IsConnected () { return FacebookAccessToken != null; }
		public override void Authentify () { if (OnWebBrowserNeeded != null) OnWebBrowserNeeded (""); }
		public override void Revoke () { CleanSession (); }
		public override string RequestUserName () { return UserName; }
		public override void RequestAlbums () { }
		public override void RequestImagesUrl () { }
		public void RequestImagesUrl (string albumId) { }
		public override void CleanSession () { FacebookAccessToken = null; }
	}
}
