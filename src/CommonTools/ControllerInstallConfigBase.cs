using System;
using System.IO;

namespace CommonTools
{
    /// <summary>
    /// Gives the full paths of the files that configure the application (configuration file, robot file)
    /// on the phone's storage; a file missing there is first installed from the application's assets.
    /// It runs before the configuration file is known, so its errors go to the console, not to DebugTrace.
    /// </summary>
    public abstract class ControllerInstallConfigBase
    {
        /// <summary>
        /// The path returned here is given to ActivityConfigurationManager.ConfigurationFile before
        /// anything reads the configuration.
        /// </summary>
        public abstract string GetConfigurationgFileFullName ();

        public abstract string GetRobotFileFullName ();

        /// <summary>
        /// Gets the full path of a file in a folder, installed first from the asset of the same name when missing.
        /// </summary>
        protected string GetInstalledFileFullName (string folder, string fileName)
        {
            string fullName = Path.Combine (folder, fileName);
            // An existing file is never overwritten, so changes made on the phone are kept and a
            // newer asset is not copied over them.
            if (!File.Exists (fullName))
            {
                try
                {
                    Directory.CreateDirectory (folder);
                    using (Stream asset = Android.App.Application.Context.Assets.Open (fileName))
                    using (FileStream file = File.Create (fullName))
                    {
                        asset.CopyTo (file);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine ("ControllerInstallConfigBase: cannot install " + fullName + " from the assets: " + e.Message);
                }
            }
            // The path is returned even when the copy failed; readers then handle the missing or
            // unreadable file themselves.
            return fullName;
        }
    }
}
