/*
 * Formats counts as text in one of two ways. Either they are converted to codes in a named
 * ParticleInfo.Format and rendered in Short, Medium or Long detail, or they are written as eight
 * raw comma-separated numbers. The constructor picks the format once, and ToString converts on
 * every call.
 */
using Lorrator.LPParticles;

namespace Lorrator.Library.Helpers
{
    public class ResultConverterHelper
    {
        private int[] counts;
        private ParticleInfo.Format? format;
        private string information;

        /// <summary>
        /// A null, "Raw" or unparsable convertType leaves format null, which selects raw output.
        /// Enum.Parse also accepts numeric text such as "9"; that yields a format outside 0 to 6,
        /// which ToString also treats as raw.
        /// </summary>
        public ResultConverterHelper(int[] counts, string convertType = null, string information = null)
        {
            this.counts = counts;
            if(convertType == null)
            {
                format = null;
            }
            else
            {
                try
                {
                    if(convertType != "Raw")
                    {
                        format = (ParticleInfo.Format)System.Enum.Parse(typeof(ParticleInfo.Format), convertType);
                    }
                    else
                    {
                        format = null;
                    }
                }
                catch
                {
                    format = null;
                }
            }
            this.information = information;
        }

        public override string ToString()
        {
            string result;
            // make a copy of the result, because they will be converted in place
            int[] resultCopy = new int[counts.Length];
            System.Array.Copy(counts, resultCopy, resultCopy.Length);

            // convert results if necessary
            if(format != null && (int)format.Value >= 0 && (int)format.Value <= 6)
            {
                int[] convertedCounts = CountsToCodes.Convert(format.Value, resultCopy);
                
                // Null or unmatched information text falls to the default case and gives Short.
                switch(information)
                {
                    case "Short":
                    default:
                        result = CountHelper.ShortFormat(format.Value, convertedCounts);
                        break;
                    case "Medium":
                        result = CountHelper.MediumFormat(format.Value, convertedCounts);
                        break;
                    case "Long":
                        result = CountHelper.Format(format.Value, convertedCounts);
                        break;
                }
            }
            else
            {
                // Reads counts[0] to counts[7] directly, so fewer than eight counts throws
                // IndexOutOfRangeException and any extra counts are left out.
                result = string.Format("{0},{1},{2},{3},{4},{5},{6},{7}",
                    counts[0],
                    counts[1],
                    counts[2],
                    counts[3],
                    counts[4],
                    counts[5],
                    counts[6],
                    counts[7]);
            }
            return result;
        }
    }
}
