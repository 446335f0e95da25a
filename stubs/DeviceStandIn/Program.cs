// Stand-in for a particle-counting device: command line start.
using System;
using System.Globalization;
using System.Threading;

namespace DeviceStandIn
{
    /// <summary>
    /// Usage: DeviceStandIn.exe [-modbus 502] [-rtu 10001] [-simulator 0] [-serial /dev/ttyS51002]
    /// [-discovery 30718] [-mac 02:00:00:00:CC:01] [-firmware 3020] [-serialnumber 12345]
    /// [-duration 10] [-interval 15] [-logged 3] [-clockoffset 0]. A port of 0 leaves that link out.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            StandIn standIn = new StandIn();
            Device device = standIn.Device;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i].TrimStart('-').ToLowerInvariant())
                {
                    case "modbus": standIn.ModbusPort = int.Parse(value); break;
                    case "rtu": standIn.RtuPort = int.Parse(value); break;
                    case "simulator": standIn.SimulatorPort = int.Parse(value); break;
                    case "serial": standIn.SerialPort = value; break;
                    case "discovery": standIn.DiscoveryPort = int.Parse(value); break;
                    case "mac": standIn.Mac = value; break;
                    case "firmware": device.Firmware = ushort.Parse(value); break;
                    case "serialnumber": device.SerialNumber = uint.Parse(value); break;
                    case "duration": device.Duration = ushort.Parse(value); break;
                    case "interval": device.Interval = uint.Parse(value); break;
                    case "logged": device.Logged = int.Parse(value); break;
                    case "clockoffset": device.ClockOffsetSeconds = double.Parse(value, CultureInfo.InvariantCulture); break;
                    default: Console.Error.WriteLine("Unknown option " + args[i]); return 1;
                }
            }

            standIn.Start();
            Console.WriteLine("Device stand-in: unit 204, serial number {0}, firmware {1}; MODBUS TCP {2}, RTU over TCP {3}, simulator {4} on 127.0.0.1; serial {5}; discovery UDP {6}",
                device.SerialNumber, device.Firmware, standIn.ModbusPort, standIn.RtuPort, standIn.SimulatorPort, standIn.SerialPort ?? "none", standIn.DiscoveryPort);
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            standIn.Stop();
            return 0;
        }
    }
}
