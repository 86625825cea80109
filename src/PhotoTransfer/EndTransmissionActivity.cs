/*
 * Final screen of a transfer, which reads the "TransferSucceeded" extra and shows either a check
 * mark with the success text or an error icon with the error text. After a period of inactivity it
 * navigates back on its own.
 */
using System;
using Android.App;
using Android.Widget;
using Android.OS;
using System.Timers;

using CommonTools;

namespace PhotoTransfer
{
	[Activity]
	public class EndTransmissionActivity : TransferPhotoTemplateActivity
	{
		protected override void OnCreate (Bundle bundle)
		{
			OnCreateWithConfiguration (bundle, TemplateActivity.NavigationToolbarConfiguration.NavigationToolbarDisabled);

			SetCustomContent (Resource.Layout.EndTransmissionActivity);

			// A missing extra defaults to false, so the screen then shows the error state.
			var succeeded = Intent.GetBooleanExtra ("TransferSucceeded", false);
			ImageView imageview = (ImageView)FindViewById (Resource.Id.TranserFinishedImageview);
			var statusTextview = FindViewById<TextView> (Resource.Id.TransferFinishedStatus);
			if (succeeded)
			{
				imageview.SetImageResource (Resource.Drawable.EasyFind_Gif_Checkmark_WHITE);
				statusTextview.Text = Resources.GetText (Resource.String.TransferPhotosSuccessMessage);
			}
			else
			{
				imageview.SetImageResource (Resource.Drawable.EasyFind_Gif_Error_WHITE);
				statusTextview.Text = Resources.GetText (Resource.String.TransferPhotosErrorMessage);
			}
		}

		/// <summary>
		/// Inactivity is handled as a back step carrying a "default" condition.
		/// </summary>
		protected override void OnInactivityTimerElapsed (object source, ElapsedEventArgs e)
		{
			var args = new CommonTools.ConditionEventArgs ("default", "");
			OnBackButtonClick (this, args);
		}
	}
}
