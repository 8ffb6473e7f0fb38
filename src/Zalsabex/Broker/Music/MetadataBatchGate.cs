using System;



namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Single-flight gate: at most one batch token is live, and the watchdog abandons it after the
    /// timeout.
    /// </summary>
    public sealed class MetadataBatchGate : IDisposable     // Gate of a single-flight metadata refresh batch
    {
        //
        // One batch is in flight at a time. Begin names it with a token; a
        // response that comes back under an older token, or after the gate
        // has been closed, is not the work in hand, and completing that
        // work would advance timestamps past metadata that has not been
        // written yet.
        //

        public const long NoBatch = 0L;

        public interface IWatchdog : IDisposable
        {
            void Arm( int delay_ms, Action fire );
            void Cancel();
        }

        readonly object _lock = new object();

        readonly int _timeoutms;
        readonly IWatchdog _watchdog;

        long _token;
        bool _busy;
        bool _disposed;
        Action _onabandon;

        //
        // _onabandon runs on the watchdog's timer, not under the gate's
        // lock; by the time it runs, the batch it belongs to is abandoned
        // and any response it raced with self-reports as not live
        //

        public MetadataBatchGate( int timeoutms, IWatchdog watchdog )
        {
            if ( timeoutms <= 0 )
            {
                throw new ArgumentOutOfRangeException( nameof( timeoutms ) );
            }

            _timeoutms = timeoutms;
            _watchdog = watchdog ?? throw new ArgumentNullException( nameof( watchdog ) );
        }

        public bool Busy
        {
            get
            {
                lock ( _lock )
                {
                    return _busy;
                }
            }
        }

        public long Begin( Action on_abandon )
        {
            if ( on_abandon == null )
            {
                throw new ArgumentNullException( nameof( on_abandon ) );
            }

            long token;

            lock ( _lock )
            {
                if ( _disposed )
                {
                    return NoBatch;
                }

                if ( _busy )
                {
                    throw new InvalidOperationException( "a metadata batch is already in flight -- test Busy first" );
                }

                _busy = true;
                _onabandon = on_abandon;
                // Tokens only grow, so a late response from an earlier batch never matches the
                // current one. NoBatch (0) is never issued, because the counter starts at 0 and is
                // pre-incremented.
                token = ++_token;

                // Armed under the lock so the watchdog always belongs to the token just issued;
                // _Abandon re-checks the token anyway.
                _watchdog.Arm( _timeoutms, () => _Abandon( token ) );
            }

            return token;
        }

        //
        // A response may arrive after its batch was abandoned, or under an
        // older token. Test it before any side effect it would have.
        //

        public bool IsLive( long token )
        {
            lock ( _lock )
            {
                return token != NoBatch && token == _token && _busy;
            }
        }

        public bool TryComplete( long token )
        {
            lock ( _lock )
            {
                if ( token == NoBatch || token != _token || !_busy )
                {
                    return false;
                }

                _busy = false;
                _onabandon = null;
                // Cancelled only when this exact token completes, so a stale completion cannot
                // stop the watchdog of a newer batch.
                _watchdog.Cancel();

                return true;
            }
        }

        void _Abandon( long token )
        {
            //
            // _onabandon runs outside the lock; the state is tested and
            // copied under the lock, so a batch that was completed,
            // replaced or disposed in the meantime does not fire
            //

            Action fire;

            lock (_lock)
            {
                if ( _disposed || !_busy || token != _token )
                {
                    return;
                }

                fire = _onabandon;
                _onabandon = null;
                _busy = false;
            }

            // Called outside the lock so the callback can call back into the gate without
            // deadlocking.
            fire();
        }

        public void Dispose()
        {
            lock ( _lock )
            {
                if ( _disposed )
                {
                    return;
                }

                _disposed = true;
                _busy = false;
                _onabandon = null;
            }

            // Disposed outside the lock; a timer that fires afterwards sees _disposed and does
            // nothing.
            _watchdog.Dispose();
        }
    }
}
