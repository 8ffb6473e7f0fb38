using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using MusicDb;
using Eldelin.Msg.Metadata;

namespace Eldelin.Broker.Music
{
    public sealed class LyricsCopyright
    {
        public string[] Regions;
        public string Author;
        public string Publisher;

        public LyricsCopyright( Copyright m )
        {
            Regions = m.Regions.ToArray();
            Author = m.Author;
            Publisher = m.Publisher;
        }

        public LyricsCopyright( Zalsabex.ServiceProxies.MetadataService2.Copyright m )
        {
            Regions = m.regions.ToArray();
            Author = m.author;
            Publisher = m.publisher;
        }
    }

    public class LyricsData : LyricsLiteData
    {
        public string Text { get; private set; }
        public string LRC { get; private set; }

        public LyricsData( Zalsabex.ServiceProxies.MetadataService2.Lyrics metadata )
            : base( metadata )
        {
            Text = metadata.text;
            LRC = metadata.lrc;
            Copyrights = ( from x in metadata.copyrights select new LyricsCopyright( x ) ).ToList();
        }

        public LyricsData( LocalLyrics local, Lyrics metadata, LyricsOverlay overlay )
            : base( local, metadata, overlay )
        {
            if ( metadata != null )
            {
                Text = metadata.Text;
                LRC = metadata.LRC;
                Copyrights = ( from x in metadata.Copyrights select new LyricsCopyright( x ) ).ToList();
            }
            else if ( overlay != null )
            {
                Text = overlay.Text;
                _publisher = overlay.Publisher;
                _author = overlay.Author;
            }
        }

        public void GetCopyright( string country, out string author, out string publisher )
        {
            if ( _publisher != null || _author != null )
            {
                author = _author;
                publisher = _publisher;
                return;
            }

            if ( Copyrights != null && Copyrights.Count > 0 )
            {
                var cur = Copyrights.FirstOrDefault( x => x.Regions.Contains( country ) );
                if ( cur != null )
                {
                    author = cur.Author;
                    publisher = cur.Publisher;
                    return;
                }
            }

            author = null;
            publisher = null;
        }

        private string _publisher;

        private string _author;

        public IList<LyricsCopyright> Copyrights { get; private set; }
    }

    public class LyricsLiteData
    {
        public const byte Version = 5;

        /// <summary>
        /// Only the id and the LRC flag are set; Timestamp and MetadataContentHash stay 0.
        /// </summary>
        public LyricsLiteData( Zalsabex.ServiceProxies.MetadataService2.Lyrics metadata )
        {
            LyricsId = TinySooid.Get( new System.Sooid( metadata.lyricsId ) );
            HasLRC = (metadata.lrc != null);
        }

        public LyricsLiteData( LocalLyrics local, Lyrics metadata, LyricsOverlay overlay )
        {
            // The local row takes precedence, and metadata is used only when there is no local
            // row. In the local branch HasLRC stays false and the hash stays 0. If both are null,
            // every field keeps its default.
            if ( local != null )
            {
                LyricsId = TinySooid.Get( local.LyricsId );
                Timestamp = local.Timestamp ?? 0;
            }
            else if ( metadata != null )
            {
                LyricsId = TinySooid.Get( metadata.LyricsId );
                Timestamp = metadata.Timestamp ?? 0;
                MetadataContentHash = metadata.ContentHash ?? 0;
                HasLRC = (metadata.LRC != null);
            }
        }

        public LyricsLiteData( ByteBuffer bb )
        {
            var r = bb.Data;
            var pos = 0;

            var v = BinaryHelper.ReadByte( r, ref pos );

            // Buffers written under any other Version value are rejected with
            // InvalidVersionException.
            if ( v != Version )
                throw new InvalidVersionException();

            // Four fields, read in the order ToByteBuffer writes them.
            LyricsId = BinaryHelper.ReadLong( r, ref pos );
            Timestamp = BinaryHelper.ReadLong( r, ref pos );
            MetadataContentHash = BinaryHelper.ReadLong( r, ref pos );
            HasLRC = BinaryHelper.ReadBoolean( r, ref pos );
        }

        public void Vacuum( VacuumOperation op )
        {
            op.VisitTinySooid( LyricsId );
        }

        public long LyricsId { get; private set; }
        public long Timestamp { get; private set; }
        public long MetadataContentHash { get; private set; }
        public bool HasLRC { get; private set; }

        /// <summary>
        /// The layout is the Version byte, three longs and a boolean, matching the ByteBuffer
        /// constructor.
        /// </summary>
        public ByteBuffer ToByteBuffer()
        {
            using ( var s = new ByteBufferStream() )
            {
                BinaryHelper.WriteByte( Version, s );
                BinaryHelper.WriteLong( LyricsId, s );
                BinaryHelper.WriteLong( Timestamp, s );
                BinaryHelper.WriteLong( MetadataContentHash, s );
                BinaryHelper.WriteBoolean( HasLRC, s );

                return s.Buffer.Retain();
            }
        }
    }
}
