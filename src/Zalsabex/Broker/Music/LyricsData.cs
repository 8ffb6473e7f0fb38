namespace Zalsabex.Broker.Music
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Base;

    using Eldelin.Msg.Metadata;

    public sealed class LyricsCopyright
    {
        public string[] Regions;
        public string Author;
        public string Publisher;

        public LyricsCopyright(Copyright m)
        {
            // ToArray makes a new array, so later changes to the source region list do not show
            // here.
            Regions = m.Regions.ToArray();
            Author = m.Author;
            Publisher = m.Publisher;
        }

        public LyricsCopyright(Zalsabex.ServiceProxies.MetadataService2.Copyright m)
        {
            Regions = m.regions.ToArray();
            Author = m.author;
            Publisher = m.publisher;
        }
    }

    public class LyricsData : LyricsLiteData
    {
        string _publisher;
        string _author;

        /// <summary>
        /// Text and LRC are kept here, while the stored byte form holds only the fields in
        /// LyricsLiteData.
        /// </summary>
        public LyricsData(Zalsabex.ServiceProxies.MetadataService2.Lyrics metadata) : base(metadata)
        {
            Text = metadata.text;
            LRC = metadata.lrc;

            Copyrights = metadata.copyrights
                                 .Select(x => new LyricsCopyright(x))
                                 .ToList();
        }
        public LyricsData(MusicDb.LocalLyrics local, Lyrics metadata, MusicDb.LyricsOverlay overlay ) : base( local, metadata, overlay )
        {
            // Metadata takes precedence over the overlay. Only the overlay path sets the explicit
            // author and publisher.
            if( metadata != null ) {
                Text = metadata.Text;
                LRC = metadata.LRC;
                Copyrights = ( from x in metadata.Copyrights
                              select new LyricsCopyright( x ) ).ToList();
            }
            else if( overlay != null ) {
                // The overlay gives no LRC, so LRC stays null on this path.
                Text = overlay.Text;
                _publisher = overlay.Publisher;
                _author = overlay.Author;
            }
        }

        public string Text { get; private set; }
        public string LRC { get; private set; }

        public void GetCopyright( string country, out string author, out string publisher )
        {
            // An explicit overlay author or publisher overrides any region lookup, even when only
            // one of them is set.
            if( _publisher != null || _author != null ) {
                // A null _author with a set _publisher still returns here with a null author.
                author = _author;
                publisher = _publisher;
                return;
            }
            if( Copyrights != null && Copyrights.Count > 0 ) {
                // Takes the first entry whose Regions contains the country, matched exactly and
                // case-sensitively.
                var copyright = Copyrights.FirstOrDefault( x => x.Regions.Contains( country ) );
                if( copyright != null ) {
                    author = copyright.Author;
                    publisher = copyright.Publisher;
                    return;
                }
            }
            author = null;
            publisher = null;
        }

        public IList<LyricsCopyright> Copyrights { get; private set; }
    }

    /// <summary>
    /// The lyrics fields stored in the compact byte form, led by a version byte.
    /// </summary>
    public class LyricsLiteData
    {
        public const byte Version = 5;

        public LyricsLiteData(Zalsabex.ServiceProxies.MetadataService2.Lyrics metadata)
        {
            // The string id goes through a Sooid before TinySooid.Get gives the long kept in
            // LyricsId; Timestamp and MetadataContentHash stay 0 on this path.
            LyricsId =  TinySooid.Get(  new Sooid(metadata.lyricsId));
            HasLRC = metadata.lrc != null;
        }

        public LyricsLiteData(MusicDb.LocalLyrics local, Lyrics metadata, MusicDb.LyricsOverlay overlay)
        {
            // The local record takes precedence. When it is used, MetadataContentHash and HasLRC
            // are left at their defaults, 0 and false.
            if( local != null ) {
                LyricsId =  TinySooid.Get(  local.LyricsId);
                // A missing local timestamp becomes 0.
                Timestamp = local.Timestamp.GetValueOrDefault();
            }
            else if( metadata != null ) {
                LyricsId =  TinySooid.Get(  metadata.LyricsId);
                Timestamp = metadata.Timestamp.GetValueOrDefault();
                MetadataContentHash = metadata.ContentHash.GetValueOrDefault();
                HasLRC = metadata.LRC != null;
            }
        }

        /// <summary>
        /// Throws InvalidVersionException when the stored version differs from Version.
        /// </summary>
        public LyricsLiteData(ByteBuffer bb)
        {
            var bytes = bb.Data;
            var pos = 0;
            // Layout after the version byte: LyricsId, Timestamp and MetadataContentHash as longs,
            // then HasLRC as a boolean, in the order ToByteBuffer writes them.
            var version = BinaryHelper.ReadByte(bytes, ref pos);
            if (version != Version)
            {
                throw new InvalidVersionException();
            }
            LyricsId = BinaryHelper.ReadLong( bytes, ref pos);
            Timestamp = BinaryHelper.ReadLong(bytes, ref pos);
            MetadataContentHash = BinaryHelper.ReadLong(bytes, ref pos);
            HasLRC = BinaryHelper.ReadBoolean(bytes, ref pos);
        }

        public void Vacuum(VacuumOperation op)
        {
            // LyricsId is the only TinySooid-derived field, so it is the only value visited.
            op.VisitTinySooid(LyricsId);
        }

        public long LyricsId { get; private set; }
        public long Timestamp { get; private set; }
        public long MetadataContentHash { get; private set; }
        public bool HasLRC { get; private set; }

        public ByteBuffer ToByteBuffer()
        {
            using (var s = new ByteBufferStream())
            {
                // This order must match the ByteBuffer constructor; a change in layout needs a new
                // Version so older bytes are rejected instead of misread.
                BinaryHelper.WriteByte(Version, s);
                BinaryHelper.WriteLong(LyricsId, s);
                BinaryHelper.WriteLong(Timestamp, s);
                BinaryHelper.WriteLong(MetadataContentHash, s);
                BinaryHelper.WriteBoolean(HasLRC, s);
                return s.Buffer.Retain();
            }
        }
    }

    public class PerformerRelationshipData
    {
        public PerformerRelationshipData(PerformerRelationship rel)
        {
            RelationshipType = rel.RelationshipType;
            // The performer id is stored as the long from TinySooid.Get, and that long is what
            // Equals compares.
            PerformerId = TinySooid.Get(rel.PerformerId);
        }

        public PerformerRelationshipType RelationshipType { get; private set; }
        public long PerformerId { get; private set; }

        /// <summary>
        /// Equal when both the performer and the relationship type match; the hash code combines
        /// the same two fields.
        /// </summary>
        public override bool Equals(object o)
        {
            var r = o as PerformerRelationshipData;
            return r != null &&
                   r.PerformerId == PerformerId &&
                   r.RelationshipType == RelationshipType;
        }

        public override int GetHashCode()
        {
            // XOR of the two field hashes; objects that Equals calls equal have the same fields
            // and so the same hash.
            return RelationshipType.GetHashCode() ^
                   PerformerId.GetHashCode();
        }
    }

    public class RelatedUrlData
    {
        public RelatedUrlData(Eldelin.Msg.Metadata.RelatedUrl rel)
        {
            // ToApi converts the message type to the API enum before it is stored.
            Type = rel.Type.ToApi();
            Url = rel.Url;
        }

        public RelatedUrlData(Zalsabex.ServiceProxies.MetadataService2.Reference rel)
        {
            // Any type string that fails to parse becomes Misc.
            try
            {
                Type = Base.Utils.Parse<Api.RelatedUrlType>(rel.type);
            }
            catch
            {
                // The bare catch turns any exception from Parse, including one from a null type
                // string, into Unknown.
                Type = Api.RelatedUrlType.Unknown;
            }
            Url = rel.url;
        }

        public Api.RelatedUrlType Type { get; private set; }
        public string Url { get; private set; }

        public Api.RelatedUrl ToApi()
        {
            return new Api.RelatedUrl
                   {
                       Url = Url,
                       Type = Type,
                   };
        }

        public override bool Equals(object o)
        {
            var r = o as RelatedUrlData;
            // String == compares by ordinal value, so URLs that differ only in letter case are not
            // equal.
            return r != null &&
                   r.Url == Url &&
                   r.Type == Type;
        }

        public override int GetHashCode()
        {
            // Throws when Url is null.
            return Type.GetHashCode() ^
                   Url.GetHashCode();
        }
    }
}
