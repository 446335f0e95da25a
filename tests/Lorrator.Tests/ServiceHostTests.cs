/*
 * Drives the Windows service class through its protected start and stop callbacks, invoked by
 * reflection, and checks their effects from outside. A listener on a fixed local port must appear
 * after start and be gone after stop. Start and stop entries must reach an event log that Mono is
 * told to keep as files in a fresh temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Xunit;

namespace Lorrator.Tests
{
    public class ServiceHostTests
    {
        /// <summary>
        /// Looks the method up on ServiceBase rather than on the subclass; invoking it still
        /// dispatches to the service's override.
        /// </summary>
        private static void Call(ServiceBase service, string method, params object[] args)
        {
            typeof(ServiceBase).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
        }

        private static bool StatusPortOpen()
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect("127.0.0.1", 50007);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void ServiceRunsTheBusBetweenStartAndStop()
        {
            string logFolder = Path.Combine(Path.GetTempPath(), "cmp-eventlog-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + logFolder);
            var service = new Lorrator.CMPService.CMPService();

            Call(service, "OnStart", new object[] { new string[0] });
            // Start may return before the listener is up, so the port is polled up to 100 times at
            // 100 ms, about 10 s.
            for (int i = 0; i < 100 && !StatusPortOpen(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(StatusPortOpen(), "status server listening");

            Call(service, "OnStop");
            // Checked at once, so OnStop must have closed the listener before it returned.
            Assert.False(StatusPortOpen(), "status server closed");

            string[] entries = Directory.GetFiles(Path.Combine(logFolder, "CMP Service Log")).Select(File.ReadAllText).ToArray();
            Assert.Contains(entries, e => e.Contains("Start at"));
            Assert.Contains(entries, e => e.Contains("Stop at"));
        }
    }
}
