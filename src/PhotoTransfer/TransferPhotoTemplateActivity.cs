using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Content.Res;
using Android.Graphics;
using CommonTools;

namespace PhotoTransfer
{
	/// <summary>
	/// Base activity to derive, overrides methods specific to kiosk behavior.
	/// </summary>
	[Activity (MainLauncher = true)]
	public class TransferPhotoTemplateActivity : TemplateActivity
	{
		public const string c_fontName = "MyriadPro-Bold.otf";
		private Android.Graphics.Typeface m_typeface = null;
		
		public void SetTextViewFont(Android.Widget.TextView textView)
		{
			// Loaded from assets on first use and cached, so each activity instance reads the font
			// file at most once.
			if(m_typeface == null)
			{
				m_typeface = Android.Graphics.Typeface.CreateFromAsset(this.Assets, TransferPhotoTemplateActivity.c_fontName);
			}
			// Bold is always applied, replacing whatever style the view had.
			textView.SetTypeface(m_typeface, Android.Graphics.TypefaceStyle.Bold);
		}
		/// <summary>
		/// Set the style of transition between two activity start. Override this method for different behavior.
		/// </summary>  
		protected override void NextAnimationTransition()
		{
            // Animations are looked up by name at run time; GetIdentifier returns 0 when a name is
            // not found.
            this.OverridePendingTransition(Application.Resources.GetIdentifier("slide_in_from_right", "anim", this.PackageName), Application.Resources.GetIdentifier("slide_out_to_left", "anim", this.PackageName));
		}
		
		/// <summary>
		/// Set the style of transition between two activity end. Override this method for different behavior.
		/// </summary>  
		protected override void BackAnimationTransition()
		{
            this.OverridePendingTransition(Application.Resources.GetIdentifier("slide_in_from_left", "anim", this.PackageName), Application.Resources.GetIdentifier("slide_out_to_right", "anim", this.PackageName));
		}
		
		protected override void OnDestroy()
		{
			// Only the startup instance frees the shared controllers, so closing any other
			// activity keeps them alive.
			if(m_startupInstance == this)
			{
				// Free controller instances
				ControllerFacebook.Dispose();
				ControllerInstagram.Dispose();
				ControllerSelectedImages.Dispose();
				ControllerWifi.Dispose();
				
				DisplayPhotosActivity.CleanUp();
			}

			base.OnDestroy();
		}

        public override ControllerInstallConfigBase GetControllerInstallConfigInstance()
        {
            return ControllerInstallConfig.Instance;
        }

        #region Implementation from TemplateActivity
        public override int GetStartupLayoutId()
		{
			return Resource.Layout.Startup;
		}
        #endregion
	}//class TransferPhotoTemplateActivity
}
