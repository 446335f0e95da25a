/*
 * Defines a bus address type with a fixed GUID identifier, passed to the base Address and exposed
 * statically for routing lookups.
 */
using System;
using Lorrator.Library.DataEntities.Messages.BusAddresses;

namespace Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses
{
    public class MODTCPAddress : Address
    {
        private static Guid identifier = Guid.Parse("62CED80A-1B29-455A-909B-C6EDE50E0C7C");
        public static Guid Identifier { get { return identifier; } }

        public MODTCPAddress() : base(identifier) { }
    }
}
