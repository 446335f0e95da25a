using System;

namespace Lorrator.LPACommandLibrary
{
    /// <summary>
    /// Sets the length of one test in seconds; written to the TestDuration register.
    /// </summary>
    [Serializable]
    public class TestDuration : HardwareIdentifier
    {
        public ushort DurationInSeconds { get; set; }
    }
}
