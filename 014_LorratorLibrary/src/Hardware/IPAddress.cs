/*
 * Holds a device list read from an XML file. Each entry carries connection details, identifiers, a
 * reference and an ignore flag, while Detected and DetectedString are left out of the XML.
 */
using System.Collections.Generic;
using Lorrator.Library.DataEntities.Messages.MODBus;
using ALRITRA.Library.Helpers;
using System.Xml.Serialization;

namespace Lorrator.Library.Hardware
{
    public class IPAddresses
    {
        public bool UseAfterDetection { get; set; }
        public bool IgnoreList { get; set; }
        public List<IPAddressInfo> IPAddressList { get; set; }

        /// <summary>
        /// Starts with an empty list so entries can be added without a null check.
        /// </summary>
        public IPAddresses()
        {
            IPAddressList = new List<IPAddressInfo>();
        }

        public static IPAddresses ReadDevices(string filename)
        {
            // The 'as' cast yields null rather than throwing if the file's content is not an
            // IPAddresses.
            return XmlHelper.Read(filename, typeof(IPAddresses)) as IPAddresses;
        }
    }

    public class IPAddressInfo
    {
        public bool Ignore { get; set; }
        public ConnectionInfo Hardware { get; set; }
        public string HardwareAddress { get; set; }
        public uint MachineID { get; set; }
        public uint? SubstituteID { get; set; }
        public int NodeNumber { get; set; }
        public string Reference { get; set; }
        [XmlIgnore]
        public bool Detected { get; set; }
        [XmlIgnore]
        public string DetectedString { get { return Detected.ToString(); } }

        /// <summary>
        /// Shows the entry by its Hardware.Address, so Hardware must be set first.
        /// </summary>
        public override string ToString()
        {
            return Hardware.Address;
        }
    }
}
