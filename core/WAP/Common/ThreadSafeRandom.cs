/*
 * Gives each thread its own lazily created Random, seeded from the tick count and the thread id so
 * that threads created in the same tick get different seeds.
 */
using System;
using System.Threading;

namespace SelbeLix.WAP.Common
{
    public static class ThreadSafeRandom
    {
        [ThreadStatic]
        static Random Local;

        public static Random ThisThreadsRandom
        {
            get
            {
                return Local ??
                       (Local =
                           new Random(Environment.TickCount*31 + Thread.CurrentThread.ManagedThreadId));
            }
        }
    }
}
