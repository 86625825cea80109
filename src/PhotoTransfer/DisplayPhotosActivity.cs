/*
 * Shows one album's photos in a grid so the user can pick photos to send. The album is a local
 * phone album, a Facebook album or the Instagram feed, chosen by the intent extras read in
 * OnCreate. OnResume builds or reuses the static AdapterPhoto and wires the static download events
 * and button clicks; OnPause and OnDestroy undo that wiring. Download events update the album
 * title and close the wait popup. Leaving the screen goes through the selection prompt, and
 * sending raises a navigation condition through the template base class.
 */
namespace PhotoTransfer
{
    using System;
    using System.Runtime;
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Graphics.Drawables;
    using Android.OS;
    using Android.Text;
    using Android.Views;
    using Android.Views.InputMethods;
    using Android.Widget;
    using Org.Json;
    using CommonTools;

    /**
        * Activity showing photos :
        * - from an album of the phone
        * - from an album of Facebook
        * - from Instagram feed
        */
    [Activity]
    public class DisplayPhotosActivity : TransferPhotoTemplateActivity
    {
        /// <summary>
        /// Reads the album choice from the intent and binds the views, but creates no adapter; that
        /// is left to OnResume, which runs after this on every return to the screen.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            TraceMemory(c_moduleName, m_dbgCount++, "OnCreate");

            OnCreateWithConfiguration(bundle, TemplateActivity.NavigationToolbarConfiguration.BackNavigation);

            SetCustomContent(Resource.Layout.DisplayPhotos);

            // Either extra may be missing and come back null; both null and empty album names fall
            // back to the default album title below.
            m_albumName = Intent.GetStringExtra("SelectedAlbum");
            m_albumId = Intent.GetStringExtra("SelectedAlbumId");

            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "SelectedAlbum = " + m_albumName 
                                                                                              + " albumId = " + m_albumId + "\r\n");

            TextView activity_title = (TextView)FindViewById(Resource.Id.activity_title);
            SetTextViewFont(activity_title);
            m_instagramBanner = (ImageView)FindViewById(Resource.Id.instagramBanner);

            // Album name
            m_albumTitle = (TextView)FindViewById(Resource.Id.albumTitle);
            if(m_albumName == null || m_albumName == "")
            {
                SetAlbumTitle(Resources.GetText(Resource.String.defaultAlbum));
            }
            else
            {
                SetAlbumTitle(m_albumName);
            }

            SetTextViewFont(m_albumTitle);

            // The mode flag and photo count come only from the intent; an intent without them is
            // treated as a local or Instagram album with a photo count of 0.
            m_InFacebookMode = Intent.GetBooleanExtra("InFacebookMode", false);
            m_facebookAlbumNbPhotos = Intent.GetIntExtra("FacebookAlbumNbPhotos", 0);

