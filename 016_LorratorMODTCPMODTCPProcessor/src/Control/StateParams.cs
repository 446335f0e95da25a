using System;
using Lorrator.Library.Hardware;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.Library.Interfaces.Messages.Status;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    /// <summary>
    /// Shared context passed to every state for one device connection.
    /// </summary>
    internal class StateParams
    {
        public ConnectionInfo ConnectionInfo { get; set; }                  // Connection info being used - address etc
        public DeviceInfo DeviceInfo { get; set; }                          // Device info
        public IEventListener EventListener { get; set; }                   // For debug interface
        public IControlInterface ControlInterface { get; set; }             // For indicating device status
        public IDatabaseInterface DatabaseInterface { get; set; }           // For database interface
        public IStatusListener StatusListener { get; set; }                 // For status
        public DateTime EndOfTestUTC { get; set; }                          // Test end time in UTC
        public DateTime StartofTestUTC { get; set; }                        // Test start time in UTC
        /// <summary>
        /// Serial number as text, or an empty string when device info or the serial number is
        /// missing.
        /// </summary>
        public string Identifier
        {
            get
            {
                string result;
                // Store the identifier for use later..
                if (this.DeviceInfo == null || this.DeviceInfo.HardwareSerialNumber == null)
                {
                    result = string.Empty;
                }
                else
                {
                    result = this.DeviceInfo.HardwareSerialNumber.Value.ToString();
                }
                return result;
            }
        }
    }
}
