/*
 * Serializable holder for a single port number for the LP service.
 */
using System;
using System.Xml.Serialization;

namespace Lorrator.MODTCPLibrary.DataEntites.Configuration
{
    [Serializable]
    public class LPServiceConfiguration
    {
        public int Port { get; set; }
    }

}
