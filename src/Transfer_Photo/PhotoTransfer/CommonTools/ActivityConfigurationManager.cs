using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace CommonTools
{
    /// <summary>
    /// This class reads the configuration file of the application and gives the value of its parameters.
    /// The file is an XML file holding sections (one for all activities, "All", one per activity, ...),
    /// each section holding named parameters:
    /// <code>
    /// &lt;Configuration&gt;
    ///   &lt;Section name="All"&gt;
    ///     &lt;Parameter name="DebugLevel" value="INFO" /&gt;
    ///   &lt;/Section&gt;
    /// &lt;/Configuration&gt;
    /// </code>
    /// A missing or unreadable file gives an empty configuration: every parameter then has its default value.
    /// </summary>
    /// <remarks>
    /// DebugTrace reads its own settings through this class, so this class never writes to DebugTrace:
    /// its errors go to the console.
    /// </remarks>
    public class ActivityConfigurationManager
    {
        /// <summary>
        /// The module name, used in console messages.
        /// </summary>
        private const string c_moduleName = "ActivityConfigurationManager";

        /// <summary>
        /// The root element of the configuration file.
        /// </summary>
        private const string c_rootElement = "Configuration";

        /// <summary>
        /// The element of a section.
        /// </summary>
        private const string c_sectionElement = "Section";

        /// <summary>
        /// The element of a parameter.
        /// </summary>
        private const string c_parameterElement = "Parameter";

        /// <summary>
        /// The attribute holding the name of a section or of a parameter.
        /// </summary>
        private const string c_nameAttribute = "name";

        /// <summary>
        /// The attribute holding the value of a parameter.
        /// </summary>
        private const string c_valueAttribute = "value";

        /// <summary>
        /// Object for lock on the singleton.
        /// </summary>
        private static readonly object m_instanceLock = new object ();

        /// <summary>
        /// The singleton instance.
        /// </summary>
        private static ActivityConfigurationManager m_instance = null;

        /// <summary>
        /// The full path of the configuration file.
        /// </summary>
        private static string m_configurationFile = null;

        /// <summary>
        /// The configuration of each section, by section name.
        /// </summary>
        private Dictionary<string, ActivityConfiguration> m_sections;

        /// <summary>
        /// Gets or sets the full path of the configuration file.
        /// Setting another file drops the current instance: the next <see cref="Instance"/> reads the new file.
        /// </summary>
        /// <value>The configuration file full path.</value>
        public static string ConfigurationFile
        {
            get
            {
                return m_configurationFile;
            }
            set
            {
                lock (m_instanceLock)
                {
                    if (m_configurationFile != value)
                    {
                        m_configurationFile = value;

                        if (m_instance != null)
                        {
                            m_instance.Release ();
                            m_instance = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the instance, created on first use from the configuration file.
        /// </summary>
        /// <value>The instance.</value>
        public static ActivityConfigurationManager Instance
        {
            get
            {
                lock (m_instanceLock)
                {
                    if (m_instance == null)
                    {
                        m_instance = new ActivityConfigurationManager (m_configurationFile);
                    }

                    return m_instance;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the instance is created.
        /// </summary>
        /// <value><c>true</c> if the instance is created; otherwise, <c>false</c>.</value>
        public static bool IsInstanceCreated
        {
            get
            {
                lock (m_instanceLock)
                {
                    return m_instance != null;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonTools.ActivityConfigurationManager"/> class.
        /// </summary>
        /// <param name="configurationFile">Configuration file full path.</param>
        private ActivityConfigurationManager (string configurationFile)
        {
            m_sections = new Dictionary<string, ActivityConfiguration> ();

            Load (configurationFile);
        }

        /// <summary>
        /// Reads the configuration file. On any error the configuration read so far is dropped (empty configuration).
        /// </summary>
        /// <param name="configurationFile">Configuration file full path.</param>
        private void Load (string configurationFile)
        {
            if (string.IsNullOrEmpty (configurationFile))
            {
                Console.WriteLine (c_moduleName + ": no configuration file given, default values are used");
                return;
            }

            if (!File.Exists (configurationFile))
            {
                Console.WriteLine (c_moduleName + ": configuration file " + configurationFile + " not found, default values are used");
                return;
            }

            try
            {
                XmlDocument document = new XmlDocument ();
                document.Load (configurationFile);

                XmlElement root = document.DocumentElement;

                if (root == null || root.Name != c_rootElement)
                {
                    Console.WriteLine (c_moduleName + ": " + configurationFile + " has no " + c_rootElement + " root element, default values are used");
                    return;
                }

                foreach (XmlNode sectionNode in root.ChildNodes)
                {
                    XmlElement sectionElement = sectionNode as XmlElement;

                    if (sectionElement == null || sectionElement.Name != c_sectionElement)
                    {
                        continue;
                    }

                    string sectionName = sectionElement.GetAttribute (c_nameAttribute);

                    if (string.IsNullOrEmpty (sectionName))
                    {
                        Console.WriteLine (c_moduleName + ": a section without name is ignored in " + configurationFile);
                        continue;
                    }

                    ActivityConfiguration section;

                    // a section given twice is merged into the first one
                    if (!m_sections.TryGetValue (sectionName, out section))
                    {
                        section = new ActivityConfiguration ();
                        m_sections.Add (sectionName, section);
                    }

                    foreach (XmlNode parameterNode in sectionElement.ChildNodes)
                    {
                        XmlElement parameterElement = parameterNode as XmlElement;

                        if (parameterElement == null || parameterElement.Name != c_parameterElement)
                        {
                            continue;
                        }

                        string parameterName = parameterElement.GetAttribute (c_nameAttribute);

                        if (string.IsNullOrEmpty (parameterName))
                        {
                            Console.WriteLine (c_moduleName + ": a parameter without name is ignored in section " + sectionName);
                            continue;
                        }

                        if (section.GetParam (parameterName) != null)
                        {
                            Console.WriteLine (c_moduleName + ": parameter " + sectionName + "/" + parameterName + " given twice, the first value is kept");
                            continue;
                        }

                        string parameterValue;

                        if (parameterElement.HasAttribute (c_valueAttribute))
                        {
                            parameterValue = parameterElement.GetAttribute (c_valueAttribute);
                        }
                        else
                        {
                            parameterValue = parameterElement.InnerText;
                        }

                        section.AddParam (parameterName, parameterValue);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine (c_moduleName + ": cannot read configuration file " + configurationFile + ", default values are used. Exception: " + e.Message);

                Release ();
                m_sections = new Dictionary<string, ActivityConfiguration> ();
            }
        }

        /// <summary>
        /// Gets the value of a parameter.
        /// </summary>
        /// <returns>The parameter value, or <paramref name="defaultValue"/> when the section or the parameter is not configured.</returns>
        /// <param name="section">Section name ("All", an activity name, ...).</param>
        /// <param name="name">Parameter name.</param>
        /// <param name="defaultValue">Default value.</param>
        public string GetParameter (string section, string name, string defaultValue)
        {
            if (section == null || name == null)
            {
                return defaultValue;
            }

            lock (m_instanceLock)
            {
                ActivityConfiguration configuration;

                if (m_sections == null || !m_sections.TryGetValue (section, out configuration))
                {
                    return defaultValue;
                }

                string value = configuration.GetParam (name);

                if (value == null)
                {
                    return defaultValue;
                }

                return value;
            }
        }

        /// <summary>
        /// Gets the value of a numeric parameter.
        /// </summary>
        /// <returns>The parameter value, or <paramref name="defaultValue"/> when the parameter is not configured or is not a number.</returns>
        /// <param name="section">Section name ("All", an activity name, ...).</param>
        /// <param name="name">Parameter name.</param>
        /// <param name="defaultValue">Default value.</param>
        public int GetParameter (string section, string name, int defaultValue)
        {
            string value = GetParameter (section, name, (string)null);

            if (value == null)
            {
                return defaultValue;
            }

            int result;

            if (int.TryParse (value.Trim (), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }

            Console.WriteLine (c_moduleName + ": parameter " + section + "/" + name + " = \"" + value + "\" is not a number, default value " + defaultValue + " is used");

            return defaultValue;
        }

        /// <summary>
        /// Releases the sections of this instance.
        /// </summary>
        private void Release ()
        {
            if (m_sections != null)
            {
                foreach (ActivityConfiguration configuration in m_sections.Values)
                {
                    configuration.Dispose ();
                }

                m_sections.Clear ();
            }
        }

        /// <summary>
        /// Releases all resources used by this <see cref="CommonTools.ActivityConfigurationManager"/> object
        /// and drops the instance: the next <see cref="Instance"/> reads the configuration file again.
        /// </summary>
        public void Dispose ()
        {
            lock (m_instanceLock)
            {
                Release ();
                m_sections = null;

                if (m_instance == this)
                {
                    m_instance = null;
                }
            }
        }
    }
}
