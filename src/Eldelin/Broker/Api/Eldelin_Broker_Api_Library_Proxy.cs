using System;
using System.IO;

using RemotingBase = Zalsabex.Broker.Remoting;
using Concurrency = Eldelin.Concurrency;
using Broker = Eldelin.Broker;
namespace Eldelin.Broker.Api {
    public partial class Eldelin_Broker_Api_Library_Proxy : Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, RemotingThread>, RemotingBase.IReferenceTypeProxy, Library {

        /// <summary>
        /// Each flag is an explicit implementation of Library, so it is reachable only through that
        /// interface. The lambda passed to Read receives the proxy and returns the matching
        /// underscored field, and no remote call is made.
        /// </summary>
        bool Library.SupportsOneBoxSimilarPerformers { get { return Read<bool>(proxy => proxy._SupportsOneBoxSimilarPerformers); } }
        bool Library.SupportsOneBoxSimilarComposers { get { return Read<bool>(proxy => proxy._SupportsOneBoxSimilarComposers); } }
        bool Library.SupportsOneBoxAlbumSimilarPerformers { get { return Read<bool>(proxy => proxy._SupportsOneBoxAlbumSimilarPerformers); } }
        bool Library.SupportsOneBoxPerformerNewReleases { get { return Read<bool>(proxy => proxy._SupportsOneBoxPerformerNewReleases); } }
        bool Library.SupportsOneBoxPerformerRecommendedAlbums { get { return Read<bool>(proxy => proxy._SupportsOneBoxPerformerRecommendedAlbums); } }
        bool Library.SupportsOneBoxComposerTopPerformers { get { return Read<bool>(proxy => proxy._SupportsOneBoxComposerTopPerformers); } }
        bool Library.SupportsOneBoxComposerTopConductors { get { return Read<bool>(proxy => proxy._SupportsOneBoxComposerTopConductors); } }
        bool Library.SupportsOneBoxComposerTopEnsembles { get { return Read<bool>(proxy => proxy._SupportsOneBoxComposerTopEnsembles); } }
        bool Library.SupportsOneBoxComposerTopWorks { get { return Read<bool>(proxy => proxy._SupportsOneBoxComposerTopWorks); } }
        bool Library.SupportsOneBoxComposerTopPerformances { get { return Read<bool>(proxy => proxy._SupportsOneBoxComposerTopPerformances); } }
        bool Library.SupportsOneBoxComposerWorksByForm { get { return Read<bool>(proxy => proxy._SupportsOneBoxComposerWorksByForm); } }
        bool Library.SupportsOneBoxPerformerAlsoFrom { get { return Read<bool>(proxy => proxy._SupportsOneBoxPerformerAlsoFrom); } }
        bool Library.SupportsOneBoxPerformerAlsoFromLocalized { get { return Read<bool>(proxy => proxy._SupportsOneBoxPerformerAlsoFromLocalized); } }
        bool Library.SupportsOneBoxPerformerFeaturedCoveredPerformer { get { return Read<bool>(proxy => proxy._SupportsOneBoxPerformerFeaturedCoveredPerformer); } }
        bool Library.SupportsOneBoxPerformerFeaturedCollaboration { get { return Read<bool>(proxy => proxy._SupportsOneBoxPerformerFeaturedCollaboration); } }
        bool Library.SupportsOneBoxPerformerNotableBandMembers { get { return Read<bool>(proxy => proxy._SupportsOneBoxPerformerNotableBandMembers); } }
        bool Library.SupportsOneBoxPerformerTopTracks { get { return Read<bool>(proxy => proxy._SupportsOneBoxPerformerTopTracks); } }
        bool Library.SupportsOneBoxPerformerTopTracksV2 { get { return Read<bool>(proxy => proxy._SupportsOneBoxPerformerTopTracksV2); } }
        bool Library.SupportsOneBoxSimilarAlbums { get { return Read<bool>(proxy => proxy._SupportsOneBoxSimilarAlbums); } }
        bool Library.SupportsOneBoxTimelineAlbums { get { return Read<bool>(proxy => proxy._SupportsOneBoxTimelineAlbums); } }
        bool Library.SupportsOneBoxAlbumMoreFromArtist { get { return Read<bool>(proxy => proxy._SupportsOneBoxAlbumMoreFromArtist); } }
        bool Library.SupportsOneBoxMoreFromDateRange { get { return Read<bool>(proxy => proxy._SupportsOneBoxMoreFromDateRange); } }
        bool Library.SupportsOneBoxAlbumNewReleases { get { return Read<bool>(proxy => proxy._SupportsOneBoxAlbumNewReleases); } }
        bool Library.SupportsOneBoxAlbumMoreFromCollaborators { get { return Read<bool>(proxy => proxy._SupportsOneBoxAlbumMoreFromCollaborators); } }
        bool Library.SupportsOneBoxMoreFromGenre { get { return Read<bool>(proxy => proxy._SupportsOneBoxMoreFromGenre); } }
        bool Library.SupportsOneBoxAlbumNotableContributors { get { return Read<bool>(proxy => proxy._SupportsOneBoxAlbumNotableContributors); } }
        bool Library.SupportsOneBoxAlbumRecommendedForYou { get { return Read<bool>(proxy => proxy._SupportsOneBoxAlbumRecommendedForYou); } }
        bool Library.SupportsOneBoxWorkTopConductors { get { return Read<bool>(proxy => proxy._SupportsOneBoxWorkTopConductors); } }
        bool Library.SupportsOneBoxWorkTopEnsembles { get { return Read<bool>(proxy => proxy._SupportsOneBoxWorkTopEnsembles); } }
        bool Library.SupportsOneBoxWorkTopPerformers { get { return Read<bool>(proxy => proxy._SupportsOneBoxWorkTopPerformers); } }
        bool Library.SupportsOneBoxWorkMoreForm { get { return Read<bool>(proxy => proxy._SupportsOneBoxWorkMoreForm); } }
        bool Library.SupportsOneBoxWorkTopTracks { get { return Read<bool>(proxy => proxy._SupportsOneBoxWorkTopTracks); } }
        bool Library.SupportsOneBoxGenreTopPerformers { get { return Read<bool>(proxy => proxy._SupportsOneBoxGenreTopPerformers); } }
        bool Library.SupportsOneBoxGenreTopAlbums { get { return Read<bool>(proxy => proxy._SupportsOneBoxGenreTopAlbums); } }
        bool Library.SupportsOneBoxGenreTopTracks { get { return Read<bool>(proxy => proxy._SupportsOneBoxGenreTopTracks); } }
        bool Library.SupportsOneBoxGenreTopWorks { get { return Read<bool>(proxy => proxy._SupportsOneBoxGenreTopWorks); } }
        bool Library.SupportsOneBoxGenreTopComposers { get { return Read<bool>(proxy => proxy._SupportsOneBoxGenreTopComposers); } }
        bool Library.SupportsOneBoxGenreNewReleases { get { return Read<bool>(proxy => proxy._SupportsOneBoxGenreNewReleases); } }
        bool Library.SupportsOneBoxGenreNewReleasesLocalized { get { return Read<bool>(proxy => proxy._SupportsOneBoxGenreNewReleasesLocalized); } }
        bool Library.SupportsOneBoxGenreRecommendedAlbums { get { return Read<bool>(proxy => proxy._SupportsOneBoxGenreRecommendedAlbums); } }
        bool Library.SupportsOneBoxGenreRecommendedPerformers { get { return Read<bool>(proxy => proxy._SupportsOneBoxGenreRecommendedPerformers); } }
        bool Library.SupportsOneBoxGenreWorksByForm { get { return Read<bool>(proxy => proxy._SupportsOneBoxGenreWorksByForm); } }
        /// <summary>
        /// The remaining flags follow the same pattern: each maps one-to-one onto a same-named
        /// field prefixed with an underscore.
        /// </summary>
        bool Library.SupportsMixes { get { return Read<bool>(proxy => proxy._SupportsMixes); } }
        bool Library.SupportsDailyPicks { get { return Read<bool>(proxy => proxy._SupportsDailyPicks); } }
        bool Library.SupportsZalsabexEditorialPlaylists { get { return Read<bool>(proxy => proxy._SupportsZalsabexEditorialPlaylists); } }
        bool Library.SupportsGetAlbumEditInfoV2 { get { return Read<bool>(proxy => proxy._SupportsGetAlbumEditInfoV2); } }
        bool Library.SupportsGetPerformerEditInfoV2 { get { return Read<bool>(proxy => proxy._SupportsGetPerformerEditInfoV2); } }
        bool Library.IsGenreMappingSupported { get { return Read<bool>(proxy => proxy._IsGenreMappingSupported); } }
        bool Library.IsPerformerMappingSupported { get { return Read<bool>(proxy => proxy._IsPerformerMappingSupported); } }
        bool Library.IsWorkMappingSupported { get { return Read<bool>(proxy => proxy._IsWorkMappingSupported); } }
        bool Library.SupportsVirtualHistoryQuery { get { return Read<bool>(proxy => proxy._SupportsVirtualHistoryQuery); } }

