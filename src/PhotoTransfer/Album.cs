/*
 * Holds one album's name, id, cover source and cover Bitmap, plus an ImageView meant to show it;
 * disposal frees the bitmap and drops the view reference before the base Java object is released.
 */
using Android.Graphics;
using Android.Widget;
using Java.Lang;
using System;

namespace PhotoTransfer
{
    /// <summary>
    /// Album: Stores album info.
    /// </summary>
    public class Album : Java.Lang.Object
    {
        public string Name { get; set; }

        public string CoverPhotoSource { get; set; }

        public Bitmap CoverPhoto { get; set; }

        public ImageView DestinationImageView { get; set; }

        public string Id { get; set; }

        // Constructor: Stores album
        public Album(string name, string id, string coverPhotoSource, Bitmap coverPhoto)
        {
            Name = name;
            Id = id;
            CoverPhotoSource = coverPhotoSource;
            CoverPhoto = coverPhoto;
        }

        /// <summary>
        /// The cover bitmap is disposed whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (CoverPhoto != null)
            {
                CoverPhoto.Dispose();
            }
            CoverPhoto = null;
            DestinationImageView = null;
            base.Dispose(disposing);
        }
    }
}
