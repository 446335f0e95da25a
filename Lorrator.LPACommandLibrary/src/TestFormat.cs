using System;

namespace Lorrator.LPACommandLibrary
{
    /// <summary>
    /// Sets the code format the device reports its results in; the value is written to the
    /// device's Format register.
    /// </summary>
    [Serializable]
    public class TestFormat : HardwareIdentifier
    {
        /// <summary>
        /// Same members and values as Lorrator.LPParticles.ParticleInfo.Format; contiguous, as the
        /// MQTT processor range-checks a value against the lowest and highest member.
        /// </summary>
        public enum FormatType
        {
            ISO4406_1999 = 0,
            NAS1638 = 1,
            AS4059ETable2 = 2,
            AS4059ETable1 = 3,
            ISO11218 = 4,
            AS4059FTable2 = 5,
            AS4059FTable1 = 6
        }

        public FormatType Format { get; set; }
    }
}
