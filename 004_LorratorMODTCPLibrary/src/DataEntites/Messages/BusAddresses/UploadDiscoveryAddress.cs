/*
 * Defines a bus address type with a fixed GUID identifier, passed to the base Address and exposed
 * statically so routers can look it up.
 */
using System;
using Lorrator.Library.DataEntities.Messages.BusAddresses;

namespace Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses
{
    public class UploadDiscoveryAddress : Address
    {
        private static Guid identifier = Guid.Parse("6EDA6875-948E-43D7-8598-7DC4482ABD22");
        public static Guid Identifier { get { return identifier; } }

        public UploadDiscoveryAddress() : base(identifier) { }
    }
}
