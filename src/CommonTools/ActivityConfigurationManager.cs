using System;
using System.Collections.Generic;
using System.Xml;

namespace CommonTools
{
    /// <summary>
    /// This class reads the configuration file and gives the parameters of each section ("All", an activity name, ...):
    /// &lt;Configuration&gt;&lt;Section name="All"&gt;&lt;Parameter name="DebugLevel" value="INFO" /&gt;&lt;/Section&gt;&lt;/Configuration&gt;
    /// A missing or unreadable file gives an empty configuration: every parameter then has its default value.
    /// DebugTrace reads its own settings here, so this class writes its errors to the console.
    /// </summary>
    public class ActivityConfigurationManager
    {
        /// <summary>
        /// One lock guards both the file path and the instance, so changing the file and creating
        /// the instance never interleave.
        /// </summary>
        private static readonly object m_instanceLock = new object ();

        private static ActivityConfigurationManager m_instance = null;

        private static string m_configurationFile = null;

        /// <summary>
        /// The parameters of each section
        /// </summary>
        private Dictionary<string, ActivityConfiguration> m_sections = new Dictionary<string, ActivityConfiguration> ();

        /// <summary>
        /// Gets or sets the full path of the configuration file; the next <see cref="Instance"/> reads a new one.
        /// </summary>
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
                    // Setting the same path again keeps the current instance, so the file is not
                    // read again.
                    if (m_configurationFile != value)
                    {
                        m_configurationFile = value;
                        m_instance = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the instance, created on first use from the configuration file.
        /// </summary>
        public static ActivityConfigurationManager Instance
        {
            get
            {
                lock (m_instanceLock)
                {
                    if (m_instance == null)
                    {
                        m_instance = new ActivityConfigurationManager ();
                    }
                    return m_instance;
                }
            }
        }

        /// <summary>
        /// Lets callers check for an instance without creating one, since creating one reads the
        /// file.
        /// </summary>
        public static bool IsInstanceCreated
        {
            get
            {
                return m_instance != null;
            }
        }

        private ActivityConfigurationManager ()
        {
            try
            {
                XmlDocument document = new XmlDocument ();
                // A missing file or invalid XML throws here and ends in the catch below, which
                // leaves an empty configuration.
                document.Load (m_configurationFile);

                foreach (XmlElement section in document.SelectNodes ("/Configuration/Section"))
                {
                    ActivityConfiguration configuration = new ActivityConfiguration ();
                    foreach (XmlElement parameter in section.SelectNodes ("Parameter"))
                    {
                        configuration.AddParam (parameter.GetAttribute ("name"), parameter.GetAttribute ("value"));
                    }
                    // A later section with the same name replaces the earlier one. A section
                    // without a name attribute is stored under the empty string.
                    m_sections [section.GetAttribute ("name")] = configuration;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine ("ActivityConfigurationManager: cannot read " + m_configurationFile + ", default values are used: " + e.Message);
                // Drops the sections read before the failure, so a half-read file is never mixed
                // with default values.
                m_sections.Clear ();
            }
        }

        /// <summary>
        /// Gets the value of a parameter, or the default value when the section or the parameter is not configured.
        /// </summary>
        public string GetParameter (string section, string name, string defaultValue)
        {
            ActivityConfiguration configuration;
            // The section name must not be null, because Dictionary.TryGetValue throws on a null
            // key.
            string value = m_sections.TryGetValue (section, out configuration) ? configuration.GetParam (name) : null;
            // Only a missing value falls back to the default. A value configured as "" is returned
            // as "".
            return value ?? defaultValue;
        }

        /// <summary>
        /// Gets the value of a numeric parameter, or the default value when it is not configured or is not a number.
        /// </summary>
        public int GetParameter (string section, string name, int defaultValue)
        {
            int value;
            // The "" default never parses, so a missing parameter gives defaultValue. For example,
            // "12" gives 12, while "12.5", "abc" or an empty value give defaultValue.
            return int.TryParse (GetParameter (section, name, ""), out value) ? value : defaultValue;
        }

        /// <summary>
        /// Drops the instance: the next <see cref="Instance"/> reads the file again.
        /// </summary>
        public void Dispose ()
        {
            lock (m_instanceLock)
            {
                // Only clears the instance when this is still the current one, so disposing an
                // older instance after a file change keeps the newer one.
                if (m_instance == this)
                {
                    m_instance = null;
                }
            }
        }
    }
}
