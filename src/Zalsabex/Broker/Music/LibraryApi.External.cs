/*
 * Answers discovery requests about an album or a classical work by asking the metadata service for
 * recommendations and reporting the outcome through a callback. Every method does its work inside
 * Post and hands each outcome, success or failure, back through the client context's Post rather
 * than calling the callback directly. Each method first checks that the config supports discovery
 * features. It then needs a recommendation context with collections before it queries the service,
 * and all but the timeline lookup also need a nonzero first source id. Successful album results
 * are mapped onto library albums and filtered with IsRecommendable for the given profile, while
 * the timeline and work lookups fall back to searching the local library when the recommendation
 * context has no collections.
 */
using System;
using System.Linq;
using Base;
using Messaging;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Music;

public partial class LibraryApi
{
    /// <summary>
    /// Reports albums similar to the given album. If discovery is unsupported, the recommendation
    /// context is empty, or the album's first source id is 0, the result is Status.NotFound; a
    /// failed service call passes its own result through unchanged.
    /// </summary>
    public void DiscoverAlbumsBecauseYouLikedAlbum(AlbumLite album, Sooid profileid, ResultCallback<OneBox_SimilarAlbums> cb_result)
    {
        Post(async clientcx =>
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(() => cb_result(Status.NotFound));
                return ;
            }
            // FirstOrDefault yields 0 when the album has no source ids, and the next check treats
            // 0 as an album the service cannot be asked about.
            var album_source_id = album.GetSourceIds().FirstOrDefault();
            if (_library.State.Metadata.RecommendationContext.Collections.Count > 0 && album_source_id != 0)
            {
                var result = await _library.State.Metadata.Discover_AlbumSimilarAlbums(_library.State.Metadata.RecommendationContext,
                    album_source_id, profileid, ContentPreferencesString);
                if (result.IsSuccess)
                {
                    var ret = result.Value;
                    // The returned albums are replaced by their library mappings and then
                    // filtered, so the callback sees only albums that IsRecommendable accepts for
                    // this profile. The count can drop, even to zero, and that is still reported
                    // as success.
                    ret.Albums = _library.MapToLibrary(ret.Albums).Where(a => this.IsRecommendable(profileid, a)).ToDataList();
                    clientcx.Post(() => cb_result(ret));
                }
                else
                {
                    clientcx.Post(() => cb_result(result));
                }
            }
            else
            {
                clientcx.Post(() => cb_result(Status.NotFound));
            }
        });
    }
    
    /// <summary>
    /// Follows the same flow as the similar-albums lookup, but asks the service for albums from the
    /// same date range.
    /// </summary>
    public void DiscoverAlbumsMoreFromDateRange(AlbumLite album, Sooid profileid, ResultCallback<OneBox_MoreFromDateRange> cb_result)
    {
        Post(async clientcx =>
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(() => cb_result(Status.NotFound));
                return ;
            }
            var album_source_id = album.GetSourceIds().FirstOrDefault();
            if (_library.State.Metadata.RecommendationContext.Collections.Count > 0 && album_source_id != 0)
            {
                var result = await _library.State.Metadata.Discover_AlbumMoreFromDateRange(_library.State.Metadata.RecommendationContext,
                    album_source_id, profileid, ContentPreferencesString);
                if (result.IsSuccess)
                {
                    var ret = result.Value;
                    ret.Albums = _library.MapToLibrary(ret.Albums).Where(a => this.IsRecommendable(profileid, a)).ToDataList();
                    clientcx.Post(() => cb_result(ret));
                }
                else
                {
                    clientcx.Post(() => cb_result(result));
                }
            }
            else
            {
                clientcx.Post(() => cb_result(Status.NotFound));
            }
        });
    }
    
    /// <summary>
    /// Follows the same flow, but the service returns a list of genre groups, and each group's
    /// Albums are mapped and filtered in place.
    /// </summary>
    public void DiscoverAlbumsMoreFromGenre(AlbumLite album, Sooid profileid, ResultCallback<DataList<OneBox_MoreFromGenre>> cb_result)
    {
        Post(async clientcx =>
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(() => cb_result(Status.NotFound));
                return ;
            }
            var album_source_id = album.GetSourceIds().FirstOrDefault();
            if (_library.State.Metadata.RecommendationContext.Collections.Count > 0 && album_source_id != 0)
            {
                var result = await _library.State.Metadata.Discover_AlbumMoreFromGenre(_library.State.Metadata.RecommendationContext,
                    album_source_id, profileid, ContentPreferencesString);
                if (result.IsSuccess)
                {
                    foreach (var ret in result.Value)
                        ret.Albums = _library.MapToLibrary(ret.Albums).Where(a => this.IsRecommendable(profileid, a)).ToDataList();
                    // The list whose groups were just changed is wrapped in a new success result,
                    // so the callback receives the filtered albums.
                    clientcx.Post(() => cb_result(new Result<DataList<OneBox_MoreFromGenre>>(result.Value)));
                }
                else
                {
                    clientcx.Post(() => cb_result(result));
                }
            }
            else
            {
                clientcx.Post(() => cb_result(Status.NotFound));
            }
        });
    }
    
    /// <summary>
    /// The context and the source id are checked separately here, so only an empty recommendation
    /// context leads to the local fallback; a zero source id ends as NotFound.
    /// </summary>
    public void DiscoverAlbumsAlbumTimeline(AlbumLite album, Sooid profileid, ResultCallback<TimelineAlbums> cb_result)
    {
        Post(async clientcx =>
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(() => cb_result(Status.NotFound));
                return ;
            }
            if (_library.State.Metadata.RecommendationContext.Collections.Count > 0)
            {
                var album_source_id = album.GetSourceIds().FirstOrDefault();
                if (album_source_id != 0)
                {
                    var result = await _library.State.Metadata.Discover_AlbumTimelineAlbums(_library.State.Metadata.RecommendationContext,
                        album_source_id, profileid, ContentPreferencesString);
                    
                    if (result.IsSuccess)
                    {
                        // After mapping and filtering, Select swaps in the caller's own album
                        // object for any entry whose AlbumId matches one of that album's source
                        // ids. For example, if the album has source ids {42} and the timeline
                        // holds an album with AlbumId 42, that entry becomes the passed album.
                        result.Value.Albums = _library.MapToLibrary(result.Value.Albums).Where(a => this.IsRecommendable(profileid, a)).Select(a =>
                        {
                            return album.GetSourceIds().Any(x => x == a.AlbumId) ? album : a;
                        }).ToDataList();
                        clientcx.Post(() => cb_result(result.Value));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(result));
                    }
                }
                else
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                }
            }
            else if (album.MainPerformers.Count == 1 && !album.IsVariousArtists)
            {
                // Collects library albums by that same single performer, most popular first, with
                // a missing popularity counted as 0.
                var a = _library.Albums.Where(x => x.MainPerformers.Count == 1 && !x.IsVariousArtists 
                                                              && x.MainPerformers.First.PerformerId == album.MainPerformers[0].PerformerId
                                                              ).OrderByDescending(x => x.Popularity ?? 0).ToList();
                // IsFallback marks the list as built from the local library rather than returned
                // by the service.
                var ret = new TimelineAlbums { Albums = a.Select<LibraryAlbum, AlbumLite>(x => x).ToDataList(), IsFallback = true };
                clientcx.Post(() => cb_result(ret));
            }
            else
            {
                clientcx.Post(() => cb_result(Status.NotFound));
            }
        });
    }
    
    /// <summary>
    /// Finds albums related to a classical work: the works of its form from the service, or
    /// local albums that contain the work.
    /// </summary>
    public void DiscoverAlbumsFromWorkDiscography(WorkLite work, Sooid profileid, ResultCallback<OneBox_WorksByForm> cb_result)
    {
        // Unlike the album lookups, this lambda is not async, so the service call below is waited
        // on through its Result property.
        Post(clientcx =>
        {
            if (!_library.State.Config.DiscoveryFeaturesSupported)
            {
                clientcx.Post(() => cb_result(Status.NotFound));
                return ;
            }
            
            var work_source_id = work.GetSourceIds().FirstOrDefault();
            if (_library.State.Metadata.RecommendationContext.Collections.Count > 0 && work_source_id != 0)
            {
                // Unlike the album lookups, this call passes no ContentPreferencesString, and the
                // returned works are not filtered with IsRecommendable.
                var result = _library.State.Metadata.Discover_WorkMoreForm(_library.State.Metadata.RecommendationContext,
                    work_source_id, profileid).Result;
                
                if (result.IsSuccess)
                {
                    // The works of the same form are mapped onto the library, as GetOneBoxWorkMoreForm
                    // does.
                    result.Value.Works = _library.MapToLibrary(result.Value.Works);
                
                    clientcx.Post(() => cb_result(result.Value));
                }
                else
                {
                    clientcx.Post(() => cb_result(result));
                }
            }
            else
            {
                // The fallback looks for the library work that carries the same first source id.
                // If no work matches, the outcome is NotFound.
                var work_full = _library.Works.FirstOrDefault(x => x.GetSourceIds().Contains(work_source_id));
                if (work_full != null)
                {
                    // An album qualifies when any of its tracks has a performance whose Work
                    // equals the found work; tracks without a performance are skipped by the
                    // null-conditional. Albums are sorted by popularity, with null counted as 0.
                    var ret = _library.Albums.Where(a => a.Tracks.Any(t => t.Performance?.Work == work_full))
                                      .OrderByDescending(x => x.Popularity ?? 0).Select<LibraryAlbum, AlbumLite>(x => x).ToDataList();
                    
                    // The heading is "Composers: Title". For example, a work with composer
                    // "Bach" and title "Mass in B minor" gives "Bach: Mass in B minor".
                    clientcx.Post(() => cb_result(new OneBox_WorksByForm { RecommendedAlbums = ret, Form = $"{string.Join(", ", work_full.Composers.Select(x => x.Name))}: {work_full.Title}" }));
                }
                else
                {
                    // Reached when neither the service path applies nor a library work matches the
                    // source id.
                    clientcx.Post(() => cb_result(Status.NotFound));
                }
            }
        });
    }
}
