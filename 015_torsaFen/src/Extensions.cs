/*
 * Waits synchronously for a task's result by awaiting it on the thread pool.
 */
using System;
using System.Threading.Tasks;

namespace torsaFen
{
    public static class Extensions
    {
        public static T AwaitSync<T>(this Task<T> infunc)
        {
            return Task.Run(async () => await infunc).GetAwaiter().GetResult();
        }
    }
}
