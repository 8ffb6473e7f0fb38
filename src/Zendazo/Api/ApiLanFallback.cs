using System;

namespace Zendazo.Api
{
    /// <summary>
    /// Runs API startup with LAN binding first and starts one loopback-only instance
    /// when that LAN attempt fails.
    /// </summary>
    public static class ApiLanFallback
    {
        /// <summary>
        /// The retry happens only for a LAN attempt; a loopback failure, or a second failure during
        /// the retry, goes straight to the caller.
        /// </summary>
        public static T Start<T>(bool attemptLan, Func<bool, T> start, Action<Exception> onLanFailure = null)
        {
            if (start == null) throw new ArgumentNullException(nameof(start));

            try
            {
                return start(attemptLan);
            }
            catch (Exception lanException) when (attemptLan)
            {
                onLanFailure?.Invoke(lanException);
                return start(false);
            }
        }
    }
}
