using System;
using System.IO;

namespace CommonTools
{
    /// <summary>
    /// Gives the full paths of the files that configure the application (configuration file, robot file)
    /// on the phone's storage. A file missing there is first installed from the application's assets.
    /// </summary>
    /// <remarks>
    /// It runs before the configuration file is known, so it never writes to DebugTrace
    /// (DebugTrace reads its settings from the configuration file): its errors go to the console.
    /// </remarks>
    public abstract class ControllerInstallConfigBase
    {
        /// <summary>
        /// The module name, used in console messages.
        /// </summary>
        private const string c_moduleName = "ControllerInstallConfigBase";

        /// <summary>
        /// Object for lock while installing a file.
        /// </summary>
        private static readonly object m_installLock = new object ();

        /// <summary>
        /// Gets the full path of the configuration file (see ActivityConfigurationManager).
        /// </summary>
        /// <returns>The configuration file full path.</returns>
        public abstract string GetConfigurationgFileFullName ();

        /// <summary>
        /// Gets the full path of the robot file (see ScreenSequencer).
        /// </summary>
        /// <returns>The robot file full path.</returns>
        public abstract string GetRobotFileFullName ();

        /// <summary>
        /// Gets the full path of a file in a folder, installing it first from the application's assets
        /// (asset of the same name) when the file is missing there.
        /// </summary>
        /// <returns>The file full path (returned even if the installation failed: readers handle a missing file).</returns>
        /// <param name="folder">Folder on the phone's storage.</param>
        /// <param name="fileName">File name, also the name of the asset.</param>
        protected string GetInstalledFileFullName (string folder, string fileName)
        {
            return GetInstalledFileFullName (folder, fileName, fileName);
        }

        /// <summary>
        /// Gets the full path of a file in a folder, installing it first from the given asset
        /// when the file is missing there.
        /// </summary>
        /// <returns>The file full path (returned even if the installation failed: readers handle a missing file).</returns>
        /// <param name="folder">Folder on the phone's storage.</param>
        /// <param name="fileName">File name.</param>
        /// <param name="assetName">Name of the asset to install.</param>
        protected string GetInstalledFileFullName (string folder, string fileName, string assetName)
        {
            string fullName = Path.Combine (folder, fileName);

            lock (m_installLock)
            {
                if (File.Exists (fullName))
                {
                    return fullName;
                }

                string temporaryName = fullName + ".tmp";

                try
                {
                    if (!Directory.Exists (folder))
                    {
                        Directory.CreateDirectory (folder);
                    }

                    // copy to a temporary file first, so that an interrupted copy never leaves a partial file
                    using (Stream asset = Android.App.Application.Context.Assets.Open (assetName))
                    {
                        using (FileStream file = File.Create (temporaryName))
                        {
                            asset.CopyTo (file);
                        }
                    }

                    File.Move (temporaryName, fullName);

                    Console.WriteLine (c_moduleName + ": " + fullName + " installed from asset " + assetName);
                }
                catch (Exception e)
                {
                    Console.WriteLine (c_moduleName + ": cannot install " + fullName + " from asset " + assetName + ", Exception: " + e.Message);

                    try
                    {
                        if (File.Exists (temporaryName))
                        {
                            File.Delete (temporaryName);
                        }
                    }
                    catch (Exception)
                    {
                        // nothing more can be done
                    }
                }
            }

            return fullName;
        }
    }
}
