/*
 * Base activity that puts each derived screen inside a shared "template" layout with a top banner
 * and optional Back/Home/Next buttons, and hands navigation to ScreenSequencer, which returns the
 * Intent to start for an event name such as "Next", "Back", "Cancel" or "InactivityTimeout". The
 * instance created while the static m_startupInstance is null acts as a splash screen: it hooks
 * unhandled-exception logging, sets configuration file paths on a background task, waits a
 * configured delay and then starts the "Next" activity. Other instances can snapshot memory
 * counters on create and log the differences on destroy. An optional inactivity timer, set from an
 * Intent extra, restarts on every touch and pauses with the activity.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using System.Timers;
using Android.Graphics;
using Java.Lang;
using System.Threading.Tasks;

namespace CommonTools
{
    /// <summary>
    /// Derived classes supply the install config and the startup layout id, and may override
    /// Release and the two animation hooks.
    /// </summary>
    public abstract class TemplateActivity : FragmentActivity
    {
        /// <summary>
        /// Sequence number passed to DebugTrace, incremented after each trace write from this
        /// instance.
        /// </summary>
        int dbgCount = 0;
		/// <summary>
		/// True only for non-startup instances whose "CheckMemoryLeaks" parameter is "yes"; it
		/// gates the delta logging in OnDestroy.
		/// </summary>
		private bool m_checkMemoryLeaks = false;
		/// <summary>
		/// These six hold snapshots from OnCreate; OnDestroy turns each into start minus end, so
		/// 1000 at start and 1200 at end logs -200, meaning the value grew.
		/// </summary>
		private long m_nativeHeapSize = 0;
		private long m_nativeHeapAllocatedSize = 0;
		private long m_nativeHeapFreeSize = 0;
		private long m_totalMemory = 0;
		private long m_maxMemor = 0;
		private long m_freeMemory = 0;
        private string moduleName = "TemplateActivity";

        /// <summary>
        /// Created on the first DisplayWaitPopup call and reused after that.
        /// </summary>
        private ProgressDialog m_waitDialog = null;

        /// <summary>
        /// Bit flags: AllNavigation 0x07 is Back 0x01 | Home 0x02 | Next 0x04.
        /// </summary>
        public enum NavigationToolbarConfiguration
        {
            NavigationToolbarDisabled = 0,
            BackNavigation = 0x01,
            HomeNavigation = 0x02,
            NextNavigation = 0x04,
            AllNavigation = 0x07
        }

        /// <summary>
        /// While null, the next activity created becomes the splash instance; it is reset to null
        /// when Back finds no previous activity.
        /// </summary>
        protected static TemplateActivity m_startupInstance = null;

        /// <summary>
        /// Stays null when no "timeout" extra was given, so every use checks for null first.
        /// </summary>
        private Timer m_inactivityTimer;
        private NavigationToolbarConfiguration m_navigationToolbarConfig;

        public abstract ControllerInstallConfigBase GetControllerInstallConfigInstance();
        public abstract int GetStartupLayoutId();

        /// <summary>
        /// The default OnCreate hides all three buttons; a derived screen that wants buttons calls
        /// OnCreateWithConfiguration with its flags.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            OnCreateWithConfiguration(bundle, NavigationToolbarConfiguration.NavigationToolbarDisabled);
		}

        /// <summary>
        /// The AllNavigation default applies only when the second argument is left out.
        /// </summary>
        protected void OnCreateWithConfiguration(Bundle bundle, NavigationToolbarConfiguration navigationToolbarConfiguration = NavigationToolbarConfiguration.AllNavigation)
		{
			base.OnCreate(bundle);

			RequestedOrientation = ScreenOrientation.Portrait;

			//Start the inactivity Timer for this activity if any
			int timeout = this.Intent.GetIntExtra("timeout", 0);
			// The value is in milliseconds (System.Timers.Timer interval); a missing extra or 0
			// means no inactivity handling.
			if (timeout != 0)
			{
				m_inactivityTimer = new Timer(timeout);
				// Fires only once; DispatchTouchEvent restarts it on each touch, so it expires
				// only after a full quiet interval.
				m_inactivityTimer.AutoReset = false;
				// System.Timers.Timer raises Elapsed on a thread-pool thread, not on the UI
				// thread.
				m_inactivityTimer.Elapsed += new ElapsedEventHandler(OnInactivityTimerElapsed);
				m_inactivityTimer.Start();
			}

			// Set our view from the "template" layout resource
			SetContentView(Application.Resources.GetIdentifier("template", "layout", PackageName));

			// Views and resources are looked up by name, so the "template" layout must contain
			// TopBanner, backButton, homeButton, nextButton and templateContent.
			RelativeLayout topBannerLayout = (RelativeLayout)FindViewById(Application.Resources.GetIdentifier("TopBanner", "id", PackageName));
			topBannerLayout.LongClick += OnTopBannerLayoutLongClick;

			//Keep config for navigation toolbar
			m_navigationToolbarConfig = navigationToolbarConfiguration;

			//Buttons (Back, Home, Next) are shown only when enabled in the navigation toolbar configuration
			var imageButtonBack = (ImageButton)FindViewById(Application.Resources.GetIdentifier("backButton", "id", PackageName));
			// A flag is kept only if its bit is set: with 0x05 (Back|Next), Back and Next get
			// handlers and Home is hidden.
			if ((m_navigationToolbarConfig & NavigationToolbarConfiguration.BackNavigation) == NavigationToolbarConfiguration.BackNavigation)
			{
				imageButtonBack.Click += OnBackButtonClick;
			}
			else
			{
				imageButtonBack.Visibility = ViewStates.Gone;
			}

			var imageButtonHome = (ImageButton)FindViewById(Application.Resources.GetIdentifier("homeButton", "id", PackageName));
            if ((m_navigationToolbarConfig & NavigationToolbarConfiguration.HomeNavigation) == NavigationToolbarConfiguration.HomeNavigation)
			{
				// The button drawable is set only when Home is enabled; a hidden button keeps its
				// layout default.
				imageButtonHome.SetBackgroundDrawable(Application.Resources.GetDrawable(Application.Resources.GetIdentifier("homebutton", "drawable", PackageName)));
				imageButtonHome.Click += OnHomeButtonClick;
			}
			else
			{
				imageButtonHome.Visibility = ViewStates.Gone;
			}

			var imageButtonNext = (ImageButton)FindViewById(Application.Resources.GetIdentifier("nextButton", "id", PackageName));
            if ((m_navigationToolbarConfig & NavigationToolbarConfiguration.NextNavigation) == NavigationToolbarConfiguration.NextNavigation)
			{
				imageButtonNext.SetBackgroundDrawable(Application.Resources.GetDrawable(Application.Resources.GetIdentifier("nextbutton", "drawable", PackageName)));
				imageButtonNext.Click += OnNextButtonClick;
			}
			else
			{
				imageButtonNext.Visibility = ViewStates.Gone;
			}

			//Startup 
			if (TemplateActivity.m_startupInstance == null)
			{
				// Registered only in the splash branch, so the handler is added when a new startup
				// instance begins.
				AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;

				m_startupInstance = this;

				// The splash hides the banner and inflates the derived startup layout into
				// templateContent.
				topBannerLayout.Visibility = ViewStates.Gone;
				SetCustomContent(GetStartupLayoutId());

				//Display splash screen, wait for the configured time and display next screen
				ImageView iv = (ImageView)FindViewById(Application.Resources.GetIdentifier("imageView", "id", PackageName));
				iv.SetImageResource(Application.Resources.GetIdentifier("splashscreen", "drawable", PackageName));

				// Created but not started until after its continuation is attached; it must set
				// both static file paths before the continuation reads
				// ActivityConfigurationManager.Instance.
				var startupTask = new Task(() =>
                {                        
                    ActivityConfigurationManager.ConfigurationFile = GetControllerInstallConfigInstance().GetConfigurationgFileFullName();
                    ScreenSequencer.ConfigurationFile = GetControllerInstallConfigInstance().GetRobotFileFullName();

                    DebugTrace.Instance.Write(moduleName, dbgCount++, DebugTrace.DebugLevel.INFO, "Starting application\r\n");
                });

				// If the startup task throws, this continuation is skipped and no following screen
				// is started.
				startupTask.ContinueWith((result) =>
				{
					int timeDisplayed = 1000; //displayed 1 second
					try
					{
						// Uses 750 ms when the parameter is absent; 1000 ms applies only if the
						// lookup or int.Parse throws, e.g. for "abc".
						timeDisplayed = int.Parse(ActivityConfigurationManager.Instance.GetParameter("All", "SplashScreenDisplayMs", "750").ToLower());
					}
					catch
					{
						timeDisplayed = 1000; //displayed 1 second if ms not found or wrong format for time
					}
					// Thread resolves to Java.Lang.Thread here; the sleep blocks the
					// continuation's pool thread, not the UI thread.
					Thread.Sleep(timeDisplayed);
					// StartActivity and Finish are marshalled back to the UI thread.
					RunOnUiThread(() =>
                    {                        
						var i = ScreenSequencer.Instance.GetFollowingActivity("Next");
						StartActivity(i);
						Finish();
                    });
				}, TaskContinuationOptions.OnlyOnRanToCompletion);

				startupTask.Start();
			}
			else
			{
				// The comparison is made after ToLower, so "YES" or "Yes" also enable tracking.
				if (ActivityConfigurationManager.Instance.GetParameter("All", "CheckMemoryLeaks", "no").ToLower() == "yes")
				{
					m_checkMemoryLeaks = true;
					m_nativeHeapSize = Android.OS.Debug.NativeHeapSize;
					m_nativeHeapAllocatedSize = Android.OS.Debug.NativeHeapAllocatedSize;
					m_nativeHeapFreeSize = Android.OS.Debug.NativeHeapFreeSize;

					m_totalMemory = Java.Lang.Runtime.GetRuntime().TotalMemory();
					m_maxMemor = Runtime.GetRuntime().MaxMemory();
					m_freeMemory = Runtime.GetRuntime().FreeMemory();
				}
			}
		}

        /// <summary>
        /// Logs message, source and stack of any exception that no code catches, under a fixed
        /// module name with count 0.
        /// </summary>
        static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            System.Exception ex = (System.Exception)e.ExceptionObject;
            DebugTrace.Instance.Write("CurrentDomainUnhandledException", 0, DebugTrace.DebugLevel.ERROR, "***************************\r\n"
                + "Unhandled exception: " + ex.Message + "\r\nSource:" + ex.Source + "\r\nStack:" + ex.StackTrace + "\r\n"
                + "***************************\r\n");
        }

        /// <summary>
        /// To be overridden by derived class: Launch transition animation to the next screen if needed.
        /// </summary>
        protected virtual void NextAnimationTransition()
        {
        }

        /// <summary>
        /// To be overridden by derived class: Launch transition animation to the previous screen if needed.
        /// </summary>
        protected virtual void BackAnimationTransition()
        {
        }

        /// <summary>
        /// Activate when no touch activated for the specified number of milliseconds
        /// Screen sequencer will give the next action to do.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected virtual void OnInactivityTimerElapsed(object source, ElapsedEventArgs e)
        {
			// Stopped first so the timer cannot fire again while navigation is running.
			m_inactivityTimer.Stop();

			// When no target exists the activity stays open and the timer stays stopped until a
			// touch restarts it.
			Intent i = ScreenSequencer.Instance.GetFollowingActivity("InactivityTimeout");
			if (i == null)
			{
				PopupMessageBox.Show(this, "Error", "Can't find next inactivity activity. Check robot xml file", 
					PopupMessageBox.EType.Ok);
				return;
			}
			StartActivity(i);
			Finish();
		}

		protected virtual void Release()
		{
			//Must be overriden in the derived class to release specific resources.
		}

		/// <summary>
		/// Stop followed by Start resets the countdown to its full interval on every touch event.
		/// </summary>
		public override bool DispatchTouchEvent(MotionEvent e)
		{
			if (m_inactivityTimer != null)
			{
				m_inactivityTimer.Stop();
				m_inactivityTimer.Start();
			}
			return base.DispatchTouchEvent(e);
		}

		/// <summary>
		/// Recursively detaches background drawables from their views and empties each ViewGroup.
		/// </summary>
		protected void UnbindDrawables(View view)
		{
			if (view.Background != null)
			{
				view.Background.SetCallback(null);
			}
			// AdapterView is skipped because Android's AdapterView.removeAllViews throws; its
			// children are neither visited nor removed.
			if (view is ViewGroup && !(view is AdapterView))
			{
				int n = ((ViewGroup)view).ChildCount;
				for (int i = 0; i < n; i++)
				{
					UnbindDrawables(((ViewGroup)view).GetChildAt(i));
				}
				((ViewGroup)view).RemoveAllViews();
			}
		}


		/// <summary>
		/// Order matters: the timer is stopped, the views are unbound and a collection is forced
		/// before the end memory values are read, so the deltas show what survived collection.
		/// </summary>
		protected override void OnDestroy()
		{
			if (m_inactivityTimer != null)
			{
				m_inactivityTimer.Stop();
			}

			View root = this.Window.DecorView.RootView;
			UnbindDrawables(root);
			System.GC.Collect();

			if (m_checkMemoryLeaks)
			{
				// Each field becomes start minus current value.
				m_nativeHeapSize -= Android.OS.Debug.NativeHeapSize;
				m_nativeHeapAllocatedSize -= Android.OS.Debug.NativeHeapAllocatedSize;
				m_nativeHeapFreeSize -= Android.OS.Debug.NativeHeapFreeSize;

				m_totalMemory -= Java.Lang.Runtime.GetRuntime().TotalMemory();
				m_maxMemor -= Runtime.GetRuntime().MaxMemory();
				m_freeMemory -= Runtime.GetRuntime().FreeMemory();

				DebugTrace.Instance.Write(moduleName, dbgCount++, DebugTrace.DebugLevel.INFO, "\r\n#########################\r\n"
					+ "Memory status:\r\n"
					+ " delta nativeHeapSize = " + m_nativeHeapSize + "\r\n"
					+ "delta nativeHeapAllocatedSize = " + m_nativeHeapAllocatedSize + "\r\n"
					+ "delta nativeHeapFreeSize = " + m_nativeHeapFreeSize + "\r\n"
					+ "delta totalMemory = " + m_totalMemory + "\r\n"
					+ "delta maxMemor = " + m_maxMemor + "\r\n"
					+ "delta freeMemory = " + m_freeMemory + "\r\n"
					+ "#########################\r\n");
			}

			// Only the splash instance disposes the configuration manager, and it checks
			// IsInstanceCreated before touching Instance.
			if (TemplateActivity.m_startupInstance == this)
			{
				if (ActivityConfigurationManager.IsInstanceCreated)
				{
					ActivityConfigurationManager.Instance.Dispose();
				}
			}
			base.OnDestroy();
		}

		/// <summary>
		/// The timer does not run while the activity is paused.
		/// </summary>
		protected override void OnPause()
		{
			if (m_inactivityTimer != null)
			{
				m_inactivityTimer.Stop();
			}
			base.OnPause();
		}

		/// <summary>
		/// Start after a Stop begins a full new interval, not the remaining time.
		/// </summary>
		protected override void OnResume()
		{
			if (m_inactivityTimer != null)
			{
				m_inactivityTimer.Start();
			}

			base.OnResume();
		}

        /// <summary>
        /// Reacts on the top banner layout long click event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnTopBannerLayoutLongClick(object sender, View.LongClickEventArgs e)
        {
            // Get package version
            Android.Content.PM.PackageInfo pkgInfo = null;
            // If the package is not found the error is logged and no dialog is shown.
            try
            {
                pkgInfo = Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, PackageInfoFlags.MetaData);
            }
            catch (PackageManager.NameNotFoundException ex)
            {
                DebugTrace.Instance.Write(moduleName, dbgCount++, DebugTrace.DebugLevel.ERROR, $"In OnTopBannerLayoutLongClick, exception: {ex.Message}\r\n");
            }

            // Display alert box
            if (pkgInfo != null)
            {
                // Shows the package name as title and the version name as message.
                var alertBuilder = new AlertDialog.Builder(this)
                    .SetTitle(pkgInfo.PackageName)
                    .SetMessage($"Version: {pkgInfo.VersionName}");
                alertBuilder.SetNeutralButton("Ok", OkClicked);
                var alert = alertBuilder.Create();
                alert.Show();
            }
        }

        /// <summary>
        /// Empty handler; the neutral button only closes the dialog.
        /// </summary>
        private void OkClicked(object sender, DialogClickEventArgs e)
        {
        }

        /// <summary>
        /// The hardware back key follows the same sequencer-driven path as the Back button;
        /// base.OnBackPressed runs only when no previous screen exists.
        /// </summary>
        public override void OnBackPressed()
        {
            DebugTrace.Instance.Write(moduleName, dbgCount++, DebugTrace.DebugLevel.INFO, "Entering TemplateActivity::OnBackPressed\r\n");
			OnBackButtonClick(null,null);
		}

        /// <summary>
        /// Manage Back or Next button when there is a specified behavior for the button.
        /// If no behavior exists (Back button for the first activity launched for example),
        /// the application is stopped.
        /// </summary>
        /// <param name="backButton">Back button.</param>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnBackOrNextButtonClick(bool backButton, object sender, EventArgs e)
        {
            // The event name given to ScreenSequencer: "Back" or "Next".
            string navigateTo;
            if (backButton)
            {
                navigateTo = "Back";
            }
            else
            {
                navigateTo = "Next";
            }

			Intent i;
			ConditionEventArgs args = null;

			// Only an exact ConditionEventArgs is forwarded; a subclass of it takes the plain
			// lookup.
			if (e != null && e.GetType() == typeof(ConditionEventArgs))
			{
				args = (ConditionEventArgs)e;
                i = ScreenSequencer.Instance.GetFollowingActivity(navigateTo, args);
			}
			else
			{
                i = ScreenSequencer.Instance.GetFollowingActivity(navigateTo);
			}

            // A null Intent means the sequencer has no target for this event.
            if (i == null)
            {
                if (backButton)
                {
                    //No more previous activity, exit
					DebugTrace.Instance.Write(moduleName, dbgCount++, DebugTrace.DebugLevel.INFO, "No previous activity found => Exit.\r\n");
					// Exit sequence: derived cleanup, trace disposal, and clearing the static so a
					// later launch runs the splash again.
					Release();
                    DebugTrace.Dispose();
                    m_startupInstance = null;

                    base.OnBackPressed();
                    Finish();

                    System.GC.Collect();

                    return;
                }

                // Show error popup.
                RunOnUiThread(() =>
                {
                    PopupMessageBox.Show(this, "Error", "Can't find next activity. Check robot xml file", PopupMessageBox.EType.Ok);
                });
            }
            else
            {
                //Finish current activity and start new one
                Finish();
                StartActivity(i);

                // Start transition animation.
                if (backButton)
                {
                    // Animation hooks run after StartActivity; by default they do nothing.
                    BackAnimationTransition();
                }
                else
                {
                    NextAnimationTransition();
                }
            }
        }

        /// <summary>
        /// Called on Back button click.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        public virtual void OnBackButtonClick(System.Object sender, EventArgs e)
        {
			DebugTrace.Instance.Write(moduleName, dbgCount++, DebugTrace.DebugLevel.INFO, "Entering TemplateActivity::OnBackButtonClick\r\n");
            OnBackOrNextButtonClick(true, sender, e);
        }

        /// <summary>
        /// Called on Home button click.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        public void OnHomeButtonClick(System.Object sender, EventArgs e)
        {
            // Home maps to the sequencer event "Cancel"; a missing target leaves the current
            // screen open.
            Intent i = ScreenSequencer.Instance.GetFollowingActivity("Cancel");

            if (i == null)
            {
                PopupMessageBox.Show(this, "Error", "Can't find next activity. Check robot xml file", PopupMessageBox.EType.Ok);
                return;
            }
            StartActivity(i);
            Finish();
        }

        /// <summary>
        /// Called on Next button click.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        public virtual void OnNextButtonClick(System.Object sender, EventArgs e)
        {
            OnBackOrNextButtonClick(false, sender, e);
        }

        /// <summary>
        /// Inflates a layout into the templateContent container; returns false if that container is
        /// missing or inflation throws a Java exception.
        /// </summary>
        public bool SetCustomContent(int customContentId)
        {
            try
            {
                LinearLayout page = (LinearLayout)FindViewById(Application.Resources.GetIdentifier("templateContent", "id", PackageName));
                if (page == null)
                {
                    return false;
                }
                LayoutInflater inflater = LayoutInflater.From(this);
                inflater.Inflate(customContentId, page, true);
                return true;
            }
            catch (Java.Lang.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Display a wait popup with the given title and message
        /// </summary>
        /// <param title="title"></param>
        /// <param message="message"></param>
        public void DisplayWaitPopup(string title, string message)
		{
			// Each call resets title and message on the same dialog and shows it; it cannot be
			// canceled by the user, so HideWaitPopup must close it.
			if (m_waitDialog == null)
			{
				m_waitDialog = new ProgressDialog(this);
			}
			m_waitDialog.SetTitle(title);
			m_waitDialog.SetMessage(message);
			m_waitDialog.Indeterminate = true; m_waitDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
			m_waitDialog.SetCanceledOnTouchOutside(false);
			m_waitDialog.SetCancelable(false);
			m_waitDialog.Show();
		}

        /// <summary>
        /// Calling Show again on the existing dialog; does nothing if no popup was ever created.
        /// </summary>
        public void SetWaitPopupTopMost()
        {
            if (m_waitDialog != null)
            {
                m_waitDialog.Show();
            }
        }

		/// <summary>
		/// Dismiss errors are logged instead of thrown; the dialog object is kept for reuse.
		/// </summary>
		public void HideWaitPopup()
		{
            try
            {
                if (m_waitDialog != null)
                {
                    m_waitDialog.Dismiss();
                }
            }
            catch (System.Exception ex)
            {
                DebugTrace.Instance.Write(moduleName, dbgCount++, DebugTrace.DebugLevel.ERROR, "In HideWaitPopup, Exception: " + ex.Message + "\r\n");
            }
		}

		/// <summary>
		/// The moduleName and dbgCount parameters hide the fields of the same name, and dbgCount is
		/// not incremented here.
		/// </summary>
		public void TraceMemory(string moduleName, int dbgCount, string calledFrom)
		{
			DebugTrace.Instance.Write(moduleName, dbgCount, DebugTrace.DebugLevel.INFO, 
				"In " + calledFrom
                + ": Debug.NativeHeapSize = " + Android.OS.Debug.NativeHeapSize
				+ " NativeHeapAllocatedSize = " + Android.OS.Debug.NativeHeapAllocatedSize
				+ " NativeHeapFreeSize = " + Android.OS.Debug.NativeHeapFreeSize
				+ "\r\n");
			DebugTrace.Instance.Write(moduleName, dbgCount, DebugTrace.DebugLevel.INFO, 
				"In " + calledFrom
                + ": Runtime  = " + Java.Lang.Runtime.GetRuntime().TotalMemory()
				+ " MaxMemory = " + Java.Lang.Runtime.GetRuntime().MaxMemory()
				+ " FreeMemory = " + Java.Lang.Runtime.GetRuntime().FreeMemory()
				+ "\r\n");
		}

	}

}
