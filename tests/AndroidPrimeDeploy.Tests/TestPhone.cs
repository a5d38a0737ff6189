using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PrimeDeployServer;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AndroidPrimeDeploy.Tests
{
    // a stand-in phone with storage of its own, the app launched as its user does, against a stand-in server with a fresh seed
    public sealed class TestPhone : IDisposable
    {
        public Device Phone { get; }

        public StandInServer Server { get; }

        private TestPhone(bool withServer)
        {
            if (withServer)
            {
                // Port 0 makes the OS pick a free loopback port. The listener is stopped at once
                // so the server can bind that port.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                Server = StandInServer.Start($"http://127.0.0.1:{port}", Path.Combine(AppContext.BaseDirectory, "seed.json"));
                // This is set before Launch below, so the app reads the new server's address.
                Environment.SetEnvironmentVariable("PRIMEDEPLOY_SERVER", Server.Url);
            }
            else
            {
                // nothing listens here: the server is down
                Environment.SetEnvironmentVariable("PRIMEDEPLOY_SERVER", "http://127.0.0.1:9");
            }
            // The "N" format gives 32 hex digits without dashes, so each phone gets its own empty
            // folder.
            string data = Path.Combine(Path.GetTempPath(), "primedeploy-tests", Guid.NewGuid().ToString("N"));
            Phone = new Device(typeof(MainActivity).Assembly, data);
            Phone.Launch();
        }

        public static TestPhone Start(bool withServer = true) => new TestPhone(withServer);

        public string Screen => Phone.Screen();

        public void LogIn(string name = "alice", string password = "alice123")
        {
            Phone.Type("username_edit", name);
            Phone.Type("password_edit", password);
            Phone.Click("loginBtn");
        }

        // a picture for the phone's gallery and camera: a PNG of that size
        public static string Picture(int width, int height)
        {
            string path = Path.Combine(Path.GetTempPath(), "primedeploy-tests", Guid.NewGuid().ToString("N") + ".png");
            byte[] header = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' };
            using (var file = new BinaryWriter(File.Create(path)))
            {
                file.Write(header);
                // Width and height are written big-endian. For example, width 640 becomes bytes 00
                // 00 02 80.
                file.Write(IPAddress.HostToNetworkOrder(width));
                file.Write(IPAddress.HostToNetworkOrder(height));
                file.Write(new byte[] { 8, 2, 0, 0, 0 });
            }
            return path;
        }

        public void StopServer()
        {
            Server.Dispose();
        }

        public void Dispose()
        {
            // Server is null when the phone was started without a server.
            Server?.Dispose();
        }
    }
}
