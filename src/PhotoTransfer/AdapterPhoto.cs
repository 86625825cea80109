using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Provider;
using Android.Runtime;
using Android.Widget;
using PhotoTransfer;
using System.Diagnostics;
using Android.Views;
using Android.App;
using Android.Database;

namespace PhotoTransfer
{
    /// <summary>
    /// Grid adapter whose rows live in the ThumbnailManager singleton, so Count and the indexer
    /// read its list, and every constructor replaces that shared list. The adapter also handles
    /// clicks, recycled views and scroll events for the grid.
    /// </summary>
    public class AdapterPhoto : BaseAdapter<StatedImage>, Android.Views.View.IOnClickListener, AbsListView.IRecyclerListener, AbsListView.IOnScrollListener
    {
        // Events 
        public delegate void AlbumPhotosDownloadStarted();
        public delegate void ReceivedFirstAlbumPhotos();
        public delegate void AlbumPhotosDownloadEnded();

        /// <summary>
        /// Static, so subscribers hear these events from every adapter instance.
        /// </summary>
        public static event AlbumPhotosDownloadStarted OnAlbumPhotosDownloadStarted;
        public static event ReceivedFirstAlbumPhotos OnReceivedFirstAlbumPhotos;
        public static event AlbumPhotosDownloadEnded OnAlbumPhotosDownloadEnded;
        private string moduleName = "PhotoAdapter";
        DisplayPhotosActivity m_ownerActivity = null;

        private int dbgCount = 0;

        #region properties

        public DisplayPhotosActivity OwnerActivity
        {
            get
            {
                return m_ownerActivity;
            }
            set
            {
                m_ownerActivity = value;
            }
        }

        public GridView GridView { get; set; }

        public LayoutInflater Inflater { get; set; }

        // Album name (local albums or Facebook)
        public string AlbumName { get; set; }

        // Album identifier
        public string AlbumId { get; set; }

        /// <summary>
        /// -1 until the first OnScroll call.
        /// </summary>
        private int m_firstVisibleItem = -1;
        private int m_visibleItemCount = -1;
        private int m_totalItemCount = -1;

        #endregion

        private void CommonInitializer(DisplayPhotosActivity ownerActivity)
        {
            m_ownerActivity = ownerActivity;
            GridView = m_ownerActivity.FindViewById<GridView>(Resource.Id.gridView);
            Inflater = LayoutInflater.From(m_ownerActivity);
        }

        // Local images album
        public AdapterPhoto(DisplayPhotosActivity ownerActivity, string localAlbumName, string localAlbumId)
        {
            // Common
            CommonInitializer(ownerActivity);

            // Name and Id
            AlbumName = localAlbumName;
            AlbumId = localAlbumId;

            ControllerSelectedImages.Instance.InSocialNetworkMode = false;

            m_facebookAlbumNbPhotos = 0;

            if (OnAlbumPhotosDownloadStarted != null)
                OnAlbumPhotosDownloadStarted();

            // Data Source
            BuildAlbumImagesListFromLocal(localAlbumName);
            //
            ResumeThumbnailManagerMainTask();
        }

        private int m_facebookAlbumNbPhotos = 0;

        // Facebook Images Album
        public AdapterPhoto(DisplayPhotosActivity ownerActivity, string facebookAlbumId, int facebookAlbumNbPhotos)
        {
            // Common
            CommonInitializer(ownerActivity);

            // Name
            AlbumName = "Facebook";
            AlbumId = facebookAlbumId;

            // In Facebook mode
            ControllerSelectedImages.Instance.InSocialNetworkMode = true;

            // After having obtained the list of images urls
            if (facebookAlbumId != null && facebookAlbumId != "")
            {
                // One placeholder per announced photo, all keyed by the album id, so Count is
                // known before any URL arrives. A null or empty id leaves the shared list
                // untouched and requests nothing.
                m_facebookAlbumNbPhotos = facebookAlbumNbPhotos;

                ThumbnailManager.Instance.ClearList();

                for (int i = 0; i < m_facebookAlbumNbPhotos; i++)
                {
                    ThumbnailManager.Instance.AddThumbnail(new StatedImage(facebookAlbumId, StatedImage.EImageType.Facebook));
                }
                //
                ResumeThumbnailManagerMainTask();

                if (OnAlbumPhotosDownloadStarted != null)
                    OnAlbumPhotosDownloadStarted();

                // Handlers are attached before the URL request so no load event is lost.
                RegisterEvents();

                ControllerFacebook.Instance.RequestImagesUrl(facebookAlbumId);
            }
        }

