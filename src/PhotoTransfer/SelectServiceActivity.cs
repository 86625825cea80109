/*
 * Shows a menu screen with two tappable boxes, one to transfer photos and one to search for a
 * machine, plus an info button added in code to the toolbar. Each handler builds a
 * ConditionEventArgs with a condition name and passes it to the inherited OnNextButtonClick, which
 * leaves the choice of the next screen to the base class. The info handler also reads an HTML
 * asset and attaches its text to the event.
 */
using System;

using Android.App;
using Android.OS;
using Android.Widget;
using CommonTools;
using Android.Views;
using System.IO;
using Android.Content;
using Android.Net;
using Android.Webkit;
using Android.Views.Animations;
using System.Text;
using Android.Views.InputMethods;

namespace PhotoTransfer
{
	[Activity( Label = "@string/app_name", Icon = "@drawable/ic_launcher")]

	//*************************************************************
	/// <summary>
	/// A subclass of TransferPhotoTemplateActivity.
	/// </summary>
	//*************************************************************
	public class SelectServiceActivity : TransferPhotoTemplateActivity
	{
		/// <summary>
		/// Kept as fields so the click handlers can animate these icons, which are looked up once
		/// in OnCreate.
		/// </summary>
		private ImageView m_searchMachineButton;
		private ImageView m_transferPhotosButton;

		//*************************************************************
		/// <summary>
		/// Called at creation of Activity.
		/// </summary>
		/// <param name='bundle'>Bundle containing main data.</param>
		//*************************************************************
		protected override void OnCreate( Bundle bundle )
		{
			// Sets up the base screen with back navigation before this screen's own layout is
			// placed into it, after which the custom toolbar is looked up.
			OnCreateWithConfiguration( bundle, NavigationToolbarConfiguration.BackNavigation );
			SetCustomContent( Resource.Layout.select_service_screen_layout );

			RelativeLayout toolbar = FindViewById<RelativeLayout>( Resource.Id.custom_toolbar_layout_relative );

			// The info button is built in code rather than in the layout, then pinned to the right
			// edge of the toolbar and centred vertically.
			ImageButton infoButton = new ImageButton( this );
			infoButton.SetBackgroundResource( Resource.Drawable.info_button_bg );
			infoButton.Click += InfoButtonClick;

			var infoButtonParams = new RelativeLayout.LayoutParams( ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent );
			infoButtonParams.AddRule( LayoutRules.AlignParentRight );
			infoButtonParams.AddRule( LayoutRules.CenterVertical );
			infoButton.LayoutParameters = infoButtonParams;
			toolbar.AddView( infoButton, ViewGroup.LayoutParams.WrapContent );

			// The click is attached to the whole box layout so the entire box is tappable, while
			// the icon inside it is the view that gets animated.
			LinearLayout transferPhotosButtonLayout = FindViewById<LinearLayout>( Resource.Id.transfer_photos_button_relative );
			transferPhotosButtonLayout.Click += TransferPhotosButtonClick;

			m_transferPhotosButton = FindViewById<ImageView>( Resource.Id.transfer_button_icon );
			m_transferPhotosButton.SetImageResource( Resource.Drawable.icon_transfer_photos );
		
			TextView transferPhotosText = FindViewById<TextView>( Resource.Id.transfer_photos_box_text );
			transferPhotosText.Text = Resources.GetText( Resource.String.select_service_screen_transfer_photos_text );
			SetTextViewFont( transferPhotosText );

			LinearLayout searchMachineButtonLayout = FindViewById<LinearLayout>( Resource.Id.search_machine_button_relative );
			searchMachineButtonLayout.Click += SearchMachineButtonClick;

			m_searchMachineButton = FindViewById<ImageView>( Resource.Id.search_machine_button_icon );
			m_searchMachineButton.SetImageResource( Resource.Drawable.icon_search_machine );

			TextView searchMachineText = FindViewById<TextView>( Resource.Id.search_machine_text );
			searchMachineText.Text = Resources.GetText( Resource.String.select_service_screen_search_machine_text );
			SetTextViewFont( searchMachineText );

			// This layout is hidden only if the current layout contains it, so the null check
			// avoids a crash when the id is absent.
			LinearLayout layout = FindViewById<LinearLayout>( Resource.Id.HSV_FOR_IMPLEMENTATION_test_layout_sv );
			if (layout != null)
				layout.Visibility = ViewStates.Gone;
		}

		//*************************************************************
		/// <summary>
		/// Called at click on info button.
		/// </summary>
		/// <param name='sender'>Button.</param>
		/// <param name='e'>EventArgs</param>
		//*************************************************************
		private void InfoButtonClick( object sender, EventArgs e )
		{
			// The condition name selects the legal-info screen, and the page text travels in the
			// extra data under the key "content".
			ConditionEventArgs eventArgs = new ConditionEventArgs( "DisplayLegalInfos", "" );

			Stream stream = Application.Context.Assets.Open( this.Resources.GetString( Resource.String.legal_infos_html_file ) );
			// ISO-8859-1 maps every byte to exactly one character, so the asset is read as Latin-1
			// text whatever it contains.
			StreamReader reader = new StreamReader( stream, System.Text.Encoding.GetEncoding( "iso-8859-1" ) );
			String text = reader.ReadToEnd();
			stream.Close();
			reader.Close();

			eventArgs.AddExtraData( "content", text );

			this.OnNextButtonClick( this, eventArgs );
		}

		//*************************************************************
		/// <summary>
		/// Called at click on SearchMachine button.
		/// </summary>
		/// <param name='sender'>Button.</param>
		/// <param name='e'>EventArgs</param>
		//*************************************************************
		private void SearchMachineButtonClick( object sender, EventArgs e )
		{
			// Shrinks the icon to 80% in both axes around its centre, so a 200-pixel-wide icon
			// pivots at x = 100, over 300 ms. Without a fill-after setting it snaps back to full
			// size, and the navigation event below is sent at once without waiting for the
			// animation.
			ScaleAnimation anim = new ScaleAnimation( 1.0f, 0.8f, 1.0f, 0.8f, m_searchMachineButton.Width / 2, m_searchMachineButton.Height / 2 );
			anim.Duration = 300;
			m_searchMachineButton.StartAnimation( anim );


			// The "FindMachine" condition is what tells the base class to move on to the machine
			// search.
			ConditionEventArgs eventArgs = new ConditionEventArgs( "FindMachine", "" );
			this.OnNextButtonClick( this, eventArgs );
		}

		//*************************************************************
		/// <summary>
		/// Called at click on TransferPhotos button.
		/// </summary>
		/// <param name='sender'>Button.</param>
		/// <param name='e'>EventArgs</param>
		//*************************************************************
		private void TransferPhotosButtonClick( object sender, EventArgs e )
		{
			ScaleAnimation anim = new ScaleAnimation( 1.0f, 0.8f, 1.0f, 0.8f, m_transferPhotosButton.Width / 2, m_transferPhotosButton.Height / 2 );
			anim.Duration = 300;
			m_transferPhotosButton.StartAnimation( anim );

			// Uses the same press animation as the search box, then raises "SelectSource" so the
			// user picks where the photos come from.
			ConditionEventArgs eventArgs = new ConditionEventArgs( "SelectSource", "" );
			this.OnNextButtonClick( this, eventArgs );
		}
	}
}
