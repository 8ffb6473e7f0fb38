/*
 * Converts playlist item query criteria to and from a version-1 binary message. Serialize copies
 * the ordering, the text filters and the duplicates flag into a MusicQuery.PlaylistItemCriteria,
 * with enums written as integers, and then encodes it. Deserialize decodes the bytes, rejects any
 * version other than 1, and maps the fields back. Absent ordering values fall back to enum value
 * 0.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music.QueryExtensions;
using Messaging;
using MessagePack;

namespace Zalsabex.Broker.Music
{
    public static class PlaylistItemQueryCriteriaSerializer
    {
        public static PlaylistItemQueryCriteria Deserialize(Library library, byte[] bytes)
        {
            // The cast throws InvalidCastException if the bytes decode to a different message
            // type.
            var req_bq = (MusicQuery.PlaylistItemCriteria)PELRAVIAMessageHelper.DecodeBinaryMessage(bytes);
            // Serialize always writes version 1, so only that version is read back. Anything else
            // throws a FormatException that names the version.
            if (req_bq.Version != 1)
                throw new FormatException("unsupported version for playlist query: " + req_bq.Version);
            // A missing Ordering or Direction becomes enum value 0. A missing TrackOrdering stays
            // null, so the focus query later falls back to track-number order. Text filters are
            // copied as they are, null included.
            var ret = new PlaylistItemQueryCriteria
            {
                Ordering = new PlaylistItemQueryOrdering
                {
                    Ordering = (PlaylistItemOrdering)(req_bq.Ordering ?? 0),
                    TrackOrdering = req_bq.TrackOrdering == null ? null : (TrackOrdering?)req_bq.TrackOrdering,
                    Direction = (OrderingDirection)(req_bq.Direction ?? 0)
                },
                TrackTitleTextFilter = req_bq.TrackTitleTextFilter,
                AlbumTitleTextFilter = req_bq.AlbumTitleTextFilter,
                AlbumPerformedByTextFilter = req_bq.AlbumPerformedByTextFilter,
                TrackMainPerformerTextFilter = req_bq.TrackMainPerformerTextFilter,
                TrackComposerTextFilter = req_bq.TrackComposerTextFilter,
                PathTextFilter = req_bq.PathTextFilter,
                RequireDuplicates = req_bq.RequireDuplicates.FromQueryBoolean()
            };
            return ret;
        }

        public static byte[] Serialize(Library library, PlaylistItemQueryCriteria criteria)
        {
            // A null TrackOrdering is written as null rather than as 0, so Deserialize can tell an
            // unset value apart from the first enum value.
            var req_bq = new MusicQuery.PlaylistItemCriteria
            {
                Version = 1,
                Ordering = ((int)criteria.Ordering.Ordering).ToQueryEnum(),
                TrackOrdering = criteria.Ordering.TrackOrdering == null ? null : (int?)(int)criteria.Ordering.TrackOrdering.Value,
                Direction = ((int)criteria.Ordering.Direction).ToQueryEnum(),
                TrackTitleTextFilter = criteria.TrackTitleTextFilter,
                AlbumTitleTextFilter = criteria.AlbumTitleTextFilter,
                AlbumPerformedByTextFilter = criteria.AlbumPerformedByTextFilter,
                TrackMainPerformerTextFilter = criteria.TrackMainPerformerTextFilter,
                TrackComposerTextFilter = criteria.TrackComposerTextFilter,
                PathTextFilter = criteria.PathTextFilter,
                RequireDuplicates = criteria.RequireDuplicates.ToQueryBoolean()
            };
            var bytes = PELRAVIAMessageHelper.EncodeBinaryMessage(req_bq);
            return bytes;
        }
    }
}
