/*
 * Finds machines near a position without blocking the caller: FindMachines starts a background
 * task that fetches a token, queries a geo web service with it, the coordinates, the numeric type
 * and a limit of 3, parses the reply into MachineLocation objects, stamps each with the requested
 * type and raises FoundMachineEvent. Any exception is logged and the event is raised with null
 * instead.
 */
using CommonTools;
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Web.Services;
using System.Threading.Tasks;

namespace PhotoTransfer
{
    class ControllerFindMachine
    {
        #region local variables
        private const string c_moduleName = "ControllerFindMachine";
        /// <summary>
        /// Sequence number passed with each trace line; it is also incremented from the background
        /// tasks.
        /// </summary>
        private int m_dbgCount = 0;
        private List<MachineLocation> m_machines;
        #endregion

        #region public events
        public delegate void FoundMachineHandler(List<MachineLocation> machines);
        /// <summary>
        /// Raised on the worker task's thread, not the caller's, so handlers run there.
        /// </summary>
        public event FoundMachineHandler FoundMachineEvent;
        #endregion

        #region local methods

        /// <summary>
        /// Blocks for up to 20 seconds and returns the text inside the reply's token element;
        /// network or parse errors reach the catch in FindMachines.
        /// </summary>
        private string GenerateIxnemexToken()
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://www.kiosk-service.example/generateToken.php");
            req.Timeout = 20000;
            WebResponse wresp = req.GetResponse();
            Stream stream = wresp.GetResponseStream();
            StreamReader sr = new StreamReader(stream);
            string s = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();
            stream.Close();
            stream.Dispose();
            wresp.Close();
            wresp.Dispose();
            req.Abort();
            return GetValueBetweenTags(s, "token"); 
        }

        /// <summary>
        /// Uses the first opening and first closing tag, e.g. "&lt;token&gt;abc&lt;/token&gt;" with
        /// "token": start 0+5+2=7, end 10, Substring(7,3) gives "abc"; a missing tag makes IndexOf
        /// return -1 and Substring throw.
        /// </summary>
        private String GetValueBetweenTags(string content, string tagName)
        {
            int startIndex = content.IndexOf("<" + tagName + ">");
            int endIndex = content.IndexOf("</" + tagName + ">");
            startIndex = startIndex + tagName.Length + 2;
            return content.Substring(startIndex, endIndex - startIndex);
        }
        #endregion

        #region public methods

        public void FindMachines(MachineType type, double latitude, double longitude)
        {
            // Commas become dots so cultures with a comma decimal separator still send a value
            // like "48.85" in the query.
            String userLatitude = latitude.ToString().Replace(",", ".");
            String userLongitude = longitude.ToString().Replace(",", ".");
            //First step is to generate a new token
            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        string token = GenerateIxnemexToken();

                        string url = "http://www.kiosk-service.example/xml_geo2.php?token=" + token + "&lat=" + userLatitude + "&long=" + userLongitude +
                                        "&loc=" + ((int)type) + "&limit=3";
                        string result = ControllerNetConnection.Instance.QueryWeb(url, 20000);
                        List<MachineLocation> machines = WebServiceMapParser.GetMachineLocations(result);
                        // The parser may return null; that is logged as 0 and still passed to
                        // handlers.
                        DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "In FindMachines: found " + (machines != null ? machines.Count : 0) + " machines\r\n");
                        if (machines != null)
                        {
                            foreach (MachineLocation machineLocation in machines)
                            {
                                machineLocation.Type = type;
                            }
                        }

                        if (FoundMachineEvent != null)
                            FoundMachineEvent(machines);

                    }
                    catch (Exception ex)
                    {
                        DebugTrace.Instance.Write(c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "Exception: " + ex.Message + " in FindMachines \r\n");
                        if (FoundMachineEvent != null)
                            FoundMachineEvent(null);
                    }
                });

        }
        #endregion

    }
}
