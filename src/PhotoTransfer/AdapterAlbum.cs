/*
 * Supplies album rows to an Android list. The albums come either from a media store query grouped
 * by bucket or from social network lists of names, cover URLs and ids. In local mode, GetView
 * starts a file decode for each album still lacking a cover. In social mode, the constructor runs
 * ReadAlbumCovers in the background, which keeps up to six web downloads going by chaining each
 * next one from a finished one's continuation. A finished cover is drawn only into an ImageView
 * whose tag still holds its album.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Provider;

namespace PhotoTransfer
{	
	public class AdapterAlbum : BaseAdapter<Album>, AbsListView.IRecyclerListener
	{
		const string c_moduleName = "AlbumAdapter";
		/// <summary>
		/// Upper bound on cover downloads in flight; ReadAlbumCovers starts at most this many and
		/// each completion starts at most one more.
		/// </summary>
		const int c_nbParallelImagesRequests = 6;
		private int m_dbgCount;
		
		private Activity OwnerActivity {get; set;}
		private Dictionary<string, Album> m_albumList;
		private Typeface m_albumNameFont;
		
		/// <summary>
		/// Number of download tasks started so far, which is also the index of the next album to
		/// fetch; continuations raise it with Interlocked.Increment so two finishing together claim
		/// different indexes.
		/// </summary>
		private int m_NbRequestedCovers;
		private int m_NbReceivedCovers;		
		private Dictionary<string, Album> m_CoversToDownload = null;
		
		private CancellationTokenSource m_canceltokenSource = null;

		public string CurrentSocialNetworkAccount {get; set;}
		public bool InSocialNetworkMode {get; set;}

		/// <summary>
		/// Local mode: one Album per distinct bucket id in the external images table, preceded by
		/// an all-pictures entry under key "0"; if the query returns no rows the list stays empty.
		/// </summary>
		public AdapterAlbum (Activity ownerActivity)
		{
			OwnerActivity = ownerActivity;
			
			InSocialNetworkMode = false;
			CurrentSocialNetworkAccount = "";
			
			m_albumList = new Dictionary<string, Album> ();
			
			var cr = OwnerActivity.ContentResolver;			
			m_albumNameFont = Typeface.CreateFromAsset (OwnerActivity.Assets, "MyriadPro-Bold.otf");
				
			var selection = new string[] {
				MediaStore.Images.Media.InterfaceConsts.Id,
				MediaStore.Images.Media.InterfaceConsts.BucketDisplayName,
				MediaStore.Images.Media.InterfaceConsts.BucketId,
				MediaStore.Images.Media.InterfaceConsts.Data,
			};
			
			ICursor cursor = cr.Query (MediaStore.Images.Media.ExternalContentUri, selection, null, null, null);
			if (cursor.MoveToFirst ()) {
				m_albumList.Clear ();
				do {
					// Only on the first row: the all-pictures entry takes that row's file path as
					// its source and a bundled drawable as its ready cover, so GetView shows it
					// directly.
					if (m_albumList.Count () == 0) {
						string localAlbumName = OwnerActivity.Resources.GetText (Resource.String.localAlbumName);
						m_albumList.Add ("0", new Album (localAlbumName, "0", cursor.GetString (cursor.GetColumnIndex (selection [3])), BitmapFactory.DecodeResource (OwnerActivity.Resources, Resource.Drawable.AllPictures)));
					}
					
					string bucket_id = cursor.GetString (cursor.GetColumnIndex (selection [2]));
					string bucket_display_name = cursor.GetString (cursor.GetColumnIndex (selection [1]));
					//If album with such object ID already exists, skip it
					if (!m_albumList.ContainsKey (bucket_id)) {
						// The cover stays null here; GetView later starts decoding the first file
						// path seen for this bucket.
						m_albumList.Add (bucket_id, new Album (bucket_display_name, bucket_id, cursor.GetString (cursor.GetColumnIndex (selection [3])), null));		
					}					
				} while (cursor.MoveToNext ());				
			}
			cursor.Close ();
		}
		
		/// <summary>
		/// Social mode: the lists are read by index, so album i takes names[i], urls[i] and ids[i];
		/// ids must be distinct because Dictionary.Add throws on a repeated key.
		/// </summary>
		public AdapterAlbum (Activity ownerActivity, string socialNetworkAccountName,
		                     IList<string> albumNames, IList<string> albumCoverImageUrls, IList<string> albumIds)
		{
			OwnerActivity = ownerActivity;
			
			int nbAlbums = albumNames.Count;

			InSocialNetworkMode = true;
			CurrentSocialNetworkAccount = socialNetworkAccountName;

			m_albumNameFont = Typeface.CreateFromAsset (OwnerActivity.Assets, "MyriadPro-Bold.otf");

			if (albumNames.Count != albumCoverImageUrls.Count()) {
				CommonTools.DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "In AlbumAdapter albumNames size != albumCoverImageUrls size\r\n");
				// Example: 5 names and 4 URLs build 4 albums; the ids list is not checked and must
				// hold at least that many.
				nbAlbums = Math.Min (albumNames.Count (), albumCoverImageUrls.Count ());
			}
						
			m_albumList = new Dictionary<string, Album> ();
			for (int albumIdx = 0; albumIdx < nbAlbums; albumIdx++) {
				m_albumList.Add (albumIds[albumIdx], new Album (albumNames [albumIdx], albumIds [albumIdx], albumCoverImageUrls [albumIdx], null));
			}
			
			// Download covers
			Task.Factory.StartNew (() => ReadAlbumCovers (m_albumList));
		}
		
		/// <summary>
		/// After the albums are disposed, OwnerActivity is cleared; the download continuations test
		/// it for null, so covers finishing later are not posted to the UI.
		/// </summary>
		public void Dispose ()
		{
			if (m_albumList != null) {
				foreach (KeyValuePair<string, Album> album in m_albumList) {
					album.Value.Dispose ();
				}
				
				m_albumList.Clear ();
				m_albumList = null;
			}
			this.OwnerActivity = null;
			
			base.Dispose ();
		}
			
		/// <summary>
		/// Only stops new downloads from being chained; task bodies never read the token, so a
		/// download already running carries on.
		/// </summary>
		public void CancelRequests ()
		{
			if (m_canceltokenSource != null) {
				m_canceltokenSource.Cancel();
			}
		}
		
		public void ReadAlbumCovers (Dictionary<string, Album> albums)
		{		
			if(m_canceltokenSource != null) {
				m_canceltokenSource.Dispose();
			}
			
			m_canceltokenSource = new CancellationTokenSource ();
			
			// Start parallel cover image downloads
			m_CoversToDownload = albums;
			// Example: with 10 albums, tasks for indexes 0 to 5 start and the counter is 6;
			// completions then claim 6, 7, 8 and 9 in turn, and later ones get 10 or more and
			// start nothing.
			m_NbRequestedCovers = Math.Min(m_CoversToDownload.Count, c_nbParallelImagesRequests);
			m_NbReceivedCovers = 0;
			for (int imageIdx = 0; imageIdx < Math.Min(m_CoversToDownload.Count, c_nbParallelImagesRequests); imageIdx++) {				
				Task task = BuildAlbumCoverDownloadingTask (m_CoversToDownload.ElementAt(imageIdx).Value);
				task.Start ();
			}
		}

		/// <summary>
		/// Builds but does not start the task; the caller must call Start. DownloadBitmapFromWeb
		/// returns null after its retries rather than throwing, so a failed download still counts
		/// as completed with a null cover.
		/// </summary>
		private Task BuildAlbumCoverDownloadingTask (Album album)
		{
			Task task = new Task (() => {
				CommonTools.DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "In album cover download task, Call DownloadBitmapFromWeb for albumIdx " + album.Id + " with coverPhotoUrl = " 
				                                       + album.CoverPhotoSource + "\r\n");
				album.CoverPhoto = BitmapUtils.DownloadBitmapFromWeb (album.CoverPhotoSource, null);
				
				if (album.CoverPhoto == null) {
					CommonTools.DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "In album cover download task, DownloadBitmapFromWeb returned null cover\r\n");
				}
			}, m_canceltokenSource.Token);
			
			if (task != null) {
				task.ContinueWith(Result => {
					try {
						Interlocked.Increment (ref m_NbReceivedCovers);
						CommonTools.DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, "In album cover download task, ContinueWith m_NbReceivedCovers = " + m_NbReceivedCovers + " m_NbRequestedCovers = " + m_NbRequestedCovers + "\r\n");
						
						// Continue sequence of downloads
						int nextCover = Interlocked.Increment (ref m_NbRequestedCovers) - 1;
						// Increment returns the new count, so subtracting one gives the index this
						// completion claims; nothing starts once cancellation is requested or
						// every album has been claimed.
						if (!m_canceltokenSource.Token.IsCancellationRequested && nextCover < m_CoversToDownload.Count) {
							Task nextTask = BuildAlbumCoverDownloadingTask (m_CoversToDownload.ElementAt(nextCover).Value);
							nextTask.Start ();
						}
						
						// Display result of current task
						if(OwnerActivity != null && album.DestinationImageView != null) {
							OwnerActivity.RunOnUiThread(() => {
								// GetView retags a recycled view with whatever album it now shows,
								// so the cover is set only if the view still belongs to this
								// album.
								if (album.DestinationImageView.Tag == album)
									album.DestinationImageView.SetImageBitmap(album.CoverPhoto);
							});
						}
					} catch (Exception e) {
						CommonTools.DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "In ContinueWith of album cover downloading task, Exception: " + e.Message + "\r\n");
					}
				}, TaskContinuationOptions.OnlyOnRanToCompletion)
				
				// Cancelled task
				.ContinueWith(result => {
					// Chained on the first continuation, this runs when that one is cancelled,
					// which happens whenever the download task did not run to completion.
					CommonTools.DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.INFO, String.Format ("Task in BuildAlbumCoverDownloadingTask has been cancelled\r\n"));
				}, TaskContinuationOptions.OnlyOnCanceled);
			}
			else {
				CommonTools.DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "In album cover download task, task is null\r\n");
			}

			return task;
		}
		
		public override int Count 
		{
	        get
			{
				return m_albumList.Count;
			}
	    }
		
		public override Album this[int position]
		{
			get
			{
				// Positions follow the dictionary's enumeration order, and ElementAt walks the
				// entries, so each lookup takes time linear in the position.
				return m_albumList.ElementAt (position).Value;
			}
		}
		
		public string GetAlbumName (int position)
		{
			return m_albumList.ElementAt (position).Value.Name;
		}
		
		public string GetAlbumId (int position)
		{
			return m_albumList.ElementAt (position).Value.Id;
		}
		
		public override long GetItemId (int position)
		{
			return position;
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			if (convertView == null) {
				var inflater = LayoutInflater.From (parent.Context);
				convertView = inflater.Inflate (Resource.Layout.AlbumItemLayout, parent, false);			
			}
			
			var coverView = convertView.FindViewById<ImageView> (Resource.Id.image);
						
			var nameView = convertView.FindViewById<TextView> (Resource.Id.name);
			nameView.Typeface = m_albumNameFont;
			var arrowView = convertView.FindViewById<ImageView>(Resource.Id.photoArrow);
			
			Album album = m_albumList.ElementAt (position).Value;
			// The tag is what download continuations compare against before drawing, so it must be
			// set on every bind, including reused views.
			coverView.Tag = album;

			// album cover
			if (album != null) {
				if (album.CoverPhoto != null)
					coverView.SetImageBitmap (album.CoverPhoto);
				else {
					// Records the view for a pending download to draw into later; a default cover
					// shows until then.
					album.DestinationImageView = coverView;
					coverView.SetImageResource (Resource.Drawable.SocialNetwDefaultCover);

					// The images loading is managed by the Adapter when the Album is created in social network mode
					// So in this mode loadings are only launched for local albums
					if (!InSocialNetworkMode) {
						BitmapUtils.AsyncDecodeBitmapFromFile(album.CoverPhotoSource, 100, 100, album);
					}
				}
			} else {
				CommonTools.DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "album is NULL in GetView\r\n");
				coverView.SetImageResource (Resource.Drawable.SocialNetwDefaultCover);
			}
			
			nameView.Text = m_albumList.ElementAt (position).Value.Name;
			
			// Appends the selected count to every album except the all-pictures one, which is
			// found by comparing the shown name with the same resource string; for example, 3
			// selected images in an album named Holidays shows "Holidays (3)".
			if (nameView.Text != OwnerActivity.Resources.GetText (Resource.String.localAlbumName)) {
				int nbSelectedItems = ControllerSelectedImages.Instance.GetSelectedImagesCount (album.Id);
				if (nbSelectedItems != 0) {
					nameView.Text = nameView.Text + " (" + nbSelectedItems + ")";
				}
			}
			
			arrowView.SetImageResource (Resource.Drawable.PhotoSelectHoverN);
			
			return convertView;
		}

		#region IRecyclerListener implementation
		/// <summary>
		/// Called when a row is recycled; clearing both images drops the row's bitmap references
		/// before it is rebound.
		/// </summary>
		public void OnMovedToScrapHeap (View view)
		{
			var imageView = view.FindViewById<ImageView> (Resource.Id.image);
			var arrowView = view.FindViewById<ImageView>(Resource.Id.photoArrow);
			imageView.SetImageBitmap (null);
			arrowView.SetImageBitmap (null);
		}
		#endregion
	}
}
