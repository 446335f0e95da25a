namespace Lorrator.Library.DataEntities.Configuration
{
    using System;
    using Lorrator.Library.Hardware;

    /// <summary>
    /// UserData is typed object, so it serialises only if the value placed in it does.
    /// </summary>
    [Serializable]
    public class NetworkDeviceInfo
    {
        /// <summary>
        /// Accessor for the connection details of the node
        /// </summary>
        public ConnectionInfo Connection { get; set; }

        /// <summary>
        /// Accessor for user data associated with the node
        /// </summary>
        public object UserData { get; set; }
    }
}
