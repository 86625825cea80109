/*
 * Feeds a list view with Wi-Fi access points that come from the shared Wi-Fi controller. The
 * constructor subscribes to the controller's list-available and connected events. When a list
 * arrives, the adapter stores it, raises its own event for the spinner holder and refreshes the
 * view. When a connection arrives, it moves the Selected flag and records the network name. Count,
 * the indexer and GetView read the stored list and treat a null list as empty. Dispose must be
 * called to unsubscribe, because the controller's event delegates keep referencing this adapter
 * until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace PhotoTransfer
{
    public class AdapterWifiAccessPoint : BaseAdapter<WifiAccessPoint>
    {
        private const string c_moduleName = "WifiAccessPointAdapter";
        /// <summary>
        /// Sequence number passed to every trace write and incremented on each call.
        /// </summary>
        private int m_dbgCount = 0;

        Context context;
        /// <summary>
        /// Holds the list object handed over by the controller event as-is. It is null until the
        /// first scan result arrives, and every reader checks for null.
        /// </summary>
        private List<WifiAccessPoint> m_wifiAccessPointList;
        public ControllerWifi       WifiCtrl { get { return m_wifiController; } }
        public List<WifiAccessPoint> WifiAccessPoints { get { return m_wifiAccessPointList; } }
        private ControllerWifi      m_wifiController;
        /// <summary>
        /// Loaded once here and reapplied to every row in GetView.
        /// </summary>
        private Android.Graphics.Typeface m_accessPointNameFont;

        // Notify the spinlist holder of a new access point list
        public delegate void AccessPointListAvailable();
        
        /// <summary>
        /// Raised before NotifyDataSetChanged, so subscribers can already read the new list through
        /// WifiAccessPoints.
        /// </summary>
        public event AccessPointListAvailable OnAdapterAccessPointListAvailable;

        public AdapterWifiAccessPoint(Context c)
        {
            context = c;
            m_wifiAccessPointList = null;
            m_accessPointNameFont = Android.Graphics.Typeface.CreateFromAsset(context.Assets, "MyriadPro-Bold.otf");
            CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "Calling ControllerWifi.Instance from AdapterWifiAccessPoint constructor\r\n");
            // The event subscriptions below happen only when the singleton exists; without them
            // the list stays null and the adapter shows no rows.
            m_wifiController = ControllerWifi.Instance;
            if (m_wifiController != null) {
                m_wifiController.OnAccessPointListAvailable += OnAccessPointListAvailable;
                m_wifiController.OnConnectedToAccessPoint += OnConnectedToAccessPoint;
            }
        }

        // Called when done with this object
        public void Dispose()
        {
            // Unregister event handlers
            if (m_wifiController != null) {
                m_wifiController.OnAccessPointListAvailable -= OnAccessPointListAvailable;
                m_wifiController.OnConnectedToAccessPoint -= OnConnectedToAccessPoint;
                // Nulling the controller after unsubscribing means a second Dispose call skips the
                // unsubscribe block.
                m_wifiController = null;
            }
            m_wifiAccessPointList = null;
            base.Dispose();
        }

        // Check Wifi available
        public bool IsWifiAvailable()
        {
            return m_wifiController.IsWifiEnabled();
        }

        // Enable wifi
        public bool EnableWifi(bool enable)
        {
            return (m_wifiController.Enable(enable));
        }

        // Scan available wifi access points
        public bool ScanAvailableAccessPoints(bool scanOnlyOpened)
        {
            // With Wi-Fi off, this returns false without asking the controller to scan; otherwise
            // it returns the controller's own result.
            if (IsWifiAvailable() == false) {
                return(false);
            }
            return(m_wifiController.ScanAvailableAccessPoints(scanOnlyOpened));
        }

        // When Wifi control is notifying us that list of access points is available, save it
        private void OnAccessPointListAvailable(List<WifiAccessPoint> availableAccessPointsList)
        {
            CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "Entering OnAccessPointListAvailable(), list length is " + availableAccessPointsList.Count + "\r\n");

            // Replaces the previous list wholesale, so any Selected flags set on the old list are
            // not carried over.
            m_wifiAccessPointList = availableAccessPointsList;
            // Call spinlist holder
            if (OnAdapterAccessPointListAvailable != null)
            {
                OnAdapterAccessPointListAvailable();
            } 
            // Makes the bound view re-query Count and GetView against the new list.
            NotifyDataSetChanged();
        }

        // When Wifi control is notifying us that we are connected to an access point
        private void OnConnectedToAccessPoint(WifiAccessPoint previousAccessPoint, WifiAccessPoint newAccessPoint)
        {
            // Any exception in this handler is caught and only logged. Flags already changed
            // before the exception stay changed.
            try {
                // -1 means the access point was not found in the list.
                int n_previousAccessPointIndex = -1;
                int n_newAccessPointIndex = -1;
                if (m_wifiAccessPointList == null) {
                    return;
                }

                // Matches by Name and stops once both indexes are found. For example, with list
                // [A, B, C], previous B and new C: i=1 sets previous to 1, i=2 sets new to 2, then
                // the loop breaks. With no previous access point, the loop runs to the end.
                for (int i = 0; i < m_wifiAccessPointList.Count(); i++)
                {
                    // previousAccessPoint can be null, for example on a first connection, so it is
                    // guarded here.
                    if (previousAccessPoint != null && m_wifiAccessPointList[i].Name == previousAccessPoint.Name)
                    {
                        n_previousAccessPointIndex = i;
                    }
                    if (m_wifiAccessPointList[i].Name == newAccessPoint.Name)
                    {
                        n_newAccessPointIndex = i;
                    }
                    if (n_previousAccessPointIndex != -1 && n_newAccessPointIndex != -1) {
                        break;
                    }
                }
                if (n_previousAccessPointIndex != -1) {
                    m_wifiAccessPointList[n_previousAccessPointIndex].Selected = false;
                }
                // The net-connection controller is told the current Wi-Fi name only when the new
                // access point is in the displayed list. The view is refreshed even when neither
                // access point was found.
                if (n_newAccessPointIndex != -1) {
                    m_wifiAccessPointList[n_newAccessPointIndex].Selected = true;
                    ControllerNetConnection.Instance.SetCurrentNetworkName(m_wifiAccessPointList[n_newAccessPointIndex].Name, ControllerNetConnection.CurrentNetworkType.Wifi);
                }

                NotifyDataSetChanged();
            } catch (Exception e) {
                CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "In OnConnectedToAccessPoint, Exception: " + e.Message + "\r\n");
            }
        }

        public override int Count
        {
            get
            {
                if (m_wifiAccessPointList != null)
                {
                    return m_wifiAccessPointList.Count;
                }
                return (0);
            }
        }

        public override WifiAccessPoint this[int position]
        {
            get {
                if (m_wifiAccessPointList != null) {
                    // A position outside the list throws ArgumentOutOfRangeException.
                    return m_wifiAccessPointList.ElementAt(position);
                }
                return (null);
            }
        }

        // Return the wifi access point name at the position of the ListBox
        public string GetAccessPointName(int position) 
        {
            if (m_wifiAccessPointList != null) {
                return (m_wifiAccessPointList.ElementAt(position).Name);
            }
            return null;
        }

        public override long GetItemId(int position)
        {
            // The row id is just the position, so ids do not follow an access point when the list
            // is replaced.
            return position;
        }
      
        // Fill the list box that represents all available Wifi access points with the list of access points
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Inflates only when there is no recycled row. Because rows are recycled, the text,
            // font and image below are set on every call.
            if (convertView == null)
            {
                LayoutInflater inflater = LayoutInflater.From(parent.Context);
                convertView = inflater.Inflate(Resource.Layout.layout_access_point_line, parent, false);
            }
            TextView name = convertView.FindViewById<TextView>(Resource.Id.textViewAccessPointName);
            name.Typeface = m_accessPointNameFont;
            ImageView selected = convertView.FindViewById<ImageView>(Resource.Id.imageViewAccessPointSelected);

            if (m_wifiAccessPointList != null)
            {
                WifiAccessPoint accessPoint = m_wifiAccessPointList.ElementAt(position);

                name.Text = accessPoint.Name;
                // Resource id 0 clears the image, so a recycled row for an unselected access point
                // does not keep a previous tick.
                selected.SetImageResource(accessPoint.Selected ? Resource.Drawable.android_small_ok : 0);
            }
            return convertView;
        }
    }
}
