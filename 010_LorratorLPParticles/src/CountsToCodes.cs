/*
 * Converts eight raw particle counts into class codes for a chosen format. Convert checks the
 * array and sends it to one of three converters. ISO4406 maps each count through ISOLevel. NAS
 * grades band counts from CodesDiffCount against NASLimit. AS4059 grades six of the counts against
 * AS4059Limit. Class results keep the worst code in slot 0, per-size codes from slot 2 on, and
 * NullValue in slots that carry no code.
 */
using System;

namespace Lorrator.LPParticles
{
    public class CountsToCodes
    {
        /// <summary>
        /// Written into slots that hold no code: slot 1 of NAS and AS4059 results, and slot 7 of
        /// NAS results.
        /// </summary>
        public const int NullValue = 0x8000;

        const int AS4059Sizes = 6;                    //  5, 15, 25, 50, 100 um
        const int AS4059Classes = 15;                 // Classes 00-12
        const int AS4059Max = 13;
        const int AS4059Min = -2;
        const int AS4059Over = 15;                    // Code for class > 12
        const int NumberNASLevels = 14;               // Number of NAS size levels

        /// <summary>
        /// Returns null when counts is null, its length is not exactly eight, the format has no
        /// case, or a converter throws, so callers must check for null.
        /// </summary>
        public static int[] Convert(ParticleInfo.Format convertType, int[] counts)
        {
            int[] destination = null;
            if ((counts != null) && (counts.Length == 8))
            {
                try
                {
                    switch (convertType)
                    {
                        case ParticleInfo.Format.ISO4406_1999:
                            destination = ISO4406(counts);
                            break;
                        case ParticleInfo.Format.NAS1638:
                        case ParticleInfo.Format.AS4059ETable1:
                        case ParticleInfo.Format.ISO11218:
                        case ParticleInfo.Format.AS4059FTable1:
                            destination = NAS(counts);
                            break;
                        case ParticleInfo.Format.AS4059ETable2:
                        case ParticleInfo.Format.AS4059FTable2:
                            destination = AS4059(counts);
                            break;
                    }
                }
                catch
                {
                }
            }
            return (destination);
        }

        /// <summary>
        /// Rows are the five NAS size bands, indexed like CodesDiffCount; columns are code levels 0
        /// to 13.
        /// </summary>
        static readonly int[,] NASLimit = new int[,] {
            {    125,    250,    500,   1000,   2000,   4000,   8000,  16000,  32000,  64000, 128000, 256000, 512000, 1024000},
            {     22,     44,     89,    178,    356,    712,   1425,   2850,   5700,  11400,  22800,  45600,  91200,  182400},
            {      4,      8,     16,     32,     63,    126,    253,    506,   1012,   2025,   4050,   8100,  16200,   32400},
            {      1,      2,      3,      6,     11,     22,     45,     90,    180,    360,    720,   1440,   2880,   5760},
            {      0,      0,      1,      1,      2,      4,      8,     16,     32,     64,    128,    256,    512,   1024}, };

        //                            NAS Size  <=5    <=15    <=25    <=50   <=100 (um) 
        static readonly int[,] AS4059Limit = new int[,] {
            {  195,    390,    780,   1560,   3120,   6250,  12500,  25000,  50000, 100000, 200000,  400000,  800000, 1600000,  3200000 },
            {   76,    152,    304,    609,   1217,   2432,   4864,   9731,  19462,  38924,  77849,  155698,  311396,  622792,  1245584 },
            {   14,     27,     54,    109,    217,    432,    864,   1731,   3462,   6924,  13849,   27698,   55396,  110792,   221584 },
            {    3,      5,     10,     20,     39,     76,    152,    306,    612,   1224,   2449,    4898,    9796,   19592,    39184 },
            {    1,      1,      2,      4,      7,     13,     26,     53,    106,    212,    424,     848,    1696,    3392,     6784 },
            {    0,      0,      0,      1,      1,      2,      4,      8,     16,     32,     64,     128,     256,     512,     1024 },
        };

        /// <summary>
        /// An ISO code is the index of the first entry at or above the count; a count above the
        /// last entry gets 25, the table length.
        /// </summary>
        static int[] ISOLevel = { 1, 2, 4, 8, 16, 32, 64, 130, 250, 500, 1000, 2000, 4000, 8000, 16000, 32000, 64000, 130000, 250000, 500000, 1000000, 2000000, 4000000, 8000000, 16000000 };