        public AdapterPhoto(DisplayPhotosActivity ownerActivity, List<StatedImage> instagramImages)
        {
            // Common
            CommonInitializer(ownerActivity);

            AlbumName = "Instagram";
            AlbumId = "Instagram";

            // In social network mode
            ControllerSelectedImages.Instance.InSocialNetworkMode = true;

            // Cleared even when the list is null, which leaves an empty grid.
            ThumbnailManager.Instance.ClearList();
            if (instagramImages != null)
            {
                foreach (StatedImage theImage in instagramImages)
                {
                    // Add Thumbnails in the ThumbnailsManager
                    ThumbnailManager.Instance.AddThumbnail(theImage);
                }
            }
            //
            ResumeThumbnailManagerMainTask();

            if (OnAlbumPhotosDownloadStarted != null)
                OnAlbumPhotosDownloadStarted();

            RegisterEvents();
        }

        bool m_visibleItemsInitialisedInThumbnailManager = false;

        // Called when entering new activity (not necessary to do the same when resuming an activity, obvioulsy)
        public void ResumeThumbnailManagerMainTask()
        {
            // Cleared so the next OnScroll with a non-zero visible count pushes the visible range
            // to ThumbnailManager once more.
            m_visibleItemsInitialisedInThumbnailManager = false;

            // Restart the ThumbnailManager
            ThumbnailManager.Instance.Resume();
        }

        // Release the owner activity and the thumbnails list
        public new void Dispose()
        {
            m_ownerActivity = null;
            ThumbnailManager.Instance.ClearList();
            base.Dispose();
        }

        // To remove all registered events
        public void UnregisterEvents()
        {
            // Events
            ThumbnailManager.Instance.OnImageLoaded -= new ThumbnailManager.ImageLoaded(OnImageLoaded);
            ThumbnailManager.Instance.OnAllImagesLoaded -= new ThumbnailManager.AllImagesLoaded(OnAllImagesLoaded);
        }

        /// <summary>
        /// Removing a handler that was never added does nothing, and delegates built from the same
        /// method and target compare equal, so each handler stays attached at most once.
        /// </summary>
        public void RegisterEvents()
        {
            // Unregister to avoid double events, just in case : (unregister before register !!)
            UnregisterEvents();
            //
            ThumbnailManager.Instance.OnImageLoaded += new ThumbnailManager.ImageLoaded(OnImageLoaded);
            ThumbnailManager.Instance.OnAllImagesLoaded += new ThumbnailManager.AllImagesLoaded(OnAllImagesLoaded);
        }

        #region Event Handlers

        /// <summary>
        /// Raised by ThumbnailManager, possibly off the UI thread, so the adapter refresh is posted
        /// to the UI thread. OnReceivedFirstAlbumPhotos fires for every loaded image, not only the
        /// first.
        /// </summary>
        void OnImageLoaded(StatedImage receivedImage)
        {
            // Force UI reloading
            m_ownerActivity.RunOnUiThread(() =>
            {
                NotifyDataSetChanged();

                if (OnReceivedFirstAlbumPhotos != null)
                    OnReceivedFirstAlbumPhotos();
            }
            );
        }

        void OnAllImagesLoaded()
        {
            m_ownerActivity.RunOnUiThread(() =>
            {
                NotifyDataSetChanged();  // Redrawing, now that new thumbnail data have been retrieved
                if (OnAlbumPhotosDownloadEnded != null)
                    OnAlbumPhotosDownloadEnded();
            }
            );
        }

        #endregion

        // Build album images list with only thumbnails, from local storage
        void BuildAlbumImagesListFromLocal(string albumName)
        {
            ContentResolver cr = m_ownerActivity.ContentResolver;
            ICursor imageCursor;

            // A null or empty name queries every image on external storage. Rows are sorted by
            // date taken, newest first.
            if (albumName != null && albumName != "")
            {
                string[] projection = { BaseColumns.Id, MediaStore.Images.ImageColumns.BucketDisplayName, MediaStore.Images.ImageColumns.BucketId, Android.Provider.MediaStore.Images.Media.InterfaceConsts.Data, "datetaken" };
                // The album name is bound through the "?" placeholder, so it is never parsed as
                // SQL.
                imageCursor = cr.Query(MediaStore.Images.Media.ExternalContentUri, projection, "bucket_display_name = ?", new string[] { albumName }, "DateTaken DESC");
            }
            else
            {
                string[] projection = { BaseColumns.Id, MediaStore.Images.ImageColumns.BucketDisplayName, MediaStore.Images.ImageColumns.BucketId, Android.Provider.MediaStore.Images.Media.InterfaceConsts.Data, "datetaken" };
                imageCursor = cr.Query(MediaStore.Images.Media.ExternalContentUri, projection, null, null, "DateTaken DESC");
            }

            // Make things
            ThumbnailManager.Instance.ClearList();
            // An empty result leaves the list empty.
            if (imageCursor.MoveToFirst())
            {
                // Scanning all the images to create new entries in the Thumbnails list.
                do
                {
                    int id = imageCursor.GetInt(imageCursor.GetColumnIndex(BaseColumns.Id));
                    string bucket_id = imageCursor.GetString(imageCursor.GetColumnIndex(MediaStore.Images.ImageColumns.BucketId));
                    // adding an item in the list.
                    ThumbnailManager.Instance.AddThumbnail(new StatedImage(id /* id as the key */, bucket_id, imageCursor.GetString(imageCursor.GetColumnIndex(Android.Provider.MediaStore.Images.Media.InterfaceConsts.Data)), StatedImage.EImageType.Local));

                } while (imageCursor.MoveToNext());
            }
            imageCursor.Close();
        }

