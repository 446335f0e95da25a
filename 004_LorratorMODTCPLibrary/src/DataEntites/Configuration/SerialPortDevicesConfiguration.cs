/*
 * Serializable list of serial devices, each identified only by its Port string;
 * MODTCPConfiguration holds one instance.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Lorrator.MODTCPLibrary.DataEntites.Configuration
{
    [Serializable]
    public class SerialDevice
    {
        public string Port { get; set; }
    }

    [Serializable]
    public class SerialPortDevicesConfiguration
    {
        public List<SerialDevice> SerialDevices { get; set; }
    }
}
