namespace Lorrator.Library.DataEntities.Configuration
{
    using System.Diagnostics;

    /// <summary>
    /// Not marked Serializable, unlike the other configuration types; it holds runtime state such
    /// as the event log.
    /// </summary>
    public class ServiceConfiguration
    {
        /// <summary>
        /// This is the Windows event log
        /// </summary>
        public EventLog Log { get; set; }

        /// <summary>
        /// true if the server is configured to run as a console application
        /// </summary>
        public bool RunningAsConsole { get; set; }

        /// <summary>
        /// Accessor for the Operating System service name
        /// </summary>
        public string Name { get; set; }
    }
}
