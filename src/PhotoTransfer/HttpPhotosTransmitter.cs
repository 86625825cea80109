/*
 * Uploads a list of local photo files one by one to a transfer server over HTTP POST, retrying
 * each photo a set number of times and reporting progress through events. A single shared instance
 * also queries the server's online, authorisation, session-state and close-session endpoints, all
 * on port 1234. The caller sets PhotoList and then calls TransferPhotos. That method starts a
 * background task that loops over the list and calls TransferPhoto once per attempt. A
 * lock-guarded in-progress flag and a failure flag are shared between that task, the upload guard
 * timer and callers. CancelTransfer stops the loop after the current photo.
 */
using System;
using System.Linq;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Threading;
using System.Timers;

using CommonTools;


namespace PhotoTransfer
{
    #region Delegates

    /// <summary>
    /// Raised on the worker task before a photo's first attempt, with its zero-based index, the
    /// list length and its path.
    /// </summary>
    public delegate void OnStartPhotoTransferHandler(int currentPhotoPage, int nbPhotoPage, string currentPhotoUrl);

    /// <summary>
    /// Raised after a photo's attempts end, whether they succeeded or not, with the one-based count
    /// of photos processed so far.
    /// </summary>
    public delegate void OnPhotoTransferredHandler(int currentPhotoPage, string currentPhotoUrl);

    /// <summary>
    /// Raised once per run unless it was cancelled: success is true only if no photo failed, and
    /// the message is empty except on the early-exit and exception paths.
    /// </summary>
    public delegate void OnAllPhotoTransferredHandler(bool bSuccess, string errorMessage);

    public delegate void OnTransferCancelRequestedHandler();

    public delegate void OnTransferCancelledHandler();

    #endregion Delegates

    public class HttpPhotosTransmitter
    {

        #region Debug_Members

        /// <summary>
        /// Tag and running sequence number passed to every DebugTrace write; the counter is
        /// incremented on each write.
        /// </summary>
        string c_moduleName = "HttpPhotosTransmitter";
        int m_dbgCount = 0;

        #endregion Debug_Members

        #region Members

        /// <summary>
        /// Guards m_TransferInProgress and m_atLeastOneTransferHasFailed, which the caller's
        /// thread, the worker task and the guard timer's thread all touch.
        /// </summary>
        System.Object m_lock;

        bool m_TransferInProgress;
        bool m_atLeastOneTransferHasFailed;
        /// <summary>
        /// The upload currently in flight, kept in fields so that the guard timer and the static
        /// Dispose can close or abort it from another thread.
        /// </summary>
        HttpWebRequest m_request;
        Stream m_requestStream;

        CancellationTokenSource m_cancellationTokenSource;

        #endregion Members

        #region Singleton

        static HttpPhotosTransmitter m_instance;

        /// <summary>
        /// Created lazily on first access; after Dispose the next access builds a fresh instance
        /// with a new lock and token source.
        /// </summary>
        public static HttpPhotosTransmitter Instance
        {
            get
            {
                if (m_instance == null)
                    m_instance = new HttpPhotosTransmitter();
                return m_instance;
            }
        }

        /// <summary>
        /// Closes any open request stream, aborts the pending request and drops the shared
        /// instance.
        /// </summary>
        public static void Dispose()
        {
            if (m_instance != null)
            {
                if (m_instance.m_requestStream != null)
                {
                    m_instance.m_requestStream.Close();
                    m_instance.m_requestStream.Dispose();
                }
                if (m_instance.m_request != null)
                    m_instance.m_request.Abort();

                m_instance = null;
            }
        }

        /// <summary>
        /// Static, so it always reports the shared instance's flag, and false when no instance
        /// exists.
        /// </summary>
        public static bool TransferInProgress
        {
            get
            {
                if (m_instance == null)
                    return false;

                lock (m_instance.m_lock)
                {
                    return m_instance.m_TransferInProgress;
                }
            }
        }

        #endregion Singleton

        public HttpPhotosTransmitter()
        {
            m_lock = new object();

            m_cancellationTokenSource = new CancellationTokenSource();

        }

        ///////////////////////////
        #region Configurations

