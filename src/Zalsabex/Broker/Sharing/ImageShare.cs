/*
 * Builds shareable PNG pictures for a track, an album or an artist, and keeps the latest one as
 * the shared image. Each Generate method queues its work with Post and fetches the item from the
 * playback manager or the library. It loads background pictures once per item into _cache, gathers
 * credit, album and related-artist text, and hands all of it to ImageGenerator. The rendered
 * bitmap is written as PNG through _UpdateImage, which swaps it into _image and raises Changed
 * before the result is posted back through the caller's context. _shareditem remembers the last
 * requested item so that NotifyShared can report it later, and Destroy releases the held image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex.Sharing;

using NullDate = Zalsabex.NullDate;

namespace Zalsabex.Broker.Sharing
{
    public class ImageShare : SharedRequestProcessor<ImageShare, MediaThread>, Api.ImageShare
    {
        /// <summary>
        /// Gives access to the image store, playback manager and music library that every generator
        /// method draws from.
        /// </summary>
        internal readonly State _state;
        /// <summary>
        /// The current rendered picture. Only _UpdateImage replaces it and only Destroy clears it,
        /// and each of them disposes the previous value first.
        /// </summary>
        TempImage _image;
        /// <summary>
        /// Prepared background images keyed by the item object itself (an album, artist or related
        /// performer). Entries are kept for the life of this object, so sharing the same item again
        /// skips reloading its picture.
        /// </summary>
        Dictionary<object, SharingImages> _cache = new Dictionary<object, SharingImages>();

        /// <summary>
        /// The item named by the most recent Generate request. It is set before rendering, so it
        /// holds that item even if rendering later fails.
        /// </summary>
        object _shareditem;

        public ImageShare(State state)
        {
            _state = state;
        }

        /// <summary>
        /// Handlers are stored through the base class under the static ChangedEvent key rather than
        /// in a field here.
        /// </summary>
        public event Action<Api.ImageShare> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
        /// <summary>
        /// Reads _image through Read, which pairs with the WriteBarrier taken in _UpdateImage
        /// before the swap.
        /// </summary>
        Api.Image Api.ImageShare.Image => Read(self => self._image);

        /// <summary>
        /// Turns the callback-based AddTempImage into a Task, so the generator methods can await
        /// the store and then reply to the client.
        /// </summary>
        Task<Result> _UpdateImage(Meltelio.ImageFormat format, int width, int height, Action<Stream> writetostream)
        {
            var tcs = new TaskCompletionSource<Result>();
            _state.Images.AddTempImage(format, width, height, writetostream, result =>
            {
                if (result.IsSuccess)
                {
                    // The barrier comes before the old image is disposed and replaced, so a reader
                    // going through Read sees either the old value or the new one.
                    WriteBarrier();
                    if (_image != null) _image.Dispose();
                    _image = result.Value;
                    OnChanged();
                }

                // The task completes on failure as well. In that case _image keeps the previous
                // picture and Changed is not raised.
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        /// <summary>
        /// This single static key is shared by all instances and names the event for AddHandler,
        /// RemoveHandler and FireEvent.
        /// </summary>
        static Event<Action<Api.ImageShare>> ChangedEvent = new Event<Action<Api.ImageShare>>();
        internal void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        /// <summary>
        /// Resolves the track, prepares album art, and renders a track picture. cb_result receives
        /// the store result, or NotFound when no track comes back.
        /// </summary>
        public void GenerateTrackImage(GenerateTrackImageParameters p, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                // The track is created under the dummy profile id, with no playback context
                // passed.
                _state.PlaybackManager.CreateTrack(Profile.DummyProfileId, p.Track.TrackId, null, async result =>
                {
                    // Only the first returned entry is used. An empty list is treated like a
                    // failure.
                    if (result.IsSuccess && result.Value.Count > 0)
                    {
                        var track = result.Value[0].Track;
                        _shareditem = track;

                        var waveform_data = Broker.Music.WaveformFormat.Display(_state.Music.Library.GetWaveformForTrack(track.TrackId));

                        // The cache is keyed by the album object, so tracks from the same album
                        // reuse one prepared background.
                        if (!_cache.ContainsKey(track.Album))
                        {
                            Meltelio.Bitmap bg = null;
                            if (track.Album.Image != null)
                            {
                                var res = await LoadImageBitmap(track.Album.Image);
                                if (res.IsSuccess)
                                    bg = res.Value;
                            }
                            // bg is disposed right after it is handed to the constructor, so the
                            // cache entry must not rely on that bitmap afterward. An album without
                            // an image, or whose load failed, is cached with a null background.
                            _cache[track.Album] = new AlbumSharingImages(bg);
                            if (bg != null)
                                bg.Dispose();
                        }

                        // Performers missing from the library are skipped entirely, which keeps
                        // names and roles index-aligned. For example, three credits with the
                        // second missing yield two names and two roles.
                        var artistnames = new List<string>();
                        var artistroles = new List<string>();
                        if (p.Credits != null)
                        {
                            foreach (var credit in p.Credits)
                            {
                                var performer = _state.Music.Library.GetPerformerLite(credit.Performer.PerformerId);
                                if (performer != null)
                                {
                                    artistnames.Add(LocalizationPicker.PickLocalization(performer.LocalizedName, p.LanguagePreferences)?.Text ?? performer.Name);
                                    artistroles.Add(credit.Role);
                                }
                            }
                        }

                        // The final argument tells the generator whether the album carries a
                        // performance date. The cast picks the NullDate comparison.
                        var ret = ImageGenerator.GenTrackImage(track.Album.AlbumId, _cache[track.Album],
                                                               p.TrackTitle, p.ArtistName, p.AlbumTitle,
                                                               p.Quote == null ? null : p.Quote.Quote,
                                                               p.Quote == null ? null : p.Quote.Author,
                                                               p.Date, p.Location,
                                                               waveform_data, artistnames, artistroles, p.Lyrics,
                                                               track.Album.ShowPerformanceDate != (NullDate)null);
                        // ret.Save runs only when the image store calls writetostream, and the
                        // width and height are taken from the rendered bitmap.
                        var res2 = await _UpdateImage(Meltelio.ImageFormat.Png, ret.Width, ret.Height,
                                                      s => ret.Save(s, Meltelio.ImageFormat.Png));
                        // The reply goes through clientcx, the context handed to Post, and not
                        // through the callback's own thread.
                        clientcx.Post(() => cb_result(res2));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(Base.Status.NotFound));
                    }
                });
            });
        }

        /// <summary>
        /// Follows the same steps as GenerateTrackImage, but the album is fetched from the library
        /// and destroyed once rendering ends.
        /// </summary>
        public void GenerateAlbumImage(GenerateAlbumImageParameters p, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                _state.Music.Library.LibraryApi.GetAlbum(p.Album, async result =>
                {
                    if (!result.IsSuccess)
                    {
                        clientcx.Post(() => cb_result(Status.NotFound));
                        return;
                    }
                    var album = result.Value;
                    try
                    {
                        // This is set before the null check, so a null album also clears the item
                        // that NotifyShared would report.
                        _shareditem = album;

                        if (album == null)
                        {
                            clientcx.Post(() => cb_result(Status.NotFound));
                            return;
                        }

                        if (!_cache.ContainsKey(album))
                        {
                            Meltelio.Bitmap bg = null;
                            if (album.Image != null)
                            {
                                var res = await LoadImageBitmap(album.Image);
                                if (res.IsSuccess)
                                    bg = res.Value;
                            }
                            _cache[album] = new AlbumSharingImages(bg);
                            if (bg != null)
                                bg.Dispose();
                        }

                        
                        var artistnames = new List<string>();
                        var artistroles = new List<string>();
                        if (p.Credits != null)
                        {
                            foreach (var credit in p.Credits)
                            {
                                var performer = _state.Music.Library.GetPerformerLite(credit.Performer.PerformerId);
                                if (performer != null)
                                {
                                    artistnames.Add(LocalizationPicker.PickLocalization(performer.LocalizedName, p.LanguagePreferences)?.Text ?? performer.Name);
                                    artistroles.Add(credit.Role);
                                }
                            }
                        }

                        // An explicit ReviewText takes precedence. Otherwise the album's own
                        // review is used only when AddReview is set.
                        var reviewText = p.ReviewText ?? (p.AddReview ? album.Review.Text : null);
                        // The review goes through _RemoveLinks first, so link markup never reaches
                        // the rendered text.
                        var ret = ImageGenerator.GenAlbumImage(album.AlbumId, _cache[album],
                                                               p.AlbumTitle, p.ArtistName, p.Date, 
                                                               p.Quote == null ? null : p.Quote.Quote,
                                                               p.Quote == null ? null : p.Quote.Author,
                                                               p.Rating, artistnames, artistroles, p.Genres, 
                                                               _RemoveLinks(reviewText), null,
                                                               p.Location,
                                                               album.ShowPerformanceDate != (NullDate)null);
                        var res2 = await _UpdateImage(Meltelio.ImageFormat.Png, ret.Width, ret.Height,
                                                      s => ret.Save(s, Meltelio.ImageFormat.Png));
                        clientcx.Post(() => cb_result(res2));
                    }
                    finally
                    {
                        // This runs on every path after a successful fetch, including early
                        // returns and exceptions. The Destroy call is queued with Post rather than
                        // run inline.
                        if (album != null)
                        {
                            Post(()=>album.Destroy());
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Fetches the picture scaled to size 1024, with an optional aspect ratio, and decodes the
        /// returned bytes into a bitmap. A non-success status is passed back unchanged, with no
        /// bitmap.
        /// </summary>
        private async Task<Result<Meltelio.Bitmap>> LoadImageBitmap(Api.Image image, string aspect = null)
        {
            // Callers check only that the image is non-null, so an image without an id surfaces
            // here as an exception inside their async callback.
            if (!image.ImageId.HasValue) { throw new InvalidOperationException("need an imageid for LoadImageBitmap"); }

            var res = await _state.Images.GetImageData(image.ImageId.Value, new ImageScaleSpec { Size = 1024, AspectRatio = aspect });
            if (res.Status != Status.Success) return new Result<Meltelio.Bitmap>(res.Status);

            return new Result<Meltelio.Bitmap>(Meltelio.Bitmap.FromByteBuffer(res.Data, int.MaxValue, int.MaxValue));
        }



        /// <summary>
        /// Renders an artist picture from the artist photo plus the requested albums and similar
        /// performers. Each picture is cached by its own object.
        /// </summary>
        public void GenerateArtistImage(GenerateArtistImageParameters p, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                _state.Music.Library.LibraryApi.GetPerformer(p.Artist, async pres =>
                {
                    // The failing performer result is passed on as a plain Result, so the client
                    // sees the library's own status rather than NotFound.
                    if (!pres.IsSuccess)
                    {
                        clientcx.Post(() => cb_result((Base.Result)pres));
                        return;
                    }
                    var artist = pres.Value;
                    try
                    {
                        _shareditem = artist;

                        if (!_cache.ContainsKey(artist))
                        {
                            Meltelio.Bitmap bg = null;
                            if (artist.Photo != null)
                            {
                                // Artist and related-performer photos are requested at the "4by3"
                                // aspect ratio, while album images use the default.
                                var res = await LoadImageBitmap(artist.Photo, "4by3");
                                if (res.IsSuccess)
                                    bg = res.Value;
                            }

                            _cache[artist] = new ArtistSharingImages(bg);
                            if (bg != null)
                                bg.Dispose();
                        }

                        // Albums that GetAlbumLite cannot find are dropped, which keeps
                        // albumimages and albumtitles the same length.
                        var albumimages = new List<ArtistAlbumSharingImages>();
                        var albumtitles = new List<string>();
                        if (p.Albums != null)
                            foreach (var album in p.Albums)
                            {
                                var lite = _state.Music.Library.GetAlbumLite(album.AlbumId);
                                if (lite != null)
                                {
                                    if (!_cache.ContainsKey(lite))
                                    {
                                        Meltelio.Bitmap bg = null;
                                        if (lite.Image != null)
                                        {
                                            var res = await LoadImageBitmap(lite.Image);
                                            if (res.IsSuccess)
                                                bg = res.Value;
                                        }

                                        _cache[lite] = new ArtistAlbumSharingImages(bg);
                                        if (bg != null)
                                            bg.Dispose();
                                    }
                                    // The cast relies on this key having been cached as
                                    // ArtistAlbumSharingImages, as the branch above does.
                                    albumimages.Add((ArtistAlbumSharingImages)_cache[lite]);
                                    albumtitles.Add(lite.Title);
                                }
                            }

                        // These three lists are filled together for each performer that is found,
                        // so that index i describes the same related artist in all of them.
                        var relatedpics = new List<ArtistRelatedSharingImages>();
                        var relatednames = new List<string>();
                        var relatedtexts = new List<string>();
                        if (p.Similar != null)
                        {
                            foreach (var related in p.Similar)
                            {
                                var relperf = _state.Music.Library.GetPerformerLite(related.Performer.PerformerId);
                                if (relperf != null)
                                {
                                    if (!_cache.ContainsKey(relperf))
                                    {
                                        Meltelio.Bitmap bg = null;
                                        if (relperf.Photo != null)
                                        {
                                            var res = await LoadImageBitmap(relperf.Photo, "4by3");
                                            if (res.IsSuccess)
                                                bg = res.Value;
                                        }

                                        _cache[relperf] = new ArtistRelatedSharingImages(bg);
                                        if (bg != null)
                                            bg.Dispose();
                                    }

                                    string title = relperf.Name;
                                    // The localized name is tried only when preferences exist and
                                    // the localized list is non-empty. Otherwise, or when no match
                                    // is picked, the plain Name is used.
                                    if (p.LanguagePreferences != null && relperf.LocalizedName != null)
                                    {
                                        if (relperf.LocalizedName.List?.Count > 0)
                                        {
                                            title = LocalizationPicker.PickLocalization(relperf.LocalizedName, p.LanguagePreferences)?.Text ?? relperf.Name;
                                        }
                                    }

                                    relatedpics.Add((ArtistRelatedSharingImages)_cache[relperf]);
                                    relatednames.Add(title);
                                    relatedtexts.Add(related.Relationship);
                                }
                            }
                        }

                        // When Contents is null, both the header list and the content list are
                        // passed as null.
                        var ret = ImageGenerator.GenArtistImage(_cache[artist],
                                                                p.ArtistName,
                                                                p.Quote == null ? null : p.Quote.Quote,
                                                                p.Quote == null ? null : p.Quote.Author,
                                                                albumimages, albumtitles, relatedpics,
                                                                relatedtexts,
                                                                relatednames,
                                                                p.Contents?.Select(x => x.Header)?.ToList(),
                                                                p.Contents?.Select(x => x.Content)?.ToList(),
                                                                p.Genres);

                        var res2 = await _UpdateImage(Meltelio.ImageFormat.Png, ret.Width, ret.Height,
                                                      s => ret.Save(s, Meltelio.ImageFormat.Png));
                        clientcx.Post(() => cb_result(res2));
                    }
                    finally
                    {
                        if (artist != null)
                        {
                            Post(()=>artist.Destroy());
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Replaces each "[[target|text]]" link with its text. For example, "Great [[x|band]]
        /// record" becomes "Great band record". A null input, or a result that is empty after
        /// trimming, yields null.
        /// </summary>
        string _RemoveLinks(string review)
        {
            if (review == null) return null;

            var sb = new StringBuilder();
            int i = 0;
            int count = 0;
            while (true)
            {
                // The search is ordinal, so the markers match byte for byte regardless of culture.
                int j = review.IndexOf("[[", i, StringComparison.Ordinal);

                if (j == -1)
                {
                    sb.Append(review.Substring(i));
                    break;
                }

                // The plain text before the link is copied as it is.
                sb.Append(review.Substring(i, j - i));

                int p = review.IndexOf('|', j);
                // A "[[" with no later '|' or "]]" makes the whole review come back untouched and
                // untrimmed.
                if (p == -1) return review;
                int q = review.IndexOf("]]", p, StringComparison.Ordinal);
                if (q == -1) return review;

                // Only the part between '|' and "]]" is kept. In the example, p is just before
                // "band" and q is just after it.
                string t = review.Substring(p + 1, q - p - 1);
                sb.Append(t);

                // Scanning resumes after "]]", so the next search starts past this link.
                i = q + 2;
                count++;
            }

            // Trimming happens only on the rebuilt text, and an all-whitespace result becomes null
            // so that no empty review is passed to the generator.
            review = sb.ToString().Trim();
            if (review == "") review = null;

            return review;
        }


        public void SendToFacebook(Api.Profile profile, ResultCallback cb_result)
        {

        }

        public void SendToTwitter(Api.Profile profile, ResultCallback cb_result)
        {

        }

        public void SendToImgur(Api.Profile profile, ResultCallback cb_result)
        {

        }

        /// <summary>
        /// Reports the item from the last Generate request as a recent "share" for the profile.
        /// When _shareditem is null or of another type, nothing is reported.
        /// </summary>
        public void NotifyShared(Api.Profile profile)
        {
            Post(() =>
            {
                // Each type test selects which named argument of ReportRecent carries the item.
                if (_shareditem is AlbumLite)
                {
                    _state.Music.Library.LibraryApi.ReportRecent(profile.ProfileId, "share", album: _shareditem as AlbumLite);
                }
                else if (_shareditem is TrackLite)
                {
                    _state.Music.Library.LibraryApi.ReportRecent(profile.ProfileId, "share", track: _shareditem as TrackLite);
                }
                else if (_shareditem is PerformerLite)
                {
                    _state.Music.Library.LibraryApi.ReportRecent(profile.ProfileId, "share", performer: _shareditem as PerformerLite);
                }
            });
        }

        /// <summary>
        /// Disposes the held picture on the processor's queue and sets it to null, so the Image
        /// property then reads null. The cached backgrounds are left in place.
        /// </summary>
        public void Destroy()
        {
            Post(() =>
            {
                if (_image != null)
                {
                    _image.Dispose();
                    _image = null;
                }
            });
        }
    }
}
