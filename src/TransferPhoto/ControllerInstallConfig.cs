using CommonTools;

namespace PhotoTransfer
{
    /// <summary>
    /// Gives the full paths of PhotoTransfer's configuration and robot files, kept on the phone's storage
    /// beside the debug file. A missing file is installed from the application's assets.
    /// </summary>
    public class ControllerInstallConfig : ControllerInstallConfigBase
    {
        /// <summary>
        /// The folder holding the files on the phone's storage (the debug file is written there too).
        /// </summary>
        private const string c_installFolder = "/sdcard/MelveRel";

        /// <summary>
        /// The configuration file name (and asset name).
        /// </summary>
        private const string c_configurationFileName = "Configuration.xml";

        /// <summary>
        /// The robot file name (and asset name).
        /// </summary>
        private const string c_robotFileName = "Robot.xml";

        /// <summary>
        /// Object for lock on the singleton.
        /// </summary>
        private static readonly object m_instanceLock = new object ();

        /// <summary>
        /// The singleton instance.
        /// </summary>
        private static ControllerInstallConfig m_instance = null;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static ControllerInstallConfig Instance
        {
            get
            {
                lock (m_instanceLock)
                {
                    if (m_instance == null)
                    {
                        m_instance = new ControllerInstallConfig ();
                    }

                    return m_instance;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PhotoTransfer.ControllerInstallConfig"/> class.
        /// </summary>
        private ControllerInstallConfig ()
        {
        }

        /// <summary>
        /// Gets the full path of the configuration file, installed from the assets if missing.
        /// </summary>
        /// <returns>The configuration file full path.</returns>
        public override string GetConfigurationgFileFullName ()
        {
            return GetInstalledFileFullName (c_installFolder, c_configurationFileName);
        }

        /// <summary>
        /// Gets the full path of the robot file, installed from the assets if missing.
        /// </summary>
        /// <returns>The robot file full path.</returns>
        public override string GetRobotFileFullName ()
        {
            return GetInstalledFileFullName (c_installFolder, c_robotFileName);
        }
    }
}
