/*
 * Lets the user choose where the photos come from. Tapping the local albums block animates its
 * icon and navigates with the "DisplayLocalAlbum" condition through OnNextButtonClick. A row of
 * the social network list navigates by its position: Facebook, or Instagram with an extra telling
 * the selected album. OnDestroy undoes the list hookup and disposes the adapter.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views.Animations;

using CommonTools;

namespace PhotoTransfer
{
	/// <summary>
	/// Screen where the customer picks the source of the photos to transfer:
	/// the phone's albums, Facebook or Instagram.
	/// </summary>
	[Activity]
	public class SelectSourceActivity : TransferPhotoTemplateActivity
	{
		private const string c_moduleName = "SelectSourceActivity";
		private int m_dbgCount = 0;

		private ImageView m_localAlbumsImageview;
		private ListView m_socialNetworkListView;
		private AdapterSocialNetwork m_socialNetworkAdapter;

		protected override void OnCreate (Bundle bundle)
		{
			OnCreateWithConfiguration (bundle, TemplateActivity.NavigationToolbarConfiguration.BackNavigation);

			SetCustomContent (Resource.Layout.SelectSourceActivity);

			// the phone's albums
			LinearLayout localAlbumsLayout = (LinearLayout)FindViewById (Resource.Id.LocalAlbumsLayout);
			localAlbumsLayout.Click += LocalAlbumsClick;
			m_localAlbumsImageview = (ImageView)FindViewById (Resource.Id.LocalAlbumsImageview);
			m_localAlbumsImageview.SetImageResource (Resource.Drawable.AllPictures);
			TextView localAlbumsTextview = (TextView)FindViewById (Resource.Id.LocalAlbumsTextview);
			SetTextViewFont (localAlbumsTextview);

			// the social networks: Facebook (position 0), Instagram (position 1)
			m_socialNetworkListView = FindViewById<ListView> (Resource.Id.SocialNetworkListView);
			m_socialNetworkAdapter = new AdapterSocialNetwork (this);
			m_socialNetworkListView.Adapter = m_socialNetworkAdapter;
			m_socialNetworkListView.ItemClick += SocialNetworkItemClick;
		}

		protected override void OnDestroy ()
		{
			// The handler is unhooked and the adapter detached before the adapter is disposed, so
			// the list no longer calls into it.
			m_socialNetworkListView.ItemClick -= SocialNetworkItemClick;
			m_socialNetworkListView.Adapter = null;

			if (m_socialNetworkAdapter != null)
			{
				m_socialNetworkAdapter.Dispose ();
				m_socialNetworkAdapter = null;
			}

			base.OnDestroy ();
		}

		void LocalAlbumsClick (object sender, EventArgs e)
		{
			// The icon shrinks from full size to 0.8 around its centre over 300 ms; for a 200x100
			// view the pivot is (100, 50).
			ScaleAnimation animation = new ScaleAnimation (1.0f, 0.8f, 1.0f, 0.8f, (m_localAlbumsImageview.Width / 2), (m_localAlbumsImageview.Height / 2));
			animation.Duration = 300;
			m_localAlbumsImageview.StartAnimation (animation);

			DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Local albums selected\r\n");
			// The next screen is chosen by the condition name; no extra value is passed.
			OnNextButtonClick (this, new CommonTools.ConditionEventArgs ("DisplayLocalAlbum", ""));
		}

		void SocialNetworkItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			CommonTools.ConditionEventArgs condition;

			// Positions follow the adapter's row order; any other position is logged and leads to
			// no navigation.
			switch (e.Position)
			{
				case 0:
					DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Facebook selected\r\n");
					condition = new CommonTools.ConditionEventArgs ("DisplayFacebookAlbum", "");
					break;

				case 1:
					DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Instagram selected\r\n");
					condition = new CommonTools.ConditionEventArgs ("DisplayInstagram", "");
					// Only Instagram carries extra data: "SelectedAlbum" set to "Instagram".
					condition.AddExtraData ("SelectedAlbum", "Instagram");
					break;

				default:
					DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "Unknown social network at position " + e.Position + "\r\n");
					return;
			}

			OnNextButtonClick (this, condition);
		}
	}
}
