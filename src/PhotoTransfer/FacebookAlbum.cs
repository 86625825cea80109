namespace PhotoTransfer
{
	/// <summary>
	/// Data interface classe between Facebook access and application
	/// Describe a Facebook album
	/// </summary>
	public class FacebookAlbum
	{
		public string Id {
			get;
			set;
		}
		
		public string Name {
			get;
			set;
		}
		
		public string CoverPhotoId {
			get;
			set;
		}
		
		public string CoverPhotoThumbnailUrl {
			get;
			set;
		}
		
		/// <summary>
		/// Stored as given; nothing here keeps it non-negative or in step with the album.
		/// </summary>
		public int NbPhotosInAlbum {
			get;
			set;
		}
	}
}
