using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// The library as the broker's own side reaches it through Root: the calls that take the
    /// caller's ClientContext, where each answer is posted.
    /// </summary>
    public interface LocalLibrary
    {
        void ImportTracks(IEnumerable<ImportCandidate> tracks, ResultCallback<IList<ImportCandidateStatus>> cb_result);
        void ExportTracks(IEnumerable<TrackBase> tracks, string target_prefix, Service<BrokerService> service, ResultCallback<IList<TrackExportInfo>> cb_result);
        void GetExtendedTracks(Int64[] trackids, ExtendedTrackInfoIntent intent, ResultCallback<IList<ExtendedTrackInfo>> cb_result);
        void GetTracksForAlbum(AlbumBase albumid, ResultCallback<IList<TrackLite>> cb_result);
        void GetTracksForAlbumFull(AlbumBase albumid, ResultCallback<IList<TrackLite>> cb_result);
        void GetPerformerShowsBrowser(Sooid profileid, ClientContext clientcx, ResultCallback<PerformerShowsBrowser> cb_result, BrowseHint hint);
        void GetFolderBrowserToplevel(Sooid profileid, ClientContext clientcx, ResultCallback<FolderBrowserToplevel> cb_result);
        void GetAlbumQueryInfo(AlbumQueryCriteria criteria, Sooid profileid, ClientContext clientcx, ResultCallback<AlbumQueryInfo> cb_result);
        void GetPerformerQueryInfo(PerformerQueryCriteria criteria, Sooid profileid, ClientContext clientcx, ResultCallback<PerformerQueryInfo> cb_result);
        void GetTrackQueryInfo(TrackQueryCriteria criteria, Sooid profileid, ClientContext clientcx, ResultCallback<TrackQueryInfo> cb_result);
        void GetWorkQueryInfo(WorkQueryCriteria criteria, Sooid profileid, ClientContext clientcx, ResultCallback<WorkQueryInfo> cb_result);
    }

    /// <summary>
    /// The broker service handle LocalLibrary.ExportTracks is given (the export answers with the
    /// broker's own file paths and "/file/..." http paths, so it reads nothing from it).
    /// </summary>
    public sealed class Service<T>
    {
    }

    public sealed class BrokerService
    {
    }
}
