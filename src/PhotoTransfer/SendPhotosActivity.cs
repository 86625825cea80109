/*
 * Checks that a photo transfer server answers on a configured main or backup address, then sends
 * the selected images to it through the transmitter returned by HttpPhotosTransmitter.Instance, or
 * simulates the sending in fake mode, and shows progress while it runs. Control passes from
 * OnCreate to a background reachability check, back to ContinueAfterPing on the UI thread, then
 * into the transmitter, whose events drive the handlers below. OnAllPhotoTransferredHandler ends
 * every transfer path by disconnecting and moving to the next step with a TransferSucceeded flag.
 * Back first requests cancellation, and navigation waits for the cancelled event.
 * WebServiceMapParser separately turns an XML map text into MachineLocation objects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Media;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Provider;
using Android.Support.V4.App;
using PhotoTransfer;

namespace PhotoTransfer
{
    [Activity]
    public class SendPhotosActivity : TransferPhotoTemplateActivity
    {
        /// <summary>
        /// Sequence number passed to every trace write and incremented after each one.
        /// </summary>
        private int m_dbgCount;
        /// <summary>
        /// Set in ContinueAfterPing from UseFakeTransmissionMode; when true, no connection is made
        /// and a timed loop drives the same handlers instead.
        /// </summary>
        private bool m_inFakeTransmissionMode;
        /// <summary>
        /// Copy of the selected image list, taken just before the selection is cleaned; its length
        /// sets the progress maximum and the "n/total" counter.
        /// </summary>
        private string[] m_imagesToSend;
        // Controls
        private ProgressBar m_progressBar;
        /// <summary>
        /// Holds the "current/total" counter, which is replaced on each update.
        /// </summary>
        private TextView m_status1TextView;
        /// <summary>
        /// Accumulates status lines, such as starting text, transmitted file names and failure
        /// reasons.
        /// </summary>
        private TextView m_status2TextView;
        /// <summary>
        /// Created when a cancel request arrives and dismissed once the cancellation completes.
        /// </summary>
        ProgressDialog m_progressDialog;

        /// <summary>
        /// Assigned only in real transmission mode; a non-null value makes Back cancel the transfer
        /// and makes OnDestroy unsubscribe.
        /// </summary>
        private HttpPhotosTransmitter m_HttpTransfer;

        /// <summary>
        /// Address that answered the reachability check, main or backup, or null when neither did.
        /// </summary>
        private string m_ServerIP;
        /// <summary>
        /// True from a successful Connect until OnAllPhotoTransferredHandler disconnects, so
        /// Disconnect runs at most once per connection.
        /// </summary>
        private bool m_ConnectedToServer;
        /// <summary>
        /// Android device ID, passed to both Connect and TransferPhotos.
        /// </summary>
        private string m_Android_id;
        /// <summary>
        /// When true, each transferred file name is appended to the second status view.
        /// </summary>
        private bool m_displayTransferedImages;
        /// <summary>
        /// Outcome last reported to OnAllPhotoTransferredHandler; OnNextButtonClick and
        /// OnConnectedToAccessPoint forward it as the TransferSucceeded extra.
        /// </summary>
        private bool m_transferSuccess;
        /// <summary>
        /// Retry count read from NbTransferRetries (default 2) and handed to TransferPhotos.
        /// </summary>
        private int m_nbTransferRetries;
        /// <summary>
        /// Set when the server was unreachable and the next step must connect the kiosk Wi-Fi; it
        /// makes OnNextButtonClick pass its arguments through unchanged.
        /// </summary>
        private bool m_changeToKioskAccessPoint;
        private string c_moduleName = "SendPhotosActivity";

        /// <summary>
        /// Writes to status view 1 or 2; any other statusId returns silently. The change is posted
        /// with RunOnUiThread, so worker threads can call it. cleanBefore replaces the text,
        /// otherwise the text is appended, and a newline is always added: appending "a" and then
        /// "b" to an empty view gives "a\nb\n".
        /// </summary>
        public void DisplayInTextView(int statusId, string message, bool cleanBefore = false)
        {
            try
            {
                TextView textview;
                if (statusId == 1)
                {
                    textview = m_status1TextView;
                }
                else if (statusId == 2)
                {
                    textview = m_status2TextView;
                }
                else
                {
                    // Programmation error in caller
                    return;
                }
                if (cleanBefore)
                {
                    RunOnUiThread(() =>
                    {
                        textview.Text = message + "\n";
                    });
                }
                else
                {
                    RunOnUiThread(() =>
                    {
                        // Text is read inside the posted action, so queued appends each build on
                        // the result of the one before.
                        textview.Text = textview.Text + message + "\n";
                    });
                }
            }
            catch (System.Exception e)
            {
                CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "In DisplayInTextView(): Exception :" + e.Message + "\r\n");
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }
        }
        /// <summary>
        /// Builds the layout, then takes one of three paths. It goes back when the previous step
        /// reported ConnectionFailed. It goes straight to ContinueAfterPing(false) when the
        /// connection is not confirmed and the settings ask to always select the access point.
        /// Otherwise it checks server reachability on a background task.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            OnCreateWithConfiguration(bundle, CommonTools.TemplateActivity.NavigationToolbarConfiguration.BackNavigation);
            SetCustomContent(Resource.Layout.SendPhotosLayout);

            // Leaves before any field is set up; m_HttpTransfer is still null here, so
            // OnBackButtonClick navigates back at once.
            if (Intent.GetBooleanExtra("ConnectionFailed", false))
            {
                CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "In OnCreate,  ConnectionFailed is true => go Back\r\n");
                OnBackButtonClick(null, null);
                return;
            }

            m_progressBar = FindViewById<ProgressBar>(Resource.Id.horizontalProgressBar);
            m_progressBar.Progress = 0;
            m_progressBar.Visibility = ViewStates.Invisible;

            bool connectionSucceed = Intent.GetBooleanExtra("ConnectionSucceed", false);
            string alwaysAskUserToConnectString = CommonTools.ActivityConfigurationManager.Instance.GetParameter("SendPhotosActivity", "AlwaysAskUserToSelectKioskWifiAccessPoint", "yes").ToLower();

            // Example: with no ConnectionSucceed extra and the setting left at its default "yes",
            // no probe is made and the failure path in ContinueAfterPing starts access point
            // selection.
            if (!connectionSucceed && alwaysAskUserToConnectString == "yes")
            {
                ContinueAfterPing(false);
                return;
            }
            
            CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "In OnCreate, check if can ping server\r\n");
            // The popup stays up until ContinueAfterPing hides it.
            DisplayWaitPopup("",Resources.GetString(Resource.String.PingPhotoTransferServer));
            // Network probes run off the UI thread; an exception is turned into false with
            // m_ServerIP cleared, so ContinueAfterPing takes the failure path.
            Task<bool> task = new Task<bool>(() => {
                try
                {
                    return IsPhotoTransferServerOnline();
                }
                catch (System.Exception e)
                {
                    CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "Exception in ping transfer server task : " + e.Message + "\r\n");
                    m_ServerIP = null;
                    return false;
                }
            });
            // Registered for normal completion only; because the body catches exceptions and
            // returns false, failures still arrive here as a false result. The result is handed to
            // the UI thread because ContinueAfterPing touches views.
            task.ContinueWith((t) =>
            {
                RunOnUiThread(() =>
                {
                    ContinueAfterPing(t.Result);
                });
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
            // The task was created unstarted, so it must be started explicitly; the continuation
            // is attached before the start.
            task.Start();
        }

        /// <summary>
        /// Tries four probes in a fixed order and stops at the first success: service check on the
        /// main address, service check on the backup, ping to the main address, ping to the backup.
        /// The winning address is stored in m_ServerIP. Example: the main service is silent and the
        /// backup answers, so m_ServerIP becomes the backup address and no ping is sent. A ping
        /// alone is enough to return true. If all four fail, m_ServerIP is null.
        /// </summary>
        private bool IsPhotoTransferServerOnline()
        {
            CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "Entering IsPhotoTransferServerOnline\r\n");
            
            string mainIp = CommonTools.ActivityConfigurationManager.Instance.GetParameter("SendPhotosActivity", "ReceiverWebServiceMainIP", "");
            string backupIp = CommonTools.ActivityConfigurationManager.Instance.GetParameter("SendPhotosActivity", "ReceiverWebServiceBackupIP", "");

            CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "Try to call IsConnected on main ip address : " + mainIp + "\r\n");
            bool fConnected = HttpPhotosTransmitter.Instance.IsServerOnline(mainIp);
            if (fConnected == true)
            {
                m_ServerIP = mainIp;
                CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "Transfer server is online on : " + m_ServerIP + "\r\n");
                return true;
            }
            else
            {
                CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "Try to call IsConnected on backup ip address : " + backupIp + "\r\n");
                fConnected = HttpPhotosTransmitter.Instance.IsServerOnline(backupIp);
                if (fConnected == true)
                {
                    m_ServerIP = backupIp;
                    CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "Transfer server is online on : " + m_ServerIP + "\r\n");
                    return true;
                }
                else
                {
                    CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "Try to ping on main ip address : " + mainIp + "\r\n");
                    fConnected = ControllerNetConnection.Instance.CanPing(mainIp);
                    if (fConnected == true)
                    {
                        m_ServerIP = mainIp;
                        CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "Ip " + m_ServerIP + " is alive\r\n");
                        return true;
                    }
                    else
                    {
                        CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "Try to ping on backup ip address : " + backupIp + "\r\n");
                        fConnected = ControllerNetConnection.Instance.CanPing(backupIp);
                        if (fConnected == true)
                        {
                            m_ServerIP = backupIp;
                            CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "Ip " + m_ServerIP + " is alive\r\n");
                            return true;
                        }
                        else
                        {
                            m_ServerIP = null;
                            return false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread. On failure it either hands off to kiosk access point selection or
        /// shows an error popup. On success it reads the transfer settings, takes the image list,
        /// prepares the views and starts the real or simulated transfer.
        /// </summary>
        private void ContinueAfterPing(bool result)
        {
            String alwaysAskUserToConnectString;

            HideWaitPopup();
            CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "In ContinueAfterPing, result is " + result + "\r\n");
            // The local holds the ManageNetworkSwitchInternaly setting here, default "yes".
            alwaysAskUserToConnectString = CommonTools.ActivityConfigurationManager.Instance.GetParameter("All","ManageNetworkSwitchInternaly","yes").ToLower();
            if (result == false)
            {
                if (alwaysAskUserToConnectString == "yes")
                {
                    ControllerNetConnection.Instance.ResetPingState();
                    // Must be set before OnNextButtonClick, whose override checks it to forward
                    // the ConnectWifiKioskAccessPoint condition instead of replacing it.
                    m_changeToKioskAccessPoint = true;
                    CommonTools.ConditionEventArgs eventArgs = new CommonTools.ConditionEventArgs("ConnectWifiKioskAccessPoint", "");
                    OnNextButtonClick(this, eventArgs);
                }
                else
                {
                    CommonTools.PopupMessageBox.Show(this, "", Resources.GetText(Resource.String.ConnectToTransferServerFail), CommonTools.PopupMessageBox.EType.Ok, () =>
                    {
                        // The intent is read before Finish, so a fresh instance starts with the
                        // same extras and repeats the reachability check.
                        Android.Content.Intent intent = this.Intent;
                        this.Finish();
                        this.StartActivity(intent);
                    },null,null,null);
                }
                return;
            }                

            // The fake transmission mode is used to check the transmission process when :
            // - the method IsConnected does not work, because there is an androidAPI error.
            // - the target transmission mode can't be simulated (bill validator can't be queried for example)
            string fakeTransmission = CommonTools.ActivityConfigurationManager.Instance.GetParameter("All", "UseFakeTransmissionMode", "no");
            // Accepts "yes" or "true" in any case; any other value, including the default "no",
            // turns fake mode off.
            if (fakeTransmission.ToLower() == "yes" || fakeTransmission.ToLower() == "true")
            {
                m_inFakeTransmissionMode = true;
            }
            else
            {
                m_inFakeTransmissionMode = false;
            }

            string displayTransferedImagesString = CommonTools.ActivityConfigurationManager.Instance.GetParameter("All", "DisplayTransferedImages", "no");
            if (displayTransferedImagesString.ToLower() == "yes" || displayTransferedImagesString.ToLower() == "true")
            {
                m_displayTransferedImages = true;
            }
            else
            {
                m_displayTransferedImages = false;
            }

            // Integer overload of GetParameter; the default is 2 when the setting is absent.
            m_nbTransferRetries = CommonTools.ActivityConfigurationManager.Instance.GetParameter("SendPhotosActivity", "NbTransferRetries", 2);

            m_imagesToSend = ControllerSelectedImages.Instance.GetSelectedImageList();
            
            // The selection is cleared right after it is read, so it is consumed even if the
            // transfer later fails; m_imagesToSend is the copy used from here on.
            ControllerSelectedImages.Instance.Clean("");

            if (m_progressBar != null)
            {
                // Progress counts photos: Max is the image count, and OnPhotoTransferredHandler
                // sets Progress to the number transferred so far.
                m_progressBar.Max = m_imagesToSend.Length;
            }

            // The status views are looked up here; the transfer handlers that write to them run
            // after this point.
            m_status1TextView = FindViewById<TextView>(Resource.Id.text_view1);
            m_status2TextView = FindViewById<TextView>(Resource.Id.text_view2);
            m_status2TextView.Text = Resources.GetText(Resource.String.SendPhotosStarting);

            // The ANDROID_ID secure setting identifies this device to the server.
            m_Android_id = Settings.Secure.GetString(this.ContentResolver, Settings.Secure.AndroidId);

            if (m_inFakeTransmissionMode == false)
            {
                try
                {
                    CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "m_inFakeTransmissionMode == false, m_ServerIP = " + m_ServerIP + "\r\n");
                    m_HttpTransfer = HttpPhotosTransmitter.Instance;
                    // Handlers are attached before Connect and TransferPhotos, so no event is
                    // missed. OnDestroy and OnTransferCancelledHandler detach the same five; new
                    // delegate instances detach correctly because C# delegate equality compares
                    // target and method.
                    m_HttpTransfer.OnStartPhotoTransferEvent += new OnStartPhotoTransferHandler(OnStartPhotoTransferHandler);
                    m_HttpTransfer.OnPhotoTransferredEvent += new OnPhotoTransferredHandler(OnPhotoTransferredHandler);
                    m_HttpTransfer.OnAllPhotoTransferredEvent += new OnAllPhotoTransferredHandler(OnAllPhotoTransferredHandler);
                    m_HttpTransfer.OnTransferCancelRequestedEvent += new OnTransferCancelRequestedHandler(OnTransferCancelRequestedHandler);
                    m_HttpTransfer.OnTransferCancelledEvent += new OnTransferCancelledHandler(OnTransferCancelledHandler);
                    CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "Before m_HttpTransfer.Connect\r\n");
                    // The result decides which branch the posted action takes below.
                    m_ConnectedToServer = m_HttpTransfer.Connect(m_ServerIP, m_Android_id);
                    CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "After m_HttpTransfer.Connect\r\n");
                    // The snapshot taken above is given to the transmitter before TransferPhotos
                    // is called.
                    m_HttpTransfer.PhotoList = m_imagesToSend;

                    // The thread only posts an action, so the branch below runs on the UI thread
                    // after ContinueAfterPing has returned.
                    Java.Lang.Thread thread = new Java.Lang.Thread(() => 
                    {
                        RunOnUiThread(() => 
                        {
                            if (m_ConnectedToServer)
                            {
                                m_progressBar.Visibility = ViewStates.Visible;
                                m_HttpTransfer.TransferPhotos(m_ServerIP, m_Android_id, m_nbTransferRetries);
                                DisplayInTextView(1, string.Format("0/{0}", m_imagesToSend.Length), true);
                                DisplayInTextView(2, Resources.GetText(Resource.String.SendPhotosStarting), true);
                            }
                            else
                            {
                                CommonTools.PopupMessageBox.Show(this, "Error", "Can't connect to " + m_ServerIP, CommonTools.PopupMessageBox.EType.Ok, null, null, null, null);
                                // Reports the connect failure through the same handler as a
                                // finished transfer, so the flow still advances with
                                // TransferSucceeded false; m_ConnectedToServer is false, so no
                                // Disconnect is made.
                                OnAllPhotoTransferredHandler(false, "Can't connect to " + m_ServerIP);
                            }
                        });
                    });
                    thread.Start();
                }
                catch (System.Exception e)
                {
                    CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "IN OnCreate(), Exception: " + e.Message + "\r\n");
                    // Any setup exception also ends the step as failed, with the exception message
                    // shown.
                    OnAllPhotoTransferredHandler(false, e.Message);
                }
            }
            else
            {
                // Fake mode leaves m_HttpTransfer null, so Back navigates immediately. Example
                // with 3 images: about 6 s of sleeps, the counter shows 1/3 to 3/3, progress goes
                // 1 to 3, then OnAllPhotoTransferredHandler(true, "") runs once.
                m_progressBar.Visibility = ViewStates.Visible;
                DisplayInTextView(1, string.Format("0/{0}", m_imagesToSend.Length), true);
                DisplayInTextView(2, Resources.GetText(Resource.String.SendPhotosStarting), true);
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    for (int iPhoto = 0; iPhoto < m_imagesToSend.Length; iPhoto++)
                    {
                        // iPhoto is zero-based: the start handler shows iPhoto+1 as the current
                        // photo, and the transferred handler receives iPhoto+1 as a count.
                        OnStartPhotoTransferHandler(iPhoto, m_imagesToSend.Length, m_imagesToSend[iPhoto]);
                        // Simulate transfer Time
                        Java.Lang.Thread.Sleep(2000);
                        OnPhotoTransferredHandler(iPhoto+1, m_imagesToSend[iPhoto]);
                    }
                    OnAllPhotoTransferredHandler(true, "");
                });
            }
        }

        /// <summary>
        /// Detaches the same five handlers attached in ContinueAfterPing; nothing is done when no
        /// real transfer was set up and m_HttpTransfer is still null.
        /// </summary>
        protected override void OnDestroy()
        {
            // The transmitter is kept from one transfer to the next: a destroyed activity no longer listens to it
            if (m_HttpTransfer != null)
            {
                m_HttpTransfer.OnStartPhotoTransferEvent -= new OnStartPhotoTransferHandler(OnStartPhotoTransferHandler);
                m_HttpTransfer.OnPhotoTransferredEvent -= new OnPhotoTransferredHandler(OnPhotoTransferredHandler);
                m_HttpTransfer.OnAllPhotoTransferredEvent -= new OnAllPhotoTransferredHandler(OnAllPhotoTransferredHandler);
                m_HttpTransfer.OnTransferCancelRequestedEvent -= new OnTransferCancelRequestedHandler(OnTransferCancelRequestedHandler);
                m_HttpTransfer.OnTransferCancelledEvent -= new OnTransferCancelledHandler(OnTransferCancelledHandler);
            }

            base.OnDestroy();
        }

        /// <summary>
        /// May be raised off the UI thread, which DisplayInTextView handles. The index is
        /// zero-based, so the first photo shows "1/N"; the counter text is replaced, not appended.
        /// </summary>
        public void OnStartPhotoTransferHandler(int transmittingPhotoIndex, int nbPhotosToBeTransmitted, string name)
        {
            try
            {
                CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "OnStartPhotoTransferHandler: " + name + "\r\n");
                DisplayInTextView(1, String.Format("{0}/{1}", transmittingPhotoIndex + 1, nbPhotosToBeTransmitted), true);
            }
            catch (System.Exception e)
            {
                CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "In OnStartPhotoTransferHandler Exception: " + e.Message + "\r\n");
            }
        }
        /// <summary>
        /// nbTransmittedPhotos is a running count and is used directly as the progress value
        /// against the Max set to the image count.
        /// </summary>
        public void OnPhotoTransferredHandler(int nbTransmittedPhotos, string name)
        {
            CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "OnPhotoTransferredHandler: " + name + "\r\n");
            RunOnUiThread(() =>
            {
                m_progressBar.Progress = nbTransmittedPhotos;
            });
            if (m_displayTransferedImages)
            {
                DisplayInTextView(2, name + " transmitted");
            }
        }
        /// <summary>
        /// Ends every transfer path: real completion, connect failure, setup exception and the fake
        /// loop. It records the outcome, appends the failure reason, disconnects once if connected,
        /// then advances. m_transferSuccess must be set first, because the OnNextButtonClick
        /// override rebuilds its arguments from that field.
        /// </summary>
        public void OnAllPhotoTransferredHandler(bool success, string message)
        {
            CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "OnAllPhotoTransferredHandler success: " + success + " " + message + "\r\n");
            m_transferSuccess = success;
            if (!success)
            {
                DisplayInTextView(2, "Failed " + message);
            }
            if (m_ConnectedToServer)
            {
                m_HttpTransfer.Disconnect(m_ServerIP);
                m_ConnectedToServer = false;
            }
            CommonTools.ConditionEventArgs eventArgs = new CommonTools.ConditionEventArgs("default", "");
            eventArgs.AddExtraData("TransferSucceeded", success);
            OnNextButtonClick(this, eventArgs);
        }

        /// <summary>
        /// Records the new Wi-Fi network as current, then advances with the last transfer outcome.
        /// </summary>
        private void OnConnectedToAccessPoint(WifiAccessPoint previousAccessPoint, WifiAccessPoint newAccessPoint)
        {
            ControllerNetConnection.Instance.SetCurrentNetworkName(newAccessPoint.Name, ControllerNetConnection.CurrentNetworkType.Wifi);
            CommonTools.ConditionEventArgs eventArgs = new CommonTools.ConditionEventArgs("default", "");
            eventArgs.AddExtraData("TransferSucceeded", m_transferSuccess);
            OnNextButtonClick(this, eventArgs);
        }

        /// <summary>
        /// Shows a blocking progress dialog on the UI thread until OnTransferCancelledHandler
        /// dismisses it.
        /// </summary>
        public void OnTransferCancelRequestedHandler()
        {
            RunOnUiThread(() => 
            {
                m_progressDialog = ProgressDialog.Show(this, "", GetString(Resource.String.CancelPhotoTransfer));
            });
        }
        /// <summary>
        /// Completes a cancellation: it dismisses the dialog, detaches the handlers, clears the
        /// selection and goes back with the ConnectionCancelled condition. It calls the base back
        /// handler directly, because the override would call CancelTransfer again while
        /// m_HttpTransfer is still set.
        /// </summary>
        public void OnTransferCancelledHandler()
        {
            RunOnUiThread(() => 
            {
                if (m_progressDialog != null)
                {
                    m_progressDialog.Dismiss();
                }
                if (m_HttpTransfer != null)
                {
                    m_HttpTransfer.OnStartPhotoTransferEvent -= new OnStartPhotoTransferHandler(OnStartPhotoTransferHandler);
                    m_HttpTransfer.OnPhotoTransferredEvent -= new OnPhotoTransferredHandler(OnPhotoTransferredHandler);
                    m_HttpTransfer.OnAllPhotoTransferredEvent -= new OnAllPhotoTransferredHandler(OnAllPhotoTransferredHandler);
                    m_HttpTransfer.OnTransferCancelRequestedEvent -= new OnTransferCancelRequestedHandler(OnTransferCancelRequestedHandler);
                    m_HttpTransfer.OnTransferCancelledEvent -= new OnTransferCancelledHandler(OnTransferCancelledHandler);
                }

                ControllerSelectedImages.Instance.Clean("");

                CommonTools.ConditionEventArgs eventArgs = new CommonTools.ConditionEventArgs("ConnectionCancelled", "");
                base.OnBackButtonClick(null, eventArgs);
            });
        }

        /// <summary>
        /// Has two modes. During the kiosk access point hand-off the arguments pass through
        /// unchanged. Otherwise the caller's arguments are discarded and replaced by a "default"
        /// condition carrying TransferSucceeded from m_transferSuccess.
        /// </summary>
        public override void OnNextButtonClick(object sender, EventArgs e)
        {
            if (m_changeToKioskAccessPoint)
            {
                // Next button was clicked because automatic connect to kiosk failed
                // do nothing and wait for the activity to process the click.
                base.OnNextButtonClick(sender, e);
                return;
            }
            CommonTools.ConditionEventArgs eventArgs = new CommonTools.ConditionEventArgs("default", "");
            eventArgs.AddExtraData("TransferSucceeded", m_transferSuccess);
            base.OnNextButtonClick(this, eventArgs);
        }

        /// <summary>
        /// While a transmitter is set, Back only requests cancellation and navigation waits for the
        /// cancelled event; otherwise it navigates at once.
        /// </summary>
        public override void OnBackButtonClick(object sender, EventArgs e)
        {
            CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "Entering SendPhotosActivity::OnBackButtonClick\r\n");
            
            if (m_HttpTransfer != null)
            {
                m_HttpTransfer.CancelTransfer();        // OnTransferCancelledHandler, started by CancelTransfer, calls base.OnBackButtonClick(null, eventArgs)
                return;
            }

            base.OnBackButtonClick(null, null);
        }
    }

    /// <summary>
    /// Static helpers that read an XML map of location elements into MachineLocation objects,
    /// logging errors and returning null or empty values.
    /// </summary>
    public class WebServiceMapParser
    {
        private const string c_moduleName = "WebServiceMapParser";
        /// <summary>
        /// Static counter shared by all calls for trace numbering.
        /// </summary>
        private static int m_dbgCount;

        /// <summary>
        /// Reads the eomac attribute of each location element anywhere in the document and collects
        /// the fields keyed by it. Returns null for malformed XML or for a location without eomac,
        /// and an empty list when there are no location elements. An entry is null when
        /// ExtractMachineInfos fails. Lookups take the first match, so a repeated eomac value
        /// receives the first location's fields.
        /// </summary>
        public static List<MachineLocation> GetMachineLocations(string xmlMapStream)
        {
            try
            {
                var doc = new System.Xml.XmlDocument();
                doc.LoadXml(xmlMapStream);

                List<MachineLocation> machineLocations = new List<MachineLocation>();

                System.Xml.XmlNodeList locationNodes = doc.SelectNodes("//location");
                foreach (System.Xml.XmlNode locationNode in locationNodes)
                {
                    string machineName = locationNode.Attributes["eomac"].InnerXml;
                    MachineLocation machineLocation = ExtractMachineInfos(doc, machineName);
                    machineLocations.Add(machineLocation);
                }
                return machineLocations;
            }
            catch (System.Exception e)
            {
                CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "In GetMachineLocations(): Exception :" + e.Message + "\r\n");
                return null;
            }
        }

        /// <summary>
        /// Returns the attribute's InnerXml from the first node matching the XPath, or an empty
        /// string when the node or the attribute is missing or the query throws.
        /// </summary>
        private static string GetAttributeValueFromXPath(System.Xml.XmlDocument xml, string xpath, string attributeName)
        {
            try
            {
                System.Xml.XmlNode node = xml.SelectSingleNode(xpath);
                if (node != null)
                {
                    if (node.Attributes[attributeName] != null)
                    {
                        return node.Attributes[attributeName].InnerXml;
                    }
                }
            }
            catch (System.Exception e)
            {
                CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "In GetAttributeValueFromXPath(): Exception :" + e.Message + "\r\n");
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns the InnerXml of the first matching node, which includes any child markup, or an
        /// empty string when nothing matches or the query throws.
        /// </summary>
        private static string GetNodeValueFromXPath(System.Xml.XmlDocument xml, string xpath)
        {
            try
            {
                System.Xml.XmlNode node = xml.SelectSingleNode(xpath);
                if (node != null)
                {
                    return node.InnerXml;
                }
            }
            catch (System.Exception e)
            {
                CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "In GetNodeValueFromXPath(): Exception :" + e.Message + "\r\n");
            }
            return string.Empty;
        }

        /// <summary>
        /// Runs a separate XPath query on the whole document for each field, keyed by eomac, and
        /// missing text fields become empty strings. Coordinates are required: a comma is replaced
        /// by a dot before an invariant-culture parse, so "48,8566" becomes 48.8566. A missing
        /// coordinate gives an empty string, the parse throws, and the method returns null. Type is
        /// never set here.
        /// </summary>
        private static MachineLocation ExtractMachineInfos(System.Xml.XmlDocument xml, string machineName)
        {
            try
            {
                MachineLocation place = new MachineLocation();
                place.MachineName = machineName;
                place.PlaceName = WebServiceMapParser.GetNodeValueFromXPath(xml, "//location[@eomac='" + machineName + "']/name");
                place.Address1 = WebServiceMapParser.GetNodeValueFromXPath(xml, "//location[@eomac='" + machineName + "']/ladr1");
                place.Address2 = WebServiceMapParser.GetNodeValueFromXPath(xml, "//location[@eomac='" + machineName + "']/ladr2");
                place.Address3 = WebServiceMapParser.GetNodeValueFromXPath(xml, "//location[@eomac='" + machineName + "']/ladr3");
                place.PostalCode = WebServiceMapParser.GetNodeValueFromXPath(xml, "//location[@eomac='" + machineName + "']/lpost");
                place.City = WebServiceMapParser.GetNodeValueFromXPath(xml, "//location[@eomac='" + machineName + "']/lbdis");

                string latitude = WebServiceMapParser.GetNodeValueFromXPath(xml, "//location[@eomac='" + machineName + "']/latitude");
                place.Latitude = double.Parse(latitude.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                string longitude = WebServiceMapParser.GetNodeValueFromXPath(xml, "//location[@eomac='" + machineName + "']/longitude");
                place.Longitude = double.Parse(longitude.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                Console.WriteLine("Machine (" + machineName + ") : Lat = " + place.Latitude + ", long = " + place.Longitude);
                return place;
            }
            catch (System.Exception e)
            {
                CommonTools.DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "In ExtractMachineInfos(): Exception :" + e.Message + "\r\n");
                return null;
            }
        }
    }

    /// <summary>
    /// Plain data holder filled by ExtractMachineInfos; Type keeps its default value because the
    /// parser never assigns it.
    /// </summary>
    public class MachineLocation
    {
        public string MachineName
        { get; set; }
        public MachineType Type
        { get; set; }
        public string PlaceName
        { get; set; }
        public string Address1
        { get; set; }
        public string Address2
        { get; set; }
        public string Address3
        { get; set; }
        public string PostalCode
        { get; set; }
        public string City
        { get; set; }        
        public double Latitude
        { get; set; }
        public double Longitude
        { get; set; }
    }
}
