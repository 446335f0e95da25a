/*
 * Shapes for log records uploaded from a mobile source. LogInfoFromMobile holds one test's values
 * as plain integers, and LogInfoUpload wraps one record with a reference, identifier and
 * timestamp.
 */
namespace Lorrator.Library.DataEntities.Mobile
{
    public class LogInfoFromMobile
    {
        public int TestNumber { get; set; }
        public int State { get; set; }
        public int [] Count { get; set; }
        public int RH { get; set; }
        public int Temperature { get; set; }
        public int TestMode { get; set; }
        public int TestTime { get; set; }
        public int Flow { get; set; }
        public int LEDLevel { get; set; }
    }

    public class LogInfoUpload
    {
        public string Reference { get; set; }
        public uint Identifier { get; set; }
        public uint TimeStamp { get; set; }
        public LogInfoFromMobile LogInfo { get; set; }
    }
}
