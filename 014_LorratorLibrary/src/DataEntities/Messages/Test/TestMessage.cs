/*
 * A message carrying one text string.
 */
namespace Lorrator.Library.DataEntities.Messages.Test
{
    public class TestMessage
    {
        public string Message { get; set; }
    }
}
