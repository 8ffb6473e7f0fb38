/*
 * Handles album artwork assignment, junk-content reporting and discovery or similarity queries for
 * the library broker. Most results reach the caller by posting the result callback through its
 * ClientContext. For artwork, an image already registered under the aux file's image id is used
 * directly. Otherwise the bytes are loaded from the aux file's storage backend, registered, stored
 * back on the aux file record and then applied to the album through Edit. The similarity methods
 * check that discovery is enabled, ask the metadata layer for recommendations keyed by a source
 * id, filter them with IsRecommendable and map them to library objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using PribeNia;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Common;
using MusicDb;
using Zalsabex.Metadata;
using Eldelin.Concurrency;
using Meltelio;
using Zalsabex;
using Eldelin.Core.OrderedCache;
using Eldelin.Broker.Upnp;
using Eldelin.Core;
using Eldelin.Http.Core;
using ZalsabexApi = Eldelin.Broker.Api;

namespace Eldelin.Broker.Music
{
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, ZalsabexApi.Library
    {
        public void GetAlbumArtwork(ClientContext clientcx, ResultCallback cb_result, AlbumBase album, AuxFileBase apiauxfile)
        {
            // When EnsureLoaded returns false the method stops here; cb_result is handed to
            // EnsureLoaded, so this method posts nothing further in that case.
            if (!EnsureLoaded(clientcx, cb_result)) return;

            // The cast means any AuxFileBase that is not a LibraryAuxFile throws
            // InvalidCastException rather than reporting a status.
            var auxfile = (LibraryAuxFile)apiauxfile;
            // Only aux files with image properties can become artwork; any other file reports
            // InvalidArgument.
            if (auxfile.ImageProperties == null) {
                clientcx.Post(() => cb_result(Status.InvalidArgument));
                return;
            }

            // Shared tail of both paths below: it builds a one-album edit setting MainImage and
            // posts Edit's result back to the client.
            var finish = new Action<Image>(im => {
                var edit = new AlbumEdit { AlbumId = album.AlbumId };
                edit.MainImage.EditValue = im;

                var le = new LibraryEdit { Albums = { edit } };
                Edit(le, result =>
                    clientcx.Post(() => cb_result(result)));
            });

            // If ImageId is set but GetImage returns null, img stays null and the image is
            // reloaded from storage as if it had no id.
            Image img = null;
            if (auxfile.ImageProperties.Value.ImageId.HasValue)
                img = _state.Images.GetImage(auxfile.ImageProperties.Value.ImageId.Value);

            if (img == null) {
                var backend = _state.Storage.GetStorageBackendById(auxfile.LocationId);
                if (backend == null) {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return ;
                }

                // Loading finishes through a callback; a null buffer means the file data could not
                // be read, which is reported as NotFound.
                ImportUtils.LoadImageData(backend, TinySooid.Get(auxfile.FileKey), (bb) => {
                    if (bb == null) {
                        clientcx.Post(() => cb_result(Status.NotFound));
                        return;
                    }

                    _state.Images.AddImage(bb, result => {
                        if (!result.IsSuccess) {
                            clientcx.Post(() => cb_result(Status.UnexpectedError));
                            return;
                        }

                        MusicDb.LocalAuxFile lauxfile;
                        // The stored aux file record is looked up by id so the new ImageId can be
                        // written onto it; later calls then find the image by id and skip
                        // reloading.
                        if (!_library.Database.TryGetValue(TinySooid.Get(auxfile.AuxFileId), out lauxfile, true)) {
                            clientcx.Post(() => cb_result(Status.UnexpectedError));
                            return;
                        }

                        lauxfile = (MusicDb.LocalAuxFile)lauxfile.Clone();
                        lauxfile.ImageProperties.ImageId = result.Value.ImageId;
                        _library.UpdateAuxFile(lauxfile);

                        finish(result.Value);
                    });
                });
            } else {
                finish(img);
            }
        }

        public void ProcessJuneCleaver(ClientContext clientcx, IList<AlbumBase> albums, ResultCallback cb_result)
        {
            // Each album yields at most one id from getIsrcFromAlbum; albums that give null are
            // dropped.
            var juneCleaverList = albums.Select(x => getIsrcFromAlbum(x)).Where(x => x != null).Select(x => x.Value).ToList();

            if (juneCleaverList.Any()) {
                // Ids are logged as the hexadecimal form of their UInt64 value.
                Log.WriteInfo("[library] reporting junk content: " + String.Join(",", juneCleaverList.Select(x => x.UInt64.ToString("x"))));
                _library.Slurp.ReportJunkContent(juneCleaverList, result => clientcx.Post(() => cb_result(result)));
            } else {
                // An empty list, including an empty albums input, reports Success without calling
                // Slurp.
                clientcx.Post(() => cb_result(Status.Success));
            }
        }

        /// <summary>
        /// Returns the first source id of type 195 if there is one, otherwise the first source id.
        /// It returns null when the album is not found or has no source ids. Example: ids [a of
        /// type 7, b of type 195] gives b; ids [a of type 7] gives a.
        /// </summary>
        private Sooid? getIsrcFromAlbum(AlbumBase x)
        {
            var album = _library.GetAlbumLite(x.AlbumId);
            if (album == null) return null;
            var ids = album.GetSourceIds();
            if (ids.Count() == 0)
                return null;
            foreach(var id in ids)
            {
                if (TinySooid.GetType(id) == 195)
                    return TinySooid.Get(id);
            }
            return TinySooid.Get(ids.First());
        }

        /// <summary>
        /// Init is awaited before the result is recorded in _discover_results and posted to the
        /// client.
        /// </summary>
        public async void GetDiscoverData(ClientContext clientcx, GetDiscoverDataParameters p, ResultCallback<ZalsabexApi.DiscoverResult> cb_result)
        {
            DiscoverResult res = new DiscoverResult(_library, p);
            await res.Init();

            _discover_results.Add(res);
            clientcx.Post(() => cb_result(res));
        }

        public async void GetSimilarAlbums(ClientContext clientcx, ResultCallback<DataList<AlbumLite>> cb_result, AlbumLite album, Sooid profileid)
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported) {
                clientcx.Post(() => cb_result(Status.NotFound));
                return;
            }

            // FirstOrDefault gives 0 when the album has no source ids. Recommendations are
            // requested only when the id is nonzero and at least one recommendation collection
            // exists; otherwise an empty list is returned.
            var albumid = album.GetSourceIds().FirstOrDefault();
            if (_library.State.Metadata.RecommendationContext.Collections.Count > 0 && albumid != 0) {
                var result = await _library.State.Metadata.Discover_AlbumRecommendedAlbums(
                    _library.State.Metadata.RecommendationContext,
                    album.GetSourceIds().First(),
                    _library.TasteSummary.UseProfile(profileid),
                    ContentPreferencesString
                );

                if (result.IsSuccess) {
                    // Drops albums that are not recommendable, that are already in the library, or
                    // that share the seed album's id. It keeps the first 20, shuffles them and
                    // returns 10, so the order and selection vary between calls. Example: 35
                    // candidates pass the filters, 20 are kept and 10 are returned.
                    var ret = _library.MapToLibrary(
                        result.Value
                        .Where(a => IsRecommendable(profileid, a) && !IsInLibrary(a))
                        .Where(a => !a.GetSourceIds().Contains(albumid))
                        .Take(20)
                        .Shuffle()
                        .Take(10)
                    ).ToDataList();
                    clientcx.Post(() => cb_result(ret));
                } else {
                    // The failure status is passed on by wrapping the failed result in the
                    // expected result type.
                    clientcx.Post(() => cb_result(new Result<DataList<AlbumLite>>(result)));
                }
            } else {
                var ret = new AlbumLite[0].ToDataList();
                clientcx.Post(() => cb_result(ret));
            }
        }

        public async void GetSimilarComposers(ClientContext clientcx, ResultCallback<DataList<PerformerWithExtras>> cb_result, PerformerLite performer, Sooid profileid)
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported) {
                clientcx.Post(()=>cb_result(Status.NotFound));
                return;
            }

            // A LibraryPerformer is seeded by its first source id and any other performer by its
            // PerformerId. A LibraryPerformer with no source ids yields 0 and therefore an empty
            // list.
            var similarPerformerId = (performer as LibraryPerformer)?.SourceIds.FirstOrDefault() ?? performer.PerformerId;
            if (similarPerformerId != 0) {
                var result = await _library.State.Metadata.Discover_PerformerSimilarComposers(
                    _library.State.Metadata.RecommendationContext,
                    similarPerformerId,
                    profileid
                );
                if (result.IsSuccess) {
                    // With no recommendation collections, only results that map to a
                    // LibraryPerformer are kept; otherwise every recommendable mapped result is
                    // returned.
                    var ret = _library.State.Metadata.RecommendationContext.Collections.Count <= 0
                        ? _library.MapToLibrary(result.Value.Where(p => IsRecommendable(profileid, p))).Where(x => x.Performer is LibraryPerformer).ToDataList()
                        : _library.MapToLibrary(result.Value.Where(p => IsRecommendable(profileid, p)));

                    clientcx.Post(()=>cb_result(ret));
                } else {
                    clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(result)));
                }
            } else {
                var ret = new PerformerWithExtras[0].ToDataList();
                clientcx.Post(()=>cb_result(ret));
            }
        }
        
        /// <summary>
        /// Works like GetSimilarComposers but is seeded by the album's first source id and passes
        /// language preferences. Because of ConfigureAwait(false) the continuation may run on any
        /// thread, and results still reach the client through clientcx.Post.
        /// </summary>
        public async void GetSimilarPerformers(ClientContext clientcx, ResultCallback<DataList<PerformerWithExtras>> cb_result, AlbumLite album, Sooid profileid, IList<string> languagePreferences)
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported) {
                clientcx.Post(()=>cb_result(Status.NotFound));
                return;
            }

            var albumid = album.GetSourceIds().FirstOrDefault();
            if (albumid != 0) {
                var result = await _library.State.Metadata.Discover_PerformerSimilarPerforsmers(
                    _library.State.Metadata.RecommendationContext,
                    albumid,
                    profileid,
                    languagePreferences
                ).ConfigureAwait(continueOnCapturedContext: false);
                if (result.IsSuccess) {
                    // Uses the same rule as the composer lookup: without collections, only
                    // performers that map to a LibraryPerformer are kept.
                    var ret = _library.State.Metadata.RecommendationContext.Collections.Count <= 0
                        ? _library.MapToLibrary(result.Value.Where(p => IsRecommendable(profileid, p))).Where(x => x.Performer is LibraryPerformer).ToDataList()
                        : _library.MapToLibrary(result.Value.Where(p => IsRecommendable(profileid, p)));
                    clientcx.Post(() => cb_result(ret));
                } else {
                    clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(result)));
                }
            } else {
                var ret = new PerformerWithExtras[0].ToDataList();
                clientcx.Post(()=>cb_result(ret));
            }
        }
    }
}
