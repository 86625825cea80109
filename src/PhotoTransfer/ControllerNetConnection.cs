/*
 * Holds the app's network helpers on one lazily created instance: an HTTP GET that throws on
 * failure, a ping cache keyed by address, and the current network. CanPing pings each address once
 * and reuses the answer until ResetPingState or SetCurrentNetworkName clears the cache;
 * CanAccessWeb turns a GET of a fixed service address into true or false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;

using CommonTools;

namespace PhotoTransfer
{
	/// <summary>
	/// Network access helpers: web queries, ping of the kiosk, web access check, current network.
	/// </summary>
	public class ControllerNetConnection
	{
		private const string c_moduleName = "ControllerNetConnection";
		private const string c_webServiceUrl = "http://www.kiosk-service.example/";
		private const int c_defaultWebTimeout = 10000;
		/// <summary>
		/// Milliseconds per ping; an address silent this long is cached as unreachable.
		/// </summary>
		private const int c_pingTimeout = 2000;
		private int m_dbgCount = 0;

		private static ControllerNetConnection m_instance = null;

		public enum CurrentNetworkType
		{
			None,
			Wifi,
			Mobile
		}

		// addresses already pinged, with their answer, until ResetPingState or a network change
		private Dictionary<string, bool> m_pingState = new Dictionary<string, bool> ();

		private string m_currentNetworkName = null;
		private CurrentNetworkType m_currentNetworkType = CurrentNetworkType.None;

		public static ControllerNetConnection Instance
		{
			get
			{
				if (m_instance == null)
				{
					m_instance = new ControllerNetConnection ();
				}
				return m_instance;
			}
		}

		/// <summary>
		/// Body of an HTTP GET of the url; throws on failure.
		/// </summary>
		public string QueryWeb (string url, int timeoutMs)
		{
			// GetResponse throws a WebException on a timeout or an HTTP error status, so a body is
			// returned only for a successful answer.
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create (url);
			request.Method = "GET";
			request.Timeout = timeoutMs;
			using (WebResponse response = request.GetResponse ())
			using (StreamReader reader = new StreamReader (response.GetResponseStream ()))
			{
				return reader.ReadToEnd ();
			}
		}

		public bool CanPing (string ip)
		{
			// The cache is locked only to read and to write, not during the ping itself.
			lock (m_pingState)
			{
				if (m_pingState.ContainsKey (ip))
				{
					return m_pingState [ip];
				}
			}
			bool reachable;
			try
			{
				using (Ping ping = new Ping ())
				{
					reachable = ping.Send (ip, c_pingTimeout).Status == IPStatus.Success;
				}
			}
			catch (Exception e)
			{
				// Any exception counts as unreachable and is cached like a failed ping.
				DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In CanPing " + ip + ", Exception: " + e.Message + "\r\n");
				reachable = false;
			}
			lock (m_pingState)
			{
				m_pingState [ip] = reachable;
			}
			return reachable;
		}

		public void ResetPingState ()
		{
			lock (m_pingState)
			{
				m_pingState.Clear ();
			}
		}

		public void SetCurrentNetworkName (string name, CurrentNetworkType type)
		{
			DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.INFO, "Current network is " + name + " (" + type + ")\r\n");
			m_currentNetworkName = name;
			m_currentNetworkType = type;
			// Pings answered on the previous network no longer tell anything, so the cache is
			// emptied.
			ResetPingState ();
		}

		/// <summary>
		/// True when the machine locator web service's host answers (timeoutMs -1: default timeout).
		/// </summary>
		public bool CanAccessWeb (int timeoutMs)
		{
			try
			{
				// -1 picks c_defaultWebTimeout, ten seconds; the body is discarded, since only
				// success matters.
				QueryWeb (c_webServiceUrl, timeoutMs == -1 ? c_defaultWebTimeout : timeoutMs);
				return true;
			}
			catch (Exception e)
			{
				DebugTrace.Instance.Write (c_moduleName, m_dbgCount++, DebugTrace.DebugLevel.ERROR, "In CanAccessWeb, Exception: " + e.Message + "\r\n");
				return false;
			}
		}
	}
}
