/*
 * Produces random reference numbers from one shared generator, locked because System.Random is not
 * thread-safe; each value lies between 100000000 and int.MaxValue - 1.
 */
using System;

namespace SelbeLix.Payment.CyberSource
{
    public class CyberSourceCommon
    {
        private static readonly Random RandomGenerator = new Random();
        private static readonly object SyncLock = new object();
        private const int RandomGeneratorSeedValue = 100000000;

        public static int GenerateReferenceNumber()
        {
            lock (SyncLock)
                return RandomGenerator.Next(RandomGeneratorSeedValue, int.MaxValue);
        }
    }
}
