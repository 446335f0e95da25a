namespace Lorrator.Library.DataEntities.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using Lorrator.Library.Hardware;
    using ALRITRA.Library.Helpers;

    [Serializable]
    public class NetworkConfiguration
    {
        /// <summary>
        /// Accessor for the list of devices found on the network
        /// </summary>
        public List<NetworkDeviceInfo> DeviceList { get; set; }

        /// <summary>
        /// Read the network configuration from file
        /// </summary>
        /// <param name="filename">Name of the configuration file</param>
        /// <returns>Configuration object</returns>
        public static NetworkConfiguration Read(string filename)
        {
            // Stays null when the name is empty, the file is missing, reading throws or the result
            // is not a NetworkConfiguration.
            NetworkConfiguration config = null;

            if (!string.IsNullOrEmpty(filename))
            {
                // Read errors are traced rather than thrown, so callers must check the result for
                // null.
                try
                {
                    if (File.Exists(filename))
                    {
                        // The "as" cast yields null instead of throwing when the file holds
                        // another type.
                        config = XmlHelper.Read(filename, typeof(NetworkConfiguration)) as NetworkConfiguration;
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.Message);
                }
            }

            return config;
        }
    }
}
