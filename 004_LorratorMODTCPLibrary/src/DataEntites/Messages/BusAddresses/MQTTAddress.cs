/*
 * Defines a bus address type with a fixed GUID identifier, passed to the base Address and exposed
 * statically for routing lookups.
 */
using System;
using Lorrator.Library.DataEntities.Messages.BusAddresses;

namespace Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses
{
    public class MQTTAddress : Address
    {
        private static Guid identifier = Guid.Parse("D0F8F4AD-AEC1-4553-AA0F-6B01898FE526");
        public static Guid Identifier { get { return identifier; } }

        public MQTTAddress() : base(identifier) { }
    }
}
