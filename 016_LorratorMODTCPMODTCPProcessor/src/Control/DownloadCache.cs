/*
 * Remembers which timestamp and test-number pairs have been added, so Downloaded can report
 * whether a pair was seen before.
 */
using System.Collections.Generic;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    internal class DownloadCache
    {
        private Dictionary<ulong, int> cache;

        public DownloadCache()
        {
            cache = new Dictionary<ulong, int>();
        }

        public void Add(uint timestamp, int testNumber)
        {
            ulong key = Key(timestamp, testNumber);
            cache[key] = testNumber;
        }

        public bool Downloaded(uint timestamp, int testNumber)
        {
            ulong key = Key(timestamp, testNumber);
            int found;
            return cache.TryGetValue(key, out found);
        }

        private ulong Key(uint timestamp, int testNumber)
        {
            // The timestamp fills the low 32 bits and the test number the high 32 bits, so
            // timestamp 5 with test 2 gives 0x0000000200000005.
            return timestamp | ((ulong)testNumber << 32);
        }
    }
}
