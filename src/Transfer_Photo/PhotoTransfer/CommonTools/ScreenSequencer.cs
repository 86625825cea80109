using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Android.Content;

namespace CommonTools
{
    /// <summary>
    /// This class gives the screen that follows the current one, as the robot file describes it.
    /// The robot file lists the screens (id, activity class, inactivity timeout) and, for each screen,
    /// its transitions ("Next", "Back", "Cancel", "InactivityTimeout") with the conditions leading to the next screen:
    /// <code>
    /// &lt;Robot&gt;
    ///   &lt;Screen id="Startup" activity="TransferPhotoTemplateActivity" timeout="0"&gt;
    ///     &lt;Transition id="Next"&gt;
    ///       &lt;Condition id="default" value="" next="SelectService" /&gt;
    ///     &lt;/Transition&gt;
    ///   &lt;/Screen&gt;
    /// &lt;/Robot&gt;
    /// </code>
    /// The first screen of the file is the current one at start.
    /// </summary>
    public class ScreenSequencer
    {
        /// <summary>
        /// The module name for traces.
        /// </summary>
        private const string c_moduleName = "ScreenSequencer";

        /// <summary>
        /// The namespace of the activities named in the robot file.
        /// </summary>
        private const string c_activityNamespace = "PhotoTransfer.";

        /// <summary>
        /// The name of the extra data holding the screen timeout.
        /// </summary>
        private const string c_timeoutExtra = "timeout";

        /// <summary>
        /// The transition that starts again a screen with the extras it was started with.
        /// </summary>
        private const string c_backTransition = "Back";

        /// <summary>
        /// The condition id used when the event has no condition.
        /// </summary>
        private const string c_defaultConditionId = "default";

        /// <summary>
        /// The elements and attributes of the robot file.
        /// </summary>
        private const string c_rootElement = "Robot";
        private const string c_screenElement = "Screen";
        private const string c_transitionElement = "Transition";
        private const string c_conditionElement = "Condition";
        private const string c_idAttribute = "id";
        private const string c_activityAttribute = "activity";
        private const string c_timeoutAttribute = "timeout";
        private const string c_valueAttribute = "value";
        private const string c_nextAttribute = "next";

        /// <summary>
        /// Object for lock on the singleton and on the current screen.
        /// </summary>
        private static readonly object m_lock = new object ();

        /// <summary>
        /// The singleton instance.
        /// </summary>
        private static ScreenSequencer m_instance = null;

        /// <summary>
        /// The full path of the robot file.
        /// </summary>
        private static string m_configurationFile = null;

        /// <summary>
        /// The debug trace counter.
        /// </summary>
        private int m_dbgCount = 0;

        /// <summary>
        /// The screens, by id.
        /// </summary>
        private Dictionary<string, Screen> m_screens;

        /// <summary>
        /// The current screen.
        /// </summary>
        private Screen m_currentScreen;

