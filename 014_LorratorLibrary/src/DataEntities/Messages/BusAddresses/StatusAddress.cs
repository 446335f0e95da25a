namespace Lorrator.Library.DataEntities.Messages.BusAddresses
{
    using Lorrator.Library.DataEntities.Messages;
    using System;

    public class StatusAddress : Address
    {
        /// <summary>
        /// Fixed Guid shared by every StatusAddress, so all instances compare equal by AddressID.
        /// </summary>
        private static Guid identifier = Guid.Parse("B272A4D3-A096-4995-8768-BC85AF5B9122");

        /// <summary>
        /// Gets the system wide unique id for this address.
        /// </summary>
        public static Guid Identifier
        {
            // Exposed statically so a subscriber can match the id without creating an instance.
            get { return identifier; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusAddress"/> class.
        /// </summary>
        public StatusAddress()
            : base(identifier)
        {
        }
    }
}
