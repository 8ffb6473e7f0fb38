using System;
using System.Threading;

namespace Zalsabex.Audio.AirPlay
{
    /// <summary>
    /// Watches a connection for the other end closing it, and calls once when
    /// it does.  Disposing stops the watching without calling.
    /// </summary>
    internal sealed class PeerCloseWatch : IDisposable
    {
        /// <value>How often a connection is looked at.</value>
        internal static readonly TimeSpan DefaultInterval = TimeSpan.FromSeconds(1);

        /// <summary>
        /// The callback may run before this field is assigned, which is why it uses _timer?.
        /// </summary>
        private readonly Timer _timer;
        /// <summary>
        /// Set to 1 once the watch has fired or been disposed, after which the callback does
        /// nothing.
        /// </summary>
        private int _done;

        /// <summary>
        /// Begin watching <paramref name="client"/> every
        /// <paramref name="interval"/>, calling <paramref name="closed"/> when the
        /// peer has closed it.
        /// </summary>
        internal PeerCloseWatch(IRTSPClient client, TimeSpan interval, Action closed)
        {
            _timer = new Timer(_ =>
            {
                if (!client.PeerClosed)
                {
                    return;
                }
                // The timer can fire again before it is disposed, and this check makes sure closed
                // is called at most once.
                if (Interlocked.Exchange(ref _done, 1) == 1)
                {
                    return;
                }
                _timer?.Dispose();
                closed();
            }, null, interval, interval);
        }

        /// <summary>Stop watching without calling.</summary>
        public void Dispose()
        {
            // Setting the flag before disposing stops a callback that is already running from
            // calling closed.
            Interlocked.Exchange(ref _done, 1);
            _timer.Dispose();
        }
    }
}
