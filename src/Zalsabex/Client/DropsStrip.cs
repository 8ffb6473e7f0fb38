/*
 * Connects the Drops strip store to the app. It builds cache keys from broker, profile and
 * performer, fetches strips through the library, maps between stored cards and DropEssential, and
 * keeps envelopes in the image cache's inline entries. DropsStripSubscription gives one artist
 * page a watch on that store, while DropsArtistPlayback uses the same Store and Key for its
 * playback session.
 */
using System;
using System.Collections.Generic;
using Base;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

namespace Zalsabex.Client
{
    /// <summary>
    /// Keeps a performer's Drops Essentials strip per broker, profile and performer,
    /// fetched through the library and cached through the image cache.
    /// </summary>
    internal static class DropsStrip
    {
        /// <summary>
        /// The clock gives the store UTC time, and ToEssential turns cards read back from disk into
        /// template objects. The disk adapter catches every exception, so a cache failure reads as
        /// a miss.
        /// </summary>
        public static readonly DropsStripStore<DropEssential, DropsForYou> Store =
            new DropsStripStore<DropEssential, DropsForYou>(
                new ImageCacheDisk(),
                () => DateTime.UtcNow,
                ToEssential,
                128);

        public static string Key(long performerId, Profile profile)
        {
            // Without a broker or profile that part becomes an empty string, so such sessions
            // share one key per performer.
            string brokerId = RootBase.Instance?.Broker?.BrokerId.ToString() ?? "";
            var profileKey = profile != null ? profile.ProfileId.ToString() : "";
            return DropsStripCache.Key(brokerId, profileKey, performerId);
        }

        /// <summary>The Live fetch for one performer, profile and thumbnail count.</summary>
        public static void Fetch(
            Library library,
            long performerId,
            Profile profile,
            int thumbs,
            Action<DropsStripFetch<DropEssential, DropsForYou>> done)
        {
            brooexposure_BROKERLibrary.FetchArtistDrops(library, performerId, profile, thumbs, done);
        }

        public static IReadOnlyList<string> Services(Library library)
        {
            var broker = RootBase.Instance?.Broker;
            // A service counts only once its login has succeeded. The preferred streaming source
            // maps to a lowercase name, or to null for any other source.
            bool qobuz = broker != null && broker.Qobuz?.LoginStatus == LoginStatus.LoginSucceeded;
            bool tidal = broker != null && broker.Tidal?.LoginStatus == LoginStatus.LoginSucceeded;
            var preferred = library?.PreferredStreamingService;
            var streaming = preferred == MediaSource.Qobuz ? "qobuz" :
                preferred == MediaSource.Tidal ? "tidal" :
                (string)null;
            return DropsStripCache.Services(qobuz, tidal, streaming);
        }

        /// <summary>
        /// ToCard and ToEssential copy the same seven fields in opposite directions. A field added
        /// to one must be added to the other, or it is lost on a round trip through the cache.
        /// </summary>
        public static DropsStripCard ToCard(DropEssential e) => new DropsStripCard
        {
            DropId = e.DropId,
            ZalsabexTrackId = e.ZalsabexTrackId,
            DropTrackId = e.DropTrackId,
            Collection = e.Collection,
            CollectionStated = e.CollectionStated,
            ImageUrl = e.ImageUrl,
            ClipLengthMs = e.ClipLengthMs,
        };

        static DropEssential ToEssential(DropsStripCard c) => new DropEssential
        {
            DropId = c.DropId,
            ZalsabexTrackId = c.ZalsabexTrackId,
            DropTrackId = c.DropTrackId,
            Collection = c.Collection,
            CollectionStated = c.CollectionStated,
            ImageUrl = c.ImageUrl,
            ClipLengthMs = c.ClipLengthMs,
        };

        public static void Refresh(Library library, long performerId, Profile profile, string key, Action<bool> done)
        {
            // Refreshes always ask for 12 thumbnails, whatever count the page used when it
            // visited.
            Store.Refresh(key, d => Fetch(library, performerId, profile, 12, d), done);
        }

        /// <summary>Stores compact envelopes through the app's image cache.</summary>
        sealed class ImageCacheDisk : IDropsStripDisk
        {
            /// <summary>
            /// Each disk operation logs and swallows exceptions. Get then returns null, the same as
            /// a missing entry or an absent cache index.
            /// </summary>
            public byte[] Get(string key)
            {
                try
                {
                    return ImageCacheIndex.Instance?.GetInline(key);
                }
                catch (Exception e)
                {
                    Log.WriteWarning("[drops] strip cache read failed: {0}", e.Message);
                    return null;
                }
            }

            public void Put(string key, byte[] bytes)
            {
                try
                {
                    ImageCacheIndex.Instance?.PutInline(key, bytes);
                }
                catch (Exception e)
                {
                    Log.WriteWarning("[drops] strip cache write failed: {0}", e.Message);
                }
            }

            public void Touch(string key)
            {
                try
                {
                    ImageCacheIndex.Instance?.TouchInline(key);
                }
                catch (Exception e)
                {
                    Log.WriteWarning("[drops] strip cache touch failed: {0}", e.Message);
                }
            }
        }
    }

    /// <summary>
    /// One view's claim on a performer's strip while its artist page is open. Cancel
    /// when the page closes.
    /// </summary>
    public sealed class DropsStripSubscription
    {
        readonly Library _library;
        readonly long _performerId;
        readonly Profile _profile;
        readonly DropsStripWatch<DropEssential, DropsForYou> _watch;

        public DropsStripSubscription(Library library, long performerId, Profile profile, Action<DropsStripView<DropEssential, DropsForYou>> show)
        {
            _library = library;
            _performerId = performerId;
            _profile = profile;
            // The key is fixed at construction, so a later profile or broker change does not move
            // this subscription to another key.
            _watch = DropsStrip.Store.Watch(DropsStrip.Key(performerId, profile), show);
        }

        public void method_visit(bool force, int thumbs)
        {
            // Services are recomputed on every visit, so logins that finished since construction
            // are included. The fetch delegate uses the thumbnail count the page passes in.
            DropsStrip.Store.Visit(_watch, DropsStrip.Services(_library), force, d => DropsStrip.Fetch(_library, _performerId, _profile, thumbs, d));
        }

        public void method_leave()
        {
            // Ends the shared playback only if it still belongs to this page's key. The watch
            // stays open until method_cancel.
            DropsArtistPlayback.Leave(_watch.Key);
        }

        public void method_cancel()
        {
            _watch.Dispose();
        }
    }
}
