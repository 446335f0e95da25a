/*
 * Turns an array of converted codes into display text at one of three lengths, which SelectFormat
 * picks from a CountFormat. Each of the three builders switches on the particle Format. Class
 * formats print the overall code from counts[0] through NASString, the long form adds the per-size
 * codes from counts[2] onward, and the ISO 4406 branch prints counts[0] to counts[2] as plain
 * numbers. Each builder catches any exception, such as one from a null or too short array, and
 * returns "????" in its place.
 */
using System;
using System.Diagnostics;						// Debug

namespace Lorrator.LPParticles
{
    public class CountHelper
    {
        /// <summary>
        /// Sets how much text SelectFormat produces; only Long lists the per-size codes along with
        /// the overall one.
        /// </summary>
        public enum CountFormat
        {
            Short,
            Medium,
            Long
        }

        /// <summary>
        /// Any value outside the three named ones falls through to the short form, so an
        /// out-of-range cast still yields text.
        /// </summary>
        public static string SelectFormat(CountFormat countFormat, ParticleInfo.Format format, int[] counts)
        {
            string formatted;
            switch (countFormat)
            {
                case CountFormat.Long: formatted = Format(format, counts); break;
                case CountFormat.Medium: formatted = MediumFormat(format, counts); break;
                case CountFormat.Short: default: formatted = ShortFormat(format, counts); break;
            }
            return (formatted);
        }

        /// <summary>
        /// Prints only counts[0], the overall class, behind a short prefix; no standard is named,
        /// so AS4059E Table 1 and AS4059F Table 1 give identical text.
        /// </summary>
        public static string ShortFormat(ParticleInfo.Format format, int[] counts)
        {
            string formatted = string.Empty;
            try
            {
                switch (format)
                {
                    case ParticleInfo.Format.NAS1638:
                        formatted = String.Format("NAS {0}", NASString(counts[0]));
                        break;
                    case ParticleInfo.Format.AS4059ETable1:
                        formatted = String.Format("Class {0}", NASString(counts[0]));
                        break;
                    case ParticleInfo.Format.AS4059ETable2:
                        formatted = String.Format("{0}A-F", NASString(counts[0]));
                        break;
                    case ParticleInfo.Format.ISO11218:
                        formatted = String.Format("ISO({0})", NASString(counts[0]));
                        break;
                    case ParticleInfo.Format.AS4059FTable1:
                        formatted = String.Format("Class {0}", NASString(counts[0]));
                        break;
                    case ParticleInfo.Format.AS4059FTable2:
                        formatted = String.Format("cpc {0}", NASString(counts[0]));
                        break;
                    default:
                        // ISO 4406 and any undefined Format land here; the three values are
                        // printed as plain integers, not through NASString, so -1 shows as -1.
                        formatted = String.Format("{0}/{1}/{2}", counts[0], counts[1], counts[2]);
                        break;
                }
            }
            catch
            {
                // A null array or an index past its end ends up here, so formatting returns this
                // marker instead of throwing.
                formatted = "????";
            }
            return (formatted);
        }

        /// <summary>
        /// Same switch as ShortFormat, but the text names the standard; class formats still read
        /// only counts[0].
        /// </summary>
        public static string MediumFormat(ParticleInfo.Format format, int[] counts)
        {
            string formatted = string.Empty;
            try
            {
                switch (format)
                {
                    case ParticleInfo.Format.NAS1638:
                        formatted = String.Format("NAS {0}", NASString(counts[0]));
                        break;
                    case ParticleInfo.Format.AS4059ETable1:
                        formatted = String.Format("AS4059E Class {0}", NASString(counts[0]));
                        break;
                    case ParticleInfo.Format.AS4059ETable2:
                        formatted = String.Format("AS4059 Class {0}A-F", NASString(counts[0]));
                        break;
                    case ParticleInfo.Format.ISO11218:
                        formatted = String.Format("ISO({0})", NASString(counts[0]));
                        break;
                    case ParticleInfo.Format.AS4059FTable1:
                        formatted = String.Format("AS4059 Class {0}", NASString(counts[0]));
                        break;
                    case ParticleInfo.Format.AS4059FTable2:
                        formatted = String.Format("AS4059 cpc Class {0}", NASString(counts[0]));
                        break;
                    default:
                        formatted = String.Format("ISO {0}/{1}/{2}", counts[0], counts[1], counts[2]);
                        break;
                }
            }
            catch
            {
                formatted = "????";
            }
            return (formatted);
        }

