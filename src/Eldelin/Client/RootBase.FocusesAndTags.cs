/*
 * Builds album and artist browsers preset to a query type, hands out new focus objects, and reads
 * and writes tags through the broker library. The tag summary methods count how many of the given
 * items carry each tag and mark each tag "All" or "Some". The save methods send added tags first
 * and removed tags second, one EditTag request at a time; each request's callback starts the next
 * one. Creating and listing tags go through the current account profile and pass the broker status
 * text to the caller, with the value or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Search.Utils;

using Base;
using Eldelin.Client;
using Eldelin.Client.Models;

using Zalsabex.Broker.Api;

namespace Eldelin.Client
{
    public abstract partial class RootBase
    {
        /// <summary>
        /// Takes a full Performer, while the artist variant below takes a PerformerLite, yet both
        /// use ArtistReleases. The trailing year, song title and album arguments stay null.
        /// </summary>
        public VirtualZenvenexAlbumBrowserGeneric method_new_virtual_zenvenex_album_browser(Performer performer)
        {
            return new VirtualZenvenexAlbumBrowserGeneric(this, ZenvenexAlbumQueryType.ArtistReleases, performer, null, null, null);
        }

        public VirtualZenvenexAlbumBrowserGeneric method_new_virtual_zenvenex_album_browser_recent()
        {
            // Recent, popular, recommended and favorite release browsers pass no performer, year,
            // song or album, so the query type alone decides the selection.
            return new VirtualZenvenexAlbumBrowserGeneric(this, ZenvenexAlbumQueryType.RecentReleases, null, null, null, null);
        }

        public VirtualZenvenexAlbumBrowserGeneric method_new_virtual_zenvenex_album_browser_popular()
        {
            return new VirtualZenvenexAlbumBrowserGeneric(this, ZenvenexAlbumQueryType.PopularReleases, null, null, null, null);
        }
        public VirtualZenvenexAlbumBrowserGeneric method_new_virtual_zenvenex_album_browser_recommended()
        {
            return new VirtualZenvenexAlbumBrowserGeneric(this, ZenvenexAlbumQueryType.RecommendedReleases, null, null, null, null);
        }
        public VirtualZenvenexAlbumBrowserGeneric method_new_virtual_zenvenex_album_browser_favorite()
        {
            return new VirtualZenvenexAlbumBrowserGeneric(this, ZenvenexAlbumQueryType.FavoriteReleases, null, null, null, null);
        }

        public VirtualZenvenexAlbumBrowserGeneric method_new_virtual_zenvenex_album_browser_artist(PerformerLite performer)
        {
            return new VirtualZenvenexAlbumBrowserGeneric(this, ZenvenexAlbumQueryType.ArtistReleases, performer, null, null, null);
        }

        public VirtualZenvenexAlbumBrowserGeneric method_new_virtual_zenvenex_album_browser_artist_by_year(PerformerLite performer, string year)
        {
            // The year goes in as a string here, while the artist browser by year takes an int.
            return new VirtualZenvenexAlbumBrowserGeneric(this, ZenvenexAlbumQueryType.ArtistShowsByYear, performer, year, null, null);
        }
        public VirtualZenvenexAlbumBrowserGeneric method_new_virtual_zenvenex_album_browser_song(string songTitle)
        {
            // The song title fills the fifth constructor slot and the album slot stays null. The
            // similar-releases browser below does the opposite.
            return new VirtualZenvenexAlbumBrowserGeneric(this, ZenvenexAlbumQueryType.SongReleases, null, null, songTitle, null);
        }
        public VirtualZenvenexAlbumBrowserGeneric method_new_virtual_zenvenex_album_browser_similar(AlbumLite album)
        {
            return new VirtualZenvenexAlbumBrowserGeneric(this, ZenvenexAlbumQueryType.SimilarReleases, null, null, null, album);
        }
        public VirtualZenvenexArtistBrowserGeneric method_new_virtual_zenvenex_artist_browser_all()
        {
            // Artist browsers take a single extra argument, which stays null except for the
            // by-year query.
            return new VirtualZenvenexArtistBrowserGeneric(this, ZenvenexArtistQueryType.AllArtists, null);
        }
        public VirtualZenvenexArtistBrowserGeneric method_new_virtual_zenvenex_artist_browser_featured()
        {
            return new VirtualZenvenexArtistBrowserGeneric(this, ZenvenexArtistQueryType.FeaturedArtists, null);
        }
        public VirtualZenvenexArtistBrowserGeneric method_new_virtual_zenvenex_artist_browser_favorite()
        {
            return new VirtualZenvenexArtistBrowserGeneric(this, ZenvenexArtistQueryType.FavoriteArtists, null);
        }
        public VirtualZenvenexArtistBrowserGeneric method_new_virtual_zenvenex_artist_browser_recommended()
        {
            return new VirtualZenvenexArtistBrowserGeneric(this, ZenvenexArtistQueryType.RecommendedArtists, null);
        }
        public VirtualZenvenexArtistBrowserGeneric method_new_virtual_zenvenex_artist_browser_by_year(int year)
        {
            return new VirtualZenvenexArtistBrowserGeneric(this, ZenvenexArtistQueryType.ArtistsByYear, year);
        }

        public PerformerFocus method_new_composer_focus()
        {
            // Of all the focus factories, only the composer focus sets a property, ordering by
            // last name. The performer focus uses the same type with its defaults.
            return new PerformerFocus { property_order_by_last_name = true };
        }

        public PerformerFocus method_new_performer_focus()
        {
            return new PerformerFocus();
        }

        public WorkFocus method_new_work_focus()
        {
            // Each focus factory returns a fresh, unshared instance, so changing one focus does
            // not affect focuses handed out earlier.
            return new WorkFocus();
        }
        public AlbumFocus method_new_album_focus()
        {
            return new AlbumFocus();
        }

        public FolderItemFocus method_new_folder_item_focus()
        {
            return new FolderItemFocus();
        }

        public TrackFocus method_new_track_focus()
        {
            return new TrackFocus();
        }

        public HistoryFocus method_new_history_focus()
        {
            return new HistoryFocus();
        }
        public GenreFocus method_new_genre_focus()
        {
            return new GenreFocus();
        }
        public TagFocus method_new_tag_focus()
        {
            return new TagFocus();
        }
        public ChannelFocus method_new_channel_focus()
        {
            return new ChannelFocus();
        }
        public CountryFocus method_new_country_focus()
        {
            return new CountryFocus();
        }
        public PlaceFocus method_new_place_focus()
        {
            return new PlaceFocus();
        }
        public LabelFocus method_new_label_focus()
        {
            return new LabelFocus();
        }
        public CreditRoleFocus method_new_credit_role_focus()
        {
            return new CreditRoleFocus();
        }

        public void method_create_tag(string name, Action<string, CreateTagResult> cb)
        {
            // Duplicate names are disallowed in the request, so a name already in use comes back
            // as a non-success status rather than a second tag.
            Broker.Library.CreateTag(new CreateTagParameters
            {
                Profile = Instance.Broker.Accounts.Account.GetCurrentProfile(),
                Name = name,
                AllowDuplicateName = false
            }, new ResultCallback<CreateTagResult>(res =>
            {
                // The caller always gets the status text and must treat a null value as failure.
                if (res.IsSuccess)
                    cb(res.Status.ToString(), res.Value);
                else
                    cb(res.Status.ToString(), null);
            }));
        }

        public void method_get_all_tags(Action<string, DataList<TagLite>> cb)
        {
            // Uses the same profile lookup as tag creation. On failure the list argument is null,
            // not an empty list.
            Broker.Library.GetAllTagLites(Instance.Broker.Accounts.Account.GetCurrentProfile(), new ResultCallback<DataList<TagLite>>(res =>
            {
                if (res.IsSuccess)
                    cb(res.Status.ToString(), res.Value);
                else
                    cb(res.Status.ToString(), null);
            }));
        }

        /// <summary>
        /// Returns, for every tag found on at least one track, whether all or only some of the
        /// tracks carry it. Tags on no track do not appear, and an empty track list gives an empty
        /// result. Example with three tracks: tag X is on all three, so its count reaches 3, which
        /// equals objects.Count and gives "All". Tag Y is on one track, so its count of 1 gives
        /// "Some".
        /// </summary>
        public void method_get_tags_for_tracks(IList<TrackLite> objects, Action<List<TagRet>> cb)
        {
            // Maps each tag to the number of occurrences seen across the items. A tag listed twice
            // on one item counts twice.
            var hits = new Dictionary<TagLite, int>();
            foreach (var track in objects)
            {
                foreach(var t in track.Tags)
                {
                    int cnt;
                    // A tag seen for the first time starts from zero before the increment.
                    if(hits.TryGetValue(t, out cnt) == false)
                        cnt = 0;

                    // The pre-increment stores the count including the current occurrence, so a
                    // tag seen once holds 1.
                    hits[t] = ++cnt;
                }
            }

            // The callback runs synchronously before this method returns, unlike the broker-backed
            // tag methods above.
            cb(hits.Select(kvp => new TagRet { Tag = kvp.Key, Selected = kvp.Value == objects.Count ? "All" : "Some" }).ToList());
        }


        /// <summary>
        /// Same counting as for tracks, applied to each album's Tags.
        /// </summary>
        public void method_get_tags_for_albums(IList<AlbumLite> objects, Action<List<TagRet>> cb)
        {
            var hits = new Dictionary<TagLite, int>();
            foreach (var album in objects)
            {
                foreach (var t in album.Tags)
                {
                    int cnt;
                    if (hits.TryGetValue(t, out cnt) == false)
                        cnt = 0;

                    hits[t] = ++cnt;
                }
            }

            cb(hits.Select(kvp => new TagRet { Tag = kvp.Key, Selected = kvp.Value == objects.Count ? "All" : "Some" }).ToList());
        }

        /// <summary>
        /// Reads PerformerTags, while the composer version below reads ComposerTags from the same
        /// PerformerLite type. The same objects can therefore give different summaries depending on
        /// the role.
        /// </summary>
        public void method_get_tags_for_performers(IList<PerformerLite> objects, Action<List<TagRet>> cb)
        {
            var hits = new Dictionary<TagLite, int>();
            foreach (var performer in objects)
            {
                foreach (var t in performer.PerformerTags)
                {
                    int cnt;
                    if (hits.TryGetValue(t, out cnt) == false)
                        cnt = 0;

                    hits[t] = ++cnt;
                }
            }

            cb(hits.Select(kvp => new TagRet { Tag = kvp.Key, Selected = kvp.Value == objects.Count ? "All" : "Some" }).ToList());
        }

        /// <summary>
        /// Counts the composer-role tags. A composer carrying only performer tags adds nothing
        /// here.
        /// </summary>
        public void method_get_tags_for_composers(IList<PerformerLite> objects, Action<List<TagRet>> cb)
        {
            var hits = new Dictionary<TagLite, int>();
            foreach (var composer in objects)
            {
                foreach (var t in composer.ComposerTags)
                {
                    int cnt;
                    if (hits.TryGetValue(t, out cnt) == false)
                        cnt = 0;

                    hits[t] = ++cnt;
                }
            }

            cb(hits.Select(kvp => new TagRet { Tag = kvp.Key, Selected = kvp.Value == objects.Count ? "All" : "Some" }).ToList());
        }

        /// <summary>
        /// Same counting for works. An item whose Tags collection has no entries contributes
        /// nothing but still raises objects.Count, which keeps other tags from reaching "All".
        /// </summary>
        public void method_get_tags_for_works(IList<WorkLite> objects, Action<List<TagRet>> cb)
        {
            var hits = new Dictionary<TagLite, int>();
            foreach (var work in objects)
            {
                foreach (var t in work.Tags)
                {
                    int cnt;
                    if (hits.TryGetValue(t, out cnt) == false)
                        cnt = 0;

                    hits[t] = ++cnt;
                }
            }

            cb(hits.Select(kvp => new TagRet { Tag = kvp.Key, Selected = kvp.Value == objects.Count ? "All" : "Some" }).ToList());
        }

        /// <summary>
        /// Same counting for genres, using their Tags collection.
        /// </summary>
        public void method_get_tags_for_genres(IList<GenreLite> objects, Action<List<TagRet>> cb)
        {
            var hits = new Dictionary<TagLite, int>();
            foreach (var genre in objects)
            {
                foreach (var t in genre.Tags)
                {
                    int cnt;
                    if (hits.TryGetValue(t, out cnt) == false)
                        cnt = 0;

                    hits[t] = ++cnt;
                }
            }

            cb(hits.Select(kvp => new TagRet { Tag = kvp.Key, Selected = kvp.Value == objects.Count ? "All" : "Some" }).ToList());
        }

        /// <summary>
        /// Same counting for playlists. The item type here is the full Playlist, not a lite model.
        /// </summary>
        public void method_get_tags_for_playlists(IList<Playlist> objects, Action<List<TagRet>> cb)
        {
            var hits = new Dictionary<TagLite, int>();
            foreach (var playlist in objects)
            {
                foreach (var t in playlist.Tags)
                {
                    int cnt;
                    if (hits.TryGetValue(t, out cnt) == false)
                        cnt = 0;

                    hits[t] = ++cnt;
                }
            }

            cb(hits.Select(kvp => new TagRet { Tag = kvp.Key, Selected = kvp.Value == objects.Count ? "All" : "Some" }).ToList());
        }

        /// <summary>
        /// Summarizes the tags attached to other tags, not the given tags themselves.
        /// </summary>
        public void method_get_tags_for_tags(IList<TagLite> objects, Action<List<TagRet>> cb)
        {
            var hits = new Dictionary<TagLite, int>();
            foreach (var tag in objects)
            {
                foreach (var t in tag.Tags)
                {
                    int cnt;
                    if (hits.TryGetValue(t, out cnt) == false)
                        cnt = 0;

                    hits[t] = ++cnt;
                }
            }

            cb(hits.Select(kvp => new TagRet { Tag = kvp.Key, Selected = kvp.Value == objects.Count ? "All" : "Some" }).ToList());
        }

        /// <summary>
        /// Applies tag changes to the given tracks. Each tag in a_ gets the tracks added, then each
        /// tag in r_ gets them removed, one request per tag. The method returns after issuing the
        /// first request and gives no completion signal. Results are ignored, so a failed request
        /// still moves on to the next tag. With both lists empty, no request is sent.
        /// </summary>
        public void method_save_tags_to_tracks(IList<TagLite> a_, IList<TagLite> r_, IList<TrackBase> objects)
        {
            // The queues are consumed by Dequeue as each request is issued, so every tag is sent
            // exactly once.
            var a = a_.ToQueue();
            var r = r_.ToQueue();

            // Declared as null first so each lambda can call itself from its own result callback.
            Action nextr = null;
            Action nexta = null;
            nextr = () =>
            {
                // An empty removal queue ends the whole chain.
                if (r.Count == 0)
                    return;

                Instance.Broker.Library.EditTag(r.Dequeue(), new EditTagParameters
                {
                    EditExplicitTag = new EditExplicitTagParameters
                    {
                        RemoveTracks = objects
                    }
                }, new ResultCallback<EditTagResult>(res => nextr()));
            };

            nexta = () =>
            {
                // Removals start only after every addition has been answered. A tag present in
                // both lists is therefore added and then removed, ending without the tracks.
                if (a.Count == 0)
                {
                    nextr();
                    return;
                }

                Instance.Broker.Library.EditTag(a.Dequeue(), new EditTagParameters
                {
                    EditExplicitTag = new EditExplicitTagParameters
                    {
                        AddTracks = objects
                    }
                }, new ResultCallback<EditTagResult>(res => nexta()));
            };

            // Starts with additions. Calling nextr first would reverse the order and leave tags in
            // both lists added.
            nexta();
        }

        /// <summary>
        /// Same add-then-remove chain, using AddAlbums and RemoveAlbums on each tag.
        /// </summary>
        public void method_save_tags_to_albums(IList<TagLite> a_, IList<TagLite> r_, IList<AlbumBase> objects)
        {
            var a = a_.ToQueue();
            var r = r_.ToQueue();

            Action nextr = null;
            Action nexta = null;
            nextr = () =>
            {
                if (r.Count == 0)
                    return;
                // One request per removed tag carries the whole album list.
                Instance.Broker.Library.EditTag(r.Dequeue(), new EditTagParameters
                {
                    EditExplicitTag = new EditExplicitTagParameters
                    {
                        RemoveAlbums = objects
                    }
                }, new ResultCallback<EditTagResult>(res => nextr()));
            };

            nexta = () =>
            {
                // Switches to removals only when every added tag has had its callback.
                if (a.Count == 0)
                {
                    nextr();
                    return;
                }

                Instance.Broker.Library.EditTag(a.Dequeue(), new EditTagParameters
                {
                    EditExplicitTag = new EditExplicitTagParameters
                    {
                        AddAlbums = objects
                    }
                }, new ResultCallback<EditTagResult>(res => nexta()));
            };

            // This is the only call made synchronously; the rest run from broker callbacks.
            nexta();
        }

        /// <summary>
        /// Same chain for performers. It edits the performer side through AddPerformers and
        /// RemovePerformers.
        /// </summary>
        public void method_save_tags_to_performers(IList<TagLite> a_, IList<TagLite> r_, IList<PerformerBase> objects)
        {
            var a = a_.ToQueue();
            var r = r_.ToQueue();

            Action nextr = null;
            Action nexta = null;
            nextr = () =>
            {
                if (r.Count == 0)
                    return;

                Instance.Broker.Library.EditTag(r.Dequeue(), new EditTagParameters
                {
                    EditExplicitTag = new EditExplicitTagParameters
                    {
                        RemovePerformers = objects
                    }
                }, new ResultCallback<EditTagResult>(res => nextr()));
            };
            // Each addition's callback re-enters this lambda until the queue is empty.
            nexta = () =>
            {
                if (a.Count == 0)
                {
                    nextr();
                    return;
                }

                Instance.Broker.Library.EditTag(a.Dequeue(), new EditTagParameters
                {
                    EditExplicitTag = new EditExplicitTagParameters
                    {
                        AddPerformers = objects
                    }
                }, new ResultCallback<EditTagResult>(res => nexta()));
            };
            nexta();
        }

        /// <summary>
        /// Takes PerformerBase like the performer version, but edits AddComposers and
        /// RemoveComposers, so the composer-role tags change.
        /// </summary>
        public void method_save_tags_to_composers(IList<TagLite> a_, IList<TagLite> r_, IList<PerformerBase> objects)
        {
            var a = a_.ToQueue();
            var r = r_.ToQueue();

            Action nextr = null;
            Action nexta = null;
            nextr = () =>
            {
                if (r.Count == 0)
                    return;

                Instance.Broker.Library.EditTag(r.Dequeue(), new EditTagParameters
                {
                    EditExplicitTag = new EditExplicitTagParameters
                    {
                        RemoveComposers = objects
                    }
                }, new ResultCallback<EditTagResult>(res => nextr()));
            };
            // Additions for composers come first, matching the other save methods.
            nexta = () =>
            {
                if (a.Count == 0)
                {
                    nextr();
                    return;
                }

                Instance.Broker.Library.EditTag(a.Dequeue(), new EditTagParameters
                {
                    EditExplicitTag = new EditExplicitTagParameters
                    {
                        AddComposers = objects
                    }
                }, new ResultCallback<EditTagResult>(res => nexta()));
            };
            nexta();
        }

        /// <summary>
        /// Same sequential chain for works, through AddWorks and RemoveWorks.
        /// </summary>
        public void method_save_tags_to_works(IList<TagLite> a_, IList<TagLite> r_, IList<WorkBase> objects)
        {
            var a = a_.ToQueue();
            var r = r_.ToQueue();

            Action nextr = null;
            Action nexta = null;
            nextr = () =>
            {
                // Stops silently once every removal has been sent; the caller is not notified.
                if (r.Count == 0)
                    return;

                Instance.Broker.Library.EditTag(r.Dequeue(), new EditTagParameters
                {
                    EditExplicitTag = new EditExplicitTagParameters
                    {
                        RemoveWorks = objects
                    }
                }, new ResultCallback<EditTagResult>(res => nextr()));
            };
            nexta = () =>
            {
                if (a.Count == 0)
                {
                    nextr();
                    return;
                }

                // Each added tag receives the full works list in one request.
                Instance.Broker.Library.EditTag(a.Dequeue(), new EditTagParameters
                {
                    EditExplicitTag = new EditExplicitTagParameters
                    {
                        AddWorks = objects
                    }
                }, new ResultCallback<EditTagResult>(res => nexta()));
            };

            // Starts the chain. The rest proceeds asynchronously as the broker answers.
            nexta();
        }
    }
}
