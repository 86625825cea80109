using System;
using System.IO;
using Android.Content;

namespace CommonTools
{
    /// <summary>
    /// A single instance whose output file, level and append mode are read from section "All" on
    /// its first use.
    /// </summary>
    class DebugTrace
    {
        /// <summary>
        /// Debug level
        /// </summary>
        public enum DebugLevel
        {
            /// <summary>
            /// Write relies on this order: a trace is dropped when its level is greater than the
            /// requested one. With WARNING (1) requested, ERROR and WARNING are kept and INFO (2)
            /// is dropped.
            /// </summary>
            ERROR=0,
            WARNING=1,
            INFO=2
        };

        /// <summary>
        /// The default output file.
        /// </summary>
        private readonly static string c_DefaultOutputFile = "/sdcard/MelveRel/debug.txt";

        /// <summary>
        /// Object for lock
        /// </summary>
        private object dbgStreamLock = null;

        /// <summary>
        /// The DBG stream.
        /// </summary>
        private StreamWriter dbgStream;

        /// <summary>
        /// Private attribute to store the debug level
        /// </summary>
        private DebugLevel m_requestedDebugLevel;

        /// <summary>
        /// The singleton instance
        /// </summary>
        private static DebugTrace m_instance = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonTools.DebugTrace"/> class.
        /// </summary>
        /// <param name="outputFile">Output file.</param>
        /// <param name="createNew">Create, replace or append output file</param>
        private DebugTrace (string outputFile, DebugLevel debuglevel, bool createNew)
        {
            try
            {
                // Created first, so Write can still take the lock when opening the file fails
                // below.
                dbgStreamLock = new object ();

                // create sub-directories if necessary
                string parentDirName = Path.GetDirectoryName (outputFile);

                if (!Directory.Exists (parentDirName))
                {
                    Directory.CreateDirectory (parentDirName);
                }

                // When ReplacePreviousDebugFile is "yes", the file is replaced; otherwise each
                // start appends to the same file.
                if (createNew)
                {
                    // replace previous file
                    dbgStream = File.CreateText (outputFile);
                }
                else
                {
                    // append to previous file (create new one if file do not exist)
                    dbgStream = File.AppendText (outputFile);
                }

                dbgStream.Write ("\r\n################################################################################################\r\n");
                dbgStream.Write ("Started at " + DateTime.Now.ToString ("dd/MM HH:mm:ss") + "\r\n");
                dbgStream.Write ("\r\n################################################################################################\r\n");

                // Flushed so the start header is on disk even if nothing else is written.
                dbgStream.Flush ();

                // Set only on success. When opening fails, the level keeps its default value 0
                // (ERROR) and traces go to the console only.
                m_requestedDebugLevel = debuglevel;
            }
            catch (Exception e)
            {
                Console.Write ("In DebugTrace constr: Exception " + e.Message + "\r\n");
            }
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static DebugTrace Instance
        {
            get
            {
                // Settings are read once, on first use. If this runs before
                // ActivityConfigurationManager.ConfigurationFile is set, the defaults stay until
                // Dispose.
                if (m_instance == null)
                {
                    string configDebugLevel;
                    DebugLevel debuglevel;

                    // read debug level from configuration
                    string outputFile = ActivityConfigurationManager.Instance.GetParameter ("All", "DebugOutputFile", c_DefaultOutputFile);

                    configDebugLevel = ActivityConfigurationManager.Instance.GetParameter ("All", "DebugLevel", "INFO");
                    // The comparison is case-sensitive: "info" or an unknown value gives ERROR,
                    // while a missing parameter gives INFO.
                    if (configDebugLevel == DebugLevel.ERROR.ToString ())
                    {
                        debuglevel = DebugLevel.ERROR;
                    }
                    else if (configDebugLevel == DebugLevel.INFO.ToString ())
                    {
                        debuglevel = DebugLevel.INFO;
                    }
                    else if (configDebugLevel == DebugLevel.WARNING.ToString ())
                    {
                        debuglevel = DebugLevel.WARNING;
                    }
                    else
                    {
                        // if no debug level specified, set as ERROR
                        debuglevel = DebugLevel.ERROR;
                    }

                    // read from configuraiton if we have to replace previous debu file or not
                    string replaceDebugFile = ActivityConfigurationManager.Instance.GetParameter ("All", "ReplacePreviousDebugFile", "no");

                    bool createNew = false;

                    // "yes" in any case replaces the file; anything else appends.
                    if (replaceDebugFile.ToLower () == "yes")
                    {
                        createNew = true;
                    }

                    m_instance = new DebugTrace (outputFile, debuglevel, createNew);
                }

                return m_instance;
            }
        }

        /// <summary>
        /// Releases all resource used by the <see cref="CommonTools.DebugTrace"/> object.
        /// </summary>
        public static void Dispose ()
        {
            // After Dispose, the next Instance reads its settings again and reopens the file.
            if (m_instance != null)
            {
                if (m_instance.dbgStream != null)
                {
                    m_instance.dbgStream.Flush ();
                    m_instance.dbgStream.Close ();
                }

                m_instance = null;
            }

        }

        /// <summary>
        /// Builds the trace header.
        /// </summary>
        /// <returns>The trace header.</returns>
        /// <param name="moduleName">Module name.</param>
        /// <param name="callCount">Call count.</param>
        /// <param name="trace">Trace.</param>
        private string BuildTrace (string module, int callCount, string trace)
        {
            // For example, module "ScreenSequencer", call 3 and trace "x" give
            // "[ScreenSequencer-3-HH:mm:ss:fffff]> x", where the time has five fraction digits.
            return string.Format ("[{0}-{1}-{2}]> {3}", module, callCount, DateTime.Now.ToString ("HH:mm:ss:fffff"), trace);
        }

        /// <summary>
        /// Writes the.
        /// </summary>
        /// <param name="module">Module.</param>
        /// <param name="callCount">Call count.</param>
        /// <param name="debugLevel">Debug level.</param>
        /// <param name="trace">Trace.</param>
        public void Write (string module, int callCount, DebugLevel debugLevel, string trace)
        {
            string wholeTrace;

            // check debug level
            if (debugLevel > m_requestedDebugLevel)
            {
                // no need to output this trace
                return;
            }

            wholeTrace = BuildTrace (module, callCount, trace);

            // The console write is outside the lock, so console lines from several threads may
            // interleave; file writes do not.
            Console.WriteLine (wholeTrace);

            lock(dbgStreamLock)
            {
                // write to output file (none when it could not be opened)
                if (dbgStream != null)
                {
                    // No line break is added, so callers end their trace with "\r\n".
                    dbgStream.Write (wholeTrace);

                    // Flushed on each trace, so the file holds every trace written before a crash.
                    dbgStream.Flush ();
                }
            }
        }

    }
}
