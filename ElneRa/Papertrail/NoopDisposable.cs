/*
 * Supplies an IDisposable whose Dispose does nothing, shared through one static instance.
 */
using System;

namespace ElneRa.Papertrail
{
    public class NoopDisposable : IDisposable
    {
        public static NoopDisposable Instance = new NoopDisposable();
        /// <summary>
        /// Has no body, so any number of calls has no effect.
        /// </summary>
        public void Dispose()
        {
            //ntd
        }
    }
}
