/*
 * Describes a batch of results for one device, identified by hardware address, address and serial
 * number, together with its uploaded log entries. LogInfo holds one test's values, with humidity
 * and temperature as nullable doubles.
 */
using System;
using System.Collections.Generic;
using Lorrator.Library.DataEntities.Mobile;
using Lorrator.StatusLibrary.DataEntities;

namespace Lorrator.Library.DataEntities.Messages.Database
{
    [Serializable]
    public class DatabaseNewResults
    {
        public bool AllResults { get; set; }

        public string HardwareAddress { get; set; }
        public string Address { get; set; }
        public UInt32 SerialNumber { get; set; }
        public int TestInterval { get; set; }
        public DeviceID.ConnectionType Connection { get; set; }

        public List<LogInfoUpload> Results { get; set; }
    }

    [Serializable]
    public class LogInfo
    {
        public int TestNumber { get; set; }
        public int State { get; set; }
        public int [] Count { get; set; }
        /// <summary>
        /// Nullable, so a record can carry no humidity or temperature reading, unlike the plain
        /// integers of LogInfoFromMobile.
        /// </summary>
        public double? RHValue { get; set; }
        public double? TemperatureValue { get; set; }
        public uint TestMode { get; set; }
        public int TestTime { get; set; }
        public int Flow { get; set; }
        public int LEDLevel { get; set; }
    }
}
