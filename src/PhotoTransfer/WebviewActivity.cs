/*
 * Hosts a web view for the login page given by the "Url" extra. It chooses the page-watching
 * client by whether the URL contains "facebook" or "instagram", and other URLs load with no client
 * set. Back navigation is split by sender: a real back press goes back as "LoggedOut", while the
 * clients call in with a null sender and their own condition.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Webkit;
using Android.Views;
using Android.Graphics;


using CommonTools;

namespace PhotoTransfer
{
	[Activity (Label = "Web view Activity")]
	public class WebviewActivity : TransferPhotoTemplateActivity
	{
		WebView webView;

		protected override void OnCreate (Bundle bundle)
		{
			OnCreateWithConfiguration (bundle, TemplateActivity.NavigationToolbarConfiguration.BackNavigation);

			SetCustomContent (Resource.Layout.WebviewActivity);

			webView = FindViewById<WebView> (Resource.Id.webview);
			// JavaScript is enabled so the login pages' scripts can run.
			webView.Settings.JavaScriptEnabled = true;

			// The "Url" extra is a precondition: GetStringExtra returns null when it is absent,
			// and the Contains calls below need a string.
			var url = Intent.GetStringExtra ("Url");
			if (url.Contains ("facebook"))
			{
				webView.SetWebViewClient (new FacebookWebviewActivityClient (this));
				webView.LoadUrl (url);
			}
			else if (url.Contains ("instagram"))
			{
				webView.SetWebViewClient (new InstagramWebviewActivityClient (this));
				webView.LoadUrl (url);
			}
			else 
			{
				webView.LoadUrl (url);
			}
		}

		public override void OnBackButtonClick (object sender, EventArgs e)
		{
			// A null sender marks a call from one of the clients, whose condition is passed on
			// unchanged.
			if (sender != null) // back button clicked = logout
			{
				CommonTools.DebugTrace.Instance.Write (GetType ().Name, 0, CommonTools.DebugTrace.DebugLevel.INFO, "OnBackButtonClick called from back button click\r\n");
				var conditionArgs = new CommonTools.ConditionEventArgs ("LoggedOut", "");
				base.OnBackButtonClick (this, conditionArgs);
			}
			else // called by FacebookWebviewActivityClient or InstagramWebviewActivityClient
			{
				CommonTools.DebugTrace.Instance.Write (GetType ().Name, 0, CommonTools.DebugTrace.DebugLevel.INFO, "OnBackButtonClick called from FacebookWebviewActivityClient or InstagramWebviewActivityClient\r\n");
				base.OnBackButtonClick (this, e);
			}
		}

		protected override void OnDestroy ()
		{
			// fix memory issue
			webView.SetWebViewClient (null);

			base.OnDestroy ();
		}
	}
}
