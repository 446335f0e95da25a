namespace Lorrator.Library.DataEntities.Messages.BusAddresses
{
    using System;
    using Lorrator.Library.DataEntities.Messages;

    /// <summary>
    /// Instances of the EvtAddress class are used to identify the event service and all clients
    /// who have subscribed to the events published by this service
    /// </summary>
    public class EvtAddress : Address
    {
        /// <summary>
        /// Fixed Guid shared by every EvtAddress, so the event service and its subscribers address
        /// the same id.
        /// </summary>
        private static Guid identifier = Guid.Parse("39C2B203-CC10-462B-8ECC-99005BEAAE32");

        /// <summary>
        /// Gets the system wide unique id for this address.
        /// </summary>
        public static Guid Identifier
        {
            get { return identifier; }
        }

        /// <summary>
        /// No arguments, so every instance carries the shared Guid above.
        /// </summary>
        public EvtAddress()
            : base(identifier)
        {
        }
    }
}
