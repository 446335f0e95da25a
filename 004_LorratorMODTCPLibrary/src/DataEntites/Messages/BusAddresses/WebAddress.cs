/*
 * Defines a bus address type with a fixed GUID identifier, passed to the base Address and exposed
 * statically for lookups.
 */
using System;
using Lorrator.Library.DataEntities.Messages.BusAddresses;

namespace Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses
{
    public class WebAddress : Address
    {
        private static Guid identifier = Guid.Parse("DC239043-DE67-4555-A87C-AEE21F448884");
        public static Guid Identifier { get { return identifier; } }

        public WebAddress() : base(identifier) { }
    }
}
