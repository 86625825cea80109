using System;
using System.Net;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Provider;
using Java.Lang;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Util;
using System.Runtime.InteropServices;
using Android.OS;
using CommonTools;

namespace PhotoTransfer
{
	class BitmapUtils
	{
		private const string c_moduleName="BitmapUtils";

        static int m_dbgCount = 0; 
        /// <summary>
        /// The retry budget is static and shared by every call and thread. It is reset to 5 after a
        /// success and after giving up.
        /// </summary>
        static int m_nbRetries = 5;

        /// <summary>
        /// Tries to load the thumbnail for an image. Returns null if no thumbnail exists.
        /// </summary>
        /// <param name="contextResolver"> The resolver to use on the ContentStore to retrieve the thumbnail</param>
        /// <param name="imageId"> The image for which to get the thumbnail</param>
        /// <returns> The thumbnail for the image</returns>
        public static Bitmap GetThumbnail(ContentResolver contextResolver, long imageId)
		{
			// set options for more soft thumbnail reclaim
			Android.Graphics.BitmapFactory.Options fileOptions = new Android.Graphics.BitmapFactory.Options();
			// Purgeable pixels may be reclaimed under memory pressure and decoded again from the
			// shared input.
			fileOptions.InPurgeable = true;
			fileOptions.InInputShareable = true;
			return MediaStore.Images.Thumbnails.GetThumbnail(contextResolver, imageId, ThumbnailKind.MicroKind, fileOptions);
		}
        
        /// <summary>
        /// Load a bitmap from file
        /// </summary>
        /// <param name="path"> The full path to the file</param>
        /// <returns> The Bitmap</returns>
        public static Bitmap LoadBitmap(string path)
		{
			// Retrieve bitmap from the file
			Bitmap currentBitMap = null;
			
			// set options for more soft bitmap reclaim
			Android.Graphics.BitmapFactory.Options fileOptions = new Android.Graphics.BitmapFactory.Options();
			fileOptions.InPurgeable = true;
			fileOptions.InInputShareable = true;			
			currentBitMap = Android.Graphics.BitmapFactory.DecodeFile(path, fileOptions);
			
			return currentBitMap;
		}
        
        /// <summary>
        ///  Download a bitmap form the web & render it in a imageview
        /// </summary>
        /// <param name="imageUrl"></param>
        /// <param name="destinationImageView"></param>
        /// <returns></returns>
        public static Bitmap DownloadBitmapFromWeb(string imageUrl, Android.Widget.ImageView destinationImageView)
		{
            // Forcing a collection before each download frees memory held by dropped bitmaps
            // before a new decode.
            System.GC.Collect();
			// Retrieve bitmap from the file
			Bitmap currentBitMap = null;
			
			// set options for more soft bitmap reclaim
			Android.Graphics.BitmapFactory.Options fileOptions = new Android.Graphics.BitmapFactory.Options();
			fileOptions.InPurgeable = true;
			fileOptions.InInputShareable = true;
			
			try
			{
				DebugTrace.Instance.Write(c_moduleName, ++m_dbgCount, DebugTrace.DebugLevel.INFO, "Entering DownloadBitmapFromWeb url :" + imageUrl + "\r\n");

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(imageUrl);
				webRequest.Method = "GET";
                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                Stream stream = response.GetResponseStream();
                try
                {
				    currentBitMap = Android.Graphics.BitmapFactory.DecodeStream(stream, null, fileOptions);
                }
                catch(OutOfMemoryException e)
                {
                    // Try to get some log...
                    DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "In DownloadBitmapFromWeb: Debug.NativeHeapSize = " + Debug.NativeHeapSize + " NativeHeapAllocatedSize = " + Debug.NativeHeapAllocatedSize + " NativeHeapFreeSize = " + Debug.NativeHeapFreeSize + "\r\n");
                   DebugTrace.Instance.Write(c_moduleName, m_dbgCount, DebugTrace.DebugLevel.INFO, "In DownloadBitmapFromWeb: Runtime  = " +  Runtime.GetRuntime().TotalMemory() + " MaxMemory = " + Runtime.GetRuntime().MaxMemory() + " FreeMemory = " + Runtime.GetRuntime().FreeMemory() + "\r\n");
                    DebugTrace.Instance.Write(c_moduleName, m_dbgCount, DebugTrace.DebugLevel.ERROR, "In DownloadBitmapFromWeb, Exception:" + e.Message + "\r\n");

                    // On OutOfMemory, collect and try one more decode from the same stream.
                    System.GC.Collect(); // Force garbage collection
                    currentBitMap = Android.Graphics.BitmapFactory.DecodeStream(stream, null, fileOptions);
                }
                stream.Close();
                stream.Dispose();
                response.Close();
                response.Dispose();
                webRequest.Abort();
                m_nbRetries = 5;
				// A null view means the caller only wants the returned bitmap.
				if(destinationImageView != null)
				{
					destinationImageView.SetImageBitmap(currentBitMap);
				}
				
				return currentBitMap;
            }
            catch (System.Exception e)
			{
                // Try to get some log...
                DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "In DownloadBitmapFromWeb: Debug.NativeHeapSize = " + Debug.NativeHeapSize + " NativeHeapAllocatedSize = " + Debug.NativeHeapAllocatedSize + " NativeHeapFreeSize = " + Debug.NativeHeapFreeSize + "\r\n");
                DebugTrace.Instance.Write(c_moduleName, m_dbgCount, DebugTrace.DebugLevel.INFO, "In DownloadBitmapFromWeb: Runtime  = " + Runtime.GetRuntime().TotalMemory() + " MaxMemory = " + Runtime.GetRuntime().MaxMemory() + " FreeMemory = " + Runtime.GetRuntime().FreeMemory() + "\r\n");

