using System;

namespace Lorrator.LPACommandLibrary
{
    /// <summary>
    /// Sets the time between test starts in seconds; written to the two TestInterval registers,
    /// high word first.
    /// </summary>
    [Serializable]
    public class TestInterval : HardwareIdentifier
    {
        public uint Interval { get; set; }
    }
}