        public int GetNbSelectedImagesInThisAlbum()
        {
            return ControllerSelectedImages.Instance.GetSelectedImagesCount(AlbumId);
        }
        #region Base Adapter subclass
        // BaseAdapter --------------------------------------------------

        public override int Count
        {
            get
            {
                return ThumbnailManager.Instance.GetThumbnailCount();
            }
        }

        public override StatedImage this[int position]
        {
            get
            {
                return ThumbnailManager.Instance.GetThumbnail(position);
            }
        }


        public override long GetItemId(int position)
        {
            // Every item reports id 0, so ids do not tell items apart.
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder viewHolder;

            try
            {
                StatedImage aStatedImage = null;

                // Handle case when we have just changed the array of image associated with albums and not yet refilled !
                if (position < ThumbnailManager.Instance.GetThumbnailCount())
                {
                    aStatedImage = ThumbnailManager.Instance.GetThumbnail(position);
                }

                if (convertView == null)
                {
                    // inflate the photo item layout
                    convertView = Inflater.Inflate(Resource.Layout.item_photo, parent, false);

                    viewHolder = new ViewHolder();

                    viewHolder.thumbnailView = convertView.FindViewById<ImageView>(Resource.Id.holder);
                    viewHolder.overlayView = convertView.FindViewById<ImageView>(Resource.Id.overlay);

                    // Storing the object in the list row tag.
                    convertView.Tag = viewHolder;
                }
                else
                {
                    // else re uses
                    viewHolder = (ViewHolder)convertView.Tag;
                }

                // bind data, passing the current position to the holder
                viewHolder.thumbnailView.SetTag(Resource.Id.photAlbumIndex, position);

                if (aStatedImage != null)
                {
                    // A recycled bitmap cannot be drawn, so it gets the same treatment as a
                    // missing thumbnail.
                    if (aStatedImage.Thumbnail != null && aStatedImage.Thumbnail.IsRecycled == false)
                    {
                        viewHolder.thumbnailView.SetImageBitmap(aStatedImage.Thumbnail);
                    }
                    else
                    {
                        // Ensure that the image being loaded is associated with the current ImageView - for animations
                        aStatedImage.DestinationImageView = viewHolder.thumbnailView;
                        // Set buffer image in waiting for its thumbnail
                        viewHolder.thumbnailView.SetImageResource(Resource.Drawable.ic_launcher);
                    }
                }
                else
                {
                    CommonTools.DebugTrace.Instance.Write(moduleName, dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "StatedImage is NULL in GetView\r\n");
                    viewHolder.thumbnailView.SetImageResource(Resource.Drawable.ic_launcher);
                }

                viewHolder.thumbnailView.SetOnClickListener(this);

                // Overlay showing tickbox
                if (aStatedImage != null && aStatedImage.Selected)
                {
                    viewHolder.overlayView.SetImageResource(Resource.Drawable.android_small_ok);
                }
                else
                {
                    // Resource 0 clears the tick a recycled view may still show from its previous
                    // item.
                    viewHolder.overlayView.SetImageResource(0);
                }

                // return the view
                return convertView;
            }
            catch (System.OutOfMemoryException oome)
            {
                CommonTools.DebugTrace.Instance.Write(moduleName, dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "In GetView, Exception:" + oome.Message + "\r\n");
                // Logs, asks for a collection, and returns whatever view exists so one failed row
                // does not end the scroll.
                System.GC.Collect();
                return convertView;
            }
            catch (System.Exception ex)
            {
                CommonTools.DebugTrace.Instance.Write(moduleName, dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "In GetView, Exception:" + ex.Message + "\r\n");
                return convertView;
            }
        }

        /// <summary>
        /// Drops bitmap references from views leaving the screen so they do not keep thumbnails
        /// alive.
        /// </summary>
        public void OnMovedToScrapHeap(View view)
        {
            ImageView thumbnailView =
                view.FindViewById<ImageView>(PhotoTransfer.Resource.Id.holder);
            ImageView overlayView = view.FindViewById<ImageView>(PhotoTransfer.Resource.Id.overlay);
            if (thumbnailView != null)
            {
                thumbnailView.SetImageBitmap(null);
            }
            if (overlayView != null)
            {
                overlayView.SetImageBitmap(null);
            }
        }

