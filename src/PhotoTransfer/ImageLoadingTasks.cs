/*
 * Two background tasks that produce bitmaps on a worker thread and hand them over on the UI
 * thread. DownloadWebImage fetches a URL through BitmapUtils, puts the bitmap into an optional
 * ImageView and raises OnImageLoaded once. LoadFileImage decodes a file scaled down toward a
 * display size and stores it as an album's cover. It shows the cover only if the album's view is
 * still tagged with that album.
 */
using System;
using System.Linq;

using Android.Graphics;
using Android.Widget;
using Android.OS;

namespace PhotoTransfer
{
	class DownloadWebImage : AsyncTask
	{
		const string c_moduleName = "DownloadWebImage";
		private int m_dbgCount;		
		
		private ImageView destinationImageView = null;
		
		public delegate void ImageLoaded (Bitmap receivedBitmap, object callbackAttachedData);
		public event ImageLoaded OnImageLoaded;
		public object OnImageLoadedAttachedData {get; set;}
		
		protected override Java.Lang.Object DoInBackground (params Java.Lang.Object[] parameters)
		{
			// Avoid multiple objects in memory at the same time
			System.GC.Collect ();
			
			string urlString = null;
			// Parameters are the URL and an optional ImageView; with no parameters the result is
			// null, and OnPostExecute still raises OnImageLoaded with that null.
			if (parameters != null && parameters.Count () > 0) {
				urlString = (string)parameters [0];
			} else {
				return null;
			}
			
			if (parameters.Count () > 1)
				destinationImageView = (ImageView)parameters [1];						
			
			// Download bitmap
			Bitmap result = BitmapUtils.DownloadBitmapFromWeb (urlString, destinationImageView);
				
			return result;
		}
		
		protected override void OnPostExecute (Java.Lang.Object result)
		{
			if (destinationImageView != null) {
				destinationImageView.SetImageBitmap ((Bitmap)result);
			}

			if (OnImageLoaded != null)
				OnImageLoaded ((Bitmap)result, OnImageLoadedAttachedData);
			
			// Clearing the handler after it runs means each subscriber fires at most once, and the
			// task no longer holds references to them.
			OnImageLoaded = null;
		}
	}
	
	class LoadFileImage : AsyncTask
	{
		const string c_moduleName = "LoadFileImage";
		private int m_dbgCount;		
		
		private Album destinationAlbum = null;
		
		protected override Java.Lang.Object DoInBackground (params Java.Lang.Object[] parameters)
		{			
			// Parameters are path, width, height and album at indexes 0 to 3; with fewer than
			// four, this first read throws.
			destinationAlbum = (Album)parameters [3];
			
			string path = (string)parameters [0];
			int displayWidth = (int)parameters [1];
			int displayHeight = (int)parameters [2];			

			Bitmap bitmap = null;
				
			//First decode with inJustDecodeBounds=true to check dimensions
			BitmapFactory.Options options = new BitmapFactory.Options ();
			// This first pass only fills OutWidth and OutHeight without allocating pixels, so
			// CalculateInSampleSize can choose the reduction before the real decode.
			options.InJustDecodeBounds = true;
			options.InPurgeable = true;
			options.InInputShareable = true;
			
			try
			{
				BitmapFactory.DecodeFile (path, options);
			}
			catch (OutOfMemoryException e)
			{
				CommonTools.DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "In DoInBackground, Exception:" + e.Message + "\r\n");
				System.GC.Collect ();
				BitmapFactory.DecodeFile (path, options);
			}
				
			// Calculate inSampleSize
			options.InSampleSize = BitmapUtils.CalculateInSampleSize (options, displayWidth, displayHeight);

			//Decode bitmap with inSampleSize set
			options.InJustDecodeBounds = false;
			
			// Each decode is retried once after a collection; a second out-of-memory failure is
			// not caught.
			try
			{
				bitmap = BitmapFactory.DecodeFile (path, options);					
			} catch (Java.Lang.OutOfMemoryError e)
			{
				CommonTools.DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, CommonTools.DebugTrace.DebugLevel.ERROR, "In DoInBackground, Exception:" + e.Message + "\r\n");
				System.GC.Collect ();
				bitmap = BitmapFactory.DecodeFile (path, options);					
			}
			
			return bitmap;
		}
		
		protected override void OnPostExecute (Java.Lang.Object result)
		{
			if(destinationAlbum != null) {
				destinationAlbum.CoverPhoto = (Bitmap)result;
				// If the view's Tag is now another album, the bitmap is kept as CoverPhoto but not
				// drawn in that view.
				if (destinationAlbum.DestinationImageView != null && destinationAlbum.DestinationImageView.Tag == destinationAlbum) {
					destinationAlbum.DestinationImageView.SetImageBitmap ((Bitmap)result);
				}
			}
		}
	}
	
}
