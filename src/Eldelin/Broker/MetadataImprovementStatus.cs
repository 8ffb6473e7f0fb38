/*
 * Concrete background status types, each deriving from the generic status base with itself as T,
 * so they share its progress, stall and initializing state. Most add nothing beyond the type and
 * its Api interface. Two extend it: one records a metadata improvement state along with progress,
 * and the other keeps a last sync time that raises Changed only when the value changes.
 */
using System;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;

namespace Eldelin.Broker
{
    public class MetadataImprovementStatus : BackgroundStatus<MetadataImprovementStatus>, Api.MetadataImprovementStatus
    {
        private MetadataImprovementState _state;

        public MetadataImprovementState State { get { return _state; } }

        public void Update(MetadataImprovementState state, int totalitems, int completeditems, bool isstalledonnetwork = false)
        {
            Post(delegate
            {
                WriteBarrier(writeall: false);
                _state = state;
                // The stall flag is always forwarded as a non-null value, false by default, so
                // every call overwrites it; the base overload posts again and sets IsWorking from
                // the counts.
                Update(totalitems, completeditems, isstalledonnetwork);
            });
        }
    }

    public class ServiceLibrarySyncStatus : BackgroundStatus<ServiceLibrarySyncStatus>, Api.ServiceLibrarySyncStatus
    {
        private DateTime? _lastsynctime;

        public DateTime? LastSyncTime { get { return Read(self => self._lastsynctime); } }

        public void UpdateLastSyncTime(DateTime? lastsynctime)
        {
            Post(delegate
            {
                // An equal value, including null after null, returns early, so no Changed is
                // raised for a repeat.
                if (_lastsynctime == lastsynctime)
                {
                    return;
                }

                WriteBarrier(false);
                _lastsynctime = lastsynctime;
                OnChanged();
            });
        }
    }

    public class ReIdentifyStatus : BackgroundStatus<ReIdentifyStatus>, Api.ReIdentifyStatus
    {

    }

    public class ReTagExtractStatus : BackgroundStatus<ReTagExtractStatus>, Api.ReTagExtractStatus
    {
    }

    public class AudioAnalysisStatus : BackgroundStatus<AudioAnalysisStatus>, Api.AudioAnalysisStatus
    {

    }

    public class MetadataUpdateStatus : BackgroundStatus<MetadataUpdateStatus>, Api.MetadataUpdateStatus
    {
    }

    public class AdditionalImageRetrievalStatus : BackgroundStatus<AdditionalImageRetrievalStatus>,
                                                  Api.AdditionalImageRetrievalStatus
    {
    }
}