        #endregion

        public void OnClick(View v)
        {
            // Assumes v is a thumbnail ImageView tagged with its boxed position in GetView.
            int position = (int)((ImageView)v).GetTag(Resource.Id.photAlbumIndex);

            ToggleState(position);

            NotifyDataSetChanged();
        }

        public void UnselectPhotosFromThisAlbum()  // Deselect every image of the selectedImagesList that belongs to this album
        {
            ControllerSelectedImages.Instance.Clean(AlbumId);

            m_ownerActivity.UpdateSendButton();
        }

        // Select or unselect all photos of the displayed album
        public void SelectAllPhotos(bool selected)
        {
            int nbItems = ThumbnailManager.Instance.GetThumbnailCount();
            for (int pos = 0; pos < nbItems; pos++)
            {
                var aStatedImage = ThumbnailManager.Instance.GetThumbnail(pos);
                // Items without a full-size source are skipped. Selection uses the adapter's
                // AlbumId, whereas ToggleState uses the image's own AlbumId.
                if (aStatedImage.FullSizeImageSource != null)
                {
                    if (selected)
                    {
                        ControllerSelectedImages.Instance.SelectImage(aStatedImage, AlbumId);
                    }
                    else
                    {
                        ControllerSelectedImages.Instance.UnselectImage(aStatedImage);
                    }
                }
            }
             
            OwnerActivity.UpdateSendButton();
        }

        public void ToggleState(int position)
        {
            // Timing is only written to the debug trace.
            Stopwatch chrono = new Stopwatch();
            chrono.Start();

            StatedImage aStatedImage = ThumbnailManager.Instance.GetThumbnail(position);

            // Taps on images whose thumbnail has not loaded yet are ignored.
            if (aStatedImage.Thumbnail != null)  // Do not act on the images the thumbnail of which has not been retrieved from its source yet
            {
                if (aStatedImage.Selected)
                {
                    ControllerSelectedImages.Instance.UnselectImage(aStatedImage);
                }
                else
                {
                    // Add to list of newly selected images
                    ControllerSelectedImages.Instance.SelectImage(aStatedImage, aStatedImage.AlbumId);
                }

                OwnerActivity.UpdateSendButton();
            }


            var elapsed = chrono.ElapsedMilliseconds;
            CommonTools.DebugTrace.Instance.Write(moduleName, dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "ToogleState duration = " + elapsed + "\r\n");
        }

        #region IOnScrollListener Members

        public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)  // params are useful to identify visible thumbnails
        {
            // Kept so OnScrollStateChanged can send the range when scrolling stops.
            m_firstVisibleItem = firstVisibleItem;
            m_visibleItemCount = visibleItemCount;
            m_totalItemCount = totalItemCount;

            // Used to update the visible thumbnails the first time
            if (!m_visibleItemsInitialisedInThumbnailManager)
            {
                if (m_visibleItemCount != 0)  // Avoid an exception/crash if thumbnails not received yet
                {
                    // Set only once items are visible, because OnScroll can fire with zero visible
                    // items before any thumbnail exists.
                    m_visibleItemsInitialisedInThumbnailManager = true;

                    // No resumption instruction, otherwise thumbnails are updated only when actually scrolling !
                    // Set boundaries of visible thumbnails
                    ThumbnailManager.Instance.SetVisibleThumbnails(m_firstVisibleItem, m_firstVisibleItem + m_visibleItemCount - 1);
                }
            }
        }

        public void OnScrollStateChanged(AbsListView view, ScrollState scrollState)
        {
            switch (scrollState) 
            {
                // When scrolling stops, the visible range saved by OnScroll is sent first and
                // loading resumes on it.
                case ScrollState.Idle: // No more scroll in the grid

                    // Set boundaries of visible thumbnails
                    ThumbnailManager.Instance.SetVisibleThumbnails(m_firstVisibleItem, m_firstVisibleItem + m_visibleItemCount - 1);

                    // Update visible thumbnails when no more scrolling
                    ThumbnailManager.Instance.Resume();

                    break;

                // Loading is paused while the grid moves and resumes only once it goes idle.
                case ScrollState.TouchScroll: // Grid being scrolled (user is touching the screen for scroll)
                case ScrollState.Fling: // Grid being scrolled (user is NOT touching the screen any more, but still scrolling)

                    // Let's stop the thumbnail manager task
                    ThumbnailManager.Instance.Pause();

                    break;

                default:
                    break;
            }
        }

        #endregion
    }
}
