/*
 * Forwards the library's browse and one-box requests to a remote side, with one explicit Library
 * interface method per request. Every method posts a delegate through Post. When that delegate
 * runs, it calls Rpc.Instance.Call with this proxy, the operation name as a string, the request
 * arguments packed by Args.Create, and a Reply built around the caller's callback. It then hands
 * the value returned by Call to Reset. No method returns a value, so results reach callers only
 * through their ResultCallback, and overloads that share an operation name differ only in how many
 * arguments they pack.
 */
using Base;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;

public partial class Eldelin_Broker_Api_Library_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Library {
    /// <summary>
    /// Explicit interface implementation, so this member and every other one here can be reached
    /// only through a Library reference, not through the proxy type. The criteria object is the
    /// single packed argument, and a byte array comes back through cb_result.
    /// </summary>
    void Library.SerializeFolderItemQuery(FolderItemQueryCriteria criteria, ResultCallback<byte[]> cb_result) {
        // Post defers the work: the method returns at once and the Call below runs only when the
        // posted delegate runs, so callers must not assume cb_result has fired by the time this
        // method returns.
        Post(delegate {
            // The string is the operation name sent with the call, so it must match what the
            // remote side expects; the callback itself is never packed into Args and travels only
            // inside the Reply.
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "SerializeFolderItemQuery", Args.Create(criteria), Reply<byte[]>.Create(delegate (byte[] a0) {
                // The anonymous method passes the decoded result on unchanged, so whatever arrives
                // as a0, including null or an empty array, reaches the caller as it is.
                cb_result(a0);
            }));
            // The value Call returns is handed straight to Reset inside the same posted delegate,
            // after the call has been issued.
            Reset(x_);
        });
    }
    /// <summary>
    /// Mirrors the types of SerializeFolderItemQuery: a byte array goes out as the sole argument
    /// and a FolderItemQueryCriteria comes back through cb_result.
    /// </summary>
    void Library.DeserializeFolderItemQuery(byte[] bytes, ResultCallback<FolderItemQueryCriteria> cb_result) {
        Post(delegate {
            // The forwarding delegate passes a0 directly to cb_result, so the Reply type argument
            // has to stay assignable to the callback's type argument or this line will not
            // compile.
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "DeserializeFolderItemQuery", Args.Create(bytes), Reply<FolderItemQueryCriteria>.Create(delegate (FolderItemQueryCriteria a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Three arguments are packed in the order profile, performer, spec; the spec type
    /// AlbumBrowserSpec is shared with BrowseWorkAlbums below.
    /// </summary>
    void Library.BrowsePerformerAlbums(Profile profile, PerformerLite performer, AlbumBrowserSpec spec, ResultCallback<PerformerAlbumsBrowser> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "BrowsePerformerAlbums", Args.Create(profile, performer, spec), Reply<PerformerAlbumsBrowser>.Create(delegate (PerformerAlbumsBrowser a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Same shape as BrowsePerformerAlbums with a WorkLite in place of the performer; the result
    /// type WorkAlbumsBrowser differs, so each method builds its own Reply type.
    /// </summary>
    void Library.BrowseWorkAlbums(Profile profile, WorkLite work, AlbumBrowserSpec spec, ResultCallback<WorkAlbumsBrowser> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "BrowseWorkAlbums", Args.Create(profile, work, spec), Reply<WorkAlbumsBrowser>.Create(delegate (WorkAlbumsBrowser a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Pairs a PerformerLite with a WorkBrowserSpec and delivers a PerformerWorksBrowser through
    /// cb_result.
    /// </summary>
    void Library.BrowsePerformerWorks(Profile profile, PerformerLite performer, WorkBrowserSpec spec, ResultCallback<PerformerWorksBrowser> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "BrowsePerformerWorks", Args.Create(profile, performer, spec), Reply<PerformerWorksBrowser>.Create(delegate (PerformerWorksBrowser a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// TrackBrowserSpec is also taken by BrowsePerformerTracks; the two methods differ only in the
    /// subject type and the result type.
    /// </summary>
    void Library.BrowseWorkTracks(Profile profile, WorkLite work, TrackBrowserSpec spec, ResultCallback<WorkTracksBrowser> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "BrowseWorkTracks", Args.Create(profile, work, spec), Reply<WorkTracksBrowser>.Create(delegate (WorkTracksBrowser a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Performer counterpart of BrowseWorkTracks, packing profile, performer and spec in that
    /// order.
    /// </summary>
    void Library.BrowsePerformerTracks(Profile profile, PerformerLite performer, TrackBrowserSpec spec, ResultCallback<PerformerTracksBrowser> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "BrowsePerformerTracks", Args.Create(profile, performer, spec), Reply<PerformerTracksBrowser>.Create(delegate (PerformerTracksBrowser a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Unlike the other browse methods, no spec is taken, so only profile and performer are packed.
    /// </summary>
    void Library.BrowsePerformerShows(Profile profile, PerformerLite performer, ResultCallback<PerformerShowsBrowser> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "BrowsePerformerShows", Args.Create(profile, performer), Reply<PerformerShowsBrowser>.Create(delegate (PerformerShowsBrowser a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// The one-box methods from here to the end of the class identify the profile by a Sooid
    /// instead of a Profile object, and pack it second after the subject.
    /// </summary>
    void Library.GetOneBoxSimilarPerformers(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result) {
        Post(delegate {
            // The result list type DataList<PerformerWithExtras> also appears in the Reply of the
            // composer, album and work one-boxes below.
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxSimilarPerformers", Args.Create(performer, profileid), Reply<DataList<PerformerWithExtras>>.Create(delegate (DataList<PerformerWithExtras> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Overload of the previous method under the same operation name. It adds languagePreferences
    /// as a third packed argument, so the two calls are told apart only by argument count.
    /// </summary>
    void Library.GetOneBoxSimilarPerformers(PerformerLite performer, Sooid profileid, IList<string> languagePreferences, ResultCallback<DataList<PerformerWithExtras>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxSimilarPerformers", Args.Create(performer, profileid, languagePreferences), Reply<DataList<PerformerWithExtras>>.Create(delegate (DataList<PerformerWithExtras> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Takes a PerformerLite like the performer one-boxes above and returns the same
    /// DataList&lt;PerformerWithExtras&gt; type as GetOneBoxSimilarPerformers.
    /// </summary>
    void Library.GetOneBoxSimilarComposers(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxSimilarComposers", Args.Create(performer, profileid), Reply<DataList<PerformerWithExtras>>.Create(delegate (DataList<PerformerWithExtras> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Album counterpart of GetOneBoxSimilarPerformers: an AlbumLite is packed first in place of
    /// the performer.
    /// </summary>
    void Library.GetOneBoxAlbumSimilarPerformers(AlbumLite album, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxAlbumSimilarPerformers", Args.Create(album, profileid), Reply<DataList<PerformerWithExtras>>.Create(delegate (DataList<PerformerWithExtras> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Adds languagePreferences as the third packed argument under the same operation name,
    /// matching the two-overload pattern of the performer version.
    /// </summary>
    void Library.GetOneBoxAlbumSimilarPerformers(AlbumLite album, Sooid profileid, IList<string> languagePreferences, ResultCallback<DataList<PerformerWithExtras>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxAlbumSimilarPerformers", Args.Create(album, profileid, languagePreferences), Reply<DataList<PerformerWithExtras>>.Create(delegate (DataList<PerformerWithExtras> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Returns a DataList&lt;AlbumWithExtras&gt;, the same list type as GetOneBoxAlbumNewReleases,
    /// which takes an album instead.
    /// </summary>
    void Library.GetOneBoxPerformerNewReleases(PerformerLite performer, Sooid profileid, ResultCallback<DataList<AlbumWithExtras>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxPerformerNewReleases", Args.Create(performer, profileid), Reply<DataList<AlbumWithExtras>>.Create(delegate (DataList<AlbumWithExtras> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Delivers a single PerformerRecommendedAlbums object rather than a DataList.
    /// </summary>
    void Library.GetOneBoxPerformerRecommendedAlbums(PerformerLite performer, Sooid profileid, ResultCallback<PerformerRecommendedAlbums> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxPerformerRecommendedAlbums", Args.Create(performer, profileid), Reply<PerformerRecommendedAlbums>.Create(delegate (PerformerRecommendedAlbums a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// The composer one-boxes that follow all take a PerformerLite and a Sooid; only the operation
    /// name and result type change between them.
    /// </summary>
    void Library.GetOneBoxComposerTopPerformers(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxComposerTopPerformers", Args.Create(performer, profileid), Reply<DataList<PerformerWithExtras>>.Create(delegate (DataList<PerformerWithExtras> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Same packed arguments as GetOneBoxComposerTopPerformers; only the operation name differs,
    /// and the result type is the same.
    /// </summary>
    void Library.GetOneBoxComposerTopConductors(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxComposerTopConductors", Args.Create(performer, profileid), Reply<DataList<PerformerWithExtras>>.Create(delegate (DataList<PerformerWithExtras> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Third composer list sharing the DataList&lt;PerformerWithExtras&gt; result type.
    /// </summary>
    void Library.GetOneBoxComposerTopEnsembles(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxComposerTopEnsembles", Args.Create(performer, profileid), Reply<DataList<PerformerWithExtras>>.Create(delegate (DataList<PerformerWithExtras> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Unlike the neighbouring composer calls, this one yields works as a DataList&lt;WorkLite&gt;.
    /// </summary>
    void Library.GetOneBoxComposerTopWorks(PerformerLite performer, Sooid profileid, ResultCallback<DataList<WorkLite>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxComposerTopWorks", Args.Create(performer, profileid), Reply<DataList<WorkLite>>.Create(delegate (DataList<WorkLite> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Result is a DataList&lt;TrackLite&gt;, the same list type that GetOneBoxPerformerTopTracks
    /// delivers.
    /// </summary>
    void Library.GetOneBoxComposerTopPerformances(PerformerLite performer, Sooid profileid, ResultCallback<DataList<TrackLite>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxComposerTopPerformances", Args.Create(performer, profileid), Reply<DataList<TrackLite>>.Create(delegate (DataList<TrackLite> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Each OneBox_WorksByForm in the returned list is passed to the caller exactly as the Reply
    /// decodes it.
    /// </summary>
    void Library.GetOneBoxComposerWorksByForm(PerformerLite performer, Sooid profileid, ResultCallback<DataList<OneBox_WorksByForm>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxComposerWorksByForm", Args.Create(performer, profileid), Reply<DataList<OneBox_WorksByForm>>.Create(delegate (DataList<OneBox_WorksByForm> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Returns one OneBox_PerformerAlsoFrom object, the same type as the localized variant below.
    /// </summary>
    void Library.GetOneBoxPerformerAlsoFrom(PerformerLite performer, Sooid profileid, ResultCallback<OneBox_PerformerAlsoFrom> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxPerformerAlsoFrom", Args.Create(performer, profileid), Reply<OneBox_PerformerAlsoFrom>.Create(delegate (OneBox_PerformerAlsoFrom a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Localized variant with its own operation name: textsources is packed third, and the result
    /// type matches the unlocalized call.
    /// </summary>
    void Library.GetOneBoxPerformerAlsoFromLocalized(PerformerLite performer, Sooid profileid, string textsources, ResultCallback<OneBox_PerformerAlsoFrom> cb_result) {
        Post(delegate {
            // Because the operation name differs from GetOneBoxPerformerAlsoFrom, the two calls
            // are distinguished by name rather than by argument count.
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxPerformerAlsoFromLocalized", Args.Create(performer, profileid, textsources), Reply<OneBox_PerformerAlsoFrom>.Create(delegate (OneBox_PerformerAlsoFrom a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Delivers a single OneBox_FeaturedCoveredPerformer rather than a list.
    /// </summary>
    void Library.GetOneBoxPerformerFeaturedCoveredPerformer(PerformerLite performer, Sooid profileid, ResultCallback<OneBox_FeaturedCoveredPerformer> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxPerformerFeaturedCoveredPerformer", Args.Create(performer, profileid), Reply<OneBox_FeaturedCoveredPerformer>.Create(delegate (OneBox_FeaturedCoveredPerformer a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Delivers a single OneBox_FeaturedCollaboration rather than a list.
    /// </summary>
    void Library.GetOneBoxPerformerFeaturedCollaboration(PerformerLite performer, Sooid profileid, ResultCallback<OneBox_FeaturedCollaboration> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxPerformerFeaturedCollaboration", Args.Create(performer, profileid), Reply<OneBox_FeaturedCollaboration>.Create(delegate (OneBox_FeaturedCollaboration a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Returns plain PerformerLite entries, not the PerformerWithExtras type used by most other
    /// performer lists here.
    /// </summary>
    void Library.GetOneBoxPerformerNotableBandMembers(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerLite>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxPerformerNotableBandMembers", Args.Create(performer, profileid), Reply<DataList<PerformerLite>>.Create(delegate (DataList<PerformerLite> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Returns a plain DataList&lt;TrackLite&gt;. GetOneBoxPerformerTopTracksV2 below uses a
    /// distinct operation name and returns a PerformerTopTracks, so the two are separate remote
    /// operations.
    /// </summary>
    void Library.GetOneBoxPerformerTopTracks(PerformerLite performer, Sooid profileid, ResultCallback<DataList<TrackLite>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxPerformerTopTracks", Args.Create(performer, profileid), Reply<DataList<TrackLite>>.Create(delegate (DataList<TrackLite> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Same packed arguments as GetOneBoxPerformerTopTracks; only the operation name and the result
    /// type differ.
    /// </summary>
    void Library.GetOneBoxPerformerTopTracksV2(PerformerLite performer, Sooid profileid, ResultCallback<PerformerTopTracks> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxPerformerTopTracksV2", Args.Create(performer, profileid), Reply<PerformerTopTracks>.Create(delegate (PerformerTopTracks a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// The album one-boxes from here through GetOneBoxAlbumRecommendedForYou all pack an AlbumLite
    /// first, then the Sooid.
    /// </summary>
    void Library.GetOneBoxSimilarAlbums(AlbumLite album, Sooid profileid, ResultCallback<OneBox_SimilarAlbums> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxSimilarAlbums", Args.Create(album, profileid), Reply<OneBox_SimilarAlbums>.Create(delegate (OneBox_SimilarAlbums a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Delivers a single TimelineAlbums object for the given album.
    /// </summary>
    void Library.GetOneBoxTimelineAlbums(AlbumLite album, Sooid profileid, ResultCallback<TimelineAlbums> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxTimelineAlbums", Args.Create(album, profileid), Reply<TimelineAlbums>.Create(delegate (TimelineAlbums a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Delivers one AlbumMoreFromArtist object rather than a list.
    /// </summary>
    void Library.GetOneBoxAlbumMoreFromArtist(AlbumLite album, Sooid profileid, ResultCallback<AlbumMoreFromArtist> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxAlbumMoreFromArtist", Args.Create(album, profileid), Reply<AlbumMoreFromArtist>.Create(delegate (AlbumMoreFromArtist a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Same packed arguments as the other album one-boxes; the result is one
    /// OneBox_MoreFromDateRange.
    /// </summary>
    void Library.GetOneBoxMoreFromDateRange(AlbumLite album, Sooid profileid, ResultCallback<OneBox_MoreFromDateRange> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxMoreFromDateRange", Args.Create(album, profileid), Reply<OneBox_MoreFromDateRange>.Create(delegate (OneBox_MoreFromDateRange a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Album counterpart of GetOneBoxPerformerNewReleases, with the same
    /// DataList&lt;AlbumWithExtras&gt; result type.
    /// </summary>
    void Library.GetOneBoxAlbumNewReleases(AlbumLite album, Sooid profileid, ResultCallback<DataList<AlbumWithExtras>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxAlbumNewReleases", Args.Create(album, profileid), Reply<DataList<AlbumWithExtras>>.Create(delegate (DataList<AlbumWithExtras> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Delivers a single OneBox_MoreFromCollaborators object.
    /// </summary>
    void Library.GetOneBoxAlbumMoreFromCollaborators(AlbumLite album, Sooid profileid, ResultCallback<OneBox_MoreFromCollaborators> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxAlbumMoreFromCollaborators", Args.Create(album, profileid), Reply<OneBox_MoreFromCollaborators>.Create(delegate (OneBox_MoreFromCollaborators a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Returns a list, DataList&lt;OneBox_MoreFromGenre&gt;, where most other OneBox_ result types
    /// here arrive as single objects.
    /// </summary>
    void Library.GetOneBoxMoreFromGenre(AlbumLite album, Sooid profileid, ResultCallback<DataList<OneBox_MoreFromGenre>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxMoreFromGenre", Args.Create(album, profileid), Reply<DataList<OneBox_MoreFromGenre>>.Create(delegate (DataList<OneBox_MoreFromGenre> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Two-argument form; the overload below shares this operation name and adds
    /// preferredLanguages.
    /// </summary>
    void Library.GetOneBoxAlbumNotableContributors(AlbumLite album, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxAlbumNotableContributors", Args.Create(album, profileid), Reply<DataList<PerformerWithExtras>>.Create(delegate (DataList<PerformerWithExtras> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// In this signature the callback comes before preferredLanguages, but Args.Create still
    /// receives album, profileid, preferredLanguages, because the callback is never packed and only
    /// the Reply carries it.
    /// </summary>
    void Library.GetOneBoxAlbumNotableContributors(AlbumLite album, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result, IList<string> preferredLanguages) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxAlbumNotableContributors", Args.Create(album, profileid, preferredLanguages), Reply<DataList<PerformerWithExtras>>.Create(delegate (DataList<PerformerWithExtras> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Delivers AlbumLite entries rather than AlbumWithExtras.
    /// </summary>
    void Library.GetOneBoxAlbumRecommendedForYou(AlbumLite album, Sooid profileid, ResultCallback<DataList<AlbumLite>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxAlbumRecommendedForYou", Args.Create(album, profileid), Reply<DataList<AlbumLite>>.Create(delegate (DataList<AlbumLite> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// The parameter named performer is a WorkLite here; it is packed first, followed by profileid.
    /// </summary>
    void Library.GetOneBoxWorkTopConductors(WorkLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxWorkTopConductors", Args.Create(performer, profileid), Reply<DataList<PerformerWithExtras>>.Create(delegate (DataList<PerformerWithExtras> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Same packed arguments as GetOneBoxWorkTopConductors; only the operation name differs, and
    /// the result type is the same.
    /// </summary>
    void Library.GetOneBoxWorkTopEnsembles(WorkLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxWorkTopEnsembles", Args.Create(performer, profileid), Reply<DataList<PerformerWithExtras>>.Create(delegate (DataList<PerformerWithExtras> a0) {
                cb_result(a0);
            }));
            Reset(x_);
        });
    }
    /// <summary>
    /// Last work one-box, sharing the WorkLite and Sooid arguments and the
    /// DataList&lt;PerformerWithExtras&gt; result type with the two above.
    /// </summary>
    void Library.GetOneBoxWorkTopPerformers(WorkLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result) {
        Post(delegate {
            var x_ = Zalsabex.Broker.Remoting.Rpc.Instance.Call(this, "GetOneBoxWorkTopPerformers", Args.Create(performer, profileid), Reply<DataList<PerformerWithExtras>>.Create(delegate (DataList<PerformerWithExtras> a0) {
                cb_result(a0);
            }));
            // As in every method here, Reset receives the Call result inside the posted delegate,
            // not on the caller's thread of control.
            Reset(x_);
        });
    }
}