        /// <summary>
        /// After the overall code, the long form lists per-size codes from counts[2] and skips
        /// counts[1]. Table 2 formats read up to counts[7] to show six sizes and the other class
        /// formats read up to counts[6], so the array needs eight or seven entries.
        /// </summary>
        public static string Format(ParticleInfo.Format format, int[] counts)
        {
            string formatted = string.Empty;
            try
            {
                switch (format)
                {
                    case ParticleInfo.Format.NAS1638:
                        formatted = String.Format("NAS {0}   ({1}-{2}-{3}-{4}-{5})", NASString(counts[0]), NASString(counts[2]), NASString(counts[3]), 
                            NASString(counts[4]), NASString(counts[5]), NASString(counts[6]));
                        break;
                    case ParticleInfo.Format.AS4059ETable1:
                        formatted = String.Format("AS4059E Class {0} ({1}-{2}-{3}-{4}-{5})", NASString(counts[0]), NASString(counts[2]), NASString(counts[3]), 
                            NASString(counts[4]), NASString(counts[5]), NASString(counts[6]));
                        break;
                    case ParticleInfo.Format.AS4059ETable2:
                        formatted = String.Format("AS4059 Class {0}A-F - {1}A/{2}B/{3}C/{4}D/{5}E/{6}F", NASString(counts[0]), 
                            NASString(counts[2]), NASString(counts[3]), NASString(counts[4]), NASString(counts[5]), NASString(counts[6]), NASString(counts[7]));
                        break;
                    case ParticleInfo.Format.ISO11218:
                        formatted = String.Format("ISO({0}) - ISO({1}-{2}-{3}-{4}-{5})", NASString(counts[0]), NASString(counts[2]), NASString(counts[3]), 
                            NASString(counts[4]), NASString(counts[5]), NASString(counts[6]));
                        break;
                    case ParticleInfo.Format.AS4059FTable1:
                        formatted = String.Format("AS4059 Class {0} [{1}/{2}/{3}/{4}/{5}]", NASString(counts[0]), NASString(counts[2]), NASString(counts[3]), 
                            NASString(counts[4]), NASString(counts[5]), NASString(counts[6]));
                        break;
                    case ParticleInfo.Format.AS4059FTable2:
                        formatted = String.Format("AS4059 cpc Class {0} - [{1}/{2}/{3}/{4}/{5}/{6}]", NASString(counts[0]), NASString(counts[2]), NASString(counts[3]), 
                            NASString(counts[4]), NASString(counts[5]), NASString(counts[6]), NASString(counts[7]));
                        break;
                    case ParticleInfo.Format.ISO4406_1999: default:
                        formatted = String.Format("ISO {0}/{1}/{2}", counts[0], counts[1], counts[2]);
                        break;
                }
            }
            catch
            {
                formatted = "????";
            }
            return (formatted);
        }
        
        /// <summary>
        /// Maps one code to text: -2 and below print as 000, -1 as 00, 0 to 12 as the number, and
        /// anything above 12 as 15. For example, both 13 and 15 give 15.
        /// </summary>
        public static string NASString(int code)
        {
            string str;
            if (code <= -2)
            {
                str = "000";
            }
            else if (code > 12)
            {
                str = "15";
            }
            else if (code == -1)
            {
                str = "00";
            }
            else
            {
                str = String.Format("{0}", code);
            }
            return (str);
        }
    }
}