        static int[] ISO4406(int[] counts)
        {
            int[] destination = new int[8];
            int value = 0;

            foreach (int count in counts)
            {
                destination[value++] = ISO(count);
            }
            return (destination);
        }

        //Iso converter

        static int ISO(int count)
        {
            // For example, count 100 passes 1 through 64 and stops at 130, giving 7; any count of
            // 1 or less gives 0.
            int i = 0;
            for (; i < ISOLevel.Length; i++)
            {
                if (count <= ISOLevel[i])
                {
                    break;
                }
            }
            return i;
        }

        /// <summary>
        /// Skips input channels 4 and 6, so inputs 0, 1, 2, 3, 5 and 7 feed size rows 0 to 5 and
        /// fill slots 2 to 7; max starts at -2 so any graded code can replace it.
        /// </summary>
        static int[] AS4059(int[] counts)
        {
            int[] destination = new int[8];
            int max = AS4059Min;                 // Largest converted value
            int j = 0;
            for (int i = 0; i < 8; i++)
            {
                if (i == 4 || i == 6)
                    continue;
                int num = AS4059Element(j, counts[i]);
                destination[j + 2] = num;
                if (num > max)
                    max = num;
                j++;
            }
            destination[0] = max;
            destination[1] = NullValue;
            return (destination);
        }

        /// <summary>
        /// Finds the first column whose limit is at or above count, then moves right while the next
        /// column has the same limit, so a tie takes the higher class. Subtracting 2 gives the
        /// class, where -2 and -1 print as 000 and 00. For example, size 0 with count 300 stops at
        /// 390 (column 1) and gives -1; a count above every limit ends at column 15, becomes 13,
        /// and is stored as 15.
        /// </summary>
        static int AS4059Element(int size, int count)
        {
            int i;
            int argCount = count;
            for (i = 0; i < AS4059Classes; i++)
            {
                if (AS4059Limit[size, i] >= argCount)
                    break;
            }
            while (i < NumberNASLevels && AS4059Limit[size, i] == AS4059Limit[size, i + 1])
                i++;
            i += AS4059Min;
            if (i >= AS4059Max)
                i = AS4059Over;
            return (i);
        }

        static int[] NAS(int[] counts)
        {
            int[] destination = new int[8];
            for (int i = 2; i < 7; i++)
            {
                destination[i] = -1;
            }
            // Slots 2 to 6 start at -1. Levels are scanned from 13 down, so each size takes the
            // highest level its band count exceeds: a size 0 band of 800 first passes 500, at
            // level 2. Level 13 is stored as 15, and a band that exceeds no limit stays -1.
            for (int j = AS4059Max; j >= 0; j--)
            {
                for (int i = 0; i < AS4059Sizes - 1; i++)
                {
                    if ((destination[i + 2] == -1) && (CodesDiffCount(counts, i) > NASLimit[i, j]))
                    {
                        int num = j;
                        if (num == AS4059Max)
                            num = AS4059Over;
                        destination[i + 2] = num;
                    }
                }
            }

            // Slot 0 takes the largest per-size code, or -1 if no band exceeded any limit.
            int max = -1;
            for (int i = 0; i < AS4059Sizes - 1; i++)
            {
                if (max < destination[i + 2])
                    max = destination[i + 2];
            }
            destination[0] = max;
            destination[1] = NullValue;
            destination[7] = NullValue;
            return (destination);
        }

        /// <summary>
        /// Turns the counts into one value per NAS size by subtracting the next channel used: size
        /// 0 is counts[1] minus counts[2], size 3 is counts[5] minus counts[7], and size 4 is
        /// counts[7] alone; channels 0, 4 and 6 are never read.
        /// </summary>
        static int CodesDiffCount(int[] counts, int sizeIndex)
        {
            int destination;
            switch (sizeIndex)
            {
                case 0:
                    destination = counts[1] - counts[2];
                    break;
                case 1:
                    destination = counts[2] - counts[3];
                    break;
                case 2:
                    destination = counts[3] - counts[5];
                    break;
                case 3:
                    destination = counts[5] - counts[7];
                    break;
                case 4:
                    destination = counts[7];
                    break;
                default:
                    destination = 0;
                    break;
            }
            return (destination);
        }
    }
}