            if(m_InFacebookMode)
            {
                DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "We are in Facebook mode, albumId = " + m_albumId 
                                          + " has " + m_facebookAlbumNbPhotos + " photos\r\n");
            }

            // Instantiate the gridview
            m_gridview = FindViewById<GridView>(Resource.Id.gridview);

            m_selectAllButton = (ImageView)FindViewById(Resource.Id.selectAllButton);
            m_plusOrLogoutButton = (ImageView)FindViewById(Resource.Id.plusOrLogoutButton);

            m_sendLayout = (LinearLayout)FindViewById(Resource.Id.sendButtonLayout);
            m_sendButton = (TextView)FindViewById(Resource.Id.sendButton);
            SetTextViewFont(m_sendButton);

            // The selection count is global and not limited to this album, so the send button can
            // already be visible on arrival if photos were picked in other albums.
            UpdateSendButton();

            // The popup stays until OnReceivedFirstAlbumPhotos fires, or until OnResume reuses an
            // adapter whose download has already finished.
            DisplayWaitPopup("", Resources.GetString(Resource.String.waitPopupRetrieveAlbum));
        }

        /// <summary>
        /// Detaches every handler that OnResume attaches, so a paused activity gets no clicks or
        /// adapter events and a later resume does not attach them twice.
        /// </summary>
        protected override void OnPause()
        {
            UnregisterInstagramNotifications();

            if(m_photoAdapter != null)
            {
                m_photoAdapter.UnregisterEvents();
            }

            m_selectAllButton.Click -= SelectAllButtonClick;

            // Both handlers are removed because OnResume attaches only one of them, depending on
            // whether the album is Instagram; removing a handler that is not attached does
            // nothing.
            m_plusOrLogoutButton.Click -= InstagramLogoutButtonClick;
            m_plusOrLogoutButton.Click -= MorePhotoButtonClick;

            m_sendLayout.Click -= SendButtonClick;

            base.OnPause();
        }

        /// <summary>
        /// Resolves which adapter to show. A cached static adapter that belongs to a different
        /// album is disposed, and then the adapter is reused or built for Instagram, local or
        /// Facebook mode. Finally events and click handlers are attached.
        /// </summary>
        protected override void OnResume()
        {
            if(m_photoAdapter != null)
            {
                if(m_InFacebookMode)
                {
                    // In Facebook mode only the album id identifies the album; the cached adapter
                    // is dropped when the ids differ.
                    if(m_photoAdapter.AlbumId != m_albumId)
                    {
                        // Cache pour une autre album
                        CleanUp();

                        DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "In OnCreate set photoAdapter (Facebook mode) to null.\r\n");
                    }
                }
                else
                {
                    // Local mode
                    if
                        (
                            (m_albumId != null && m_albumId != "" && (m_photoAdapter.AlbumId != m_albumId))
                        ||
                            (m_albumName != null && (m_photoAdapter.AlbumName != m_albumName))
                    )
                    {
                            // Cache pour une autre album
                            CleanUp();

                            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "In OnCreate set photoAdapter (local mode) to null.\r\n");
                    }
                }
            }

            // These events are static, so removing before adding keeps at most one subscription
            // from this activity even if OnDestroy was skipped.
            AdapterPhoto.OnAlbumPhotosDownloadStarted -= OnAlbumPhotosDownloadStarted;
            AdapterPhoto.OnReceivedFirstAlbumPhotos -= OnReceivedFirstAlbumPhotos;
            AdapterPhoto.OnAlbumPhotosDownloadEnded -= OnAlbumPhotosDownloadEnded;

            AdapterPhoto.OnAlbumPhotosDownloadStarted += OnAlbumPhotosDownloadStarted;
            AdapterPhoto.OnReceivedFirstAlbumPhotos += OnReceivedFirstAlbumPhotos;
            AdapterPhoto.OnAlbumPhotosDownloadEnded += OnAlbumPhotosDownloadEnded;

            // Null here either on the first visit or because the cached adapter was just cleaned
            // up for another album.
            if(m_photoAdapter == null)
            {
                DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "In OnCreate photoAdapter is null\r\n");

                // Instagram mode is chosen only by the exact album name "Instagram"; an adapter is
                // built only when already connected and the controller's image list is non-empty.
                // Otherwise the grid stays empty until a later resume.
                if(m_albumName == "Instagram")
                {
                    DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Instagram mode\r\n");

                    if(ControllerInstagram.Instance.IsConnected())
                    {
                        DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Connected to Instagram(" 
                                                    + ControllerInstagram.Instance.UserName + ")\r\n");
                        // we want to see the result
                        if(ControllerInstagram.Instance.ImagesList != null && ControllerInstagram.Instance.ImagesList.Count != 0)
                        {
                            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO
                                                    , "Create a new one for Instagram case\r\n");
                            m_photoAdapter = new AdapterPhoto(this, ControllerInstagram.Instance.ImagesList);

                            SetPhotoGridAdapter(m_photoAdapter);
                        }
                        else
                        {
                            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.WARNING, "Instagram image list is empty\r\n");
                        }
                    }
                }
                else if(!m_InFacebookMode)
                {
                    DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Create a new one for local case\r\n");
                    // The local album adapter is built on a worker task. The grid is set and
                    // events registered in the continuation on the UI thread, because
                    // m_photoAdapter may still be null when the RegisterEvents check further down
                    // runs.
                    Task taskInitializeAlbum = new Task
                    (
                        () =>
                        {
                            m_photoAdapter = new AdapterPhoto(this, m_albumName, m_albumId);
                        }
                    );
                    if(taskInitializeAlbum != null)
                    {
                        taskInitializeAlbum.ContinueWith
                        (
                            (task) =>
                            {
                                // UI initialization need to be run on the UI thread
                                RunOnUiThread
                                (
                                    () =>
                                    {
                                        SetPhotoGridAdapter(m_photoAdapter);
                                        m_photoAdapter.RegisterEvents();
                                    }
                                );
                            }
                        );

                        taskInitializeAlbum.Start();
                    }
                }
                else
                {
                    DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "In OnCreate photoAdapter is null => Create a new one for Facebook case\r\n");
                    // In Facebook mode the adapter gets the album id and the photo count read from
                    // the intent in OnCreate.
                    m_photoAdapter = new AdapterPhoto(this, m_albumId, m_facebookAlbumNbPhotos);
                    SetPhotoGridAdapter(m_photoAdapter);
                }
            }
            else
            {
                DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "In OnCreate photoAdapter is NOT null\r\n");

                // The static adapter can outlive the activity that created it, so it is pointed
                // back at this instance before reuse.
                m_photoAdapter.OwnerActivity = this;

                m_photoAdapter.ResumeThumbnailManagerMainTask();

                // If the thumbnail list is still downloading, the title goes back to its
                // "retrieving" form; otherwise nothing more will arrive, so the wait popup from
                // OnCreate is closed here.
                if(ThumbnailManager.Instance.ThumbnailListStatus == ThumbnailManager.EThumbnailListStatus.Downloading)
                {
                    OnAlbumPhotosDownloadStarted();
                }
                else
                {
                    HideWaitPopup();
                }

                SetPhotoGridAdapter(m_photoAdapter);
            }

            // In Instagram mode the plus button becomes a logout button, and its click handler is
            // switched to match below.
            if(m_albumName == "Instagram")
            {
                m_plusOrLogoutButton.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.unplugger));
            }

            // Runs on every resume and does nothing unless the album is Instagram; it is
            // registered before Authentify so that the browser-needed callback is in place.
            RegisterInstagramNotifications();

            if(m_photoAdapter != null)
            {
                m_photoAdapter.RegisterEvents();
            }

            m_selectAllButton.Click += SelectAllButtonClick;

            // Instagram mode
            if(m_albumName == "Instagram")
            {       
                m_plusOrLogoutButton.Click += InstagramLogoutButtonClick;

                // A missing connection starts authentication; the controller answers through
                // OnWebBrowserNeeded, which opens the login web view.
                if(!ControllerInstagram.Instance.IsConnected())
                {
                    DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Request connection to Instagram\r\n");
                    ControllerInstagram.Instance.Authentify(); // ask credentials
                }
            }
            else
            {
                m_plusOrLogoutButton.Click += MorePhotoButtonClick;
            }

            m_sendLayout.Click += SendButtonClick;

            base.OnResume();
        }

        /// <summary>
        /// Detaches the grid and the static download events, but keeps the static adapter so a
        /// later instance for the same album can reuse it.
        /// </summary>
        protected override void OnDestroy()
        {
            UnsetPhotoGridAdapter();

            m_plusOrLogoutButton.SetImageDrawable(null);

            AdapterPhoto.OnAlbumPhotosDownloadStarted -= OnAlbumPhotosDownloadStarted;
            AdapterPhoto.OnReceivedFirstAlbumPhotos -= OnReceivedFirstAlbumPhotos;
            AdapterPhoto.OnAlbumPhotosDownloadEnded -= OnAlbumPhotosDownloadEnded;

            base.OnDestroy();
        }

        /**
            * 
            * @param[in] title -> title
            */
        private void SetAlbumTitle(String title)
        {
            // Showing the text "Instagram" hides the text view and shows the banner image in its
            // place; any other title, such as the "retrieving" form, shows the text and hides the
            // banner.
            m_albumTitle.Text = title;

            if(m_albumTitle.Text == "Instagram")
            {
                m_albumTitle.Visibility = ViewStates.Invisible;

                m_instagramBanner.Visibility = ViewStates.Visible;
            }
            else
            {
                m_albumTitle.Visibility = ViewStates.Visible;

                m_instagramBanner.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// Static because the adapter is static; it unregisters and disposes the shared adapter,
        /// and does nothing when there is none.
        /// </summary>
        public static void CleanUp()
        {
            if(m_photoAdapter != null)
            {
                m_photoAdapter.UnregisterEvents();
                m_photoAdapter.Dispose();
                m_photoAdapter = null;
            }
        }

        /**
            * @brief Register to Instagram related callbacks
            */ 
        private void RegisterInstagramNotifications()
        {
            // Unregistering first keeps the controller from holding duplicate delegates of this
            // activity across resumes.
            if(m_albumName == "Instagram")
            {
                UnregisterInstagramNotifications();
                ControllerInstagram.Instance.OnWebBrowserNeeded += OnWebBrowserNeeded;
                ControllerInstagram.Instance.OnAccessTokenRequestFailed += OnAccessTokenRequestFailed;
                ControllerInstagram.Instance.OnDisconnected += OnDisconnectedFromInstagram;
            }
        }

        /**
            * @brief Unregister Instagram related callbacks
            */ 
        private void UnregisterInstagramNotifications()
        {
            if(m_albumName == "Instagram")
            {
                ControllerInstagram.Instance.OnWebBrowserNeeded -= OnWebBrowserNeeded;
                ControllerInstagram.Instance.OnAccessTokenRequestFailed -= OnAccessTokenRequestFailed;
                ControllerInstagram.Instance.OnDisconnected -= OnDisconnectedFromInstagram;
            }
        }

        /// <summary>
        /// Toggles between selecting and clearing every photo of the adapter and swaps the checkbox
        /// icon, then refreshes the grid so the cells redraw their selection state.
        /// </summary>
        private void SelectAllButtonClick(object sender, System.EventArgs e)
        {
            // No album shown yet (still loading) or any more (logged out): nothing to select
            if(m_photoAdapter == null)
            {
                return;
            }

            // m_showingSelectAll true means the icon offers "select all": a click selects
            // everything, and the next click clears it.
            if(m_showingSelectAll)
            {
                m_photoAdapter.SelectAllPhotos(true);
                m_showingSelectAll = false;
                m_selectAllButton.SetImageResource(Resource.Drawable.cocheinit);
            }
            else
            {
                m_photoAdapter.SelectAllPhotos(false);
                m_showingSelectAll = true;
                m_selectAllButton.SetImageResource(Resource.Drawable.cocheblanche);
            }

            ((AdapterPhoto)m_gridview.Adapter).NotifyDataSetChanged();
        }

        /// <summary>
        /// Pauses thumbnail loading and goes straight back through the base class, skipping the
        /// selection prompt of the overridden OnBackButtonClick.
        /// </summary>
        private void MorePhotoButtonClick(object sender, System.EventArgs e)
        {
            System.GC.Collect();
            ConditionEventArgs args;
            if(!m_InFacebookMode)
            {
                args = new ConditionEventArgs("DisplayLocalAlbum", "");
            }
            else
            {
                args = new ConditionEventArgs("DisplayFacebookAlbum", "");
            }

            System.GC.Collect();
            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Call OnBackButtonClick from plusOrLogoutButton.Click\r\n");
            ThumbnailManager.Instance.Pause();
            base.OnBackButtonClick(sender, e);
        }

        /// <summary>
        /// After revoking, the grid is detached before the adapter is disposed, so the grid no
        /// longer uses it; later Select All clicks then return early on the null adapter.
        /// </summary>
        private void InstagramLogoutButtonClick(object sender, System.EventArgs e)
        {
            ControllerInstagram.Instance.Revoke();

            UnsetPhotoGridAdapter();
            CleanUp();
        }

        /// <summary>
        /// Clears the album cache and drops the adapter reference, then raises SendPhotos for local
        /// albums or RetrieveSocialNetworkPhoto for Facebook and Instagram.
        /// </summary>
        private void SendButtonClick(object sender, System.EventArgs e)
        {
            DisplayAlbumsActivity.FlushCacheAlbum();

            if(m_photoAdapter != null)
            {
                m_photoAdapter = null;
                DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "In sendbutton.Click delegate set photoAdapter to null.\r\n");
            }

            ConditionEventArgs args = null;

            if(!m_InFacebookMode && m_albumName != "Instagram")
            {
                args = new ConditionEventArgs("SendPhotos", "");
            }
            else
            {
                args = new ConditionEventArgs("RetrieveSocialNetworkPhoto", "");
            }

            this.OnNextButtonClick(this, args);
        }

        /**
            * @brief The webview is needed to authentify
            * 
            * @param url -> WebAuthentication.uri to use with the WebView to make the authentification
            */ 
        private void OnWebBrowserNeeded(string url)
        {
            // Launch an activity that will load the url in a WebView to make the authentification
            ConditionEventArgs args = new ConditionEventArgs("NeedWebViewToLogin", "");
            // The login activity reads the authentication address from the "Url" extra of the
            // condition.
            args.AddExtraData("Url", url);

            OnNextButtonClick(this, args);
        }

        private void OnAccessTokenRequestFailed(int statusCode, string error)
        {
            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "OnAccessTokenRequestFailed called.\r\n");
        }

        private void OnDisconnectedFromInstagram()
        {
            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "OnDisconnectedFromInstagram called.\r\n");
        }

        private void OnAlbumPhotosDownloadStarted()
        {
            // Download events are raised by the static adapter and may not arrive on the UI
            // thread, so the title change is posted to it.
            RunOnUiThread
            (
                () =>
                {
                    if(m_albumName == null || m_albumName == "")
                    {
                        SetAlbumTitle(Resources.GetText(Resource.String.retrieving) + " " + Resources.GetText(Resource.String.defaultAlbum));
                    }
                    else
                    {
                        SetAlbumTitle(Resources.GetText(Resource.String.retrieving) + " " + m_albumName);
                    }
                }
            );
        }

        /// <summary>
        /// The first batch is enough to show something, so the wait popup closes here rather than
        /// when the download ends.
        /// </summary>
        private void OnReceivedFirstAlbumPhotos()
        {
            RunOnUiThread
            (
                () =>
                {
                    HideWaitPopup();
                }
            );
        }

        /// <summary>
        /// Puts back the plain album title that OnAlbumPhotosDownloadStarted replaced with its
        /// "retrieving" form.
        /// </summary>
        private void OnAlbumPhotosDownloadEnded()
        {
            RunOnUiThread
            (
                () =>
                {
                    if(m_albumName == null || m_albumName == "")
                    {
                        SetAlbumTitle(Resources.GetText(Resource.String.defaultAlbum));
                    }
                    else
                    {
                        SetAlbumTitle(m_albumName);
                    }
                }
            );
        }

        /// <summary>
        /// With photos selected in this album, asks whether to keep them before leaving; the sender
        /// and args are stored because the popup answers later through OnYesPressed or OnNoPressed.
        /// </summary>
        public override void OnBackButtonClick(object sender, System.EventArgs e)
        {
            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Call OnBackButtonClick from override OnBackButtonClick\r\n");

            if(m_photoAdapter != null && m_photoAdapter.GetNbSelectedImagesInThisAlbum() > 0)
            {
                m_sender = sender;
                m_eventArgs = e;

                // Display alert only if photos are selected
                PopupMessageBox.Show
                (
                    this,
                    "",
                    Resources.GetText(Resource.String.backRequestUnselectItems),
                    PopupMessageBox.EType.YesNo,
                    null,
                    new PopupMessageBox.YesPressed(OnYesPressed),
                    new PopupMessageBox.NoPressed(OnNoPressed),
                    null
                );
            }
            // No selection -> back immediately
            else
            {
                // With no adapter or no selection in this album there is nothing to keep, so the
                // "No" path runs at once.
                OnNoPressed();
            }
        }

        /// <summary>
        /// Yes keeps the selection: thumbnail loading is paused and the base back navigation runs
        /// with the stored sender and args.
        /// </summary>
        public void OnYesPressed()
        {
            System.GC.Collect();
            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Call OnBackButtonClick from OnYesPressed\r\n");
            ThumbnailManager.Instance.Pause();
            base.OnBackButtonClick(m_sender, m_eventArgs);
        }

        /// <summary>
        /// No first unselects this album's photos, then leaves the same way as the Yes path.
        /// </summary>
        public void OnNoPressed()
        {
            if(m_photoAdapter != null)
            {
                m_photoAdapter.UnselectPhotosFromThisAlbum();
            }

            System.GC.Collect();
            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Call OnBackButtonClick from OnNoPressed\r\n");
            ThumbnailManager.Instance.Pause();
            base.OnBackButtonClick(m_sender, m_eventArgs);
        }

        /// <summary>
        /// The adapter also acts as the grid's recycler and scroll listener, so all three are set
        /// together, and the static field is updated to the same instance.
        /// </summary>
        protected void SetPhotoGridAdapter(AdapterPhoto photoAdapter)
        {
            m_photoAdapter = photoAdapter;
            m_gridview.Adapter = photoAdapter;
            m_gridview.SetRecyclerListener(photoAdapter);
            m_gridview.SetOnScrollListener(photoAdapter);

            ((AdapterPhoto)m_gridview.Adapter).NotifyDataSetChanged();
        }

        /// <summary>
        /// Detaches only the adapter and scroll listener; the static adapter itself is left alone
        /// for CleanUp.
        /// </summary>
        protected void UnsetPhotoGridAdapter()
        {
            m_gridview.Adapter = null;
            m_gridview.SetOnScrollListener(null);
        }

        /// <summary>
        /// Counts selected images across all albums: 0 hides the button, 1 uses the singular text,
        /// and for example 3 fills the plural format with 3.
        /// </summary>
        public void UpdateSendButton()
        {
            int nbSelectedPhotos = ControllerSelectedImages.Instance.GetSelectedImagesCount("");

            DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "In UpdateSendButton, nbSelectedPhotos = " + nbSelectedPhotos + " ");

            if(nbSelectedPhotos == 0)
            {
                m_sendLayout.Visibility = ViewStates.Gone;
            }
            else if(nbSelectedPhotos == 1)
            {
                m_sendButton.Text = Resources.GetText(Resource.String.sendOnePhoto);
                m_sendLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                m_sendButton.Text = String.Format(Resources.GetText(Resource.String.sendSeveralPhotos), nbSelectedPhotos); 
                m_sendLayout.Visibility = ViewStates.Visible;
            }
        }

        // Members
        private int                 m_dbgCount              = 0;
        private string              c_moduleName            = "DisplayPhotosActivity";
        /// <summary>
        /// Static so that one adapter, with its thumbnails and selection, is shared across activity
        /// instances; OnResume checks its album id and name against this instance's album before
        /// reusing it.
        /// </summary>
        protected static AdapterPhoto m_photoAdapter        = null;
        private GridView            m_gridview              = null;
        private LinearLayout        m_sendLayout            = null;
        private TextView            m_sendButton            = null;
        private TextView            m_albumTitle            = null;
        private ImageView           m_instagramBanner       = null;
        private ImageView           m_selectAllButton       = null;
        private ImageView           m_plusOrLogoutButton    = null; // plus permet d'avoir plus de photo / logout pour sortir d'instagram

        private string              m_albumName             = null;
        private string              m_albumId               = null;
        private bool                m_InFacebookMode        = false;
        private int                 m_facebookAlbumNbPhotos = 0;
        /// <summary>
        /// Tracks what the Select All icon currently offers; it starts as "select all".
        /// </summary>
        private bool                m_showingSelectAll      = true;

        /** Members for optionnal back mechanism */
        private System.Object       m_sender                = null;
        /// <summary>
        /// Set only when the selection prompt is shown, and passed to the base back navigation by
        /// OnYesPressed and OnNoPressed.
        /// </summary>
        private EventArgs           m_eventArgs             = null;
    }
}
