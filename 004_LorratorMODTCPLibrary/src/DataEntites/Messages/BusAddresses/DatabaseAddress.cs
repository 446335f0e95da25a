/*
 * Defines a bus address type with a fixed GUID identifier, passed to the base Address and exposed
 * statically for routing lookups.
 */
using System;
using Lorrator.Library.DataEntities.Messages.BusAddresses;

namespace Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses
{
    public class DatabaseAddress : Address
    {
        private static Guid identifier = Guid.Parse("E2F3DA51-0594-43C6-9404-AB01CC7A6825");
        public static Guid Identifier { get { return identifier; } }

        public DatabaseAddress() : base(identifier) { }
    }
}
