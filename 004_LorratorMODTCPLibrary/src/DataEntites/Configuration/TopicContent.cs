/*
 * Serializable pair of format strings, one for a topic and one for its content.
 */
using System;
using System.Xml.Serialization;

namespace Lorrator.MODTCPLibrary.DataEntites.Configuration
{
    [Serializable]
    public class TopicContent
    {
        public string TopicFormat { get; set; }
        public string ContentFormat { get; set; }
    }
}
