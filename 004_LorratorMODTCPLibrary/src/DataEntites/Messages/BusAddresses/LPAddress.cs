/*
 * Defines a bus address type with a fixed GUID identifier, passed to the base Address and exposed
 * statically for lookups.
 */
using System;
using Lorrator.Library.DataEntities.Messages.BusAddresses;

namespace Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses
{
    public class LPAddress : Address
    {
        private static Guid identifier = Guid.Parse("3002F838-0243-48CD-ACEA-DF69F0386EBF");
        public static Guid Identifier { get { return identifier; } }

        public LPAddress() : base(identifier) { }
    }
}
