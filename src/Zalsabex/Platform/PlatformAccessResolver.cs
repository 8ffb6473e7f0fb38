/*
 * Gives each derived type one lazily created, process-wide instance, built by that type's own
 * static Create from the shared platform container. Reads use double-checked locking. A volatile
 * read serves the fast path once the instance exists. Otherwise the thread takes a lock, checks
 * again, and builds the instance itself. A flag turns a read made during Create into an exception
 * instead of recursion.
 */
namespace Zalsabex.Platform
{
    public abstract class PlatformAccessResolver<TSelf> where TSelf : PlatformAccessResolver<TSelf>, IPlatformAccess<TSelf>
    {
        /// <summary>
        /// Static fields belong to each closed generic type, so every TSelf has its own lock,
        /// instance and building flag.
        /// </summary>
        private static readonly object Gate = new();
        private static TSelf _self;
        private static bool _building;

        protected PlatformAccessResolver()
        {
        }

        /// <summary>
        /// Created once, on first read, by TSelf.Create from the process's platform container;
        /// later reads return that same instance.
        /// </summary>
        protected static TSelf Instance
        {
            get
            {
                TSelf local = System.Threading.Volatile.Read(ref _self);
                if (local is not null)
                {
                    return local;
                }

                lock (Gate)
                {
                    // The second check is needed because another thread may have finished building
                    // while this one waited on the lock.
                    local = _self;
                    if (local is null)
                    {
                        // Only a read made from inside Create reaches here with the flag set.
                        if (_building)
                        {
                            throw new PlatformCompositionException("'" + typeof(TSelf).FullName
                                + "' was read while it was being created from the platform container.");
                        }

                        // The flag is set before calling Create because a lock is reentrant: a
                        // read from inside Create on the same thread passes the lock and is
                        // stopped only by this flag.
                        _building = true;
                        try
                        {
                            local = TSelf.Create(PlatformContainer.Current);
                            System.Threading.Volatile.Write(ref _self, local);
                        }
                        finally
                        {
                            // The flag is cleared even when Create throws, so _self stays null and
                            // a later read tries again rather than reporting a false cycle.
                            _building = false;
                        }
                    }

                    return local;
                }
            }
        }
    }
}
