using System.Collections.Generic;
using System.Linq;

using CommonTools;

namespace PhotoTransfer
{
	/// <summary>
	/// Keeps the images the user selected, whatever their source, with the album each belongs to.
	/// An image is known by its local id, its Facebook id, or (Instagram) its full-size url, as StatedImage.Selected reads it.
	/// The phone's first album, the camera roll (id "0"), shows every photo of the phone: its selected images are all the local ones.
	/// </summary>
	public class ControllerSelectedImages
	{
		private const string c_moduleName = "ControllerSelectedImages";
		/// <summary>
		/// The camera roll counts every local image, whatever album it was recorded under.
		/// </summary>
		private const string c_cameraRollAlbumId = "0";
		private int m_dbgCount = 0;

		private static ControllerSelectedImages m_instance = null;

		private class SelectedImage
		{
			public string Key;
			public string Source;
			public string AlbumId;
			public bool Local;
		}

		// selected images, in selection order
		private List<SelectedImage> m_selectedImages = new List<SelectedImage> ();
		private object m_lock = new object ();

		public bool InSocialNetworkMode { get; set; }

		public static ControllerSelectedImages Instance
		{
			get
			{
				if (m_instance == null)
				{
					m_instance = new ControllerSelectedImages ();
				}
				return m_instance;
			}
		}

		/// <summary>
		/// The next Instance access starts with an empty selection.
		/// </summary>
		public static void Dispose ()
		{
			m_instance = null;
		}

		/// <summary>
		/// Key order: the local id when it is not -1, then the Facebook id, then the full-size
		/// source. When all are absent the key is null, and Add ignores the image.
		/// </summary>
		private static string GetKey (StatedImage image)
		{
			if (image.ImageLocalId != -1)
			{
				return image.ImageLocalId.ToString ();
			}
			if (image.ImageFacebookId != null)
			{
				return image.ImageFacebookId;
			}
			return image.FullSizeImageSource;
		}

		/// <summary>
		/// Selects an image, in its own album when it knows it (selected in the camera roll, a photo still counts in its folder).
		/// </summary>
		public void SelectImage (StatedImage image, string albumId)
		{
			// The image's own album wins over the shown one. For example, a photo of folder "X"
			// picked in the camera roll is stored under "X" and still counts in "0" through Local.
			Add (GetKey (image), image.FullSizeImageSource, image.AlbumId ?? albumId, image.ImageType == StatedImage.EImageType.Local);
		}

		public void UnselectImage (StatedImage image)
		{
			string key = GetKey (image);
			lock (m_lock)
			{
				// Nothing happens when the image was not selected.
				m_selectedImages.RemoveAll (selected => selected.Key == key);
			}
		}

		public bool Contains (int imageLocalId)
		{
			return Contains (imageLocalId.ToString ());
		}

		public bool Contains (string key)
		{
			lock (m_lock)
			{
				return m_selectedImages.Any (selected => selected.Key == key);
			}
		}

		/// <summary>
		/// Images added through this overload are never local, so they never count in the camera
		/// roll.
		/// </summary>
		public void Add (string key, string source, string albumId)
		{
			Add (key, source, albumId, false);
		}

		private void Add (string key, string source, string albumId, bool local)
		{
			lock (m_lock)
			{
				// A null key or a key already present is ignored, so each image appears once and
				// keeps its first position. The trace below is written either way.
				if (key != null && !m_selectedImages.Any (selected => selected.Key == key))
				{
					m_selectedImages.Add (new SelectedImage { Key = key, Source = source, AlbumId = albumId, Local = local });
				}
			}
			DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Selected " + source + " in album " + albumId + "\r\n");
		}

		/// <summary>
		/// Number of selected images in an album ("" = in all albums).
		/// </summary>
		public int GetSelectedImagesCount (string albumId)
		{
			lock (m_lock)
			{
				return m_selectedImages.Count (selected => InAlbum (selected, albumId));
			}
		}

		private static bool InAlbum (SelectedImage selected, string albumId)
		{
			// "" matches every entry. "0" matches its own entries plus every local one.
			return albumId == "" || selected.AlbumId == albumId || (albumId == c_cameraRollAlbumId && selected.Local);
		}

		/// <summary>
		/// Unselects the images of an album ("" = of all albums).
		/// </summary>
		public void Clean (string albumId)
		{
			lock (m_lock)
			{
				m_selectedImages.RemoveAll (selected => InAlbum (selected, albumId));
			}
		}

		/// <summary>
		/// The full-size sources of the selected images (local paths or urls), null when none is selected.
		/// </summary>
		public string[] GetSelectedImageList ()
		{
			lock (m_lock)
			{
				if (m_selectedImages.Count == 0)
				{
					// Callers get null here, not an empty array.
					return null;
				}
				return m_selectedImages.Select (selected => selected.Source).ToArray ();
			}
		}
	}
}
