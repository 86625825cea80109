/*
 * Offers three kinds of machine to search for: booths, kiosks and copiers, and album makers. Each
 * one is a tappable layout with an icon and a label. A tap plays a short shrink animation on the
 * icon and moves on with a "default" condition whose "MachineTypeToFind" extra is "Booth",
 * "KioskAndCopier" or "AlbumMaker". Each time the activity resumes it checks Google Play services,
 * and if they are not available it shows a popup that can either open the store entry for them or
 * leave the screen.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Views.Animations;
using Android.Gms.Common;

using CommonTools;

namespace PhotoTransfer
{
	[Activity]
	public class SelectMachineToFindActivity : TransferPhotoTemplateActivity
	{
		/// <summary>
		/// Kept as fields because the click handlers use each icon's size to place the animation
		/// pivot.
		/// </summary>
		ImageView m_searchCabineImageview;
		ImageView m_searchKioskCopierImageview;
		ImageView m_searchAlbumMakerImageview;

		protected override void OnCreate (Bundle bundle)
		{
			OnCreateWithConfiguration (bundle, TemplateActivity.NavigationToolbarConfiguration.BackNavigation);


			SetCustomContent (Resource.Layout.SelectMachineToFindActivity);

			// search Cabine
			LinearLayout searchCabineLayout = (LinearLayout)FindViewById (Resource.Id.SearchCabineLayout);
			// The click is attached to the whole layout, so tapping the label works as well as
			// tapping the icon.
			searchCabineLayout.Click += searchCabineImageviewClick;
			m_searchCabineImageview = (ImageView)FindViewById (Resource.Id.SearchCabineImageview);
			m_searchCabineImageview.SetImageResource (Resource.Drawable.EasyFind_TwoButtons_SearchForCabines_BLACK);
			TextView searchCabineTextview = (TextView)FindViewById (Resource.Id.SearchCabineTextview);
			searchCabineTextview.Text = Resources.GetText (Resource.String.SearchCabine);
			SetTextViewFont (searchCabineTextview);

			// search Kiosk & Copier
			LinearLayout searchKioskCopierLayout = (LinearLayout)FindViewById (Resource.Id.SearchKioskCopierLayout);
			searchKioskCopierLayout.Click += searchKioskCopierImageviewClick;
			m_searchKioskCopierImageview = (ImageView)FindViewById (Resource.Id.SearchKioskCopierImageview);
			m_searchKioskCopierImageview.SetImageResource (Resource.Drawable.EasyFind_TwoButtons_SearchForKiosksAndCopiers_BLACK);
			TextView searchKioskCopierTextview = (TextView)FindViewById (Resource.Id.SearchKioskCopierTextview);
			searchKioskCopierTextview.Text = Resources.GetText (Resource.String.KioskAndCopier);
			SetTextViewFont (searchKioskCopierTextview);

			// search album maker
			LinearLayout searchAlbumMakerLayout = (LinearLayout)FindViewById (Resource.Id.SearchAlbumMakerLayout);
			searchAlbumMakerLayout.Click += searchAlbumMakerImageviewClick;
			m_searchAlbumMakerImageview = (ImageView)FindViewById (Resource.Id.SearchAlbumMakerImageview);
			m_searchAlbumMakerImageview.SetImageResource (Resource.Drawable.EasyFind_TwoButtons_SearchForAlbumMakers_BLACK);
			TextView searchAlbumMakerTextview = (TextView)FindViewById (Resource.Id.SearchAlbumMakerTextview);
			searchAlbumMakerTextview.Text = Resources.GetText (Resource.String.AlbumMaker);
			SetTextViewFont (searchAlbumMakerTextview);
		}

		protected override void OnResume ()
		{
			// Running the check in OnResume repeats it whenever the user comes back, for instance
			// from the store after an update.
			base.OnResume ();

			// vérifie google services important!!
			int resultCode = GooglePlayServicesUtil.IsGooglePlayServicesAvailable (Application.Context);
			// Any result other than Success triggers the popup, including an outdated version.
			if (resultCode != ConnectionResult.Success)
			{
				// Of the two callbacks, the first opens the store entry for Google Play services
				// and the second goes back.
				PopupMessageBox.Show (this, "", GetText (Resource.String.GoogleServicesVersion), PopupMessageBox.EType.Ok,
					null, () => {
						// go to play store to update google play services
						string uri = "https://play.google.com/store/apps/details?id=com.google.android.gms&hl=en";
						// ActionView with this URI lets the system choose which app handles the
						// store link.
						var intent = new Android.Content.Intent (Intent.ActionView, Android.Net.Uri.Parse (uri));
						StartActivity (intent);
					},
					() => 
					{
						// Null sender and arguments are passed because no view started this back
						// step.
						OnBackButtonClick (null, null);
					},
					null);
			}
		}

		void searchCabineImageviewClick (object sender, EventArgs e)
		{
			// Scales the icon from 100% down to 80% around its centre over 300 ms; for a 200×100
			// icon the pivot is (100, 50). Navigation starts straight away without waiting for the
			// animation to end.
			ScaleAnimation animation = new ScaleAnimation (1.0f, 0.8f, 1.0f, 0.8f, (m_searchCabineImageview.Width / 2), (m_searchCabineImageview.Height / 2));
			animation.Duration = 300;
			m_searchCabineImageview.StartAnimation (animation);
			var condition = new CommonTools.ConditionEventArgs ("default", "");
			condition.AddExtraData ("MachineTypeToFind", "Booth");
			OnNextButtonClick (this, condition);
		}

		void searchKioskCopierImageviewClick (object sender, EventArgs e)
		{
			// Same animation and navigation, applied to the kiosk and copier icon.
			ScaleAnimation animation = new ScaleAnimation (1.0f, 0.8f, 1.0f, 0.8f, (m_searchKioskCopierImageview.Width / 2), (m_searchKioskCopierImageview.Height / 2));
			animation.Duration = 300;
			m_searchKioskCopierImageview.StartAnimation (animation);
			var condition = new CommonTools.ConditionEventArgs ("default", "");
			condition.AddExtraData ("MachineTypeToFind", "KioskAndCopier");
			OnNextButtonClick (this, condition);
		}

		void searchAlbumMakerImageviewClick (object sender, EventArgs e)
		{
			// Same animation and navigation, applied to the album maker icon.
			ScaleAnimation animation = new ScaleAnimation (1.0f, 0.8f, 1.0f, 0.8f, (m_searchAlbumMakerImageview.Width / 2), (m_searchAlbumMakerImageview.Height / 2));
			animation.Duration = 300;
			m_searchAlbumMakerImageview.StartAnimation (animation);
			var condition = new CommonTools.ConditionEventArgs ("default", "");
			condition.AddExtraData ("MachineTypeToFind", "AlbumMaker");
			OnNextButtonClick (this, condition);
		}
	}
}
