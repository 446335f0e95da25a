/*
 * Declares a maximum queue size and create, increment and report operations on an untyped object.
 */
namespace ALRITRA.Library.Threading
{
    public interface ILostQueueItems
    {
        int MaxQueueItems
        {
            get;
        }

        object Create();

        void Increment(object lostItems);

        object Report(object lostItems);
    }
}