        public bool IsServerOnline(string address)
        {
            // Returns true only when the reply contains the literal ">true</boolean>"; a timeout
            // or any other exception is logged and gives false.
            try
            {
                string url = "http://" + address + ":1234/PhotoTransferManager/IsConnected";

                string answer = ControllerNetConnection.Instance.QueryWeb(url, 5000);

                // Some check
                return answer.Contains(">true</boolean>");
            }
            catch (Exception ex)
            {
                DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In IsServerOnline, Exception " + ex.Message + "\r\n");
                return false;
            }
        }

        public bool Connect(string address, string phoneId)
        {
            try
            {
                // The phone identifier goes into the query string unescaped; the reply is judged
                // as in IsServerOnline.
                string url = "http://" + address + ":1234/PhotoTransferManager/AuthClient?phoneUniqueId=" + phoneId;

                string answer = ControllerNetConnection.Instance.QueryWeb(url, 20000);

                // Some check
                return answer.Contains(">true</boolean>");
            }
            catch (Exception ex)
            {
                DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In Connect, Exception " + ex.Message + "\r\n");
                return false;
            }
        }

        /// <summary>
        /// Returns the integer between the first '&gt;' and the following '&lt;', for example
        /// "&lt;int&gt;3&lt;/int&gt;" gives '&gt;' at 4, '&lt;' at 6, Substring(5, 1) = "3", so 3.
        /// It returns -1 when either delimiter is missing, and -2 when the text does not parse or
        /// the query throws.
        /// </summary>
        public int GetSessionStatus(string address)
        {
            try
            {
                string url = "http://" + address + ":1234/PhotoTransferManager/GetSmartphoneState";

                string answer = ControllerNetConnection.Instance.QueryWeb(url, 20000);

                int iSessionCodeBegin = answer.IndexOf('>');
                if (iSessionCodeBegin != -1)
                {
                    int iSessionCodeEnd = answer.IndexOf('<', iSessionCodeBegin);
                    if (iSessionCodeEnd != -1)
                    {
                        try
                        {
                            int iSessionCode = Int32.Parse(answer.Substring(iSessionCodeBegin + 1, iSessionCodeEnd - iSessionCodeBegin - 1));

                            return iSessionCode;
                        }
                        catch (System.Exception ex2)
                        {
                            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In GetSessionStatus, Exception during answer decoding " + ex2.Message + "\r\n");
                            return -2;
                        }
                    }
                }
                return -1;
            }
            catch (Exception ex)
            {
                DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In GetSessionStatus, Exception " + ex.Message + "\r\n");
                return -2;
            }
        }

        public bool Disconnect(string address)
        {
            try
            {
                // The reply is ignored: the result is true whenever the query completes without an
                // exception.
                string url = "http://" + address + ":1234/PhotoTransferManager/CloseSession";

                string answer = ControllerNetConnection.Instance.QueryWeb(url, 20000);

                return true;
            }
            catch (Exception ex)
            {
                DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In Disconnect, Exception " + ex.Message + "\r\n");
                return false;
            }
        }


        #endregion Configurations

        ///////////////////////////
        #region Events

        public event OnStartPhotoTransferHandler OnStartPhotoTransferEvent;

        public event OnPhotoTransferredHandler OnPhotoTransferredEvent;

        public event OnAllPhotoTransferredHandler OnAllPhotoTransferredEvent;

        public event OnTransferCancelRequestedHandler OnTransferCancelRequestedEvent;

        public event OnTransferCancelledHandler OnTransferCancelledEvent;

        /// <summary>
        /// Must be set before TransferPhotos. It is read by the worker task, and its length is sent
        /// to the server as nbPhotos with every upload.
        /// </summary>
        public string[] PhotoList { get; set; }

        /// <summary>
        /// During a transfer this only cancels the token, which raises the cancel-requested event
        /// at once and the cancelled event once the current photo's attempts finish. With no
        /// transfer running, the cancelled event is raised directly.
        /// </summary>
        public void CancelTransfer()
        {
            if (TransferInProgress)
                m_cancellationTokenSource.Cancel();
            else
            {
                if (OnTransferCancelledEvent != null)
                    OnTransferCancelledEvent();
            }
        }

        /// <summary>
        /// Runs as the token's registered callback, on the thread that calls Cancel.
        /// </summary>
        private void CancelTransferRequested()
        {
            if (OnTransferCancelRequestedEvent != null)
                OnTransferCancelRequestedEvent();
        }

