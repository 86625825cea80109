using System;
using System.Collections.Generic;
using System.Xml;
using Android.Content;

namespace CommonTools
{
    /// <summary>
    /// This class reads the robot file (the screens, their transitions and the conditions to follow them)
    /// and gives the intent of the screen that follows the current one:
    /// &lt;Robot&gt;&lt;Screen id="Startup" activity="TransferPhotoTemplateActivity" timeout="0"&gt;
    /// &lt;Transition id="Next"&gt;&lt;Condition id="default" value="" next="SelectService" /&gt;&lt;/Transition&gt;&lt;/Screen&gt;...&lt;/Robot&gt;
    /// The first screen of the file is the current one at start.
    /// </summary>
    public class ScreenSequencer
    {
        private const string c_moduleName = "ScreenSequencer";

        /// <summary>
        /// One lock guards the instance, the file path and every move of the current screen.
        /// </summary>
        private static readonly object m_lock = new object ();

        private static ScreenSequencer m_instance = null;

        private static string m_configurationFile = null;

        private int m_dbgCount = 0;

        private Screen m_currentScreen = null;

        /// <summary>
        /// Gets or sets the full path of the robot file; the next <see cref="Instance"/> reads it from its first screen.
        /// </summary>
        public static string ConfigurationFile
        {
            get
            {
                return m_configurationFile;
            }
            set
            {
                lock (m_lock)
                {
                    // Unlike ActivityConfigurationManager, setting even the same path drops the
                    // instance, so the robot restarts from its first screen.
                    m_configurationFile = value;
                    m_instance = null;
                }
            }
        }

        public static ScreenSequencer Instance
        {
            get
            {
                lock (m_lock)
                {
                    if (m_instance == null)
                    {
                        m_instance = new ScreenSequencer ();
                    }
                    return m_instance;
                }
            }
        }

        private ScreenSequencer ()
        {
            try
            {
                XmlDocument document = new XmlDocument ();
                document.Load (m_configurationFile);

                // first the screens, then their transitions to the others
                Dictionary<string, Screen> screens = new Dictionary<string, Screen> ();
                XmlNodeList screenElements = document.SelectNodes ("/Robot/Screen");
                foreach (XmlElement element in screenElements)
                {
                    int timeout;
                    // A missing or non-numeric timeout gives 0, which TemplateActivity takes as
                    // "no inactivity timer".
                    int.TryParse (element.GetAttribute ("timeout"), out timeout);
                    Screen screen = new Screen (element.GetAttribute ("id"), element.GetAttribute ("activity"), timeout);
                    // A duplicate screen id throws, and the catch below then drops the whole
                    // robot.
                    screens.Add (screen.Id, screen);
                    if (m_currentScreen == null)
                    {
                        m_currentScreen = screen;
                    }
                }

                // A second pass, so a condition can name a screen declared later in the file.
                foreach (XmlElement element in screenElements)
                {
                    foreach (XmlElement transitionElement in element.SelectNodes ("Transition"))
                    {
                        Transition transition = new Transition (transitionElement.GetAttribute ("id"));
                        foreach (XmlElement condition in transitionElement.SelectNodes ("Condition"))
                        {
                            // A "next" id that names no screen throws KeyNotFoundException, and
                            // the whole robot is dropped.
                            transition.AddCondition (new Condition (condition.GetAttribute ("id"), condition.GetAttribute ("value"), screens [condition.GetAttribute ("next")]));
                        }
                        screens [element.GetAttribute ("id")].AddTransition (transition);
                    }
                }

                DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Robot file " + m_configurationFile + " read: " + screens.Count + " screens\r\n");
            }
            catch (Exception e)
            {
                DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "Cannot read robot file " + m_configurationFile + ", Exception: " + e.Message + "\r\n");
                // With no current screen, every GetFollowingActivity returns null.
                m_currentScreen = null;
            }
        }

        public Intent GetFollowingActivity (string transitionId)
        {
            // Matches conditions written as id "default" with an empty value.
            return GetFollowingActivity (transitionId, new ConditionEventArgs ("default", ""));
        }

        /// <summary>
        /// Gets the intent of the screen that follows the current one by this transition and the event's condition,
        /// with the screen's timeout and the event's extra data; null where the robot has no such transition.
        /// Going back to a screen starts it again with the extras it was started with, plus the event's.
        /// </summary>
        public Intent GetFollowingActivity (string transitionId, ConditionEventArgs args)
        {
            lock (m_lock)
            {
                // args must not be null: its ConditionId is read here or in the trace below.
                Screen nextScreen = m_currentScreen == null ? null : m_currentScreen.GetFollowingScreen (transitionId, args.ConditionId, args.ConditionValue);
                if (nextScreen == null)
                {
                    DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "No screen after " + (m_currentScreen == null ? "none" : m_currentScreen.Id)
                                               + " for " + transitionId + "/" + args.ConditionId + "\r\n");
                    return null;
                }

                // The activity class must be in namespace PhotoTransfer in the same assembly as
                // ScreenSequencer, named as the screen's activity attribute.
                Intent intent = new Intent (Android.App.Application.Context, typeof (ScreenSequencer).Assembly.GetType ("PhotoTransfer." + nextScreen.ActivityName));
                // The timeout is always put, even when 0.
                intent.PutExtra ("timeout", nextScreen.Timeout);
                // Back restarts the screen with the extras of the intent that last started it.
                // This event's extras are added afterwards and replace any with the same key.
                if (transitionId == "Back" && nextScreen.Intent != null)
                {
                    intent.PutExtras (nextScreen.Intent);
                }

                string key;
                object data;
                // Drains args: the same args passed again carries no extras. Extras with a null
                // value are skipped.
                while (args.GetExtraData (out key, out data))
                {
                    // Only bool and int keep their type; anything else arrives as a string, so a
                    // long 5 arrives as "5".
                    if (data is bool)
                    {
                        intent.PutExtra (key, (bool)data);
                    }
                    else if (data is int)
                    {
                        intent.PutExtra (key, (int)data);
                    }
                    else
                    {
                        intent.PutExtra (key, data.ToString ());
                    }
                }

                DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "From " + m_currentScreen.Id + " by " + transitionId + "/" + args.ConditionId + " to " + nextScreen.Id + "\r\n");
                // Kept so a later Back to this screen can send the same extras again.
                nextScreen.Intent = intent;
                // The current screen moves only on success; a failed lookup leaves it unchanged.
                m_currentScreen = nextScreen;
                return intent;
            }
        }
    }
}
