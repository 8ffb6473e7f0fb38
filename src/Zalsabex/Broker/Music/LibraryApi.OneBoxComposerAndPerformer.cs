/*
 * Answers the one-box discovery queries for performers, composers and albums on the shared library
 * object. Most Get methods post their work onto this object's own context. They return NotFound
 * when the config turns discovery features off, and otherwise call a Discover_* query on the
 * metadata layer with its recommendation context. The answer goes back through clientcx.Post, so
 * cb_result is never called inline from the posted work. The Supports properties are constants,
 * and a few album queries simply forward to DiscoverAlbums* helpers. New-release lists are wrapped
 * in a RecommendationList and kept in _recc_lists.
 */
using MusicDb;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Messaging;
using Zalsabex.Broker.Metadata;
using Zalsabex.Concurrency;
using Zalsabex.Exceptions;
using Zalsabex.Http;
using Zalsabex.Logging;
using Zalsabex.Metadata;
using Zalsabex;
using Zalsabex.BitsManagement;
using Zalsabex.Storage;
using Base;
using Zalsabex.Kv;
using Zalsabex.Media;

using LevelDbDatabase = LevelDb.Database;
using Status = Base.Status;

namespace Zalsabex.Broker.Music;

#nullable enable

public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, Api.LocalLibrary
{
    #region Performer
    
    #region NewReleases

    
    /// <summary>
    /// Queries new releases using performer.PerformerId rather than a source id, together with
    /// ContentPreferencesString. Every answer except the NotFound for disabled discovery is a
    /// success: a NotFound from the query becomes an empty tracked list, and any other failure
    /// becomes the untracked empty singleton.
    /// </summary>
    public void GetOneBoxPerformerNewReleases(PerformerLite performer, Sooid profileid, ResultCallback<DataList<AlbumWithExtras>> cb_result)
    {
        // The lambda is async because it awaits the metadata query. Every exit path replies
        // through clientcx.Post, so the caller's callback always runs through that context.
        Post(async clientcx =>
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(()=> cb_result(Status.NotFound));
                return;
            }
            
            // When the recommendation context has no collections, this check returns before the
            // query is made, so no Discover call ever runs in that case.
            if (_library.State.Metadata.RecommendationContext.Collections.Count == 0)
            {
                // Not on the client, just return empty
                clientcx.Post(()=> cb_result(new (EmptyDataList<AlbumWithExtras>.Instance)));
                return;
            }
            
            var result = await _library.State.Metadata.Discover_PerformerNewReleases(_library.State.Metadata.RecommendationContext, profileid, performer.PerformerId,  ContentPreferencesString, default);
            var newreleases = new List<AlbumWithExtras>();
            // Three outcomes are possible. On success the results are copied in. On NotFound the
            // code falls through with an empty list, which is still wrapped and tracked below. On
            // any other status it returns early with the empty singleton, which is not added to
            // _recc_lists.
            if (result.IsSuccess)
            {
                newreleases.AddRange(result.Value);
            }
            else if (result.Status != Status.NotFound)
            {
                // okay
                clientcx.Post(()=> cb_result(new (EmptyDataList<AlbumWithExtras>.Instance)));
                return;
            }
            
            // The selector a=>a.Album and the tag "PerformerNewReleases" go into the
            // RecommendationList, so the same type can wrap new-release lists from different
            // sources.
            var ret = new RecommendationList<AlbumWithExtras>(_library, newreleases, a=>a.Album, "PerformerNewReleases");
            // Each call that reaches this line adds one more list to _recc_lists, including calls
            // whose result was empty.
            _recc_lists.Add(ret);
                
            clientcx.Post(()=> cb_result(new (ret)));
        });
    }
    #endregion NewReleases
    
    #region TopPerformers
    
    /// <summary>
    /// This is a constant. The matching Get method still answers NotFound when discovery features
    /// are off in the config.
    /// </summary>
    public bool SupportsOneBoxComposerTopPerformers {
        get {
            return true;
        }
    }
    /// <summary>
    /// First resolves a master id, then asks for the composer's top performers and maps them onto
    /// library entities. A zero id skips the query and answers an empty list. A failed query passes
    /// its own result on, so its status reaches the caller. The ensemble and conductor methods
    /// below repeat this flow and differ only in the Discover call they make.
    /// </summary>
    public void GetOneBoxComposerTopPerformers(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
    {
        Post(async clientcx =>
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(()=> cb_result(Status.NotFound));
                return;
            }
            
            long masterId = 0;
            if (performer is LibraryPerformer lp)
            {
                // FirstOrDefault yields 0 when a LibraryPerformer has no source ids, and that
                // leads to the empty answer further down.
                masterId = lp.SourceIds.FirstOrDefault();
            }
            else
            {
                // A performer that is not a LibraryPerformer is assumed to carry the master id
                // directly in PerformerId.
                masterId = performer.PerformerId;
            }
            
            if (masterId != 0)
            {
                var result = await _library.State.Metadata.Discover_PerformerTopPerformers(_library.State.Metadata.RecommendationContext, masterId, profileid, default);
                if (result.IsSuccess)
                {
                    // With collections present, every mapped entry is kept. Without them, only
                    // entries whose Performer is a LibraryPerformer survive. For example, three
                    // results of which one maps to a LibraryPerformer give a one-item list.
                    var ret = _library.State.Metadata.RecommendationContext.Collections.Count > 0 ? _library.MapToLibrary(result.Value) : _library.MapToLibrary(result.Value).Where(x=>x.Performer is LibraryPerformer).ToDataList();
                    clientcx.Post(()=> cb_result(new (ret)));
                }
                else
                {
                    // The failed result itself becomes the callback's result, so its status is
                    // forwarded unchanged.
                    clientcx.Post(()=> cb_result(new (result)));
                }
            }
            else
            {
                // Not on the client, just return nothing
                clientcx.Post(()=> cb_result(new (EmptyDataList<PerformerWithExtras>.Instance)));
            }
        });
    }
    
    #endregion TopPerformers
    
    
    #region TopEnsembles
    
    public bool SupportsOneBoxComposerTopEnsembles {
        get {
            return true;
        }
    }
    
    /// <summary>
    /// Works like GetOneBoxComposerTopPerformers, except that it calls
    /// Discover_PerformerTopEnsembles. The id resolution, the zero-id empty answer and the
    /// filtering of results when there are no collections are the same.
    /// </summary>
    public void GetOneBoxComposerTopEnsembles(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
    {
        Post(async clientcx =>
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(()=> cb_result(Status.NotFound));
                return;
            }
            
            long masterId = 0;
            if (performer is LibraryPerformer lp)
            {
                masterId = lp.SourceIds.FirstOrDefault();
            }
            else
            {
                masterId = performer.PerformerId;
            }
            
            if (masterId != 0)
            {
                var result = await _library.State.Metadata.Discover_PerformerTopEnsembles(_library.State.Metadata.RecommendationContext, masterId, profileid, default);
                if (result.IsSuccess)
                {
                    var ret = _library.State.Metadata.RecommendationContext.Collections.Count > 0 ? _library.MapToLibrary(result.Value) : _library.MapToLibrary(result.Value).Where(x=>x.Performer is LibraryPerformer).ToDataList();
                    clientcx.Post(()=> cb_result(new (ret)));
                }
                else
                {
                    clientcx.Post(()=> cb_result(new (result)));
                }
            }
            else
            {
                // Not on the client, just return nothing
                clientcx.Post(()=> cb_result(new (EmptyDataList<PerformerWithExtras>.Instance)));
            }
        });
    }
    
    #endregion TopEnsembles
    
    #region TopConductors
    
    public bool SupportsOneBoxComposerTopConductors {
        get {
            return true;
        }
    }
    
    /// <summary>
    /// Works like GetOneBoxComposerTopPerformers, except that it calls
    /// Discover_PerformerTopConductors with the same master id rules and result filtering.
    /// </summary>
    public void GetOneBoxComposerTopConductors(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
    {
        Post(async clientcx =>
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(()=> cb_result(Status.NotFound));
                return;
            }
            
            long masterId = 0;
            if (performer is LibraryPerformer lp)
            {
                masterId = lp.SourceIds.FirstOrDefault();
            }
            else
            {
                masterId = performer.PerformerId;
            }
            
            if (masterId != 0)
            {
                var result = await _library.State.Metadata.Discover_PerformerTopConductors(_library.State.Metadata.RecommendationContext, masterId, profileid, default);
                if (result.IsSuccess)
                {
                    var ret = _library.State.Metadata.RecommendationContext.Collections.Count > 0 ? _library.MapToLibrary(result.Value) : _library.MapToLibrary(result.Value).Where(x=>x.Performer is LibraryPerformer).ToDataList();
                    clientcx.Post(()=> cb_result(new (ret)));
                }
                else
                {
                    clientcx.Post(()=> cb_result(new (result)));
                }
            }
            else
            {
                // Not on the client, just return nothing
                clientcx.Post(()=> cb_result(new (EmptyDataList<PerformerWithExtras>.Instance)));
            }
        });
    }
    
    #endregion TopConductors
    
    #region TopWorks
    
    public bool SupportsOneBoxComposerTopWorks {
        get {
            return true;
        }
    }
    
    /// <summary>
    /// Unlike the other composer lists, this method takes its id from GetSourceIds() for every
    /// performer type. It queries only when collections exist and the id is non-zero. Every mapped
    /// work is kept, with no library filter.
    /// </summary>
    public void GetOneBoxComposerTopWorks(PerformerLite performer, Sooid profileid, ResultCallback<DataList<WorkLite>> cb_result)
    {
        Post(async clientcx =>
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(()=>cb_result(Status.NotFound));
                return;
            }
            
            var masterId = performer.GetSourceIds().FirstOrDefault();
            // Both conditions must hold. Having no collections or having a zero id each leads to
            // the empty list rather than an error.
            if (_library.State.Metadata.RecommendationContext.Collections.Count > 0 && masterId != 0)
            {
                var result = await _library.State.Metadata.Discover_PerformerTopWorks(_library.State.Metadata.RecommendationContext, masterId, profileid, default);
                if (result.IsSuccess)
                {
                    var ret = _library.MapToLibrary(result.Value).ToDataList();
                    clientcx.Post(()=> cb_result(new (ret)));
                }
                else
                {
                    clientcx.Post(()=> cb_result(new (result)));
                }
            }
            else
            {
                // Not on the client, just return nothing
                clientcx.Post(()=> cb_result(new (EmptyDataList<WorkLite>.Instance)));
            }
        });
    }
    #endregion TopWorks
    
    #region TopPerformances
    /// <summary>
    /// I think likely we need to completely gut this concept and design.  One Performer can have 10s of thousands of performances, which we cannot order
    /// in the way that we are hoping for top performances.  What you really want is top Performances per composer.  Or you want all performances of the 
    /// top songs of the top composers.  Neither of these really make a ton of sense.
    /// </summary>
    public bool SupportsOneBoxComposerTopPerformances
    {
        get
        {
            // This property reports the top-performances one-box as not offered, while
            // GetOneBoxComposerTopPerformances still answers callers.
            return false; 
        }
    }
    
    /// <summary>
    /// Never runs a query. It answers NotFound when discovery is disabled and NotImplemented
    /// otherwise. The posted lambda is synchronous because nothing is awaited.
    /// </summary>
    public void GetOneBoxComposerTopPerformances(PerformerLite performer, Sooid profileid, ResultCallback<DataList<TrackLite>> cb_result)
    {
        Post(clientcx =>
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(()=> cb_result(Status.NotFound));
                return;
            }
            clientcx.Post(()=> cb_result(Status.NotImplemented));
        });
    }
    #endregion TopPerformances
    #endregion Performer
    
    #region AlsoFrom
    
    public bool SupportsOneBoxPerformerAlsoFrom {
        get {
            return true;
        }
    }
    public void GetOneBoxPerformerAlsoFrom(PerformerLite performer, Sooid profileid, ResultCallback<OneBox_PerformerAlsoFrom> cb_result)
    {
        // A null textsources makes this the unlocalized form of the localized call.
        GetOneBoxPerformerAlsoFromLocalized(performer, profileid, null, cb_result);
    }

    public bool SupportsOneBoxPerformerAlsoFromLocalized {
        get {
            return true;
        }
    }
    
    public void GetOneBoxPerformerAlsoFromLocalized(PerformerLite performer, Sooid profileid, string? textsources, ResultCallback<OneBox_PerformerAlsoFrom> cb_result)
    {
        // The posted work hands clientcx to OneBox_PerformerAlsoFrom, which is responsible for
        // replying to cb_result through that context.
        Post(clientcx => OneBox_PerformerAlsoFrom(clientcx, performer, profileid, textsources, cb_result));
    }
    #endregion AlsoFrom
    
    #region MoreFromCollaborators
    
    public bool SupportsOneBoxAlbumMoreFromCollaborators {
        get {
            return true;
        }
    }
    /// <summary>
    /// Always answers NotImplemented through the client context, whatever the discovery setting.
    /// </summary>
    public void GetOneBoxAlbumMoreFromCollaborators(AlbumLite album, Sooid profileid, ResultCallback<OneBox_MoreFromCollaborators> cb_result)
    {
        Post(clientcx =>
        {
            clientcx.Post(()=>cb_result(Status.NotImplemented));
        });
    }
    #endregion MoreFromCollaborators
    #region TimelineAlbums
    
    public bool SupportsOneBoxTimelineAlbums {
        get {
            return true;
        }
    }
    public void GetOneBoxTimelineAlbums(AlbumLite album, Sooid profileid, ResultCallback<TimelineAlbums> cb_result)
    {
        // Mapped to the library and kept to what the profile may be offered; without
        // recommendation collections the library's own albums of the performer stand in.
        DiscoverAlbumsAlbumTimeline(album, profileid, cb_result);
    }
    
    #endregion TimelineAlbums
    
    #region SimilarAlbums
    
    /// <summary>
    /// Call this from the client after real data check
    /// </summary>
    public bool SupportsOneBoxSimilarAlbums {
        get {
            return true;
        }
    }
    public void GetOneBoxSimilarAlbums(AlbumLite album, Sooid profileid, ResultCallback<OneBox_SimilarAlbums> cb_result)
    {
        // Posts nothing itself. Threading, the discovery check and the reply are all left to
        // DiscoverAlbumsBecauseYouLikedAlbum.
        DiscoverAlbumsBecauseYouLikedAlbum(album, profileid, cb_result);
    }
    #endregion SimilarAlbums
    #region MoreFromDateRange
    
    public bool SupportsOneBoxMoreFromDateRange {
        get {
            return true;
        }
    }
    public void GetOneBoxMoreFromDateRange(AlbumLite album, Sooid profileid, ResultCallback<OneBox_MoreFromDateRange> cb_result)
    {
        // Hands the call straight to DiscoverAlbumsMoreFromDateRange with the same arguments. This
        // method does no posting or checks of its own.
        DiscoverAlbumsMoreFromDateRange(album, profileid, cb_result);
    }
    #endregion MoreFromDateRange
    
    #region AlbumNewReleases
    public bool SupportsOneBoxAlbumNewReleases {
        get {
            return true;
        }
    }
    /// <summary>
    /// Follows the flow of GetOneBoxPerformerNewReleases, with the same NotFound and other-failure
    /// handling. The query is keyed by the album's first source id, and the list is tagged
    /// "AlbumNewReleases".
    /// </summary>
    public void GetOneBoxAlbumNewReleases(AlbumLite album, Sooid profileid, ResultCallback<DataList<AlbumWithExtras>> cb_result)
    {
        Post(async clientcx =>
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(()=> cb_result(Status.NotFound));
                return;
            }
            
            if (_library.State.Metadata.RecommendationContext.Collections.Count == 0)
            {
                // Not on the client, just return empty
                clientcx.Post(()=> cb_result(new (EmptyDataList<AlbumWithExtras>.Instance)));
                return;
            }
            
            // An album without source ids gives 0 here, and that 0 is passed to
            // Discover_AlbumNewReleases; there is no zero-id check before the call.
            var masterId = album.GetSourceIds().FirstOrDefault();
            var result = await _library.State.Metadata.Discover_AlbumNewReleases(_library.State.Metadata.RecommendationContext, profileid, masterId, ContentPreferencesString, default);
            var newreleases = new List<AlbumWithExtras>();
            if (result.IsSuccess)
            {
                newreleases.AddRange(result.Value);
            }
            else if (result.Status != Status.NotFound)
            {
                // okay
                clientcx.Post(()=> cb_result(new (EmptyDataList<AlbumWithExtras>.Instance)));
                return;
            }
            
            var ret = new RecommendationList<AlbumWithExtras>(_library, newreleases, a=>a.Album, "AlbumNewReleases");
            _recc_lists.Add(ret);
                
            clientcx.Post(()=> cb_result(new (ret)));
        });
    }
    #endregion AlbumNewReleases
    
    #region MoreFromTags
    
    public bool SupportsOneBoxMoreFromGenre {
        get {
            return true;
        }
    }
    public void GetOneBoxMoreFromGenre(AlbumLite album, Sooid profileid, ResultCallback<DataList<OneBox_MoreFromGenre>> cb_result)
    {
        // Forwards to DiscoverAlbumsMoreFromGenre. The callback receives a list of
        // OneBox_MoreFromGenre entries rather than a single box.
        DiscoverAlbumsMoreFromGenre(album, profileid, cb_result);
    }
    
    #endregion MoreFromTags
    
    #region WorkTopEnsembles
    public bool SupportsOneBoxWorkTopEnsembles {  get { return true; } }
    
    #endregion  WorkTopEnsembles

}
