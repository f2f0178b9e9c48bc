using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// The program keeps its settings and folders in statics: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    /// <summary>Points the program's user data folder at a new empty folder for one test, with no connection read from the last one.</summary>
    public sealed class TestFolders : IDisposable
    {
        public string UserData { get; } = Path.Combine(Path.GetTempPath(), "torsaFen-tests", Guid.NewGuid().ToString("N"));

        public TestFolders()
        {
            Directory.CreateDirectory(UserData);
            torsaFen.Dir.UserData = UserData;
            torsaFen.SeldaTra.ConnectionConfigs.GetInstance().Configs.Clear();
            Utilities.Settings.Instance["LogRoot"] = null;
            Utilities.LogFolders.SetDefaultSettings();
        }

        public void Dispose()
        {
            try { Directory.Delete(UserData, true); } catch (IOException) { }
        }
    }

    static class Ports
    {
        /// <summary>A UDP port on 127.0.0.1 that nothing uses now.</summary>
        public static int FreeUdpPort()
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        }

        /// <summary>A TCP port on 127.0.0.1 that nothing listens on now.</summary>
        public static int FreeTcpPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