        /// <summary>
        /// Static, so one event instance is shared by every proxy of this class rather than held
        /// per object; its handlers take the Library interface.
        /// </summary>
        static Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.Library>> Eldelin_Broker_Api_Library_ChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.Library>>();

        /// <summary>
        /// Handlers get this proxy cast to the Library interface, so they see only members
        /// reachable through that interface.
        /// </summary>
        private void Eldelin_Broker_Api_Library_ChangedEventFunc(Action<Zalsabex.Broker.Api.Library> h)
        {
            h((Zalsabex.Broker.Api.Library) this);
        }

        /// <summary>
        /// Returns immediately, and the result arrives later through cb_result. A success carries
        /// the decoded GenreMappingEditInfo; a failure carries the unsuccessful remote result.
        /// </summary>
        public void GetGenreMappingEditInfo(RemotingBase.RequestContext _request_context, System.Guid source, System.Guid genreid, Base.ResultCallback<Zalsabex.Broker.Api.GenreMappingEditInfo> cb_result)
        {
            {
                // A local copy of the callback, which the nested lambdas capture and later check
                // for null before use.
                var cb_result0 = cb_result;
                

                // The request is built and sent inside the BeginInvoke callback. The clientcx it
                // supplies is the context the answer is later posted to.
                ClientContext.BeginInvoke((clientcx) => {
                    // The stream only assembles the request. ToArray copies its bytes, so the
                    // array handed to CallMethod stays valid after the using block disposes the
                    // stream.
                    using (MemoryStream data = new MemoryStream()) {
                        // The write order, source then genreid, sets the request layout.
                        // Reordering these calls sends the two ids in swapped positions.
                        RemotingBase.RemotingUtils.WriteGuid(source, data);
                        RemotingBase.RemotingUtils.WriteGuid(genreid, data);
                        // Sends the payload to the object identified by _oid under method number
                        // 450. The lambda handles the byte[] reply whether it succeeds or fails.
                        _cx.CallMethod(_oid, 450, data.ToArray(), new Base.ResultCallback<byte[]>((result) => {
                            if (result.IsSuccess) {
                                // Decoding starts at offset 0. GetObject takes ofs by reference so
                                // it can advance past whatever it reads.
                                int ofs = 0;
                                var bufArr = result.Value;
                                // The decoded object is cast directly. If the reply decodes to any
                                // other type, the cast throws inside this reply callback and
                                // nothing is posted.
                                var ret = (Zalsabex.Broker.Api.GenreMappingEditInfo) _cx.GetObject(bufArr, ref ofs);
                                // When no callback was supplied, the decoded value is dropped and
                                // nothing is posted.
                                if(cb_result0 != null)
                                    clientcx.Post(() => cb_result0(new Base.Result<Zalsabex.Broker.Api.GenreMappingEditInfo>(ret)));
                            }
                            else {
                                // Failure path: the typed result is built from the failed byte[]
                                // result instead of a value, so the caller sees the remote failure
                                // rather than an exception.
                                if(cb_result0 != null)
                                    clientcx.Post(()=> cb_result0(new Base.Result<Zalsabex.Broker.Api.GenreMappingEditInfo>(result)));
                            }
                        }));
                    }
                });
            }
        }
        /// <summary>
        /// Same flow as GetGenreMappingEditInfo, with one extra boolean argument sent after the two
        /// ids, under method number 452.
        /// </summary>
        public void GetPerformerMappingEditInfo(RemotingBase.RequestContext _request_context, System.Guid source, System.Guid performerid, bool include_collaborations, Base.ResultCallback<Zalsabex.Broker.Api.PerformerMappingEditInfo> cb_result)
        {
            {
                // Captured by both the success and failure branches below.
                var cb_result0 = cb_result;
                

                // The send happens inside BeginInvoke, and clientcx is the context that later
                // receives the posted answer.
                ClientContext.BeginInvoke((clientcx) => {
                    using (MemoryStream data = new MemoryStream()) {
                        // The request is two Guids followed by one Boolean, in that order. Moving
                        // include_collaborations ahead of the ids changes the bytes sent.
                        RemotingBase.RemotingUtils.WriteGuid(source, data);
                        RemotingBase.RemotingUtils.WriteGuid(performerid, data);
                        // The flag travels as the third field of the request.
                        RemotingBase.RemotingUtils.WriteBoolean(include_collaborations, data);
                        // Method number 452 is paired with this three-field layout.
                        _cx.CallMethod(_oid, 452, data.ToArray(), new Base.ResultCallback<byte[]>((result) => {
                            if (result.IsSuccess) {
                                // Fresh offset for this reply; GetObject advances it while
                                // reading.
                                int ofs = 0;
                                var bufArr = result.Value;
                                // The cast throws if the reply holds anything other than a
                                // PerformerMappingEditInfo.
                                var ret = (Zalsabex.Broker.Api.PerformerMappingEditInfo) _cx.GetObject(bufArr, ref ofs);
                                if(cb_result0 != null)
                                    clientcx.Post(() => cb_result0(new Base.Result<Zalsabex.Broker.Api.PerformerMappingEditInfo>(ret)));
                            }
                            else {
                                // A missing callback means a failure is silently dropped as well.
                                if(cb_result0 != null)
                                    clientcx.Post(()=> cb_result0(new Base.Result<Zalsabex.Broker.Api.PerformerMappingEditInfo>(result)));
                            }
                        }));
                    }
                });
            }
        }
        /// <summary>
        /// Same two-Guid request shape as the genre variant, but carrying a work id and sent under
        /// method number 454.
        /// </summary>
        public void GetWorkMappingEditInfo(RemotingBase.RequestContext _request_context, System.Guid source, System.Guid workid, Base.ResultCallback<Zalsabex.Broker.Api.WorkMappingEditInfo> cb_result)
        {
            {
                // Local callback copy that the reply handler tests before posting.
                var cb_result0 = cb_result;
                

                // Everything after this point runs inside the BeginInvoke callback, not on the
                // caller's stack.
                ClientContext.BeginInvoke((clientcx) => {
                    using (MemoryStream data = new MemoryStream()) {
                        // source is written first and workid second; this order is the layout of
                        // the request.
                        RemotingBase.RemotingUtils.WriteGuid(source, data);
                        RemotingBase.RemotingUtils.WriteGuid(workid, data);
                        // The reply callback decodes the reply or forwards the failure, and either
                        // outcome is posted back through clientcx.
                        _cx.CallMethod(_oid, 454, data.ToArray(), new Base.ResultCallback<byte[]>((result) => {
                            if (result.IsSuccess) {
                                // Decoding begins at the start of the reply buffer.
                                int ofs = 0;
                                var bufArr = result.Value;
                                // The reply must decode to a WorkMappingEditInfo, or this cast
                                // throws.
                                var ret = (Zalsabex.Broker.Api.WorkMappingEditInfo) _cx.GetObject(bufArr, ref ofs);
                                if(cb_result0 != null)
                                    clientcx.Post(() => cb_result0(new Base.Result<Zalsabex.Broker.Api.WorkMappingEditInfo>(ret)));
                            }
                            else {
                                // Failures reach the caller only when a callback was supplied;
                                // otherwise they are dropped.
                                if(cb_result0 != null)
                                    clientcx.Post(()=> cb_result0(new Base.Result<Zalsabex.Broker.Api.WorkMappingEditInfo>(result)));
                            }
                        }));
                    }
                });
            }
        }
    }
}
