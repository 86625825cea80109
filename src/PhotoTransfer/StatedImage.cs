/*
 * Holds one photo's identity (local id, Facebook id, album, full-size source) and the state of its
 * thumbnail, and keeps a lock-guarded list of such photos. Setting a thumbnail URL or bitmap moves
 * ThumbnailState. DisposeBitmap recycles the bitmap and marks it to be loaded again. Selected asks
 * ControllerSelectedImages using whichever identifier the image has. LockedStatedImageList
 * serialises each list operation on its own lock, separate from each image's lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Widget;
using Android.Util;
using CommonTools;
namespace PhotoTransfer
{
	public class StatedImage
	{
		private const string c_moduleName = "StatedImage";
		private int m_dbgCount;

		public enum EThumbnailState
		{
			ThumbnailUninitialized,
			ThumbnailNeedsToBeLoaded,
			LoadingThumbnail,
			ThumbnailLoaded
		}
		public enum EImageType
		{
			Unknown,
			Local,
			Facebook,
			Instagram
		}

		//This is a lockable class (but locking must be done carefully).
		private object thumbnailLock;

		//All the member variables here need sychronisation using thumbnailLock.
		//Access the member variables through properties (so that they manage locking).
		private string m_fullSizeImageSource;
		public string FullSizeImageSource
		{
			get
			{
				lock (thumbnailLock)
				{
					return m_fullSizeImageSource;
				}
			}
			set
			{
				lock (thumbnailLock)
				{
					m_fullSizeImageSource = value;
				}
			}
		}
		public EImageType ImageType {get;set;}
		private string m_albumId;
		public string AlbumId
		{
			get
			{
				lock (thumbnailLock)
				{
					return m_albumId;
				}
			}
			set
			{
				lock (thumbnailLock)
				{
					m_albumId = value;
				}
			}
		}
		public int			ImageLocalId {get;set;}
		private string m_imageFacebookId;
		public string ImageFacebookId 
		{
			get
			{
				lock (thumbnailLock)
				{
					return m_imageFacebookId;
				}
			}
			set
			{
				lock (thumbnailLock)
				{
					m_imageFacebookId = value;
				}
			}
		}
		private string m_imageThumbnailUrl;
		public string ImageThumbnailUrl
		{
			get
			{
				lock (thumbnailLock)
				{
					return m_imageThumbnailUrl;
				}
			}
			// Null or empty values are ignored, so an existing URL and its state are kept.
			set
			{
				if (value != null && value != "")
				{
					lock (thumbnailLock)
					{
						m_imageThumbnailUrl = value;
						ThumbnailState = EThumbnailState.ThumbnailNeedsToBeLoaded;
					}
				}
			}
		}
		private Bitmap m_thumb;
		public Bitmap Thumbnail 
		{
			get
			{
				lock (thumbnailLock)
				{
					return m_thumb;
				}
			}
			// Null clears the bitmap, and the state then depends on whether there is still a
			// source to reload from. A local id other than -1 or a thumbnail URL gives
			// ThumbnailNeedsToBeLoaded; otherwise the state is ThumbnailUninitialized.
			set
			{
				lock (thumbnailLock)
				{
					m_thumb = value;
					if (value != null)
					{
						ThumbnailState = EThumbnailState.ThumbnailLoaded;
					}
					else if (ImageLocalId != -1 || m_imageThumbnailUrl != null)
					{
						ThumbnailState = EThumbnailState.ThumbnailNeedsToBeLoaded;
					}
					else
					{
						ThumbnailState = EThumbnailState.ThumbnailUninitialized;
					}
				}
			}
		}
		public EThumbnailState ThumbnailState {get;set;}

		public bool Selected 
		{
			get
			{
				// Matches by local id, then by Facebook id, and for Instagram images by full-size
				// source; -1 and null mean that identifier is absent.
				if (
					(ImageLocalId != -1 && ControllerSelectedImages.Instance.Contains(ImageLocalId)) 
					|| (ImageFacebookId != null && ControllerSelectedImages.Instance.Contains(ImageFacebookId))
					|| (ImageType==EImageType.Instagram && FullSizeImageSource != null && ControllerSelectedImages.Instance.Contains(FullSizeImageSource))
					)
				{   
					return true;
				}
				else
				{
					return false;
				}
			}
		}
		public ImageView DestinationImageView {get;set;}

		/// <summary>
		/// Every constructor calls this first because it creates thumbnailLock, and the locked
		/// properties would throw on a null lock before it runs. Fields are written directly
		/// because no locking is needed yet.
		/// </summary>
		private void SetInitialState()
		{
			thumbnailLock = new object();
			m_albumId = null;
			DestinationImageView = null;
			m_fullSizeImageSource = null;
			m_imageFacebookId = null;
			ImageLocalId = -1;
			m_imageThumbnailUrl = null;
			ImageType = EImageType.Unknown;
			m_thumb = null;
			ThumbnailState = EThumbnailState.ThumbnailUninitialized;
		}
		public StatedImage(string albumId, EImageType type = EImageType.Local)
		{
			SetInitialState();
			ImageType = type;
			AlbumId = albumId;
		}
		public StatedImage(int imageLocalId, string albumLocalId, string imageSourcePath, EImageType type = EImageType.Local)
		{
			SetInitialState();
			ImageType = type;
			// Set directly because assigning FullSizeImageSource does not change the state on its
			// own.
			ThumbnailState = EThumbnailState.ThumbnailNeedsToBeLoaded;
			ImageLocalId = imageLocalId;
			AlbumId = albumLocalId;
			FullSizeImageSource = imageSourcePath;
		}
		/// <summary>
		/// Recycles through the field rather than the Thumbnail setter, so the state always becomes
		/// ThumbnailNeedsToBeLoaded. Errors are logged, not thrown.
		/// </summary>
		public void DisposeBitmap()
		{
			try
			{
				lock (thumbnailLock)
				{
					DestinationImageView = null;
					if (m_thumb != null)
					{
						m_thumb.Recycle();
						m_thumb = null;
					}
					ThumbnailState = EThumbnailState.ThumbnailNeedsToBeLoaded;
				}
			}
			catch (Exception e)
			{
				DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "Exception in DisposeBitmap: " + e.Message + "\r\n");
			}

		}
	}	
	/// <summary>
	/// Wraps a List of StatedImage so each call holds m_listLock for its duration.
	/// </summary>
	class LockedStatedImageList
	{
		private List<StatedImage> m_ThumbnailList = new List<StatedImage>();
		private Object m_listLock = new Object();
		public System.Collections.IEnumerator GetEnumerator()
		{
			lock (m_listLock)
			{
				return m_ThumbnailList.GetEnumerator();
			}
		}
		public int Count
		{
			get
			{
				lock (m_listLock)
				{
					return m_ThumbnailList.Count;
				}
			}
		}
		/// <summary>
		/// An index at or past Count reads as null, and writes to it are dropped. A negative index
		/// still reaches the List and throws.
		/// </summary>
		public StatedImage this[int index]
		{
			get
			{
				lock (m_listLock)
				{
					StatedImage ret;
					if (index < m_ThumbnailList.Count)
					{
						ret = m_ThumbnailList[index];
					}
					else
					{
						ret = null;
					}

					return ret;
				}
			}
			set
			{
				lock (m_listLock)
				{
					if (index < m_ThumbnailList.Count)
					{
						m_ThumbnailList[index] = value;
					}
				}
			}
		}
		public void Clear()
		{
			lock (m_listLock)
			{
				m_ThumbnailList.Clear();
			}
		}
		public void TrimExcess()
		{
			lock (m_listLock)
			{
				m_ThumbnailList.TrimExcess();
			}
		}

		public void Add (StatedImage image)
		{
			lock (m_listLock)
			{
				m_ThumbnailList.Add(image);
			}
		}

	}

}