        #endregion Events
        
        
        ///////////////////////////
        #region TransferPhotos

        public void TransferPhotos(string address, string phoneId, int nbTransferRetries)
        {
            // A transfer cancelled before leaves its token cancelled: this transfer gets a new one
            if (m_cancellationTokenSource.IsCancellationRequested)
                m_cancellationTokenSource = new CancellationTokenSource();

            // Each call registers one more callback on this token, so a reused token source
            // carries the callbacks of earlier calls.
            CancellationToken ct = m_cancellationTokenSource.Token;
            ct.Register(() =>
            {
                CancelTransferRequested();
            });

            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Entering TransferPhotos\r\n");

            // The worker runs on the thread pool, so every event below is raised off the caller's
            // thread. If the token is already cancelled when the task is scheduled, the body never
            // runs.
            Task t = Task.Factory.StartNew( () =>
            {
                try
                {
                    // Set flag to indicate transfer in progress
                    lock (m_lock)
                    {
                        m_TransferInProgress = true;

                        m_atLeastOneTransferHasFailed = false;
                    }

                    // An empty or missing list ends the run with a failure report and clears the
                    // flag before returning.
                    if (PhotoList == null || PhotoList.Length == 0)
                    {
                        DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.WARNING, "PhotoList is null or empty\r\n");
                        if (OnAllPhotoTransferredEvent != null)
                            OnAllPhotoTransferredEvent(false, "No photo list or empty");

                        // Reset flag
                        lock (m_lock)
                        {
                            m_TransferInProgress = false;
                        }
                        return;
                    }
                    DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.WARNING, "PhotoList length = " + PhotoList.Length + "\r\n");

                    // The photo count is re-read from PhotoList on each pass, so the property
                    // should not change during a run.
                    for (int iPhoto = 0; iPhoto < PhotoList.Length; ++iPhoto)
                    {
                        if (OnStartPhotoTransferEvent != null)
                            OnStartPhotoTransferEvent(iPhoto, PhotoList.Length, PhotoList[iPhoto]);

                        // Transfer image
                        int nbRetry = nbTransferRetries;
                        bool bTransferSuccessful = false;
                        // nbTransferRetries is the total number of attempts, not extra ones. With
                        // 3, a first failure logs "1/3" before the second attempt and a second
                        // failure logs "2/3" before the third; a value of 0 or less makes no
                        // attempt and marks the photo failed.
                        while (!bTransferSuccessful && nbRetry > 0)
                        {
                            if (nbRetry < nbTransferRetries)
                                DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.WARNING, string.Format("In TransferPhotos, Retry send photo {0}/{1} \r\n ", nbTransferRetries - nbRetry, nbTransferRetries));

                            bTransferSuccessful = TransferPhoto(address, phoneId, PhotoList[iPhoto], iPhoto);
                            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, string.Format("TransferPhoto for photo {0}/{1} returned {2}\r\n", iPhoto, PhotoList.Length, bTransferSuccessful));

                            --nbRetry;
                        }
                        if (!bTransferSuccessful)
                        {
                            lock (m_lock)
                            {
                                m_atLeastOneTransferHasFailed = true;
                            }
                        }

                        // Fired even for a failed photo, so progress advances across the whole
                        // list.
                        if (OnPhotoTransferredEvent != null)
                            OnPhotoTransferredEvent(iPhoto + 1, PhotoList[iPhoto]);


                        // Cancellation is checked only between photos, so a photo already started
                        // is retried to the end before the loop stops.
                        if (ct.IsCancellationRequested)
                        {
                            if (OnTransferCancelledEvent != null)
                                OnTransferCancelledEvent();
                            break;
                        }
                    }

                    // A cancelled run raises only the cancelled event, never the completion event.
                    if (!ct.IsCancellationRequested)
                    {
                        if (OnAllPhotoTransferredEvent != null)
                            OnAllPhotoTransferredEvent(!m_atLeastOneTransferHasFailed, "");
                    }

