namespace Zalsabex.Audio.Cast
{
    // Single-flight claim for one responder host's connection, with a generation that identifies each claim.
    public sealed class CastResponderLifecycle
    {
        private bool _responding;

        // Bumped under _sync on every claim and returned to the caller.
        private int _generation;

        // The active owner's preempt closure, installed by the winning claim and cleared on release.
        private System.Action? _preempt;

        private long _streamPlaybackSamplePosition;

        private readonly object _sync = new object();

        private readonly System.Action _deleteEncoder;

        public CastResponderLifecycle(System.Action deleteEncoder)
        {
            _deleteEncoder = deleteEncoder ?? throw new System.ArgumentNullException(nameof(deleteEncoder));
        }

        // Atomic check-and-set for _responding.  False means the lifecycle is already claimed.
        public bool TryClaim(out int generation, System.Action? preempt = null)
        {
            lock (_sync)
            {
                if (_responding)
                {
                    generation = 0;
                    return false;
                }
                _responding = true;
                _preempt = preempt;
                // Every claim gets a fresh generation, so Release and ConcludeResponse from an
                // older owner become no-ops.
                generation = ++_generation;
                return true;
            }
        }

        // Takes over unconditionally; the previous owner's preempt closure runs outside the lock.
        public int PreemptAndClaim(System.Action? preempt = null)
        {
            System.Action? previousPreempt;
            int generation;
            lock (_sync)
            {
                // Only a live owner's closure is run; after release _preempt is null anyway.
                previousPreempt = _responding ? _preempt : null;
                _responding = true;
                _preempt = preempt;
                generation = ++_generation;
            }
            // Invoked outside the lock so the closure can call Release or other members without
            // deadlocking; by then its generation is stale.
            previousPreempt?.Invoke();
            return generation;
        }

        public void ReleaseForTeardown()
        {
            lock (_sync)
            {
                // Ignores generation and leaves _generation unchanged, so a holder of the current
                // generation could still pass later generation checks.
                _responding = false;
                _preempt = null;
            }
        }

        // Releases only if the given generation still owns the claim.
        public void Release(int generation)
        {
            lock (_sync)
            {
                if (generation != _generation)
                    return;
                _responding = false;
                _preempt = null;
            }
        }

        public bool IsCurrentClaim(int generation)
        {
            lock (_sync)
                return generation == _generation;
        }

        internal bool IsResponding
        {
            get
            {
                lock (_sync)
                    return _responding;
            }
        }

        public long StreamPlaybackSamplePosition
        {
            // Interlocked keeps the 64-bit write untorn on platforms where plain long writes are
            // not atomic.
            set => System.Threading.Interlocked.Exchange(ref _streamPlaybackSamplePosition, value);
        }

        public long ReadStreamPlaybackSamplePosition()
        {
            return System.Threading.Interlocked.Read(ref _streamPlaybackSamplePosition);
        }

        // Releases ownership and deletes the encoder if the given generation is still current.
        public void ConcludeResponse(int generation)
        {
            lock (_sync)
            {
                if (generation != _generation)
                    return;
                _responding = false;
                _preempt = null;
                // Runs under the lock so no new claim can start while the encoder is being
                // deleted.
                _deleteEncoder();
            }
        }

        // Reports whether ownership was still current.
        public bool FinishEncoderIfCurrent(int generation, System.Action finishAndDelete)
        {
            lock (_sync)
            {
                if (generation != _generation)
                    return false;
                // Also held under the lock; the callback must not call back into this instance's
                // locked members from another thread.
                finishAndDelete();
                return true;
            }
        }

        public static void DisposePair<T>(ref T? current, ref T? previous) where T : class, System.IDisposable
        {
            // Each reference is nulled right after disposal, so a second call disposes nothing.
            current?.Dispose();
            current = null;
            previous?.Dispose();
            previous = null;
        }
    }
}
