using System.Threading;

namespace ALRITRA.Library.Threading
{
    /// <summary>
    /// Exposes the event that is set when queued data is available.
    /// </summary>
    public interface IQueueDataAvailable
    {
        /// <summary>
        /// The DataAvailableEvent. Use this to define an event handler.
        /// </summary>
        ManualResetEvent DataAvailableEvent { get; }
    }
}