                    // Reset flag
                    lock (m_lock)
                    {
                        m_TransferInProgress = false;
                    }
                }
                catch (Exception ex)
                {
                    DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In TransferPhotos, Exception " + ex.Message + "\r\n");
                    if (OnAllPhotoTransferredEvent != null)
                        OnAllPhotoTransferredEvent(false, ex.Message);

                    // Reset flag
                    lock (m_lock)
                    {
                        m_TransferInProgress = false;
                        m_atLeastOneTransferHasFailed = true;
                    }
                }
            }, ct);
        }

        #endregion TransferPhotos


        ///////////////////////////
        #region Utilities

        bool TransferPhoto(string address, string phoneId, string photoPath, int currentPhotoIndex)
        {
            try
            {
                // A missing file counts as a failed attempt without contacting the server.
                if (File.Exists(photoPath))
                {
                    // The extension keeps its dot and is taken from the last '.' of the whole
                    // path, for example "/pics/a.b/img.jpg" gives ".jpg". A path without a dot
                    // sends an empty extension.
                    int iExtensionBeginIndex = photoPath.LastIndexOf('.');
                    string extension = "";
                    if (iExtensionBeginIndex != -1)
                        extension = photoPath.Substring(iExtensionBeginIndex);

                    // The whole file is loaded into memory so that its exact length can be
                    // declared as ContentLength.
                    FileStream fs = File.OpenRead(photoPath);
                    byte[] rawData = new byte[fs.Length];

                    fs.Read(rawData, 0, Convert.ToInt32(fs.Length));
                    fs.Close();
                    fs.Dispose();

                    string request = string.Format("http://{0}:1234/PhotoTransferManager/uploadphotowithextension?fileExtension={1}&nbPhotos={2}&phoneUniqueId={3}", address, extension, PhotoList.Length, phoneId);
                    
                    m_request = WebRequest.Create(request) as HttpWebRequest;
                    // With write buffering off, HttpWebRequest streams the body directly and
                    // requires ContentLength to be set before GetRequestStream.
                    m_request.AllowWriteStreamBuffering = false;
                    m_request.Method = "POST";
                    m_request.Timeout = 20000; // Give a chance to the server to continue without the photo if a retry has already been sent
                    m_request.ContentType = "application/x-www-form-urlencoded";
                    m_request.ContentLength = rawData.Length;

                    m_requestStream = m_request.GetRequestStream();

                    // Add a guard timer in case it blocks in write (e.g., server side sends a message that a failure occured and next retry
                    // can be sent but web client does not exit from Write call: a wait of 120s seems sufficiently long for the most heavy image and slow link)
                    System.Timers.Timer guardTimer = new System.Timers.Timer(120000);
                    guardTimer.AutoReset = false;
                    guardTimer.Elapsed += (sender, e) =>
                    {
                        if (m_requestStream != null)
                        {
                            m_requestStream.Close();
                            m_requestStream.Dispose();
                        }
                        if (m_request != null)
                        {
                            m_request.Abort();
                        }

                        lock (m_lock)
                        {
                            m_atLeastOneTransferHasFailed = true;
                        }
                    };
                    guardTimer.Start();
                   
                    try
                    {
                        m_requestStream.Write(rawData, 0, rawData.Length);
                    }
                    finally
                    {
                        guardTimer.Stop();
                        guardTimer.Dispose();
                    }

                    m_requestStream.Close();
                    m_requestStream.Dispose();

                    // Check server answer
                    WebResponse response = m_request.GetResponse();
                    Stream answerStream = response.GetResponseStream();
                    StreamReader answerReader = new StreamReader(answerStream);
                    string answer = answerReader.ReadToEnd();
                    answerReader.Close();
                    answerReader.Dispose();
                    answerStream.Close();
                    answerStream.Dispose();
                    response.Close();
                    response.Dispose();

                    // Aborting after the response has been read releases the connection held by
                    // this request object before the next upload creates a new one.
                    m_request.Abort();

                    // Only a body of exactly "false" counts as a rejection; any other reply,
                    // including an empty one, counts as success.
                    if (answer == "false")
                        return false;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Every failure in this attempt, including one set off by the guard timer's abort,
                // also sets the run-wide failure flag. That flag stays set even if a later retry
                // of the same photo succeeds.
                DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In TransferPhoto photoPath = " + photoPath + ", Exception: " + ex.Message + "\r\n");

                lock (m_lock)
                {
                    m_atLeastOneTransferHasFailed = true;
                }

                return false;
            }
            
        }
        #endregion Utilities

    }
}
