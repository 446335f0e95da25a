/*
 * Defines the particle classification formats and their display names. Labels passes each enum
 * value through FormatToString, so the list follows numeric order and index i names the Format
 * whose value is i.
 */
using System;
using System.Collections.Generic;

namespace Lorrator.LPParticles
{
    public class ParticleInfo
    {
        /// <summary>
        /// CountsToCodes and CountHelper switch on these values; a new member without cases there
        /// makes Convert return null and the formatters print it as ISO 4406.
        /// </summary>
        public enum Format
        {
            ISO4406_1999,
            NAS1638,
            AS4059ETable2,
            AS4059ETable1,
            ISO11218,
            AS4059FTable2,
            AS4059FTable1
        }

        public static List<string> Labels()
        {
            List<string> result = new List<string>();
            foreach (Format val in Enum.GetValues(typeof(Format)))
            {
                result.Add(FormatToString(val));
            }
            return (result);
        }

        /// <summary>
        /// Any value outside the seven named ones gives "???", so an out-of-range cast still
        /// returns text.
        /// </summary>
        public static string FormatToString(Format format)
        {
            string str;
            switch (format)
            {
                    case Format.ISO4406_1999:
                    str = "ISO4406:1999";
                    break;
                    case Format.NAS1638:
                    str = "NAS1638";
                    break;
                    case Format.ISO11218:
                    str = "ISO11218";
                    break;
                    case Format.AS4059ETable1:
                    str = "AS4059E Table 1";
                    break;
                    case Format.AS4059ETable2:
                    str = "AS4059E Table 2 / GJB420B";
                    break;
                    case Format.AS4059FTable1:
                    str = "AS4059F Table 1";
                    break;
                    case Format.AS4059FTable2:
                    str = "AS4059F Table 2";
                    break;
                default:
                    str = "???";
                    break;
            }
            return (str);
        }
    }
}
