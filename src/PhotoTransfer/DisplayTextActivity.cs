/*
 * Shows an HTML string from the launching intent's "content" extra in a text view, using a bundled
 * font at 20 dip. If the view or the extra is missing, the screen shows no text and offers only
 * back navigation.
 */
namespace PhotoTransfer
{
	using Android.App;
	using Android.Widget;
	using Android.OS;
	using Android.Text;
	using Android.Graphics;
	using Android.Util;
	using CommonTools;

	[Activity]
	public class DisplayTextActivity : TransferPhotoTemplateActivity
	{
		/// <summary>
		/// Intent extra key that callers use to pass the HTML text to display.
		/// </summary>
		public const string c_contentKey = "content";

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreateWithConfiguration (bundle, NavigationToolbarConfiguration.BackNavigation);
			this.SetCustomContent (Resource.Layout.layout_display_text);

			TextView txtContent = (TextView)FindViewById (Resource.Id.DescriptionContent);

			if (txtContent != null) 
			{
				string content = this.Intent.GetStringExtra (c_contentKey);
				if (content != null) 
				{
					txtContent.Typeface = Typeface.CreateFromAsset (Assets, "myriad.ttf");
					txtContent.SetTextSize (ComplexUnitType.Dip, 20f);
					txtContent.SetText (Html.FromHtml (content), TextView.BufferType.Normal);
				}
			}
		}
	}
}
