/*
 * Accumulates added and removed track counts for one folder sync into a LibrarySyncSummary, along
 * with the earliest time seen and the time of the last change. Scan notifications and
 * AddTrack/RemoveTrack calls feed this state. TryTake or TryTakeForced hands the summary and its
 * duration out and resets everything, while Discard resets without handing anything out.
 */
using Base;
using Zalsabex.Storage;

namespace Zalsabex.Broker.Music
{
    sealed class FolderSyncSummary
    {
        LibrarySyncSummary _summary = new LibrarySyncSummary();
        long? _startedAtMs;
        long? _lastChangedAtMs;
        bool _isScanning;

        public bool HasChanges
        {
            get { return _summary.AddedCount + _summary.RemovedCount > 0; }
        }

        /// <summary>
        /// Starting a scan can only move the start time earlier. Ending a scan with no changes
        /// clears the start time, so an empty scan does not stretch the next summary's duration.
        /// </summary>
        public void OnScanChanged( bool scanning, long nowMs )
        {
            _isScanning = scanning;
            if( scanning )
            {
                if( _startedAtMs == null || nowMs < _startedAtMs.Value )
                {
                    _startedAtMs = nowMs;
                }
                return;
            }

            if( !HasChanges )
            {
                _startedAtMs = null;
            }
        }

        public void AddTrack( long nowMs )
        {
            _RecordChange( nowMs );
            _summary.RecordAddedItem();
        }

        public void RemoveTrack( long nowMs )
        {
            _RecordChange( nowMs );
            _summary.RecordRemovedItem();
        }

        public bool IsQuiet( bool workPending )
        {
            return !_isScanning && !workPending;
        }

        public bool TryTake( out LibrarySyncSummary summary, out long durationMs )
        {
            return _TryTake( false, out summary, out durationMs );
        }

        public bool TryTakeForced( out LibrarySyncSummary summary, out long durationMs )
        {
            return _TryTake( true, out summary, out durationMs );
        }

        /// <summary>
        /// Without force, nothing is taken while a scan is running. HasChanges implies
        /// _RecordChange ran, so both timestamps are set. Example: a scan starts at 1000 and tracks
        /// are added at 1500 and 2300, giving a duration of 2300 - 1000 = 1300.
        /// </summary>
        bool _TryTake( bool force, out LibrarySyncSummary summary, out long durationMs )
        {
            summary = null;
            durationMs = 0;
            if( !HasChanges || ( _isScanning && !force ) )
            {
                return false;
            }

            summary = _summary;
            durationMs = _lastChangedAtMs.Value - _startedAtMs.Value;
            _summary = new LibrarySyncSummary();
            _startedAtMs = null;
            _lastChangedAtMs = null;
            _isScanning = false;
            return true;
        }

        public void Discard()
        {
            _summary = new LibrarySyncSummary();
            _startedAtMs = null;
            _lastChangedAtMs = null;
            _isScanning = false;
        }

        void _RecordChange( long nowMs )
        {
            if( _startedAtMs == null || nowMs < _startedAtMs.Value )
            {
                _startedAtMs = nowMs;
            }
            _lastChangedAtMs = nowMs;
        }
    }
}
