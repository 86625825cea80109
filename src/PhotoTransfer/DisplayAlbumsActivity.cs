/*
 * Shows the device's photo albums in a list, keeps one shared album adapter across activity
 * instances, and moves the user on either to an opened album or to sending the current selection.
 * A tap on a row builds a condition with the album name and id and hands it to OnNextButtonClick.
 * The send bar is shown only when the shared selection controller holds at least one image. Going
 * back with a non-empty selection asks for confirmation, and a yes clears that selection before
 * the back navigation goes ahead. Subclasses set their own adapter and add extra data through
 * AdditionalExtraData.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;


using CommonTools;

namespace PhotoTransfer
{
	[Activity]
	public class DisplayAlbumsActivity : TransferPhotoTemplateActivity
	{
		/// <summary>
		/// Static, so the adapter outlives a recreated activity and is reused; FlushCacheAlbum is
		/// what releases it.
		/// </summary>
		protected static AdapterAlbum m_albumAdapter = null;
		private LinearLayout m_sendLayout;
		private TextView m_sendButton;

		/// <summary>
		/// Stored by OnBackButtonClick so OnYesPressed can replay the back navigation with the
		/// original arguments once the popup is answered.
		/// </summary>
		protected object m_sender;
		protected EventArgs m_eventArgs;

		protected override void OnCreate (Bundle bundle)
		{
			OnCreateWithConfiguration (bundle, TemplateActivity.NavigationToolbarConfiguration.BackNavigation);
			
			SetCustomContent (Resource.Layout.DisplayAlbumsActivity);

			// album title font
			TextView albumTextview = (TextView)FindViewById (Resource.Id.AlbumTexview);
			albumTextview.Typeface = Typeface.CreateFromAsset (Assets, c_fontName);

			// machine name font
			TextView machineNameTextview = (TextView)FindViewById (Resource.Id.MachineNameTexview);
			machineNameTextview.Typeface = Typeface.CreateFromAsset (Assets, c_fontName);

			var albumsListView = FindViewById<ListView> (Resource.Id.GridView);			
			// Only the exact base type builds the local-album adapter here; subclasses set their
			// own adapter and skip this block.
			if (GetType () == typeof(DisplayAlbumsActivity))
			{
				// An adapter left in social network mode by a subclass is disposed, so local
				// albums are never shown through it.
				if (m_albumAdapter != null && m_albumAdapter.InSocialNetworkMode)
				{
					m_albumAdapter.Dispose ();
					m_albumAdapter = null;
				}
				if (m_albumAdapter == null)
				{
					m_albumAdapter = new AdapterAlbum (this);
				}
				albumsListView.Adapter = m_albumAdapter;
				albumsListView.SetRecyclerListener (m_albumAdapter); 
			}

			albumsListView.ItemClick += OnAlbumSelected;

			m_sendLayout = (LinearLayout)FindViewById (Resource.Id.LinearLayoutSend);
			m_sendButton = (TextView)FindViewById (Resource.Id.TextSend);
			SetTextViewFont (m_sendButton);
			UpdateSendButton ();

			// The send action first releases the cached adapter, then picks the next step from the
			// controller's mode: "RetrieveFacebookPhoto" in social network mode, otherwise
			// "SendPhotos".
			m_sendLayout.Click += (object sender, EventArgs e) => 
			{
				FlushCacheAlbum ();
				CommonTools.ConditionEventArgs args = null;
				if (ControllerSelectedImages.Instance.InSocialNetworkMode)
				{
					args = new CommonTools.ConditionEventArgs ("RetrieveFacebookPhoto", "");
				}
				else
				{
					args = new CommonTools.ConditionEventArgs ("SendPhotos", "");
				}
				OnNextButtonClick (this, args);
			};

			HideWaitPopup ();
		}

		public static void FlushCacheAlbum ()
		{
			if (m_albumAdapter != null)
			{
				m_albumAdapter.Dispose ();
				m_albumAdapter = null;
			}
		}

		/// <summary>
		/// Picks the bar state from the count: 0 hides it, 1 uses the single-picture text, and 5
		/// formats the plural text with 5.
		/// </summary>
		public void UpdateSendButton ()
		{
			var count = ControllerSelectedImages.Instance.GetSelectedImagesCount ("");
			if (count == 0)
			{
				m_sendLayout.Visibility = ViewStates.Gone;
			}
			else if (count == 1)
			{
				m_sendButton.Text = Resources.GetText (Resource.String.SendOnePicture);
				m_sendLayout.Visibility = ViewStates.Visible;
			}
			else
			{
				m_sendButton.Text = string.Format (Resources.GetText (Resource.String.SendManyPictures), count);
				m_sendLayout.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// Hook run before the album keys are added; empty in this class.
		/// </summary>
		protected virtual void AdditionalExtraData (ConditionEventArgs condition, AdapterView.ItemClickEventArgs e)
		{
		}

		protected virtual void OnAlbumSelected (object sender, AdapterView.ItemClickEventArgs e)
		{
			var args = new CommonTools.ConditionEventArgs ("default", "");
			AdditionalExtraData (args, e);
			// For the base type, position 0 gets no "SelectedAlbum" key but still gets its id;
			// subclasses always pass both keys.
			if (GetType () == typeof(DisplayAlbumsActivity))
			{
				if (e.Position > 0)
				{
					// album other than "camera roll"
					args.AddExtraData ("SelectedAlbum", m_albumAdapter.GetAlbumName (e.Position));
				}
				args.AddExtraData ("SelectedAlbumId", m_albumAdapter.GetAlbumId (e.Position));
			}
			else
			{
				// no camera roll album for social network (camera roll name)
				args.AddExtraData ("SelectedAlbum", m_albumAdapter.GetAlbumName (e.Position));
				args.AddExtraData ("SelectedAlbumId", m_albumAdapter.GetAlbumId (e.Position));
			}

			DisplayWaitPopup ("", Resources.GetString (Resource.String.OpeningAlbum));
			OnNextButtonClick (this, args);
		}

		/// <summary>
		/// With images selected, the back step waits on the yes/no popup; with none, it goes back
		/// at once after a garbage collection.
		/// </summary>
		public override void OnBackButtonClick (object sender, EventArgs e)
		{
			if (ControllerSelectedImages.Instance.GetSelectedImagesCount ("") > 0)
			{
				m_sender = sender;
				m_eventArgs = e;
				PopupMessageBox.Show (this, "", Resources.GetText (Resource.String.WarningCancelChangeAlbum), PopupMessageBox.EType.YesNo, null, OnYesPressed, OnNoPressed, null);
			}
			else
			{
				// clean memory
				System.GC.Collect ();
				base.OnBackButtonClick (sender, e);
			}
		}

		/// <summary>
		/// Clearing the selection before going back means the album chosen next starts with nothing
		/// selected.
		/// </summary>
		public void OnYesPressed ()
		{
			// clear selected images list as now selecting another user album
			ControllerSelectedImages.Instance.Clean ("");
			// clean memory
			System.GC.Collect ();
			base.OnBackButtonClick (m_sender, m_eventArgs);
		}

		/// <summary>
		/// A no answer leaves both the screen and the selection as they are.
		/// </summary>
		public void OnNoPressed ()
		{
		}
	}
}
