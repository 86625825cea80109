/*
 * Downloads the images whose addresses are in the current selection into a local reception
 * directory, which is wiped and recreated each time the activity is created. The downloads run one
 * at a time on a background task, and progress is shown on the UI thread. When the run completes,
 * hits a full disk or fails, the selection is replaced with the local files saved so far and the
 * activity advances to its "SendPhotos" step. The back button cancels the remaining downloads
 * through a token checked before each image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Android.OS;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Content;

using CommonTools;
using System.Net;
using System.IO;
using System.Runtime.InteropServices;
using Android.Graphics;
using Android.Net;

namespace PhotoTransfer
{
    [Activity()]
    public class RetrievePhotosFromSocialNetworkActivity : TransferPhotoTemplateActivity
    {

        #region Debug

        string c_moduleName = "RetrievePhotosFromSocialNetworkActivity";
        int m_dbgCount = 0;

        #endregion Debug

        #region Members

        ProgressBar m_progressBar;
        TextView m_status1TextView, m_status2TextView;
        /// <summary>
        /// Addresses read from the selection at creation; its length is the progress total and the
        /// completion target.
        /// </summary>
        string[] m_imageListToRetrieve;
        /// <summary>
        /// Local paths saved so far; its count also numbers the next file name.
        /// </summary>
        List<string> m_imageListToSend;

        string m_socialNetworkReceptionPath;

        CancellationTokenSource m_cancelRetrieveTokenSource;

        #endregion Members               

        protected override void OnCreate(Bundle bundle)
        {
            OnCreateWithConfiguration(bundle, NavigationToolbarConfiguration.BackNavigation); 

            SetCustomContent(Resource.Layout.RetrievePhotos);

            m_imageListToRetrieve = ControllerSelectedImages.Instance.GetSelectedImageList();

            // With no selection the activity only shows an error and stays on screen with no
            // download started.
            if (m_imageListToRetrieve == null)
            {
                DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In OnCreate, imagesToSend list is empty\r\n");
                PopupMessageBox.Show(this, "ERROR", "imagesToSend list is empty", PopupMessageBox.EType.Ok);
                return;
            }

            m_socialNetworkReceptionPath = ActivityConfigurationManager.Instance.GetParameter("All", "SocialNetworkPhotoReceptionPath", @"/sdcard/DravezaData/PhotosReceivedFromSocialDefault");

            // Remove \ or / in string end if any
            if (m_socialNetworkReceptionPath[m_socialNetworkReceptionPath.Length - 1] == '\\' || m_socialNetworkReceptionPath[m_socialNetworkReceptionPath.Length - 1] == '/')
                m_socialNetworkReceptionPath = m_socialNetworkReceptionPath.Remove(m_socialNetworkReceptionPath.Length - 1);

            // Clean directory if it exists
            if (Directory.Exists(m_socialNetworkReceptionPath))
                Directory.Delete(m_socialNetworkReceptionPath, true);

            // Create base directory
            try
            {
                Directory.CreateDirectory(m_socialNetworkReceptionPath);
            }
            catch (Exception ex)
            {
                DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In OnCreate(): Exception while creating " + m_socialNetworkReceptionPath + " :" + ex.Message + "\r\n");

                // If the directory cannot be created the activity goes back once the user
                // dismisses the message, and no download starts.
                RunOnUiThread(() =>
                {
                    PopupMessageBox.Show(this, Resources.GetString(Resource.String.PopupMessageBox_Error),
                        Resources.GetString(Resource.String.PopupMessageBox_Sending_ErrorDiskUnavailable),
                        PopupMessageBox.EType.Ok, () =>
                        {
                            OnBackButtonClick(null, null);
                        }
                    );
                });

                return;
            }

            ContinueSending();
        }



        void ContinueSending()
        {
            m_imageListToSend = new List<string>();

            // UI
            m_progressBar = FindViewById<ProgressBar>(Resource.Id.retrievePhotosProgressBar);

            m_progressBar.Max = m_imageListToRetrieve.Length;
            m_progressBar.Progress = 0;
            m_progressBar.Visibility = ViewStates.Visible;

            m_status1TextView = FindViewById<TextView>(Resource.Id.retrievePhotosStatus1Text);
            m_status2TextView = FindViewById<TextView>(Resource.Id.retrievePhotosStatus2Text);

            // The status shows the number of the image being fetched, so it starts at 1 rather
            // than 0.
            m_status1TextView.Text = string.Format("1/{0}", m_imageListToRetrieve.Length);
            m_status2TextView.Text = Resources.GetString(Resource.String.RetrievePhotos_Status);

            // Start retrieve image in a separate task
            m_cancelRetrieveTokenSource = new CancellationTokenSource();
            // The list is passed as the task's state object and cast back inside the task.
            Task t = new Task((imagesToRetrieve) =>
            {
                RetrieveImages(imagesToRetrieve as string[], m_cancelRetrieveTokenSource.Token);
            }, m_imageListToRetrieve);
            t.Start();


        }

        void RetrieveImages(string[] imagesToRetrieve, CancellationToken cancellationToken)
        {
            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Entering RetrieveImages " + imagesToRetrieve.Length + " images\r\n");

            bool diskFull = false;

            bool continueProcessing = false;
            
            foreach (string imagePath in imagesToRetrieve)
            {
                // Checked only before each image, so a download already under way finishes. A
                // cancelled run returns without updating the selection or advancing.
                if (cancellationToken.IsCancellationRequested)
                    return;

                try
                {
                    // Find extension (of the address's path: neither its host nor its query)
                    string extension = System.IO.Path.GetExtension(new System.Uri(imagePath).AbsolutePath);
                    if (extension.IndexOf("?") > -1)
                        extension = extension.Substring(0, extension.IndexOf("?"));

                    HttpWebRequest request = WebRequest.Create(imagePath) as HttpWebRequest;
                    request.Method = "GET";

                    HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                    Stream responseStream = response.GetResponseStream();

                    // Files are numbered by successful downloads so far, for example the third
                    // saved image becomes SocialImage2 plus its extension.
                    string receivedFilePath = string.Format("{0}/SocialImage{1}{2}", m_socialNetworkReceptionPath, m_imageListToSend.Count, extension);



                    try
                    {
                        using (Stream receiveFileStream = File.OpenWrite(receivedFilePath))
                        {
                            responseStream.CopyTo(receiveFileStream);

                            receiveFileStream.Close();
                        }
                    }
                    catch (System.IO.IOException ex)
                    {
                        DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In RetrieveImages(): Exception :" + ex.Message + "\r\n");

                        const int ERROR_HANDLE_DISK_FULL = 0x27;
                        const int ERROR_DISK_FULL = 0x70;

                        // Only the low 16 bits of the exception's HRESULT are compared against the
                        // two disk-full codes.
                        long hr = Marshal.GetHRForException(ex) & 0xFFFF;
                        if (hr == ERROR_HANDLE_DISK_FULL || hr == ERROR_DISK_FULL)
                        {
                            diskFull = true;

                            // The popup's OK callback runs on the UI thread and sets
                            // continueProcessing, which releases the background loop below.
                            RunOnUiThread(new Action(() =>
                            {
                                PopupMessageBox.Show(this, Resources.GetString(Resource.String.PopupMessageBox_Error),
                                    Resources.GetString(Resource.String.PopupMessageBox_Sending_ErrorDiskUnavailable) + "\r\n" + Resources.GetString(Resource.String.PopupMessageBox_Sending_ErrorDiskUnavailable2),
                                    PopupMessageBox.EType.Ok, () =>
                                    {
                                        continueProcessing = true;
                                    }
                                );
                            }));
                        }
                        else
                        {
                            // the image is missing or partial: stop here as for any other failure
                            throw;
                        }
                    }

                    if (diskFull)
                    {
                        // The background task spins here until the user acknowledges the disk-full
                        // message, then hands over the images already saved and stops.
                        while (!continueProcessing)
                        { }

                        response.Close();

                        PrepareImageToSendList();

                        break;
                    }

                    responseStream.Close();
                    responseStream.Dispose();

                    request.Abort();

                    m_imageListToSend.Add(receivedFilePath);

                    // Update UI
                    RunOnUiThread(() =>
                    {
                        // The lambda reads the count when it runs on the UI thread, not when it is
                        // queued.
                        m_progressBar.Progress = m_imageListToSend.Count;
                        // Shows the next image's number, capped at the total, for example with 3
                        // images after the third save Min(4, 3) gives "3/3".
                        m_status1TextView.Text = string.Format("{0}/{1}", System.Math.Min(m_imageListToSend.Count + 1, m_imageListToRetrieve.Length), m_imageListToRetrieve.Length);
                    });

                    // Full success hands the list over here, and the loop then ends because no
                    // address remains.
                    if (m_imageListToRetrieve.Length == m_imageListToSend.Count)
                    {
                        PrepareImageToSendList();
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure, such as a bad address, a network error or a rethrown I/O
                    // error, keeps what was already saved, hands it over and stops the loop.
                    DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "In RetrieveImages, Exception " + ex.Message + "\r\n");

                    PrepareImageToSendList();
                    break;
                }
            }

        }

        /// <summary>
        /// Replaces the whole selection with the saved local paths, each passed as both of the
        /// first two arguments. It empties the list so the file-number counter restarts, and then
        /// moves to the next step from the UI thread.
        /// </summary>
        void PrepareImageToSendList()
        {
            // Put downloaded Facebook images in image selection
            ControllerSelectedImages.Instance.Clean("");
            foreach (string receivedFileString in m_imageListToSend)
            {
                ControllerSelectedImages.Instance.Add(receivedFileString, receivedFileString, "");
            }
            m_imageListToSend.Clear();

            RunOnUiThread(() =>
            {
                ConditionEventArgs eventArgs = new ConditionEventArgs("SendPhotos", "");
                OnNextButtonClick(this, eventArgs);
            });

        }

        #region ControllerNetConnectionHandling

        /// <summary>
        /// Opens the given address in WebviewActivity, passed as the "Url" extra, with request code
        /// 0.
        /// </summary>
        public void OnWebBrowserNeeded(string url)
        {
            // Start Facebook webpage in separete activity
            Intent socialWebPageIntent = new Intent(this, typeof(WebviewActivity));
            socialWebPageIntent.PutExtra("Url", url);
            StartActivityForResult(socialWebPageIntent, 0);
        }

        

        #endregion ControllerNetConnectionHandling

        #region Life_Cycle

        protected override void OnDestroy()
        {
            // Detaches this activity's handler from the controller's browser request event so the
            // controller singleton no longer reaches a destroyed activity.
            ControllerFacebook.Instance.OnWebBrowserNeeded -= OnWebBrowserNeeded;

            base.OnDestroy();
        }

        #endregion Life_Cycle       


        #region UIHandling

        public override void OnBackButtonClick(object sender, EventArgs e)
        {
            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Entering RetrievePhotosFromFacebookActivity::OnBackButtonClick\r\n");

            // Stop current tasks
            if (m_cancelRetrieveTokenSource != null)
                m_cancelRetrieveTokenSource.Cancel();

            // Resume in parent activity
            base.OnBackButtonClick(null, null);
        }

        #endregion UIHandling
    }
}
