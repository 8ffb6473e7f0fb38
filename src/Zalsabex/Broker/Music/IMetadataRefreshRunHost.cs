using System.Collections.Generic;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// What a metadata refresh run needs from its owner (UpdateMetadata): whether it is on, the
    /// items refreshed in one batch with an item, progress and analytics reports, and the log.
    /// </summary>
    internal interface IMetadataRefreshRunHost<T>
    {
        bool Enabled { get; }
        IEnumerable<T> BatchCompanions(T item);
        void PublishProgress(int total, int completed);
        bool ReportStarted(long queued);
        void ReportCompleted();
        void ReportWindowClosed(int remaining);
        void Trace(string message);
        void Info(string message);
        void Warning(string message);
    }
}
