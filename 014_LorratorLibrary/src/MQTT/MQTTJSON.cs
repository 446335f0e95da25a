/*
 * Holds one test result as a data contract, so each marked property goes out as a JSON member
 * under its name exactly as written, the lower-case count names included.
 */
using System.Runtime.Serialization;

namespace Lorrator.Library.MQTT
{
    /// <summary>
    /// One test result published as JSON over MQTT.
    /// </summary>
    [DataContract]
    public class MQTTJSON
    {
        [DataMember]
        public int SerialNumber { get; set; }

        /// <summary>
        /// The date and time travel as text, in whatever format the sender puts in.
        /// </summary>
        [DataMember]
        public string TestDateTime { get; set; }

        [DataMember]
        public int TestNumber { get; set; }

        [DataMember]
        public string TestReference { get; set; }

        /// <summary>
        /// RH and Temperature are nullable and may carry no value, while every int member always
        /// carries a number, 0 when it was never set.
        /// </summary>
        [DataMember]
        public double? RH { get; set; }

        [DataMember]
        public double? Temperature { get; set; }

        [DataMember]
        public int count4 { get; set; }

        [DataMember]
        public int count6 { get; set; }

        [DataMember]
        public int count14 { get; set; }

        [DataMember]
        public int count21 { get; set; }

        [DataMember]
        public int count25 { get; set; }

        [DataMember]
        public int count38 { get; set; }

        [DataMember]
        public int count50 { get; set; }

        [DataMember]
        public int count70 { get; set; }

        [DataMember]
        public int TestInterval { get; set; }

        [DataMember]
        public int TestDuration { get; set; }
    }
}
