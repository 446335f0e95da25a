/*
 * Serializable data holder for one log upload: identifier, reference, timestamp, log information
 * and the list of hardware alarms.
 */
namespace Lorrator.Library.DataEntities.Messages.Database
{
    using Lorrator.StatusLibrary;
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class LogInfoUpload
    {
        public uint Identifier { get; set; }
        public string Reference { get; set; }
        public uint TimeStamp { get; set; }
        public LogInfo LogInfo { get; set; }
        public List<HardwareAlarm> AlarmList { get; set; }
    }
}
