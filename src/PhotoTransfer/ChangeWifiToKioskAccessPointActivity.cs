/*
 * Lets the user pick a Wi-Fi access point from a scanned list, connects to it, and then navigates
 * back with a result that marks either success or cancellation. OnCreate builds the screen, shows
 * a wait popup, checks the poor-network watchdog setting, turns Wi-Fi on if needed and starts a
 * scan. Event handlers are attached in OnResume and detached in OnPause. Selecting a row calls
 * ConnectTo, which on Ok starts a one-shot 30 s timer that reports failure unless
 * OnConnectedToAccessPoint stops it first. OnBackButtonClick reads m_connectionDone to pick the
 * condition and extras it passes to the base class.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using CommonTools;
using Android.Provider;
using System.Timers;

namespace PhotoTransfer
{
    [Activity]
    public class ChangeWifiToKioskAccessPointActivity : TransferPhotoTemplateActivity
    {
        /// <summary>
        /// Tag passed to every DebugTrace write from this activity.
        /// </summary>
        private string c_moduleName = "ChangeWifiToKioskAccessPointActivity";

        /// <summary>
        /// Timer interval in milliseconds: 30000 ms is 30 s.
        /// </summary>
        private const int c_connectionTimeout = 30000; //30s

        /// <summary>
        /// Sequence number for trace lines, incremented on each write.
        /// </summary>
        int m_dbgCount = 0;

        private ListView m_listview = null;
        private Button m_refreshButton = null;
        /// <summary>
        /// Stays null until a selection where ConnectTo returns Ok, so each Stop on it is
        /// null-checked.
        /// </summary>
        private Timer m_connectionTimeout = null;
        protected AdapterWifiAccessPoint mAdapter;
        /// <summary>
        /// Set only when a non-null access point is reported connected, and it decides which result
        /// OnBackButtonClick sends.
        /// </summary>
        bool m_connectionDone = false;
        /// <summary>
        /// Set when the user agrees to open Wi-Fi settings, so the next OnResume relaunches this
        /// activity instead of wiring handlers.
        /// </summary>
        bool m_comingBackFromDisablePoorNetworkWatchdog = false;

        protected override void OnCreate(Bundle bundle)
        {
            OnCreateWithConfiguration(bundle, TransferPhotoTemplateActivity.NavigationToolbarConfiguration.BackNavigation);

            SetCustomContent(Resource.Layout.ChangeWifiNetwork);

            // Reset on every creation, including the relaunch done in OnResume.
            m_connectionDone = false;

            DisplayWaitPopup("", this.Resources.GetString(Resource.String.WaitChooseWifiAccessPoint));

            // May show a popup whose OK opens Wi-Fi settings, and errors while reading the setting
            // are only logged.
            ManagePoorNetworkWatchdog();

            TextView titleView = FindViewById<TextView>(Resource.Id.TitleView);
            titleView.Text = this.Resources.GetString(Resource.String.ChooseNetwork);

            m_listview = FindViewById<ListView>(Resource.Id.AccessPointListView);
            mAdapter = new AdapterWifiAccessPoint(this);

            // Verify wifi is enabled
            if (!mAdapter.IsWifiAvailable())
            {
                // Wifi not available, try to turn on the wifi
                if (!mAdapter.EnableWifi(true))
                {
                    // If Wi-Fi cannot be enabled, OK stops any timer and goes back, and since
                    // m_connectionDone is false the result is ConnectionCancelled. The return
                    // below leaves only the lambda.
                    PopupMessageBox.Show(this, this.Resources.GetString(Resource.String.TITLE_WifiConnectionFailed), this.Resources.GetString(Resource.String.CheckWifiProblem), CommonTools.PopupMessageBox.EType.Ok,
                            new PopupMessageBox.OkPressed(() => {
                                if(m_connectionTimeout != null)
                                {
                                    m_connectionTimeout.Stop();
                                }
                                
                                // The override of OnBackButtonClick builds its own arguments, so
                                // these are not forwarded.
                                ConditionEventArgs backNavigationEventArgs = new ConditionEventArgs("default", "");
                                OnBackButtonClick(this, backNavigationEventArgs);
               					return;                                   
                            }	), null, null, null);
                }
            }

            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Request ScanAvailableAccessPoints\r\n");
            // When the list arrives, OnAdapterAccessPointListAvailable hides the wait popup,
            // provided OnResume has attached that handler.
            mAdapter.ScanAvailableAccessPoints(true);

            m_listview.Adapter = mAdapter;

            m_refreshButton = (Button)FindViewById(Resource.Id.refreshButton);
        }

        /// <summary>
        /// Wifi on some Ui may be not usable or quite slow because of the poor network wifi watchdog.
        /// You need to ask the customer to disable it if he wants to use the wifi
        /// </summary>
        protected void ManagePoorNetworkWatchdog()
        {
            try
            {
                // GetInt without a default throws when the setting does not exist, and that
                // exception is caught below.
                int isActivatedPoorNetworkWatchdog = Android.Provider.Settings.Secure.GetInt(this.ContentResolver, "wifi_watchdog_poor_network_test_enabled");
                // A value of 1 means the watchdog is enabled.
                if (isActivatedPoorNetworkWatchdog == 1)
                {
                    PopupMessageBox.Show(this, "", this.Resources.GetText(Resource.String.TITLE_AccessPointPoorNetworkNotif), CommonTools.PopupMessageBox.EType.Ok,
                        new CommonTools.PopupMessageBox.OkPressed(OnOkToSwitchOffPoorNetworkWatchdogPressed), null, null, null);
                }
            }
            catch (System.Exception e)
            {
                DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In ManagePoorNetworkWatchdog, Exception: " + e.Message + "\r\n");
            }
        }

        protected override void OnPause()
        {
            // Mirrors the attachments in OnResume, so each resume adds exactly one subscription
            // per event.
            mAdapter.OnAdapterAccessPointListAvailable -= OnAdapterAccessPointListAvailable;
            mAdapter.WifiCtrl.OnConnectedToAccessPoint -= OnConnectedToAccessPoint;

            m_listview.ItemClick -= OnAccessPointSelected;
            m_refreshButton.Click -= RefreshButtonClick;
            base.OnPause();
        }

        protected override void OnResume()
        {
            try
            {
                // Finish followed by StartActivity with the same Intent relaunches the activity,
                // and the new instance starts with this flag false.
                if (m_comingBackFromDisablePoorNetworkWatchdog)
                {
                    // Restart activity to reenable features dependent on network conditions
                    // For instance locatin services would be activated.
                    Finish();
                    StartActivity(Intent);
                }
                else
                {
                    mAdapter.OnAdapterAccessPointListAvailable += OnAdapterAccessPointListAvailable;
                    mAdapter.WifiCtrl.OnConnectedToAccessPoint += OnConnectedToAccessPoint;

                    m_listview.ItemClick += OnAccessPointSelected;
                    m_refreshButton.Click += RefreshButtonClick;
                }
                base.OnResume();
            }
            catch (System.Exception e)
            {
                DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In OnResume, Exception: " + e.Message + "\r\n");
            }
        }

        private void OnAdapterAccessPointListAvailable()
        {
            // Closes the popup shown in OnCreate or brought forward by a refresh.
            HideWaitPopup();
        }

        protected override void OnDestroy()
        {
            // Stops and disposes the timer so Elapsed cannot fire after the activity is destroyed.
            if (m_connectionTimeout != null)
            {
                m_connectionTimeout.Stop();
                m_connectionTimeout.Dispose();
            }
            // Unbinds the list from the adapter before the adapter is disposed.
            m_listview.Adapter = null;
            mAdapter.Dispose();

            base.OnDestroy();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed off the UI thread, so the popup is posted with
        /// RunOnUiThread. It is also called directly with null arguments when ConnectTo returns
        /// Nok.
        /// </summary>
        protected void OnConnectionFailed(object source, ElapsedEventArgs e)
        {
            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Entering OnConnectionFailed\r\n");

            RunOnUiThread(() =>
            {
                PopupMessageBox.Show(this, this.Resources.GetString(Resource.String.TITLE_WifiConnectionFailed), this.Resources.GetString(Resource.String.WifiConnectionFailed), CommonTools.PopupMessageBox.EType.Ok,
                                        new CommonTools.PopupMessageBox.OkPressed(OnOkToGoBackPressed), null, null, null);
            });
        }

        public void OnOkToSwitchOffPoorNetworkWatchdogPressed()
        {
            // Set before leaving for settings so that OnResume, on return, restarts the activity.
            m_comingBackFromDisablePoorNetworkWatchdog = true;
            Intent promptIntent = new Intent(global::Android.Provider.Settings.ActionWifiSettings);
            StartActivityForResult(promptIntent, 0);
        }

        public void OnOkToGoBackPressed()
        {
            // The timer is null if no connection attempt ever returned Ok.
            if(m_connectionTimeout != null)
            {
                m_connectionTimeout.Stop();
            }
            
            ConditionEventArgs backNavigationEventArgs = new ConditionEventArgs("default", "");
            OnBackButtonClick(this, backNavigationEventArgs);
        }

        protected virtual void OnAccessPointSelected(object sender, AdapterView.ItemClickEventArgs e)
        {
            DisplayWaitPopup("", this.Resources.GetString(Resource.String.WaitChooseWifiAccessPoint));
            // e.Position indexes WifiAccessPoints directly, so the adapter's rows must follow that
            // list's order.
            switch (mAdapter.WifiCtrl.ConnectTo(mAdapter.WifiAccessPoints[e.Position].Name, mAdapter.WifiAccessPoints[e.Position].NetworkId, true))
            {
                case ControllerWifi.EConnectToReturnFlag.Ok:
                    // Start connection timeout and requests update of the listview when it expires
                    m_connectionTimeout = new Timer(c_connectionTimeout);
                    // With AutoReset false the timer fires once, 30 s after Start.
                    m_connectionTimeout.AutoReset = false;
                    m_connectionTimeout.Elapsed += OnConnectionFailed;
                    m_connectionTimeout.Start();
                    break;
                case ControllerWifi.EConnectToReturnFlag.Nok:
                    // An immediate refusal shows the same failure popup, with no timer involved.
                    OnConnectionFailed(null, null);
                    break;
                case ControllerWifi.EConnectToReturnFlag.Retry:
                    DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "In OnAccessPointSelected,  ConnectTo returned Retry\r\n");
                    // On Retry the popup is hidden and the user can pick an entry again.
                    HideWaitPopup();
                    break;
            }
        }

        private void RefreshButtonClick(object sender, System.EventArgs e)
        {
            // Request the adapter to get the latest networks changes
            mAdapter.ScanAvailableAccessPoints(true);
            // The scan's list callback hides the popup again.
            SetWaitPopupTopMost();            
        }

        private void OnConnectedToAccessPoint(WifiAccessPoint previousAccessPoint, WifiAccessPoint newAccessPoint)
        {
            // Only the popup hiding is posted to the UI thread, and the rest of the method runs on
            // the calling thread.
            RunOnUiThread(() => 
            {
                HideWaitPopup();
            });

            // A non-null access point is a success: the flag is set and the timer stopped before
            // navigating back, so OnConnectionFailed cannot fire afterwards.
            if (newAccessPoint != null)
            {
                DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "OnConnectedToAccessPoint called with new access point = " + newAccessPoint.Name + "\r\n");

                m_connectionDone = true;
                if(m_connectionTimeout != null)
                {
                    m_connectionTimeout.Stop();
                }
                ConditionEventArgs backNavigationEventArgs = new ConditionEventArgs("default", "");
                OnBackButtonClick(this, backNavigationEventArgs);
            }
            else
            {
                // New access point is null, display the connection failed message
                PopupMessageBox.Show(this, this.Resources.GetString(Resource.String.TITLE_WifiConnectionFailed), this.Resources.GetString(Resource.String.WifiConnectionFailed), CommonTools.PopupMessageBox.EType.Ok,
                        null, null, null, null);
                // On a null access point the popup has no OK handler, the user stays on the list,
                // and a running timer is left going.
                return;
            }
        }

        /// <summary>
		/// Raises the back navigation button click event.
		/// </summary>
        public override void OnBackButtonClick(System.Object sender, System.EventArgs e)
		{	
			// Every back path stops the timer, including back presses not triggered by this class.
			if(m_connectionTimeout != null)
			{
				m_connectionTimeout.Stop();
			}

            ConditionEventArgs args;
            // Success returns the "default" condition with a ConnectionSucceed extra.
            if(m_connectionDone)
            {
                args = new ConditionEventArgs("default", "");
                args.AddExtraData("ConnectionSucceed", true);
                base.OnBackButtonClick(sender, args);
                return;
            }

            // Failure or cancel clears the selected images and returns ConnectionCancelled with a
            // ConnectionFailed extra.
            ControllerSelectedImages.Instance.Clean("");

            args = new ConditionEventArgs("ConnectionCancelled", "");
            args.AddExtraData("ConnectionFailed", true);
            base.OnBackButtonClick(sender, args);
        }
    }
}
