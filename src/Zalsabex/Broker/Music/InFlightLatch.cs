using System;



namespace Zalsabex.Broker.Music
{
    //
    // Single-flight bookkeeping: TryEnter returns a Hold when the caller
    // is the one flight in progress, and null when another is already
    // running. Disposing the Hold releases the latch.
    //

    sealed class InFlightLatch
    {
        /// <summary>
        /// Not synchronized; callers must stay on one thread.
        /// </summary>
        bool _busy;

        public bool Busy => _busy;

        public Hold TryEnter()
        {
            if ( _busy )
            {
                return null;
            }

            _busy = true;
            return new Hold( this );
        }

        public sealed class Hold : IDisposable
        {
            InFlightLatch _latch;

            internal Hold( InFlightLatch latch )
            {
                _latch = latch;
            }

            public void Dispose()
            {
                // Clearing _latch makes a second Dispose a no-op, so a stale Hold cannot release a
                // later holder's latch.
                InFlightLatch latch = _latch;

                if ( latch == null )
                {
                    return;
                }

                _latch = null;

                latch._busy = false;
            }
        }
    }
}
