/*
 * Defines a bus address type with a fixed GUID identifier, passed to the base Address and exposed
 * statically for routing lookups.
 */
using System;
using Lorrator.Library.DataEntities.Messages.BusAddresses;

namespace Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses
{
    public class LiveUpdateAddress : Address
    {
        private static Guid identifier = Guid.Parse("E9D3F49C-62CA-447E-AB8E-56A7D0E8EB00");
        public static Guid Identifier { get { return identifier; } }

        public LiveUpdateAddress() : base(identifier) { }
    }
}
