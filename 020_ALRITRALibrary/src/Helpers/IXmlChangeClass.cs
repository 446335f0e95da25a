/*
 * Declares one method that returns an XmlNodeChangeClass for a node's current name and value.
 */
namespace ALRITRA.Library.Helpers
{
    public interface IXmlChangeClass
    {
        ALRITRA.Library.XmlNodeChangeClass NewNodeNameAndValue(string currentNodeName, string currentValue);
    }
}
