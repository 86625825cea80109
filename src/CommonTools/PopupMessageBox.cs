using System;
using Android.Content;
using Android.App;

namespace CommonTools
{
    /// <summary>
    /// Popup messag box class
    /// </summary>
    class PopupMessageBox
    {
        /// <summary>
        /// Define method to call if ok button is pressed
        /// </summary>
        public delegate void OkPressed ();

        /// <summary>
        /// Define method to call if yes button is pressed
        /// </summary>
        public delegate void YesPressed ();

        /// <summary>
        /// Define method to call if no button is pressed
        /// </summary>
        public delegate void NoPressed ();

        /// <summary>
        /// Define method to call if cancel button is pressed
        /// </summary>
        public delegate void CancelPressed ();

        /// <summary>
        /// Enum to define which type of popup we want
        /// </summary>
        public enum EType
        {
            Ok,
            YesNo,
            Wait,
            OkCancel,
        }

        /// <summary>
        /// The alert dialog.
        /// </summary>
        private static AlertDialog m_alertDialog = null;

        /// <summary>
        /// The instance.
        /// </summary>
        private static PopupMessageBox m_instance = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonTools.PopupMessageBox.PopupMessageBox"/> class.
        /// </summary>
        /// <param name="activity">Activity.</param>
        private PopupMessageBox (Context context,
                                 string title, 
                                 string message,
                                 EType type,
                                 OkPressed okpressed,
                                 YesPressed yesPressed,
                                 NoPressed noPressed,
                                 CancelPressed cancelPressed)
        {
            // Exceptions are logged and not rethrown; on failure m_alertDialog is not reassigned
            // and keeps whatever it held before.
            try
            {
                // create alert dialog builder
                var alert = new AlertDialog.Builder (context);

                // set title elements
                alert.SetTitle (title);

                // set message
                alert.SetMessage (message);

                // set popup as non closeable
                alert.SetCancelable (false);

                // add specific elements deending on type of popup
                switch (type)
                {
                    // Labels come from string resources looked up by name in the app package;
                    // GetIdentifier returns 0 when the name is absent, and GetString(0) throws,
                    // which the catch below logs.
                    case EType.Ok:
                        {
                            // Callbacks are optional; with null the button still closes the
                            // dialog, because AlertDialog buttons dismiss it after the listener
                            // runs.
                            alert.SetPositiveButton (context.Resources.GetString (context.Resources.GetIdentifier ("Ok", "string", context.PackageName)),
                                                      (sender, e) => { if (okpressed != null) okpressed (); });
                            break;
                        }

                    // Yes maps to the positive button and No to the negative one, so their
                    // placement follows the platform's button order.
                    case EType.YesNo:
                        {
                            alert.SetPositiveButton (context.Resources.GetString (context.Resources.GetIdentifier ("Yes", "string", context.PackageName)),
                                                      (sender, e) => { if (yesPressed != null) yesPressed (); });
                            alert.SetNegativeButton (context.Resources.GetString (context.Resources.GetIdentifier ("No", "string", context.PackageName)),
                                                      (sender, e) => { if (noPressed != null) noPressed (); });
                            break;
                        }

                    case EType.OkCancel:
                        {
                            alert.SetPositiveButton (context.Resources.GetString (context.Resources.GetIdentifier ("Ok", "string", context.PackageName)),
                                                      (sender, e) => { if (okpressed != null) okpressed (); });
                            alert.SetNegativeButton (context.Resources.GetString (context.Resources.GetIdentifier ("Cancel", "string", context.PackageName)),
                                                      (sender, e) => { if (cancelPressed != null) cancelPressed (); });
                            break;
                        }
                }

                // create dialog
                m_alertDialog = alert.Create ();
            }
            catch (Exception e)
            {
                DebugTrace.Instance.Write ("PopupMessageBox", 0, DebugTrace.DebugLevel.ERROR, "In PopupMessageBox const, Exception: " + e.Message + "\r\n");
                Console.WriteLine ("Exception in PopupMessageBox const: " + e.Message);
            }

        }

        /// <summary>
        /// Show the specified context, title, message, type, okpressed, yesPressed, noPressed and cancelPressed.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="type">Type.</param>
        /// <param name="okpressed">Okpressed.</param>
        /// <param name="yesPressed">Yes pressed.</param>
        /// <param name="noPressed">No pressed.</param>
        /// <param name="cancelPressed">Cancel pressed.</param>
        public static void Show (Context context,
                                 string title, 
                                 string message,
                                 EType type,
                                OkPressed okpressed = null,
                                 YesPressed yesPressed = null,
                                 NoPressed noPressed = null,
                                 CancelPressed cancelPressed = null)
        {
            try
            {
                // Each call replaces the stored dialog, so only the most recent popup can be
                // closed through Hide; earlier ones stay on screen.
                m_instance = new PopupMessageBox (context, title, message, type, okpressed, yesPressed, noPressed, cancelPressed);

                // AlertDialog.Show must run on the UI thread, so callers on other threads need to
                // marshal to it first.
                m_alertDialog.Show ();
            }
            catch (Exception e)
            {
                // Errors are only logged, so the caller gets no signal that nothing was shown.
                DebugTrace.Instance.Write ("PopupMessageBox", 1, DebugTrace.DebugLevel.ERROR, "In Show, Exception: " + e.Message + "\r\n");
            }
        }

        /// <summary>
        /// Hide this instance.
        /// </summary>
        public static void Hide ()
        {
            // Does nothing if no popup has been created yet.
            if (m_alertDialog != null)
            {
                m_alertDialog.Hide ();
                // Dismiss removes the dialog window, whereas Hide alone leaves it attached. The
                // field is not cleared, so later calls act on the same dismissed dialog.
                m_alertDialog.Dismiss ();
            }
        }
    }
}
