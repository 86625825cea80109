using System.Threading;
using System.Threading.Tasks;

using CommonTools;

namespace PhotoTransfer
{
	/// <summary>
	/// Keeps the list of images shown in the photos grid, and loads their thumbnails in a background task:
	/// the visible ones first, then the others. The task is paused and resumed by the grid.
	/// </summary>
	public class ThumbnailManager
	{
		private const string c_moduleName = "ThumbnailManager";
		private int m_dbgCount = 0;

		private static ThumbnailManager m_instance = null;

		public enum EThumbnailListStatus
		{
			Idle,
			Downloading
		}

		public delegate void ImageLoaded (StatedImage image);
		public delegate void AllImagesLoaded ();

		public event ImageLoaded OnImageLoaded;
		public event AllImagesLoaded OnAllImagesLoaded;

		public EThumbnailListStatus ThumbnailListStatus { get; private set; }

		private LockedStatedImageList m_thumbnailList = new LockedStatedImageList ();
		private int m_firstVisibleThumbnail = 0;
		/// <summary>
		/// last below first means there is no visible range, so nothing is loaded until
		/// SetVisibleThumbnails is called.
		/// </summary>
		private int m_lastVisibleThumbnail = -1;
		private ManualResetEventSlim m_running = new ManualResetEventSlim (false);
		private AutoResetEvent m_workAdded = new AutoResetEvent (false);
		private Task m_mainTask = null;

		public static ThumbnailManager Instance
		{
			get
			{
				if (m_instance == null)
				{
					m_instance = new ThumbnailManager ();
				}
				return m_instance;
			}
		}

		public void ClearList ()
		{
			m_thumbnailList.Clear ();
			m_thumbnailList.TrimExcess ();
			// Back to the empty range, so loading waits until the grid reports its visible
			// thumbnails again.
			m_firstVisibleThumbnail = 0;
			m_lastVisibleThumbnail = -1;
		}

		public void AddThumbnail (StatedImage image)
		{
			m_thumbnailList.Add (image);
			m_workAdded.Set ();
		}

		public StatedImage GetThumbnail (int index)
		{
			return m_thumbnailList [index];
		}

		public int GetThumbnailCount ()
		{
			return m_thumbnailList.Count;
		}

		/// <summary>
		/// Sets the range of the thumbnails shown, loaded before the others.
		/// </summary>
		public void SetVisibleThumbnails (int first, int last)
		{
			m_firstVisibleThumbnail = first;
			m_lastVisibleThumbnail = last;
			m_workAdded.Set ();
		}

		public void Pause ()
		{
			m_running.Reset ();
		}

		public void Resume ()
		{
			m_running.Set ();
			m_workAdded.Set ();
			// The loop task is started only once. Later calls just release it.
			if (m_mainTask == null)
			{
				m_mainTask = Task.Factory.StartNew (MainTask, TaskCreationOptions.LongRunning);
			}
		}

		// The next image whose thumbnail needs loading: a visible one first; none before the grid has told
		// which thumbnails it shows (by then, the grid's adapter has registered for the events)
		private StatedImage GetNextImageToLoad ()
		{
			StatedImage next = null;
			if (m_lastVisibleThumbnail < m_firstVisibleThumbnail)
			{
				return null;
			}
			int count = m_thumbnailList.Count;
			// A pending visible image is returned at once; otherwise the lowest-index pending one
			// is. With 10..20 visible and images 3 and 15 pending, 15 comes first.
			for (int i = 0; i < count; i++)
			{
				StatedImage image = m_thumbnailList [i];
				if (image != null && image.ThumbnailState == StatedImage.EThumbnailState.ThumbnailNeedsToBeLoaded)
				{
					if (i >= m_firstVisibleThumbnail && i <= m_lastVisibleThumbnail)
					{
						return image;
					}
					if (next == null)
					{
						next = image;
					}
				}
			}
			return next;
		}

		private void MainTask ()
		{
			while (true)
			{
				// Blocks while paused. Pause only takes effect before the next image is picked.
				m_running.Wait ();

				StatedImage image = GetNextImageToLoad ();
				if (image == null)
				{
					// Raised once each time the list goes from downloading to idle, not on every
					// idle pass.
					if (ThumbnailListStatus == EThumbnailListStatus.Downloading)
					{
						ThumbnailListStatus = EThumbnailListStatus.Idle;
						DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "All thumbnails loaded\r\n");
						if (OnAllImagesLoaded != null)
						{
							OnAllImagesLoaded ();
						}
					}
					// Woken early by added work or a new visible range. The 500 ms timeout rescans
					// anyway, for example to find thumbnails reset by DisposeBitmap.
					m_workAdded.WaitOne (500);
					continue;
				}

				ThumbnailListStatus = EThumbnailListStatus.Downloading;
				// Marked so that the next scan does not pick the same image again.
				image.ThumbnailState = StatedImage.EThumbnailState.LoadingThumbnail;
				Android.Graphics.Bitmap thumbnail = null;
				try
				{
					if (image.ImageType == StatedImage.EImageType.Local)
					{
						thumbnail = BitmapUtils.GetThumbnail (Android.App.Application.Context.ContentResolver, image.ImageLocalId);
					}
					else
					{
						thumbnail = BitmapUtils.DownloadBitmapFromWeb (image.ImageThumbnailUrl, null);
					}
				}
				catch (System.Exception e)
				{
					DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In MainTask, Exception: " + e.Message + "\r\n");
				}

				if (thumbnail == null)
				{
					// no thumbnail for this image: not tried again
					image.ThumbnailState = StatedImage.EThumbnailState.ThumbnailUninitialized;
					continue;
				}

				// The setter also sets the state to ThumbnailLoaded.
				image.Thumbnail = thumbnail;
				if (OnImageLoaded != null)
				{
					OnImageLoaded (image);
				}
			}
		}
	}
}
