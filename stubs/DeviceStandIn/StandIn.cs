// Stand-in for a particle-counting device: the device with the links it answers on.
using System;
using System.Linq;

namespace DeviceStandIn
{
    /// <summary>
    /// Set the ports (0 leaves a link out) and the device's settings, then Start.
    /// </summary>
    public class StandIn
    {
        public int ModbusPort = 502;
        public int RtuPort = 10001;
        public int SimulatorPort;
        public int DiscoveryPort = 30718;
        public string SerialPort;
        public string Mac = "02:00:00:00:CC:01";
        public Device Device { get; } = new Device();

        private TcpLink modbus, rtu, simulator;
        private SerialLink serial;
        private Discovery discovery;

        public void Start()
        {
            Device.PowerUp();
            modbus = ModbusPort == 0 ? null : new TcpLink(Device, ModbusPort, TcpLink.Mbap);
            rtu = RtuPort == 0 ? null : new TcpLink(Device, RtuPort, Rtu.Serve);
            simulator = SimulatorPort == 0 ? null : new TcpLink(Device, SimulatorPort, Simulator.Serve);
            serial = string.IsNullOrEmpty(SerialPort) ? null : new SerialLink(Device, SerialPort);
            discovery = DiscoveryPort == 0 ? null : new Discovery(DiscoveryPort, Mac.Split(':').Select(b => Convert.ToByte(b, 16)).ToArray());
        }

        public void Stop()
        {
            modbus?.Stop();
            rtu?.Stop();
            simulator?.Stop();
            serial?.Stop();
            discovery?.Stop();
        }
    }
}
