/*
 * Deep copies by binary serializing the whole graph into memory and reading it back, so every
 * object it reaches must be serializable.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ALRITRA.Library.Helpers
{
    /// <summary>
    /// Deep copies a [Serializable] object graph.
    /// </summary>
    public static class CloneHelper
    {
        public static object DeepCopy(object value)
        {
            if (value == null)
            {
                return null;
            }
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, value);
                // Rewinds to the start, because Deserialize would otherwise begin at the end of
                // what was just written.
                stream.Position = 0;
                return formatter.Deserialize(stream);
            }
        }
    }
}
