/*
 * Defines a bus address type with a fixed GUID identifier, passed to the base Address and exposed
 * statically so routers can look it up.
 */
using System;
using Lorrator.Library.DataEntities.Messages.BusAddresses;

namespace Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses
{
    public class HardwareDiscoveryAddress : Address
    {
        private static Guid identifier = Guid.Parse("16FB1049-BD01-414B-B190-995A915AE4F9");
        public static Guid Identifier { get { return identifier; } }

        public HardwareDiscoveryAddress() : base(identifier) { }
    }
}
