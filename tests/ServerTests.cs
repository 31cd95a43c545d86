/*
 * Integration tests that register a real port in the registry and start the server on it. They
 * call the gateway's Echo over basic HTTP, and check that the persistent connection creates a
 * temporary .sdf database that is gone after release. CreateServer and Echo are shared with the
 * lifecycle tests.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Microsoft.Win32;
using VALNEVIK.Huxley.Service.Gateway.API;
using Xunit;

// The tests share the base address, the registry key and the temporary database.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALNEVIK.Huxley.Server.Common.Tests
{
    public class ServerTests
    {
        [Fact]
        public void StartServicesServesTheGatewayAtTheRegisteredPort()
        {
            using (var server = CreateServer())
            {
                server.StartServices();

                Assert.Equal("hello", Echo(server, "hello"));
            }
        }

        [Fact]
        public void PersistentConnectionKeepsATemporaryDatabaseUntilReleased()
        {
            // The .sdf files already present are recorded, so the file the connection creates can
            // be isolated by difference.
            var before = Directory.GetFiles(Path.GetTempPath(), "*.sdf");
            using (var server = CreateServer())
            {
                server.ObtainPersistentConnection();
                var created = Directory.GetFiles(Path.GetTempPath(), "*.sdf").Except(before).ToList();
                server.ReleasePersistentConnection();

                // Exactly one new file appears while the connection is held, and it must no longer
                // exist once the connection is released.
                Assert.Single(created);
                Assert.False(File.Exists(created[0]));
            }
        }

        /// <summary>
        /// Registers a free port for the server's default version, as an installation does, and
        /// removes the registration once the server has read it.
        /// </summary>
        internal static HuxleySelfHostServer CreateServer(HostingOptions hostingOptions = null)
        {
            var version = typeof(HuxleySelfHostServer).Assembly.GetName().Version;
            var keyName = string.Format(@"SOFTWARE\VALNEVIK\Huxley\{0}.{1}", version.Major, version.Minor);
            // Binding to port 0 lets the OS pick a free loopback port; the listener stops straight
            // away so that the server can bind the port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            using (var key = Registry.LocalMachine.CreateSubKey(keyName))
            {
                key.SetValue("ServerPort", port);
            }

            try
            {
                var server = hostingOptions == null ? new HuxleySelfHostServer() : new HuxleySelfHostServer(hostingOptions);
                // The base address must carry the registered port, which shows that the server
                // read the key before it is deleted.
                Assert.Equal(string.Format("http://localhost:{0}/", port), server.GetBaseAddress());
                return server;
            }
            finally
            {
                // Runs in finally, so the registration is removed even when construction or the
                // assertion fails.
                Registry.LocalMachine.DeleteSubKey(keyName);
            }
        }

        internal static string Echo(HuxleySelfHostServer server, string text)
        {
            var factory = new ChannelFactory<IGatewayService>(new BasicHttpBinding(), server.GetBaseAddress() + "GatewayService");
            try
            {
                return factory.CreateChannel().Echo(text);
            }
            finally
            {
                // Abort tears the factory down without a graceful close, and it runs whether or
                // not the call threw.
                factory.Abort();
            }
        }
    }
}
