using System;
using System.Collections.Generic;

namespace Zalsabex.Broker.Music
{
    public static class DropsLicensingRoute
    {
        // The provider a track type belongs to (qobuz 202, tidal 168);
        // any other type belongs to none.
        public static DropsLicensingProvider ProviderForTrackType(byte type)
        {
            if (type == 202) return DropsLicensingProvider.Qobuz;
            if (type == 168) return DropsLicensingProvider.Tidal;
            return DropsLicensingProvider.None;
        }

        // A track belongs to a collection when its type maps to a provider
        // and that provider is the collection's.
        public static bool TrackBelongsTo(string collection, long trackid)
        {
            // The track type is taken from the id itself, so a collection that does not match that
            // type's provider is rejected even when its name is valid.
            var provider = ProviderForTrackType(TinySooid.GetType(trackid));
            return provider != DropsLicensingProvider.None && provider == ProviderFor(collection);
        }

        // The resolved track's type names the provider; the variant is the
        // signed-in collection of that provider with the resolved id. False
        // when the type has no provider, the id is not reportable, or the user
        // is not signed into that provider.
        public static bool TryPickVariant(
            byte resolvedtype,
            string resolvedid,
            IReadOnlyList<string> signedin,
            out string collection,
            out string trackid)
        {
            collection = null;
            trackid = null;
            var provider = ProviderForTrackType(resolvedtype);
            if (provider == DropsLicensingProvider.None) return false;
            // Ids containing ':' are refused here, so a player-style token never reaches a report.
            if (!IsReportableTrackId(resolvedid)) return false;
            // When several collections of the provider are signed in, the first in list order is
            // chosen.
            collection = SignedInCollectionFor(provider, signedin);
            if (collection == null) return false;
            trackid = resolvedid;
            return true;
        }

        // A wire Collection's service — by prefix: "qobuz-drops-weekly",
        // "tidal-drops-weekly"; the library's "" and anything unnamed hold no
        // drop license.
        public static DropsLicensingProvider ProviderFor(string collection)
        {
            if (string.IsNullOrEmpty(collection)) return DropsLicensingProvider.None;
            // Matching is case-insensitive on the prefix alone, so any "qobuz-" or "tidal-"
            // collection counts, not only the weekly feeds.
            if (collection.StartsWith("qobuz-", StringComparison.OrdinalIgnoreCase)) return DropsLicensingProvider.Qobuz;
            if (collection.StartsWith("tidal-", StringComparison.OrdinalIgnoreCase)) return DropsLicensingProvider.Tidal;
            return DropsLicensingProvider.None;
        }

        // A reportable id is a non-blank key without any ':'.
        public static bool IsReportableTrackId(string mediatrackid)
            => !string.IsNullOrWhiteSpace(mediatrackid) && mediatrackid.IndexOf(':') < 0;

        // The consent gate, decided per owner before any session is made:
        // a stated variant (Collection + MediaTrackId) on a reportable id,
        // whose service the owner is signed into — anything else gets no
        // session and no resolution.
        public static DropsLicensingProvider StatedProvider(
            bool collectionstated,
            string collection,
            string mediatrackid,
            IReadOnlyList<string> signedin)
        {
            // An unstated variant is refused even when its fields look valid, because only a
            // feed-stated pair counts as consent.
            if (!collectionstated || !IsReportableTrackId(mediatrackid)) return DropsLicensingProvider.None;
            var provider = ProviderFor(collection);
            // The provider is returned only when the owner holds a signed-in collection for it;
            // the collection string itself is not returned.
            return SignedInCollectionFor(provider, signedin) != null ? provider : DropsLicensingProvider.None;
        }

        // The first signed-in collection of the provider, or null when the
        // provider is none or the user is not signed into it.
        public static string SignedInCollectionFor(
            DropsLicensingProvider provider,
            IReadOnlyList<string> signedin)
        {
            if (provider == DropsLicensingProvider.None || signedin == null) return null;
            foreach (var collection in signedin)
            {
                if (ProviderFor(collection) == provider) return collection;
            }
            return null;
        }

        // Both fields present.
        public static bool PlaybackStatesVariant(string collection, string mediatrackid)
            => !string.IsNullOrEmpty(collection) && !string.IsNullOrEmpty(mediatrackid);
    }
}
