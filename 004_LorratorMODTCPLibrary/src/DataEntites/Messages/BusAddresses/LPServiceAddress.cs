/*
 * Defines a bus address type with a fixed GUID identifier, passed to the base Address and exposed
 * statically for routing lookups.
 */
using System;
using Lorrator.Library.DataEntities.Messages.BusAddresses;

namespace Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses
{
    public class LPServiceAddress : Address
    {
        private static Guid identifier = Guid.Parse("02C3A727-50E9-4F8B-8804-2E5D38ED79A4");
        public static Guid Identifier { get { return identifier; } }

        public LPServiceAddress() : base(identifier) { }
    }
}
