using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ALRITRA.Library.Threading
{
    /// <summary>
    /// A queue with two lanes. Out-of-band items always dequeue before normal items. Only the
    /// normal lane is capped by maxItems.
    /// </summary>
    public class ThreadQueue<T>:IQueuing, IQueueDataAvailable
    {
        private ILostQueueItems lostQueueItemsInterface;
        /// <summary>
        /// Non-null while an overflow report is pending. Dequeue hands the report out in place of
        /// normal items.
        /// </summary>
        private object lostItems;       // object returned by ILostQueueItems..Create() the object will be implementation specific

        public ThreadQueue() : this(string.Empty)
        {
        }

        public ThreadQueue(string name)
        {
            this.queueName = name;
        }

        public ThreadQueue(string name, int maxItems)
            : this(name)
        {
            this.maxItems = maxItems;
        }

        /// <summary>
        /// Constructor that allows lost queue item processing to be specified.
        /// </summary>
        public ThreadQueue(string name, ILostQueueItems lostQueueItems)
            : this(name)
        {
            this.maxItems = lostQueueItems.MaxQueueItems;
            this.lostQueueItemsInterface = lostQueueItems;
        }

        /// <summary>
        /// Returns the queue name (as specified in the constructor).
        /// </summary>
        public string QueueName
        {
            get { return this.queueName; }
        }

    
        public ManualResetEvent DataAvailableEvent
        {
            get { return dataAvailableEvent; }
        }

        public ManualResetEvent QueueEmptyEvent
        {
            get { return queueEmptyEvent; }
        }

        /// <summary>
        /// Enqueue an item and pulse to signal the waiting thread.
        /// </summary>
        public int Enqueue(T item)
        {
            mutex.WaitOne();
            messageQueue.Enqueue(item);
            int queueCount = messageQueue.Count;
            // When the queue is full, the oldest item is dropped so the newest one is kept. The
            // returned count is taken before the drop, so it can be maxItems + 1.
            if (queueCount > maxItems)
            {
                messageQueue.Dequeue();         // Ditch the first item if we have overflowed
                if (lostQueueItemsInterface != null)
                {
                    // The first lost item creates the record. Later lost items increment it, so
                    // Create must account for one item.
                    if (lostItems == null)
                    {
                        lostItems = lostQueueItemsInterface.Create();
                    }
                    else
                    {
                        lostQueueItemsInterface.Increment(lostItems);
                    }
                }
            }
            dataAvailableEvent.Set();
            queueEmptyEvent.Reset();
            mutex.ReleaseMutex();
            return queueCount;
        }

        /// <summary>
        /// Enqueue an item and pulse to signal the waiting thread.
        /// </summary>
        public int EnqueueOOB(T item)
        {
            mutex.WaitOne();
            messageQueueOOB.Enqueue(item);
            int queueCount = messageQueueOOB.Count;
            dataAvailableEvent.Set();
            queueEmptyEvent.Reset();
            mutex.ReleaseMutex();
            return queueCount;
        }

        /// <summary>
        /// Remove an item from the queue and return it.
        /// </summary>
        public T Dequeue()
        {
            T item = default(T);
            // Wait until an item is ready and obtain 
            // the lock for the queue
            mutex.WaitOne();
            if (messageQueueOOB.Count > 0)
            {
                item = messageQueueOOB.Dequeue();

                // While a report is pending, the events are left set, so the waiting consumer
                // wakes again to fetch the report.
                if (lostItems == null)
                {
                    if (messageQueueOOB.Count == 0 && messageQueue.Count == 0)
                    {
                        dataAvailableEvent.Reset();     // if there are no items left on either queue then reset the available flag
                        queueEmptyEvent.Set();          // Queue is empty now
                    }
                }
            }
            else
            {
                if (lostItems == null)
                {
                    if (messageQueue.Count > 0)
                    {
                        item = messageQueue.Dequeue();

                        if (messageQueue.Count == 0)
                        {
                            dataAvailableEvent.Reset();     // if there are no items left then reset the available flag
                            queueEmptyEvent.Set();          // Queue is empty now
                        }
                    }
                }
                else
                {
                    // The report is returned in place of the next normal item, and the normal
                    // items wait until the next call.
                    item = (T)lostQueueItemsInterface.Report(lostItems);
                    lostItems = null;
                }
            }
            mutex.ReleaseMutex();
            return item;
        }

        /// <summary>
        /// Remove an item from the queue and return it, also return the amount of messages remaining in the queue.
        /// This allows a caller to set a flag high if the queue still has messages, so that processing runs more 
        /// than just one time, which increases performance.
        /// </summary>
        /// <returns>The item removed from the queue</returns>
        /// <param name="remainingItems">The amount of items still left in the queue.</param>
        public T Dequeue(out int remainingItems)
        {
            // Reads only the normal lane. Out-of-band items and pending loss reports are ignored
            // here.
            T item = default(T);
            // Wait until an item is ready and obtain 
            // the lock for the queue
            mutex.WaitOne();
            

            // This is not capable of receiving lost messages at the moment.
            remainingItems = 0;

            if (messageQueue.Count > 0)
            {
                item = messageQueue.Dequeue();

                remainingItems = messageQueue.Count;

                if (messageQueue.Count == 0)
                {
                    dataAvailableEvent.Reset();     // if there are no items left then reset the available flag
                    queueEmptyEvent.Set();          // Queue is empty now
                }
            }
            mutex.ReleaseMutex();
            return item;
        }

        /// <summary>
        /// Define the callback techniqueto be applied on an item before dequeue. (Used for dealing with lost messages)
        /// </summary>
        public delegate void ProcessQueueItem(T queueItem);
        /// <summary>
        /// Causes the queue to process all items within the queue before returning
        /// For each item in the queue the ProcessQueueItemDelgate function is called
        /// </summary>
        public void ProcessQueue(ProcessQueueItem function)
        {
            // Stops at the first null item. A null that was enqueued, or a value type (never
            // null), therefore does not behave as an end marker.
            for (T entry = Dequeue(); entry != null; entry = Dequeue())
            {
                function(entry);
            }
        }

        /// <summary>
        /// Define the callback techniqueto be applied on an item before dequeue. (Used for dealing with lost messages)
        /// Used when application specific callback (eg session object) is required
        /// </summary>
        public delegate void ProcessQueueItemWithData(object queueItem, object applicationSpecific);

        /// <summary>
        /// Causes the queue to process all items within the queue before returning
        /// For each item in the queue the ProcessQueueItemWithDataDelgate function is called
        /// </summary>
        public void ProcessQueue(ProcessQueueItemWithData function, object applicationSpecific)
        {
            for (T entry = Dequeue(); entry != null; entry = Dequeue()) // call function supplied with queue entry and application specific data
            {       
                function(entry, applicationSpecific);
            }
        }

        /// <summary>
        /// Clear all the items from the queues.
        /// </summary>
        public void Clear()
        {
            mutex.WaitOne();
            messageQueue.Clear();
            messageQueueOOB.Clear();
            lostItems = null;
            dataAvailableEvent.Reset();     // if there are no items left then reset the available flag
            queueEmptyEvent.Set();          // Queue is empty now
            mutex.ReleaseMutex();
        }

        public int Count
        {
            get
            {
                mutex.WaitOne();
                // Counts the normal lane only.
                int count = messageQueue.Count;
                mutex.ReleaseMutex();
                return count;
            }
        }

        // IQueuing interface implementation
        public int EnqueueItem(object message)
        {
            return Enqueue((T)message);
        }

        public object DequeueItem()
        {
            return Dequeue();
        }

        private Queue<T> messageQueue = new Queue<T>();
        private ManualResetEvent dataAvailableEvent = new ManualResetEvent(false);
        private ManualResetEvent queueEmptyEvent = new ManualResetEvent(true);
        private Mutex mutex = new Mutex();
        private int maxItems = int.MaxValue;

        private string queueName;
        private Queue<T> messageQueueOOB = new Queue<T>();

    }
}
