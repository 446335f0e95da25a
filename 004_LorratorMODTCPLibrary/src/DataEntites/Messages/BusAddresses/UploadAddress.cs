/*
 * Defines a bus address type with a fixed GUID identifier, passed to the base Address and exposed
 * statically for routing lookups.
 */
using System;
using Lorrator.Library.DataEntities.Messages.BusAddresses;

namespace Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses
{
    public class UploadAddress : Address
    {
        private static Guid identifier = Guid.Parse("E8A05573-1439-4AF9-986A-F3D6C7254DBF");
        public static Guid Identifier { get { return identifier; } }

        public UploadAddress() : base(identifier) { }
    }
}
