/*
 * Gives the paths of the two files in one fixed storage folder through a lazily created instance.
 * Each getter first installs the asset of the same name there when the file is missing, and
 * returns the path even if that install fails.
 */
using CommonTools;

namespace PhotoTransfer
{
    /// <summary>
    /// PhotoTransfer's configuration and robot files, kept on the phone's storage beside the debug file.
    /// </summary>
    public class ControllerInstallConfig : ControllerInstallConfigBase
    {
        /// <summary>
        /// GetInstalledFileFullName creates this folder when a file must be installed.
        /// </summary>
        private const string c_installFolder = "/sdcard/MelveRel";

        private static ControllerInstallConfig m_instance = null;

        public static ControllerInstallConfig Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new ControllerInstallConfig ();
                }
                return m_instance;
            }
        }

        public override string GetConfigurationgFileFullName ()
        {
            return GetInstalledFileFullName (c_installFolder, "Configuration.xml");
        }

        public override string GetRobotFileFullName ()
        {
            return GetInstalledFileFullName (c_installFolder, "Robot.xml");
        }
    }
}
