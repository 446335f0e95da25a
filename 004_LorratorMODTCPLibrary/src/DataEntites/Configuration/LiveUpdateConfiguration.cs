/*
 * Serializable holder for one port, typed UInt16 so values stay within 0–65535.
 */
using System;
using System.Xml.Serialization;

namespace Lorrator.MODTCPLibrary.DataEntites.Configuration
{
    [Serializable]
    public class LiveUpdateConfiguration
    {
        public UInt16 Port { get; set; }
    }

}
