/*
 * Empty message class with a parameterless constructor and no state.
 */
namespace Lorrator.MODTCPLibrary.MODTCP
{
    public class MODTCPMessage
    {
        public MODTCPMessage() { }
    }
}
