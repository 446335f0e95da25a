/*
 * Returns the index of the first level in a fixed ascending table that a count does not exceed.
 */
namespace Lorrator.Library.Helpers
{
    public class ISOHelper
    {
        private static int [] ISOLevel = new int[]
        {
            1, 2, 4, 8, 16, 32, 64, 130, 250, 500, 1000, 2000, 4000, 8000, 16000,
            32000, 64000, 130000, 250000, 500000, 1000000, 2000000, 4000000, 8000000, 16000000
        };

        /// <summary>
        /// For example, 100 is above 64 but within 130, so it gives 7. Zero or a negative count
        /// gives 0, and anything above 16000000 gives 25, one past the table's end.
        /// </summary>
        public static int ISO(int count)
        {
            int i;
            for(i=0; i < ISOLevel.Length; i++)
            {
                if(count <= ISOLevel[i])
                {
                    break;
                }
            }
            return i;
        }
    }
}
