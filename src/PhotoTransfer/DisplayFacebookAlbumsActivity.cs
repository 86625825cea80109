using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace PhotoTransfer
{
	[Activity]
	public class DisplayFacebookAlbumsActivity : DisplayAlbumsActivity
	{
		protected override void OnCreate (Bundle bundle)
		{
			// The base OnCreate sets up the views but leaves the adapter to this class, because
			// its type check fails here.
			base.OnCreate (bundle);

						
			// Subscribed here and removed in OnDestroy, so a destroyed screen gets no login
			// requests.
			ControllerFacebook.Instance.OnWebBrowserNeeded += OnWebBrowserNeeded;

			// if already connected don't authentify again (Handling rotating during authentification)
			if (ControllerFacebook.Instance.IsConnected ()) 
			{
				OnAlbumsLoaded ();
			} 
			else
			{
				ControllerFacebook.Instance.Authentify ();
			}

		}

		protected override void OnDestroy ()
		{
			ControllerFacebook.Instance.OnWebBrowserNeeded -= OnWebBrowserNeeded;

			base.OnDestroy ();
		}

		// need to load webview for login of app
		// remark, we could also try to relog (authentify) user if app authorization is needed
		public void OnWebBrowserNeeded (string url)
		{
			// afficher le web browser sur la page demandée par le serveur
			CommonTools.ConditionEventArgs condition = new CommonTools.ConditionEventArgs ("NeedWebViewToLogin", "");
			condition.AddExtraData ("Url", url);

			// aller a la page webview
			OnNextButtonClick (this, condition);
		}

		// called when already connected: fills the list with the user albums
		void OnAlbumsLoaded ()
		{
			// The list and the popup must be updated on the UI thread.
			RunOnUiThread (() =>
			{
				if (ControllerFacebook.Instance.Albums == null)
				{
					CommonTools.DebugTrace.Instance.Write (GetType ().Name, 2, CommonTools.DebugTrace.DebugLevel.ERROR, "In OnAlbumsLoaded, ControllerFacebook.Instance.Albums == null\r\n");
					return;
				}
				System.Collections.Generic.List<string> nameList = new System.Collections.Generic.List<string> ();
				System.Collections.Generic.List<string> idList = new System.Collections.Generic.List<string> ();
				System.Collections.Generic.List<string> coverUrlList = new System.Collections.Generic.List<string> ();
				foreach (System.Collections.Generic.KeyValuePair<string, FacebookAlbum> album in ControllerFacebook.Instance.Albums)
				{
					nameList.Add (album.Value.Name);
					idList.Add (album.Value.Id);
					coverUrlList.Add (album.Value.CoverPhotoThumbnailUrl);
				}

				// The cached adapter is kept unless it belongs to another account. An adapter for
				// the same user keeps its contents even if Albums has changed since.
				if (m_albumAdapter == null || m_albumAdapter.CurrentSocialNetworkAccount != ControllerFacebook.Instance.UserName)
				{
					if (m_albumAdapter != null)
					{
						m_albumAdapter.Dispose ();
					}					
					m_albumAdapter = new AdapterAlbum (this, ControllerFacebook.Instance.UserName, nameList, coverUrlList, idList);
				}

				var grid = FindViewById<ListView> (Resource.Id.GridView);
				grid.Adapter = m_albumAdapter;

				HideWaitPopup ();
				((AdapterAlbum)grid.Adapter).NotifyDataSetChanged ();
			});
		}

		protected override void AdditionalExtraData (CommonTools.ConditionEventArgs condition, AdapterView.ItemClickEventArgs e)
		{
			// DisplayPhotosActivity reads this as its Facebook mode flag.
			condition.AddExtraData ("InFacebookMode", true);
			// Walks Albums to the clicked position, relying on the same order as the lists built
			// in OnAlbumsLoaded. For example, position 2 takes three MoveNext calls.
			var enumerator = ControllerFacebook.Instance.Albums.GetEnumerator ();

			// need to get the number of pictures by query for select images activity
			for (int i = 0; i <= e.Position; ++i)
			{
				enumerator.MoveNext ();
			}
			condition.AddExtraData ("FacebookAlbumNbPhotos", enumerator.Current.Value.NbPhotosInAlbum);

		}
		public override void OnBackButtonClick (object sender, EventArgs e)
		{
			base.OnBackButtonClick (sender, e);
		}
	}
}
