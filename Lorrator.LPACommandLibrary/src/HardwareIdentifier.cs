using System;

namespace Lorrator.LPACommandLibrary
{
    /// <summary>
    /// Base of every device command: names the device by its serial number. Serializable so a
    /// command can be copied across the message bus.
    /// </summary>
    [Serializable]
    public class HardwareIdentifier
    {
        public ushort MachineSerialNumber { get; set; }
    }
}
