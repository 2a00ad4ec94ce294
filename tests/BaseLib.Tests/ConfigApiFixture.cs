/*
 * Starts the config API server from RenberexConfigApi on a free loopback port in a background
 * thread and waits until it accepts connections. It then points RENBEREX_API_URL at that server,
 * removes the data directory, writes the preference file and calls ConfigCenter.Instance.Init
 * once. ConfigApiCollection makes xUnit build this fixture a single time and share it among every
 * class marked [Collection("ConfigApi")].
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Jupiter.BaseLib.Stubs;
using Xunit;

namespace Jupiter.BaseLib.Tests
{
    /// <summary>
    /// Starts the config API stand-in with config_api.json, writes the preference file and runs ConfigCenter.Init once:
    /// ConfigCenter and TradingDataHandler are process-wide singletons.
    /// </summary>
    public class ConfigApiFixture
    {
        public const string PreferenceJson = "{\"EnableComboMode\":true,\"EnableTaskMode\":true,\"MdLine\":\"L2\"}";

        public ConfigApiFixture()
        {
            // Port 0 asks the OS for any free port; the port number is read and the listener
            // released so the server thread can bind it.
            var portListener = new TcpListener(IPAddress.Loopback, 0);
            portListener.Start();
            int port = ((IPEndPoint)portListener.LocalEndpoint).Port;
            portListener.Stop();
            new Thread(() => RenberexConfigApi.Main(new[] { port.ToString(), Path.Combine(AppContext.BaseDirectory, "config_api.json") })) { IsBackground = true }.Start();
            // Polls at most 100 times, 100 ms apart, which is about ten seconds; if the port never
            // opens, the loop ends without an error.
            for (int attempt = 0; attempt < 100 && !IsListening(port); attempt++)
            {
                Thread.Sleep(100);
            }
            // ConfigCenterTests reads this variable and briefly rewrites it to send
            // RenberexAPIHandler to another path.
            Environment.SetEnvironmentVariable("RENBEREX_API_URL", "http://127.0.0.1:" + port);

            // Clears the data directory of earlier runs, so no local_id_index.txt from a previous
            // session is left for TradingDataHandlerTests.
            string dataDirectory = Path.Combine(Environment.CurrentDirectory, "data");
            if (Directory.Exists(dataDirectory))
            {
                Directory.Delete(dataDirectory, true);
            }
            File.WriteAllText(ConfigCenter.GetLocalConfigDirectoryPath() + "/local_preference_config.txt", PreferenceJson);
            ConfigCenter.Instance.Init();
        }

        private static bool IsListening(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }

    [CollectionDefinition("ConfigApi")]
    public class ConfigApiCollection : ICollectionFixture<ConfigApiFixture>
    {
    }
}
