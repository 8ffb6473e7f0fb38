/*
 * Fills and maintains the in-memory per-profile tables and marks library entities dirty when that
 * data changes. The tables hold plays, favorite and ban state for media and folders, listen-later
 * marks and ratings. Each _Load* method dirties all loaded entities, empties its table and replays
 * every stored row through the matching Notify method with bulkload set, which skips per-row
 * dirtying. The Notify*Changed methods keep one array per key, replacing the matching profile's
 * entry or prepending a new one. Outside bulk loads, _DirtyForProfileChanges marks the affected
 * entity, and optionally its album, composers or performers, for recompute and refreshes cached
 * metadata objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Base;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Music
{
    public partial class Library
    {
        public void EnsureLoadAllCreditRoles()
        {
            // Since this function is very expensive to run, and often we don't really need it, we cache the result here
            // Note that if we do end up running this function all the same (all roles is not a fully loaded library), then
            // we'll run the query more than once, but that was how it was before the cache also.
            if (_all_credit_roles_loaded)
                return;

            // Each GetCreditRole call below fills _creditroles for one role from
            // CreditRoleHelper.AllRoles. Init clears both that table and this flag on reload.
            _all_credit_roles_loaded = true;

            foreach (var tuple in CreditRoleHelper.AllRoles)
                GetCreditRole(tuple.Item1, tuple.Item2);
        }

        void _LoadProfilePlays()
        {
            // All loaded tracks, albums, performers, works and performances are dirtied once, and
            // then the play tables are rebuilt from storage.
            _DirtyAll();

            _profile_playcount.Clear();
            _profile_plays.Clear();

            foreach (var play in _profiledb.LoadPlays())
            {
                // Plays flagged as deleted stay in storage but are left out of the in-memory
                // tables.
                if (play.Deleted)
                    continue;

                NotifyPlayRecorded(play, true);
            }
        }

        public void NotifyMetadataInitialized()
        {
        }

        void _LoadProfileFavoriteBanData()
        {
            _DirtyAll();

            // Rows are replayed with bulkload true, so NotifyFavoriteBanDataChanged skips
            // _DirtyForProfileChanges, and the _DirtyAll above covers those entities instead.
            _profile_favoriteban_data.Clear();
            foreach (var x in _profiledb.LoadProfileFavoriteBanData())
                NotifyFavoriteBanDataChanged(x, true);
        }

        void _LoadFolderFavoriteBanData()
        {
            _DirtyAll();

            // With bulkload true, folders are not asked to reload their favorite and ban data row
            // by row.
            _folder_favoriteban_data.Clear();
            foreach (var x in _profiledb.LoadFolderFavoriteBanData())
                NotifyFolderFavoriteBanDataChanged(x, true);
        }

        void _LoadProfileListenLaterData()
        {
            _DirtyAll();

            _profile_listenlater_data.Clear();
            foreach (var x in _profiledb.LoadProfileListenLaterData())
                NotifyListenLaterDataChanged(x, true);
        }

        internal void NotifyFolderFavoriteBanDataChanged(FolderFavoriteBanData data, bool bulkload = false)
        {
            // This is the folder form of the upsert, keyed by FolderKey instead of by media id.
            LibraryProfileFavoriteBanData[] v;

            if (_folder_favoriteban_data.TryGetValue(data.FolderKey, out v))
            {
                var found = false;

                for (var i = 0; i < v.Length; i++)
                {
                    // An existing entry for the profile is replaced inside the current array, so
                    // anyone holding that array sees the new state without a dictionary write.
                    if (v[i].ProfileId == data.ProfileId)
                    {
                        v[i] = new LibraryProfileFavoriteBanData
                               {
                                   ProfileId      = data.ProfileId,
                                   State          = data.State,
                                   StateTimestamp = data.StateTimestamp
                               };

                        found = true;

                        break;
                    }
                }

                if (!found)
                {
                    // A new profile gets a fresh array one element longer with its entry at index
                    // 0, so [A, B] plus C becomes [C, A, B]. The old array is left unchanged.
                    var newv = new LibraryProfileFavoriteBanData[v.Length + 1];

                    v.CopyTo(newv, 1);

                    newv[0] = new LibraryProfileFavoriteBanData
                              {
                                  ProfileId      = data.ProfileId,
                                  State          = data.State,
                                  StateTimestamp = data.StateTimestamp
                              };

                    _folder_favoriteban_data[data.FolderKey] = newv;
                }
            }
            else
            {
                // The first entry for a folder starts a one-element array.
                _folder_favoriteban_data[data.FolderKey] = new[]
                                                           {
                                                               new LibraryProfileFavoriteBanData
                                                               {
                                                                   ProfileId      = data.ProfileId,
                                                                   State          = data.State,
                                                                   StateTimestamp = data.StateTimestamp
                                                               }
                                                           };
            }

            LibraryFolder folder;
            // Outside bulk loads, a folder already in _folders reloads its favorite and ban data
            // into _env, while an unknown folder only gets the table entry.
            if (!bulkload && _folders.TryGetValue(data.FolderKey, out folder))
                folder.LoadFavoriteBanData(_env);
        }

        public LibraryProfileFavoriteBanData[] LoadFolderFavoriteBanData(Guid locationid, string relativepath)
        {
            // Returns an empty array when the folder has no entry.
            var result = EmptyArray<LibraryProfileFavoriteBanData>.Instance;

            LibraryProfileFavoriteBanData[] data;
            if (_folder_favoriteban_data.TryGetValue(new FolderKey { LocationId = locationid, RelativePath = relativepath }, out data))
                result = LibraryUtils.Aggregate(result, data);

            return result;
        }

        void _LoadProfileRatingData()
        {
            _DirtyAll();

            // Replayed with bulkload true, so the rating rows cause no per-row dirtying.
            _profile_rating_data.Clear();
            foreach (var x in _profiledb.LoadProfileRatingData())
                NotifyRatingDataChanged(x, true);
        }

        public void _DirtyAll()
        {
            // Every loaded entity gets DirtyFlag.Load. This needs _env, which Init creates before
            // the loaders run.
            foreach (var x in _tracks.Values)
                _env.Dirty(x, false, DirtyFlag.Load);

            foreach (var x in _albums.Values)
                _env.Dirty(x, false, DirtyFlag.Load);

            foreach (var x in _performers.Values)
                _env.Dirty(x, false, DirtyFlag.Load);

            foreach (var x in _works.Values)
                _env.Dirty(x, false, DirtyFlag.Load);

            foreach (var x in _performances.Values)
                _env.Dirty(x, false, DirtyFlag.Load);
        }

        public void NotifyFavoriteBanDataChanged(ProfileFavoriteBanData data, bool bulkload = false)
        {
            // Same upsert as the folder form, keyed by media id: a matching profile is replaced in
            // place, and a new profile is prepended in a longer array.
            LibraryProfileFavoriteBanData[] v;

            if (_profile_favoriteban_data.TryGetValue(data.MediaId, out v))
            {
                var found = false;

                for (var i = 0; i < v.Length; i++)
                {
                    if (v[i].ProfileId == data.ProfileId)
                    {
                        v[i] = new LibraryProfileFavoriteBanData
                               {
                                   ProfileId      = data.ProfileId,
                                   State          = data.State,
                                   StateTimestamp = data.StateTimestamp
                               };

                        found = true;

                        break;
                    }
                }

                if (!found)
                {
                    var newv = new LibraryProfileFavoriteBanData[v.Length + 1];

                    v.CopyTo(newv, 1);

                    newv[0] = new LibraryProfileFavoriteBanData
                              {
                                  ProfileId      = data.ProfileId,
                                  State          = data.State,
                                  StateTimestamp = data.StateTimestamp
                              };

                    _profile_favoriteban_data[data.MediaId] = newv;
                }
            }
            else
            {
                _profile_favoriteban_data[data.MediaId] = new[]
                {
                    new LibraryProfileFavoriteBanData
                    {
                        ProfileId      = data.ProfileId,
                        State          = data.State,
                        StateTimestamp = data.StateTimestamp
                    }
                };
            }

            // Mobile sync is notified on every call, including bulk loads, and only the entity
            // dirtying below is skipped.
            _mobilesyncmanager?.NotifyMutatedLibrary();

            if (!bulkload)
                _DirtyForProfileChanges(data.MediaId);
        }

        public void NotifyListenLaterDataChanged(ProfileListenLaterData data, bool bulkload = false)
        {
            LibraryProfileListenLaterData[] v;

            if (_profile_listenlater_data.TryGetValue(data.MediaId, out v))
            {
                var found = false;

                for (var i = 0; i < v.Length; i++)
                {
                    if (v[i].ProfileId == data.ProfileId)
                    {
                        v[i] = new LibraryProfileListenLaterData
                               {
                                   ProfileId      = data.ProfileId,
                                   State          = data.State,
                                   StateTimestamp = data.StateTimestamp
                               };

                        found = true;

                        break;
                    }
                }

                if (!found)
                {
                    var newv = new LibraryProfileListenLaterData[v.Length + 1];

                    v.CopyTo(newv, 1);

                    newv[0] = new LibraryProfileListenLaterData
                              {
                                  ProfileId      = data.ProfileId,
                                  State          = data.State,
                                  StateTimestamp = data.StateTimestamp
                              };

                    _profile_listenlater_data[data.MediaId] = newv;
                }
            }
            else
            {
                _profile_listenlater_data[data.MediaId] = new[]
                {
                    new LibraryProfileListenLaterData
                    {
                        ProfileId      = data.ProfileId,
                        State          = data.State,
                        StateTimestamp = data.StateTimestamp
                    }
                };
            }

            _mobilesyncmanager?.NotifyMutatedLibrary();

            // Passing propogate false dirties only the entity itself, not its composers, album or
            // main performers.
            if (!bulkload)
                _DirtyForProfileChanges(data.MediaId, false);
        }

        public void NotifyRatingDataChanged(ProfileRatingData data, bool bulkload = false)
        {
            // Same upsert keyed by media id, storing the rating and its timestamp. This one does
            // not call the mobile sync manager.
            LibraryProfileRatingData[] v;

            if (_profile_rating_data.TryGetValue(data.MediaId, out v))
            {
                var found = false;

                for (var i = 0; i < v.Length; i++)
                {
                    if (v[i].ProfileId == data.ProfileId)
                    {
                        v[i] = new LibraryProfileRatingData
                               {
                                   ProfileId       = data.ProfileId,
                                   Rating          = data.Rating,
                                   RatingTimestamp = data.RatingTimestamp
                               };

                        found = true;

                        break;
                    }
                }

                if (!found)
                {
                    var newv = new LibraryProfileRatingData[v.Length + 1];

                    v.CopyTo(newv, 1);

                    newv[0] = new LibraryProfileRatingData
                              {
                                  ProfileId       = data.ProfileId,
                                  Rating          = data.Rating,
                                  RatingTimestamp = data.RatingTimestamp
                              };

                    _profile_rating_data[data.MediaId] = newv;
                }
            }
            else
            {
                _profile_rating_data[data.MediaId] = new[]
                {
                    new LibraryProfileRatingData
                    {
                        ProfileId       = data.ProfileId,
                        Rating          = data.Rating,
                        RatingTimestamp = data.RatingTimestamp
                    }
                };
            }

            if (!bulkload)
                _DirtyForProfileChanges(data.MediaId);
        }

        void _DirtyForProfileChanges(long mediaid, bool propogate = true)
        {
            // Dispatches on the id's type. An id that is not a performer, work, album or track id
            // changes nothing.
            if (Eldelin.Broker.Api.Utils.IsPerformerId(TinySooid.GetType(mediaid)))
            {
                LibraryPerformer performer;
                // A performer is dirtied for Compute on its own, with nothing further to propagate
                // to.
                if (_performers.TryGetValue(mediaid, out performer))
                    _env.Dirty(performer, false, DirtyFlag.Compute);

                var cached = _state.Metadata.GetCachedPerformerLite(mediaid);
                if (cached != null)
                {
                    var md = cached as Metadata.MetadataPerformerLite;
                    if (md != null)
                        md.LoadProfileChanges();
                    else
                        Log.WriteWarning($"[library] [dirty profile changes] no metadata performer lite to load profile changes for {mediaid}");
                }
            }
            else if (Eldelin.Broker.Api.Utils.IsWorkId(TinySooid.GetType(mediaid)))
            {
                LibraryWork work;

                if (_works.TryGetValue(mediaid, out work))
                {
                    _env.Dirty(work, false, DirtyFlag.Compute);

                    // With propogate, every composer of the work is dirtied too, so a rating
                    // change on a work also recomputes its composers.
                    if (propogate)
                    {
                        foreach (var performer in work.Composers)
                            _env.Dirty(performer, false, DirtyFlag.Compute);
                    }
                }

                // The metadata cache is checked even when the work is not in the library.
                var cached = _state.Metadata.GetCachedWorkLite(mediaid);

                if (cached != null)
                {
                    var md = cached as Metadata.MetadataWorkLite;
                    if (md != null)
                        md.LoadProfileChanges();
                    else
                        Log.WriteWarning($"[library] [dirty profile changes] no metadata work lite to load profile changes for {mediaid}");
                }
            }
            else if (Eldelin.Broker.Api.Utils.IsAlbumId(TinySooid.GetType(mediaid)))
            {
                // A streaming album id is mapped to its library album id when one exists, and
                // otherwise the given id is used.
                var mappedid = _state.Metadata.StreamingContext.Library.GetLibraryAlbumId(mediaid) ?? mediaid;

                LibraryAlbum album;

                if (_albums.TryGetValue(mappedid, out album))
                {
                    _env.Dirty(album, false, DirtyFlag.Compute);

                    if (propogate)
                    {
                        // With propogate, the album's main performers are recomputed as well.
                        foreach (var x in album.MainPerformers)
                            _env.Dirty(x, false, DirtyFlag.Compute);
                    }
                }

                {
                    Zalsabex.ServiceProxies.MetadataService2.Album data;
                    // The metadata cache is queried with the original mediaid, not the mapped
                    // library id.
                    var cached = _state.Metadata.GetCachedAlbumLite(mediaid, out data);

                    if (cached != null)
                    {
                        var md = cached as Metadata.MetadataAlbumLite;
                        if (md != null)
                            md.LoadProfileChanges();
                        else
                            Log.WriteWarning($"[library] [dirty profile changes] no metadata album lite to load profile changes for {mediaid}");
                    }
                }
            }
            else if (Eldelin.Broker.Api.Utils.IsTrackId(TinySooid.GetType(mediaid)))
            {
                // A streaming track id is mapped to its library track id when one exists, and
                // otherwise the given id is used.
                var mappedid = _state.Metadata.StreamingContext.Library.GetLibraryTrackId(mediaid) ?? mediaid;

                LibraryTrack track;

                if (_tracks.TryGetValue(mappedid, out track))
                {
                    _env.Dirty(track, false, DirtyFlag.Compute);

                    if (propogate)
                    {
                        // Propagation dirties the track's album and that album's main performers.
                        _env.Dirty(track.Album, false, DirtyFlag.Compute);

                        foreach (var x in track.Album.MainPerformers)
                            _env.Dirty(x, false, DirtyFlag.Compute);
                    }
                }

                {
                    Zalsabex.ServiceProxies.MetadataService2.Track data;
                    var cached = _state.Metadata.GetCachedTrackLite(mediaid, out data);

                    if (cached != null)
                    {
                        var md = cached as Metadata.MetadataTrackLite;
                        // A cached object of any other type cannot load profile changes, so it is
                        // only logged.
                        if (md != null)
                            md.LoadProfileChanges();
                        else
                            Log.WriteWarning($"[library] [dirty profile changes] no metadata track lite to load profile changes for {mediaid}");
                    }
                }
            }
        }
    }
}
