using System;
using System.Threading;

namespace ALRITRA.Library.Threading
{
    /// <summary>
    /// Queue of objects that signals DataAvailableEvent. EnqueueItem returns an int count.
    /// </summary>
    public interface IQueuing
    {
        int EnqueueItem(Object message);

        Object DequeueItem();

        /// <summary>
        /// The DataAvailableEvent. Use this to define an event handler.
        /// </summary>
        ManualResetEvent DataAvailableEvent { get; }
    }

    
}