        /// <summary>
        /// Gets or sets the full path of the robot file.
        /// Setting it (done at each application start) drops the current instance:
        /// the next <see cref="Instance"/> reads the file again and starts from its first screen.
        /// </summary>
        /// <value>The robot file full path.</value>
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
                    m_configurationFile = value;
                    m_instance = null;
                }
            }
        }

        /// <summary>
        /// Gets the instance, created on first use from the robot file.
        /// </summary>
        /// <value>The instance.</value>
        public static ScreenSequencer Instance
        {
            get
            {
                lock (m_lock)
                {
                    if (m_instance == null)
                    {
                        m_instance = new ScreenSequencer (m_configurationFile);
                    }

                    return m_instance;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonTools.ScreenSequencer"/> class.
        /// </summary>
        /// <param name="robotFile">Robot file full path.</param>
        private ScreenSequencer (string robotFile)
        {
            m_screens = new Dictionary<string, Screen> ();
            m_currentScreen = null;

            Load (robotFile);
        }

        /// <summary>
        /// Reads the robot file: a first pass creates every screen, a second one their transitions and conditions,
        /// the conditions referring to the screens they lead to.
        /// </summary>
        /// <param name="robotFile">Robot file full path.</param>
        private void Load (string robotFile)
        {
            if (string.IsNullOrEmpty (robotFile) || !File.Exists (robotFile))
            {
                DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "Robot file " + robotFile + " not found\r\n");
                return;
            }

            try
            {
                XmlDocument document = new XmlDocument ();
                document.Load (robotFile);

                XmlElement root = document.DocumentElement;

                if (root == null || root.Name != c_rootElement)
                {
                    DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "Robot file " + robotFile + " has no " + c_rootElement + " root element\r\n");
                    return;
                }

                List<XmlElement> screenElements = new List<XmlElement> ();
                Screen firstScreen = null;

                // first pass: the screens
                foreach (XmlNode node in root.ChildNodes)
                {
                    XmlElement screenElement = node as XmlElement;

                    if (screenElement == null || screenElement.Name != c_screenElement)
                    {
                        continue;
                    }

                    string id = screenElement.GetAttribute (c_idAttribute);
                    string activityName = screenElement.GetAttribute (c_activityAttribute);

                    if (string.IsNullOrEmpty (id) || string.IsNullOrEmpty (activityName))
                    {
                        DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "Screen without id or activity ignored\r\n");
                        continue;
                    }

                    if (m_screens.ContainsKey (id))
                    {
                        DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "Screen " + id + " given twice, the first one is kept\r\n");
                        continue;
                    }

                    int timeout = 0;
                    string timeoutString = screenElement.GetAttribute (c_timeoutAttribute);

                    if (timeoutString != "" && !int.TryParse (timeoutString.Trim (), NumberStyles.Integer, CultureInfo.InvariantCulture, out timeout))
                    {
                        DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.WARNING, "Screen " + id + " has a wrong timeout \"" + timeoutString + "\", no timeout used\r\n");
                        timeout = 0;
                    }

                    Screen screen = new Screen (id, activityName, timeout);
                    m_screens.Add (id, screen);
                    screenElements.Add (screenElement);

                    if (firstScreen == null)
                    {
                        firstScreen = screen;
                    }
                }

                // second pass: the transitions and their conditions
                foreach (XmlElement screenElement in screenElements)
                {
                    Screen screen = m_screens [screenElement.GetAttribute (c_idAttribute)];
                    Dictionary<string, Transition> transitions = new Dictionary<string, Transition> ();

                    foreach (XmlNode transitionNode in screenElement.ChildNodes)
                    {
                        XmlElement transitionElement = transitionNode as XmlElement;

                        if (transitionElement == null || transitionElement.Name != c_transitionElement)
                        {
                            continue;
                        }

                        string transitionId = transitionElement.GetAttribute (c_idAttribute);

                        if (string.IsNullOrEmpty (transitionId))
                        {
                            DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "Transition without id ignored in screen " + screen.Id + "\r\n");
                            continue;
                        }

                        Transition transition;

                        // a transition given twice is merged into the first one
                        if (!transitions.TryGetValue (transitionId, out transition))
                        {
                            transition = new Transition (transitionId);
                            transitions.Add (transitionId, transition);
                        }

                        foreach (XmlNode conditionNode in transitionElement.ChildNodes)
                        {
                            XmlElement conditionElement = conditionNode as XmlElement;

                            if (conditionElement == null || conditionElement.Name != c_conditionElement)
                            {
                                continue;
                            }

                            string conditionId = conditionElement.GetAttribute (c_idAttribute);
                            string conditionValue = conditionElement.GetAttribute (c_valueAttribute);
                            string nextScreenId = conditionElement.GetAttribute (c_nextAttribute);

                            if (string.IsNullOrEmpty (conditionId))
                            {
                                conditionId = c_defaultConditionId;
                            }

                            Screen nextScreen;

                            if (!m_screens.TryGetValue (nextScreenId, out nextScreen))
                            {
                                DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "Screen " + screen.Id + ", transition " + transitionId
                                                           + ", condition " + conditionId + ": unknown next screen \"" + nextScreenId + "\", condition ignored\r\n");
                                continue;
                            }

                            if (transition.GetCondition (conditionId, conditionValue) != null)
                            {
                                DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.WARNING, "Screen " + screen.Id + ", transition " + transitionId
                                                           + ", condition " + conditionId + " given twice, the first one is kept\r\n");
                                continue;
                            }

                            transition.AddCondition (new Condition (conditionId, conditionValue, nextScreen));
                        }
                    }

                    foreach (Transition transition in transitions.Values)
                    {
                        screen.AddTransition (transition);
                    }
                }

                m_currentScreen = firstScreen;

                DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Robot file " + robotFile + " read: " + m_screens.Count + " screens, first one "
                                           + (firstScreen != null ? firstScreen.Id : "none") + "\r\n");
            }
            catch (Exception e)
            {
                DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "Cannot read robot file " + robotFile + ", Exception: " + e.Message + "\r\n");

                m_screens.Clear ();
                m_currentScreen = null;
            }
        }

        /// <summary>
        /// Gets the intent of the screen following the current one by the given transition, with the default condition.
        /// </summary>
        /// <returns>The intent of the following activity, or null when the robot file has no such transition.</returns>
        /// <param name="transitionId">Transition identifier ("Next", "Back", "Cancel", "InactivityTimeout").</param>
        public Intent GetFollowingActivity (string transitionId)
        {
            return GetFollowingActivity (transitionId, null);
        }

        /// <summary>
        /// Gets the intent of the screen following the current one by the given transition and the event's condition.
        /// The intent carries the screen timeout ("timeout") and every extra data of the event; going back to a screen,
        /// it also carries the extras the screen was started with. The following screen becomes the current one.
        /// </summary>
        /// <returns>The intent of the following activity, or null when the robot file has no such transition (the current screen stays).</returns>
        /// <param name="transitionId">Transition identifier ("Next", "Back", "Cancel", "InactivityTimeout").</param>
        /// <param name="args">The event's condition and extra data (null: default condition).</param>
        public Intent GetFollowingActivity (string transitionId, ConditionEventArgs args)
        {
            string conditionId = c_defaultConditionId;
            string conditionValue = "";

            if (args != null)
            {
                if (!string.IsNullOrEmpty (args.ConditionId))
                {
                    conditionId = args.ConditionId;
                }

                if (args.ConditionValue != null)
                {
                    conditionValue = args.ConditionValue;
                }
            }

            lock (m_lock)
            {
                if (m_currentScreen == null)
                {
                    DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In GetFollowingActivity(" + transitionId + "), no current screen: check robot file\r\n");
                    return null;
                }

                Screen nextScreen = m_currentScreen.GetFollowingScreen (transitionId, conditionId, conditionValue);

                if (nextScreen == null)
                {
                    DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "No screen after " + m_currentScreen.Id + " for transition " + transitionId
                                               + ", condition " + conditionId + "/\"" + conditionValue + "\"\r\n");
                    return null;
                }

                System.Type activityType = GetActivityType (nextScreen.ActivityName);

                if (activityType == null)
                {
                    DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "Screen " + nextScreen.Id + ": unknown activity " + nextScreen.ActivityName + "\r\n");
                    return null;
                }

                Intent intent = new Intent (Android.App.Application.Context, activityType);
                intent.PutExtra (c_timeoutExtra, nextScreen.Timeout);

                // going back: the screen is started again with the extras it was started with
                if (transitionId == c_backTransition && nextScreen.Intent != null)
                {
                    intent.PutExtras (nextScreen.Intent);
                }

                if (args != null)
                {
                    string key;
                    object data;

                    while (args.GetExtraData (out key, out data))
                    {
                        PutExtraData (intent, key, data);
                    }
                }

                DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "From " + m_currentScreen.Id + " by " + transitionId + "/" + conditionId
                                           + " to " + nextScreen.Id + " (" + nextScreen.ActivityName + ")\r\n");

                nextScreen.Intent = intent;
                m_currentScreen = nextScreen;

                return intent;
            }
        }

        /// <summary>
        /// Gets the type of an activity named in the robot file.
        /// </summary>
        /// <returns>The activity type, or null if not found.</returns>
        /// <param name="activityName">Activity class name (in namespace PhotoTransfer, or a full name).</param>
        private static System.Type GetActivityType (string activityName)
        {
            System.Reflection.Assembly assembly = typeof(ScreenSequencer).Assembly;

            System.Type activityType = assembly.GetType (c_activityNamespace + activityName);

            if (activityType == null && activityName.Contains ("."))
            {
                activityType = assembly.GetType (activityName);
            }

            return activityType;
        }

        /// <summary>
        /// Puts one extra data of an event into an intent, by its type.
        /// </summary>
        /// <param name="intent">Intent.</param>
        /// <param name="key">Key.</param>
        /// <param name="data">Data.</param>
        private static void PutExtraData (Intent intent, string key, object data)
        {
            if (data is string)
            {
                intent.PutExtra (key, (string)data);
            }
            else if (data is bool)
            {
                intent.PutExtra (key, (bool)data);
            }
            else if (data is int)
            {
                intent.PutExtra (key, (int)data);
            }
            else if (data is long)
            {
                intent.PutExtra (key, (long)data);
            }
            else if (data is double)
            {
                intent.PutExtra (key, (double)data);
            }
            else if (data is float)
            {
                intent.PutExtra (key, (float)data);
            }
            else
            {
                intent.PutExtra (key, data.ToString ());
            }
        }
    }
}
