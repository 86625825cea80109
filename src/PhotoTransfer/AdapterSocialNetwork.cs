/*
 * Lists two fixed social networks, Facebook and Instagram, each with a bundled default cover. When
 * a network's controller reports a connection, its row shows the user's name and a logout icon.
 * SocialNetwork is the row model, and AdapterSocialNetwork builds both entries in its constructor.
 * GetView binds each row and tags its logout icon with the network's name, and OnLogoutClick reads
 * that tag to revoke the matching account.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Provider;

namespace PhotoTransfer
{
	/// <summary>
	/// Row model holding a network's display name and cover drawable; Dispose only drops the
	/// drawable reference.
	/// </summary>
	public class SocialNetwork
	{
		public string Name {get; set;}
		public Drawable CoverPhoto {get; set;}
		
		public SocialNetwork (string name, Drawable coverPhoto)
		{
			Name = name;
			CoverPhoto = coverPhoto;
		}
		
		public void Dispose ()
		{
			CoverPhoto = null;
		}
	}
	
	public class AdapterSocialNetwork : BaseAdapter<SocialNetwork>
	{
		const string c_moduleName = "AdapterSocialNetwork";
		private int m_dbgCount;
		
		private Activity OwnerActivity {get; set;}
		private Dictionary<string, SocialNetwork> m_networkList;
		private Typeface m_networkNameFont;
		
		/// <summary>
		/// Adds Facebook then Instagram; GetView tags logout icons by position 0 and 1 in this same
		/// order.
		/// </summary>
		public AdapterSocialNetwork (Activity ownerActivity)
		{
			OwnerActivity = ownerActivity;
			
			m_networkNameFont = Typeface.CreateFromAsset (OwnerActivity.Assets, "MyriadPro-Bold.otf");
			
			m_networkList = new Dictionary<string, SocialNetwork> ();
			m_networkList.Add ("Facebook", new SocialNetwork ("Facebook", OwnerActivity.Resources.GetDrawable(Resource.Drawable.FBDefaultCover)));
			m_networkList.Add ("Instagram", new SocialNetwork ("Instagram", OwnerActivity.Resources.GetDrawable(Resource.Drawable.InstagramDefaultCover)));
		}
		
		/// <summary>
		/// Drops each network's cover, then empties and releases the map before the base adapter
		/// disposes.
		/// </summary>
		public void Dispose ()
		{
			foreach (KeyValuePair<string, SocialNetwork> network in m_networkList) {
				network.Value.Dispose ();
			}
			m_networkList.Clear ();
			m_networkList = null;
			
			base.Dispose ();
		}
		
		public override int Count 
		{
	        get
			{
				return m_networkList.Count;
			}
	    }
		
		public override SocialNetwork this[int position]
		{
			get
			{
				return m_networkList.ElementAt (position).Value;
			}
		}
		
		public override long GetItemId (int position)
		{
			return position;
		}
		
		public override View GetView (int position, View convertView, ViewGroup parent)
		{	
			if (convertView == null) {
				var inflater = LayoutInflater.From (parent.Context);
				convertView = inflater.Inflate (Resource.Layout.SocialNetworkItemLayout, parent, false);			
			}
			
			var coverView = convertView.FindViewById<ImageView> (Resource.Id.image);
						
			var nameView = convertView.FindViewById<TextView> (Resource.Id.name);
			var logoutLayout = convertView.FindViewById<LinearLayout>(Resource.Id.logoutLayout);
			var accountView = convertView.FindViewById<TextView>(Resource.Id.user);
			var logoutImage = convertView.FindViewById<ImageView>(Resource.Id.logoutIcon);
			
			// Tag the logout image with social network name
			if(position == 0)
				logoutImage.SetTag(Resource.String.socialNetworkName, "Facebook");
			else if(position == 1)
				logoutImage.SetTag(Resource.String.socialNetworkName, "Instagram");
			
			// Handle logout click
			logoutImage.Clickable=true;
		    // Removing before adding keeps a reused row from holding the handler twice, which
		    // would revoke twice per click.
		    logoutImage.Click-= OnLogoutClick;
		    logoutImage.Click+= OnLogoutClick;
		    
			nameView.Typeface = m_networkNameFont;
			accountView.Typeface = m_networkNameFont;

			SocialNetwork socialNetwork = m_networkList.ElementAt (position).Value;

			// social network cover
			if (socialNetwork != null) {
				if (socialNetwork.CoverPhoto != null)
					coverView.SetImageDrawable (socialNetwork.CoverPhoto);
				else {
					coverView.SetImageResource (Resource.Drawable.SocialNetwDefaultCover);
				}

				nameView.Text = socialNetwork.Name;
				
				// Account text comes from the network's controller only while it is connected,
				// otherwise it is empty; empty text then hides the account name, the logout icon
				// and, if present, its layout.
				if(socialNetwork.Name == "Facebook")
				{
					if(ControllerFacebook.Instance.IsConnected()) {
						accountView.Text = ControllerFacebook.Instance.UserName;
					}
					else {
						accountView.Text = "";
					}					
				}
				else if(socialNetwork.Name == "Instagram")
				{
					if(ControllerInstagram.Instance.IsConnected()) {
						accountView.Text = ControllerInstagram.Instance.UserName;
					}
					else {
						accountView.Text = "";
					}
				}
				
				// If no account name, hide the account and logout nodes
				if(accountView.Text != "")
				{
					if(logoutLayout != null)
						logoutLayout.Visibility = ViewStates.Visible;
					
					accountView.Visibility = ViewStates.Visible;
					logoutImage.Visibility = ViewStates.Visible;
				}
				else
				{
					if(logoutLayout != null)
						logoutLayout.Visibility = ViewStates.Gone;
					
					accountView.Visibility = ViewStates.Gone;
					logoutImage.Visibility = ViewStates.Gone;
				}
			} else {
				CommonTools.DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "socialNetwork is NULL in GetView\r\n");
				coverView.SetImageResource (Resource.Drawable.SocialNetwDefaultCover);
			}
			
			
			return convertView;
		}
		
		/// <summary>
		/// Serves the logout icon on every row, choosing the network from the tag GetView set. An
		/// Instagram logout also calls DisplayPhotosActivity.CleanUp. Any exception, such as a
		/// sender that is not an ImageView, is logged and swallowed.
		/// </summary>
		void OnLogoutClick (object sender, EventArgs e)
		{
			try {
				String socialNetworkName = (string)((ImageView)sender).GetTag(Resource.String.socialNetworkName);
			
				if(socialNetworkName == "Facebook") {
					ControllerFacebook.Instance.Revoke();
				}
				else if(socialNetworkName == "Instagram") {
					ControllerInstagram.Instance.Revoke();
					DisplayPhotosActivity.CleanUp();
				}
			}
			catch(Exception ex) {
				CommonTools.DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "In OnLogoutImageClick, Exception:" + ex.Message + "\r\n");
			}
		}
	}
}
