/*
 * Converts a playlist folder between a binary record and a MusicDb folder. The record holds a
 * version byte, the folder id, the type as one byte, the name, an optional parent id and a
 * timestamp. The byte constructor reads these fields in the same order that WriteTo writes them.
 */
using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Represents a PlaylistFolder as it is stored on disk
    /// </summary>
    public class LoadPlaylistFolder
    {
        public const int Version = 2;

        public Sooid PlaylistFolderId { get; set; }
        public PlaylistFolderType FolderType { get; set; }
        public string Name { get; set; }
        public Sooid? ParentId { get; set; }
        public Int64 Timestamp { get; set; } //raw timestamp from music DB

        public LoadPlaylistFolder(byte[] r)
        {
            int pos = 0;
            // The version must be exactly 2; any other value throws before the rest is read, and
            // no other layout is supported.
            if (Base.BinaryHelper.ReadByte(r, ref pos) != Version)
            {
                throw new Base.InvalidVersionException();
            }
            PlaylistFolderId = Base.BinaryHelper.ReadSooid(r, ref pos);
            FolderType = (Zalsabex.Broker.Api.PlaylistFolderType)Base.BinaryHelper.ReadByte(r, ref pos);
            Name = Base.BinaryHelper.ReadString(r, ref pos);
            ParentId = Base.BinaryHelper.ReadOptionalSooid(r, ref pos);
            Timestamp = Base.BinaryHelper.ReadLong(r, ref pos);
        }

        /// <summary>
        /// The stored Timestamp is taken from the folder's ModificationTime.
        /// </summary>
        public LoadPlaylistFolder(MusicDb.PlaylistFolder folder)
        {
            PlaylistFolderId = folder.PlaylistFolderId;
            // The folder type is converted through Utils.Parse, and WriteTo later narrows it to a
            // single byte.
            FolderType = Base.Utils.Parse<PlaylistFolderType>(folder.PlaylistFolderType);
            Name = folder.Name;
            ParentId = folder.ParentId;
            Timestamp = folder.ModificationTime;
        }

        public void WriteTo(System.IO.Stream ms)
        {
            Base.BinaryHelper.WriteByte(Version, ms);
            Base.BinaryHelper.WriteSooid(PlaylistFolderId, ms);
            Base.BinaryHelper.WriteByte((byte)FolderType, ms);
            Base.BinaryHelper.WriteString(Name, ms);
            Base.BinaryHelper.WriteOptionalSooid(ParentId, ms);
            Base.BinaryHelper.WriteLong(Timestamp, ms);
        }

        /// <summary>
        /// Retains the stream's buffer before the stream is disposed, so the caller receives it
        /// still retained.
        /// </summary>
        public Base.ByteBuffer ToByteBuffer()
        {
            using (var s = new Base.ByteBufferStream())
            {
                WriteTo(s);
                return s.Buffer.Retain();
            }
        }
    }
}
