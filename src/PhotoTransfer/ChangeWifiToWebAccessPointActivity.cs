/*
 * Lets the user pick a Wi-Fi access point from a scanned list, connect to it, and then return to
 * the previous screen with the result. OnCreate builds the adapter, tries to switch Wi-Fi on, and
 * starts a scan behind a wait popup. OnResume and OnPause attach and detach the scan, connection,
 * item-click and refresh handlers. A connection result closes the screen through
 * OnBackButtonClick, which adds a success or failure flag to the returned args.
 */
namespace PhotoTransfer
{
	using Android.Content;
	using Android.OS;
	using Android.App;
	using Android.Net.Wifi;
	using Android.Widget;
	using CommonTools;
	 
	[Activity]			
	public class ChangeWifiToWebAccessPointActivity : TransferPhotoTemplateActivity
	{
		private ListView m_listview = null;
		private Button m_refreshButton = null;
		protected AdapterWifiAccessPoint m_Adapter = null;
		/// <summary>
		/// Set only when a connection reports a non-null access point; OnBackButtonClick reads it
		/// to choose which flag to add.
		/// </summary>
		private bool m_connectionDone = false;

		protected override void OnCreate(Bundle bundle)
		{
			this.OnCreateWithConfiguration(bundle, NavigationToolbarConfiguration.BackNavigation);
			this.SetCustomContent(Resource.Layout.layout_connect_wps);
			this.DisplayWaitPopup("", Resources.GetString(Resource.String.Search_Web_Access_Point));
			this.m_connectionDone = false;
			TextView title = this.FindViewById<TextView>(Resource.Id.WebConnectTitle);
			title.Text = Resources.GetString(Resource.String.Web_Connection);
			this.m_listview = this.FindViewById<ListView>(Resource.Id.ListWebAccessPoint);
			this.m_Adapter = new AdapterWifiAccessPoint(this);
			// If Wi-Fi cannot be enabled, pressing Ok on the popup leaves the screen as a failed
			// connection, but the scan below still runs.
			if (!this.m_Adapter.IsWifiAvailable())
			{
				if (!this.m_Adapter.EnableWifi(true))
				{
					PopupMessageBox.Show(this, this.Resources.GetString(Resource.String.Connection), this.Resources.GetString(Resource.String.Wifi_Disable), PopupMessageBox.EType.Ok, delegate { ConditionEventArgs cea = new ConditionEventArgs("default", ""); this.OnBackButtonClick(this, cea); }, null, null, null);
				}
			}
			// The wait popup shown above is hidden by OnAdapterAccessPointListAvailable, which is
			// attached only in OnResume, after this call.
			this.m_Adapter.ScanAvailableAccessPoints(false);
			this.m_listview.Adapter = this.m_Adapter;
			this.m_refreshButton = (Button)FindViewById(Resource.Id.RefreshButton);
		}

		protected override void OnPause()
		{
			this.m_Adapter.OnAdapterAccessPointListAvailable -= this.OnAdapterAccessPointListAvailable;
			this.m_Adapter.WifiCtrl.OnConnectedToAccessPoint -= this.OnConnectedToAccessPoint;
			this.m_listview.ItemClick -= this.OnAccessPointSelected;
			this.m_refreshButton.Click -= this.RefreshButtonClick;

			base.OnPause();
		}

		protected override void OnResume()
		{
			this.m_Adapter.WifiCtrl.OnConnectedToAccessPoint += this.OnConnectedToAccessPoint;
			this.m_Adapter.OnAdapterAccessPointListAvailable += this.OnAdapterAccessPointListAvailable;
			this.m_listview.ItemClick += this.OnAccessPointSelected;
			this.m_refreshButton.Click += this.RefreshButtonClick;
			base.OnResume();
		}

		private void OnAdapterAccessPointListAvailable()
		{
			this.HideWaitPopup();
		}

		protected override void OnDestroy()
		{
			this.m_listview.Adapter = null;
			this.m_Adapter.WifiCtrl.OnConnectedToAccessPoint -= this.OnConnectedToAccessPoint;
			this.m_Adapter.Dispose();
			base.OnDestroy();
		}

		protected virtual void OnAccessPointSelected(object sender, AdapterView.ItemClickEventArgs e)
		{
			// The clicked row's position indexes WifiAccessPoints directly, so that list must keep
			// the same order as the adapter's rows.
			this.m_Adapter.WifiCtrl.ConnectTo(this.m_Adapter.WifiAccessPoints[e.Position].Name, this.m_Adapter.WifiAccessPoints[e.Position].NetworkId, false);
		}

		private void RefreshButtonClick(object sender, System.EventArgs e)
		{
			this.m_Adapter.ScanAvailableAccessPoints(false);
			// Brings the wait popup back to the front; the list-available handler hides it again.
			this.SetWaitPopupTopMost();
		}

		private void OnConnectedToAccessPoint(WifiAccessPoint previousAccessPoint, WifiAccessPoint newAccessPoint)
		{
			// A null new access point counts as a failed attempt, and the user stays here to pick
			// another entry.
			if (newAccessPoint != null)	
			{
				this.m_connectionDone = true;
				ConditionEventArgs cea = new ConditionEventArgs("default", "");
				// Album extras given to this screen are copied into the result args only when they
				// are present.
				string selectedAlbumName = this.Intent.GetStringExtra("SelectedAlbum");
				if (selectedAlbumName != null)
				{
					cea.AddExtraData("SelectedAlbum", selectedAlbumName);
				}
				
				string selectedAlbumId = this.Intent.GetStringExtra("SelectedAlbumId");
				if (selectedAlbumId != null)
				{
					cea.AddExtraData("SelectedAlbumId", selectedAlbumId);
				}

				this.OnBackButtonClick(this, cea);
			}
			else
			{
				PopupMessageBox.Show(this, this.Resources.GetString(Resource.String.Connection), this.Resources.GetString(Resource.String.Web_Access_Point_Connection_Failed), PopupMessageBox.EType.Ok, null, null, null, null);
			}
		}

		public override void OnBackButtonClick(object sender, System.EventArgs e)
		{
			// keep the args given (the selected album of OnConnectedToAccessPoint)
			ConditionEventArgs cea = e as ConditionEventArgs ?? new ConditionEventArgs("default", "");

			// Both branches call the base handler and differ only in the flag they add. A plain
			// back press before any connection therefore reports ConnectionFailed.
			if (this.m_connectionDone)
			{
				cea.AddExtraData("ConnectionSucceed", true);
				base.OnBackButtonClick(sender, cea);	
			}
			else
			{ 
				cea.AddExtraData("ConnectionFailed", true);
				base.OnBackButtonClick(sender, cea);	
			}

		}

	}
}
