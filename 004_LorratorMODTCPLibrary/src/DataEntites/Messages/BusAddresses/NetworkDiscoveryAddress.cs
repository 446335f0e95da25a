/*
 * Defines a bus address type with a fixed GUID identifier, passed to the base Address and exposed
 * statically so routers can look it up.
 */
using System;
using Lorrator.Library.DataEntities.Messages.BusAddresses;

namespace Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses
{
    public class NetworkDiscoveryAddress : Address
    {
        private static Guid identifier = Guid.Parse("F4953411-FCCA-435B-803D-84C6DEDA8EE7");
        public static Guid Identifier { get { return identifier; } }

        public NetworkDiscoveryAddress() : base(identifier) { }
    }
}
