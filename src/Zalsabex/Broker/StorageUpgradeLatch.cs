/*
 * One-flag mutable struct that Begin sets and End clears; LoadStatus keeps it in a writable field,
 * so calls mutate it in place.
 */
namespace Zalsabex.Broker
{
    /// <summary>
    /// Latch for the storage-schema migration.
    /// </summary>
    internal struct StorageUpgradeLatch
    {
        public readonly bool IsLatched { get { return _latched; } }

        public void Begin()
        {
            _latched = true;
        }

        public void End()
        {
            _latched = false;
        }

        private bool _latched;
    }
}
