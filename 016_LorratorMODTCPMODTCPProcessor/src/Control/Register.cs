using System;
using System.Linq;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    /// <summary>
    /// One device register, keeping the value last seen from the device apart from the local value
    /// so local edits can be told from remote ones.
    /// </summary>
    internal class Register
    {
        public bool Used { get; set; }                                              // Whether to send to the device
        public bool Valid { get; set; }                                             // Whether the value received from the device is valid
        public ushort Remote { get; set; }                                          // What we received
        public ushort Reference { get; set; }                                       // What we sent/received
        public ushort Local { get; private set; }                                   // Our internal value - can be changed independently..
        private ushort LocalCopy;                                                   // Latest snapshot

        public void Bind(int var)
        {
            // Int32.MinValue marks a missing value and is written to the device as 0x8000.
            const int badValue = Int32.MinValue;                // Used if the property value is null..

            if (var == badValue)
            {
                // Get value we use to represent a bad value - HOD specific
                WriteRegister((ushort)0x8000);
                return;
            }

            WriteRegister((ushort)var);
        }
        
        public bool BindUShort(ushort var)
        {
            return WriteRegister(var);
        }

        /// <summary>
        /// Returns the register as a signed 16-bit value, Int32.MinValue for 0x8000, or null if no
        /// valid device value has been received.
        /// </summary>
        public int? AsInteger()                                
        {
            const int badValue = 0x8000;                      // Represents a bad value logically
            int? var;

            ushort? result = ReadRegister();                // Read value
            if (result != null)
            {
                if ((int?)result == badValue)
                {
                    var = Int32.MinValue;
                }
                else
                {
                    var = (int)result;

                    // sign extend..
                    if ((int?)(var & 0x8000) > 0)
                    {
                        // Sign extends, for example 0xFFFE becomes -2.
                        var |= unchecked((int)0xFFFF0000);
                    }
                }
            }
            else
            {
                var = null;
            }

            return var;
        }

        public ushort? ReadRegister()
        {
            Used = true;
            ushort? result = null;

            // Nothing is returned until UpdateFromDevice has marked the value valid.
            if (Valid)
            {
                LocalCopy = Local;
                result = LocalCopy;
            }

            return result;
        }

        /// <summary>
        /// Returns true only when the value differs from the last snapshot, so repeated writes of
        /// the same value report no change.
        /// </summary>
        public bool WriteRegister(ushort val)
        {
            Used = true;
            bool changed = false;
            if (LocalCopy != val)
            {
                Local = LocalCopy = val;
                changed = true;
            }

            return changed;
        }

        public void UpdateFromDevice(ushort val)
        {
            Remote = val;
            // Local is overwritten only when the device value changes, so a pending local value
            // survives repeated identical reads.
            if (Reference != Remote)
            {
                Local = Reference = Remote;
            }

            Valid = true;
        }
    }
}
