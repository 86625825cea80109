/*
 * Holds one item's thumbnail and overlay image views; it derives from Java.Lang.Object so that it
 * can be handed to Java-side Android APIs.
 */
using System;

using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Java.Lang;

using CommonTools;

namespace PhotoTransfer
{
    internal class ViewHolder : Java.Lang.Object
    {
        public ImageView thumbnailView;
        public ImageView overlayView;
    }
}
