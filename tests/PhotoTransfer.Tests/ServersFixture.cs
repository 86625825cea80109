/*
 * Starts the stub servers in a separate dotnet process, once for all test classes in the "servers"
 * collection. It waits until their web port accepts connections and kills the whole process tree
 * when xUnit disposes the fixture after the collection's last test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace PhotoTransfer.Tests
{
    /// <summary>Runs stubs/Servers (kiosk, locator, Facebook, Instagram) for the tests of the "servers" collection.</summary>
    public class ServersFixture : IDisposable
    {
        private readonly Process m_process;

        public ServersFixture()
        {
            // A fresh folder name on each run, passed to the servers as their only argument, so a
            // test finds only the photos sent during this run.
            KioskFolder = Path.Combine(Path.GetTempPath(), "phototransfer-kiosk-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add("exec");
            start.ArgumentList.Add(typeof(Servers.Program).Assembly.Location);
            start.ArgumentList.Add(KioskFolder);
            m_process = Process.Start(start);
            m_process.OutputDataReceived += (sender, e) => { };
            // Both redirected streams are read asynchronously and dropped, so a full pipe cannot
            // stall the child.
            m_process.BeginOutputReadLine();
            m_process.BeginErrorReadLine();
            // Polls every 100 ms, up to 100 times (about ten seconds), until a TCP connection to
            // the port succeeds.
            for (int i = 0; i < 100 && !Listening(Servers.Program.WebPort); i++) Thread.Sleep(100);
            Assert.True(Listening(Servers.Program.WebPort), "stubs/Servers did not start");
        }

        /// <summary>Where the kiosk saves the photos it receives (a folder per phone).</summary>
        public string KioskFolder { get; private set; }

        private static bool Listening(int port)
        {
            try
            {
                using (var client = new TcpClient("127.0.0.1", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            m_process.Kill(true);
            m_process.WaitForExit();
        }
    }

    [CollectionDefinition("servers")]
    public class ServersCollection : ICollectionFixture<ServersFixture>
    {
    }
}
