/*
 * Contract for objects that handle incoming test messages.
 */
using Lorrator.Library.DataEntities.Messages.Test;

namespace Lorrator.Library.Interfaces.Messages.Test
{
    public interface ITest
    {
        void ProcessTestMessage(TestMessage message);
    }
}
