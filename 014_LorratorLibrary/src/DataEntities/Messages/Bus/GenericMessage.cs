namespace Lorrator.Library.DataEntities.Messages.Bus
{
    /// <summary>
    /// Holding class so that data can be routed without the proxy knowing the type of the message
    /// Particulary useful for MODBus protocol handlers
    /// </summary>
    public class GenericMessage
    {
        /// <summary>
        /// Payload is an untyped object that the receiver must cast.
        /// </summary>
        public BusAddresses.Address Destination { get; set; }
        public object Payload { get; set;}
    }
}