                System.GC.Collect();
				DebugTrace.Instance.Write(c_moduleName, m_dbgCount, DebugTrace.DebugLevel.ERROR, "In DownloadBitmapFromWeb, Exception:" + e.Message + "\r\n");
                
                // Try again a few times. Reading might timeout.
                m_nbRetries--;
                if (m_nbRetries > 0)
                {
                    DebugTrace.Instance.Write(c_moduleName, m_dbgCount, DebugTrace.DebugLevel.ERROR, "In DownloadBitmapFromWeb m_nbRetries = " + m_nbRetries + " Recall DownloadBitmapFromWeb\r\n");
                    // One URL that keeps failing gets 5 attempts in all: the counter goes 5→4, 3,
                    // 2, 1, each followed by a retry, and 1→0 returns null. Failures of other
                    // concurrent downloads draw on the same count.
                    return DownloadBitmapFromWeb(imageUrl, destinationImageView);
                }
                m_nbRetries = 5;
                DebugTrace.Instance.Write(c_moduleName, m_dbgCount, DebugTrace.DebugLevel.ERROR, "In DownloadBitmapFromWeb no more retry. Return null.\r\n");

				return null;
			}			
		}
		
		/// <summary>
		/// Decode a file asynchronously
		/// </summary>
		public static void AsyncDecodeBitmapFromFile(string path, int reqWidth, int reqHeight, Album destinationAlbum)
		{
			LoadFileImage decoder = new LoadFileImage();
			decoder.Execute(path, reqWidth, reqHeight, destinationAlbum);
		}
		
		/// <summary>
		/// Decode an url asynchronously
		/// </summary>
		public static void AsyncDecodeBitmapFromUrl(string imageUrl, Android.Widget.ImageView destinationImageView, DownloadWebImage.ImageLoaded imageLoadedCallback, object imageLoadedCallbackAttachedData)
		{
			DownloadWebImage downloader = new DownloadWebImage();
			// The attached data is passed only together with a callback.
			if(imageLoadedCallback != null)
			{
				downloader.OnImageLoaded += imageLoadedCallback;
				downloader.OnImageLoadedAttachedData = imageLoadedCallbackAttachedData;
			}
			downloader.Execute(imageUrl, destinationImageView);
		}

		/// <summary>
		/// Computes the sampleSize required to downsample an image of given
		/// options size to an image of requested size
		/// Adapted from http://developer.android.com/training/displaying-bitmaps/load-bitmap.html
		/// </summary>
		public static int CalculateInSampleSize(Android.Graphics.BitmapFactory.Options options, int reqWidth, int reqHeight)
		{
		    // Raw height and width of image
		    int height = options.OutHeight;
		    int width = options.OutWidth;
		    int inSampleSize = 1;
	    		
	    	// Scales by the shorter side, rounding to nearest even: 1000x250 with 100x100
	    	// requested gives 250/100 = 2.5 → 2.
	    	if (height > reqHeight || width > reqWidth)
	    	{
				if (width > height) 
				{
					inSampleSize = (int)System.Math.Round((float)height / reqHeight);
				} 
				else 
				{
					// Can round to 0, e.g. a 40x300 image at 100x100 gives 0.4 → 0. BitmapFactory
					// treats values below 1 as 1.
					inSampleSize = (int)System.Math.Round((float)width / reqWidth);
				}
			}
			else
			{
				inSampleSize = 1;
			}
		    
		    return inSampleSize;
		}
	}//class BitmapUtils
}//namespace PhotoTransfer
