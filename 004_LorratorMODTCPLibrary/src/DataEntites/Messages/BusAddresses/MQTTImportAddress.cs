/*
 * Defines a bus address type with a fixed GUID identifier, passed to the base Address and exposed
 * statically for routing lookups.
 */
using System;
using Lorrator.Library.DataEntities.Messages.BusAddresses;

namespace Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses
{
    public class MQTTImportAddress : Address
    {
        private static Guid identifier = Guid.Parse("F04E3E3D-F390-4E9E-B4AB-FFF3A9B2F1F3");
        public static Guid Identifier { get { return identifier; } }

        public MQTTImportAddress() : base(identifier) { }
    }
}
