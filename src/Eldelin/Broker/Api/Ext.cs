/*
 * Defines six persistent identifier types (track, album, performer, work, performance, lyrics)
 * that each turn into a byte array and back, plus two ICustomValue codecs for ProfileData of int
 * and of nullable int. Each id's WriteTo emits a PersistentIdType tag byte, a version byte, then
 * its fields through BinaryHelper. Its reading constructor consumes the same items in the same
 * order from a shared buffer, advancing pos by reference, and throws FormatException on a wrong
 * tag or version. ToBinary and FromBinary wrap these two for a standalone array. The codecs write
 * a count followed by Sooid/value pairs and rebuild a RemoteProfileData with a default-value
 * factory.
 */
namespace Eldelin.Broker.Api
{
    using MusicDb;
    using Broker.Remoting;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Track id carries the most fields of the id types here: besides the broker and library ids it
    /// holds a service track id and an optional signature. Its encoding is therefore longer than
    /// the others and uses its own Track tag.
    /// </summary>
    [ByVal]
    public sealed class PersistentTrackId
    {
        /// <summary>
        /// Starts ExternalTrackIds as an empty list, so a freshly built id can be filled with Add
        /// and written without assigning the list first.
        /// </summary>
        public PersistentTrackId()
        {
            ExternalTrackIds = new System.Collections.Generic.List<System.Sooid>();
        }

        public System.Guid? BrokerId { get; set; }
        public System.Sooid? LibraryTrackId { get; set; }
        public System.Sooid? ServiceTrackId { get; set; }
        public byte[] Signature { get; set; }
        public System.Collections.Generic.IList<System.Sooid> ExternalTrackIds { get; set; }

        /// <summary>
        /// Format version written right after the type tag. The reading constructor accepts only
        /// this exact value, so bytes carrying any other version byte are rejected with
        /// FormatException.
        /// </summary>
        const byte Version = 1;

        /// <summary>
        /// Field order is fixed: tag, version, BrokerId, LibraryTrackId, ServiceTrackId, Signature,
        /// ExternalTrackIds. The reading constructor consumes them in exactly this order, so moving
        /// a field on one side without the other shifts every later read.
        /// </summary>
        public void WriteTo(Stream s)
        {
            BinaryHelper.WriteByte((byte) PersistentIdType.Track, s);
            BinaryHelper.WriteByte(Version, s);
            BinaryHelper.WriteOptionalGuid(BrokerId, s);
            BinaryHelper.WriteOptionalSooid(LibraryTrackId, s);
            BinaryHelper.WriteOptionalSooid(ServiceTrackId, s);
            BinaryHelper.WriteOptionalByteArray(Signature, s);
            BinaryHelper.WriteSooidList(ExternalTrackIds, s);
        }

        /// <summary>
        /// Reads one track id starting at r[pos] and leaves pos just past its last byte, so a
        /// caller can read further values from the same buffer in sequence. The tag is checked
        /// before anything else; bytes from another id type fail here without any field being read.
        /// </summary>
        public PersistentTrackId(byte[] r, ref int pos)
        {
            var type = (PersistentIdType) BinaryHelper.ReadByte(r, ref pos);
            if (type != PersistentIdType.Track)
            {
                throw new System.FormatException($"Unepxected type {type} for PersistentTrackId");
            }

            // The version is checked before any field read, so a layout mismatch is reported as
            // FormatException instead of as misread fields.
            var v = BinaryHelper.ReadByte(r, ref pos);
            if (v != Version)
            {
                throw new System.FormatException($"Unsupported verion {v} for PersistentTrackId");
            }

            // Mirrors WriteTo line for line. This constructor does not create the empty default
            // list; ExternalTrackIds becomes whatever list ReadSooidList returns.
            BrokerId = BinaryHelper.ReadOptionalGuid(r, ref pos);
            LibraryTrackId = BinaryHelper.ReadOptionalSooid(r, ref pos);
            ServiceTrackId = BinaryHelper.ReadOptionalSooid(r, ref pos);
            Signature = BinaryHelper.ReadOptionalByteArray(r, ref pos);
            ExternalTrackIds = BinaryHelper.ReadSooidList(r, ref pos);
        }

        /// <summary>
        /// Writes into a MemoryStream and copies its contents out with ToArray inside the using
        /// block, before the stream is disposed. The array holds exactly what WriteTo emitted, tag
        /// and version included.
        /// </summary>
        public byte[] ToBinary()
        {
            byte[] result;
            using (var ms = new MemoryStream())
            {
                WriteTo(ms);
                result = ms.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Inverse of ToBinary, reading from offset 0. The final position is not returned, so bytes
        /// after the id in bs are neither read nor reported.
        /// </summary>
        public static PersistentTrackId FromBinary(byte[] bs)
        {
            var pos = 0;
            return new PersistentTrackId(bs, ref pos);
        }
    }

    /// <summary>
    /// Album id: tag Album, version, BrokerId, LibraryAlbumId, ExternalAlbumIds; it has no service
    /// id or signature, unlike the track id.
    /// </summary>
    [ByVal]
    public sealed class PersistentAlbumId
    {
        /// <summary>
        /// Starts with an empty external id list so the id is writable as soon as it is built.
        /// </summary>
        public PersistentAlbumId()
        {
            ExternalAlbumIds = new System.Collections.Generic.List<System.Sooid>();
        }

        public System.Guid? BrokerId { get; set; }
        public System.Sooid? LibraryAlbumId { get; set; }
        public System.Collections.Generic.IList<System.Sooid> ExternalAlbumIds { get; set; }

        /// <summary>
        /// Each id class keeps its own Version constant and checks only that one.
        /// </summary>
        const byte Version = 1;

        /// <summary>
        /// Writes the three album fields after the tag and version; the reading constructor must
        /// follow the same order.
        /// </summary>
        public void WriteTo(Stream s)
        {
            BinaryHelper.WriteByte((byte) PersistentIdType.Album, s);
            BinaryHelper.WriteByte(Version, s);
            BinaryHelper.WriteOptionalGuid(BrokerId, s);
            BinaryHelper.WriteOptionalSooid(LibraryAlbumId, s);
            BinaryHelper.WriteSooidList(ExternalAlbumIds, s);
        }

        /// <summary>
        /// Example: bytes from PersistentTrackId.WriteTo begin with the Track tag, so passing them
        /// here throws FormatException at the first byte.
        /// </summary>
        public PersistentAlbumId(byte[] r, ref int pos)
        {
            var type = (PersistentIdType) BinaryHelper.ReadByte(r, ref pos);
            if (type != PersistentIdType.Album)
            {
                throw new System.FormatException($"Unepxected type {type} for PersistentAlbumId");
            }

            var v = BinaryHelper.ReadByte(r, ref pos);
            if (v != Version)
            {
                throw new System.FormatException($"Unsupported verion {v} for PersistentAlbumId");
            }

            // The external list comes from ReadSooidList and replaces no prior list, since this
            // constructor does not create one.
            BrokerId = BinaryHelper.ReadOptionalGuid(r, ref pos);
            LibraryAlbumId = BinaryHelper.ReadOptionalSooid(r, ref pos);
            ExternalAlbumIds = BinaryHelper.ReadSooidList(r, ref pos);
        }

        public byte[] ToBinary()
        {
            byte[] result;
            using (var ms = new MemoryStream())
            {
                WriteTo(ms);
                result = ms.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Reads a single album id from the start of bs; anything after it is ignored.
        /// </summary>
        public static PersistentAlbumId FromBinary(byte[] bs)
        {
            var pos = 0;
            return new PersistentAlbumId(bs, ref pos);
        }
    }

    /// <summary>
    /// Performer id: tag Performer, version, BrokerId, LibraryPerformerId, ExternalPerformerIds,
    /// same shape as the album id.
    /// </summary>
    [ByVal]
    public sealed class PersistentPerformerId
    {
        public PersistentPerformerId()
        {
            ExternalPerformerIds = new System.Collections.Generic.List<System.Sooid>();
        }

        public System.Guid? BrokerId { get; set; }
        public System.Sooid? LibraryPerformerId { get; set; }
        public System.Collections.Generic.IList<System.Sooid> ExternalPerformerIds { get; set; }

        const byte Version = 1;

        /// <summary>
        /// Output order matches the performer reading constructor field by field.
        /// </summary>
        public void WriteTo(Stream s)
        {
            BinaryHelper.WriteByte((byte) PersistentIdType.Performer, s);
            BinaryHelper.WriteByte(Version, s);
            BinaryHelper.WriteOptionalGuid(BrokerId, s);
            BinaryHelper.WriteOptionalSooid(LibraryPerformerId, s);
            BinaryHelper.WriteSooidList(ExternalPerformerIds, s);
        }

        /// <summary>
        /// Consumes one performer id from r at pos and moves pos past it; a non-Performer tag or
        /// another version byte throws FormatException.
        /// </summary>
        public PersistentPerformerId(byte[] r, ref int pos)
        {
            var type = (PersistentIdType) BinaryHelper.ReadByte(r, ref pos);
            if (type != PersistentIdType.Performer)
            {
                throw new System.FormatException($"Unepxected type {type} for PersistentPerformerId");
            }

            var v = BinaryHelper.ReadByte(r, ref pos);
            if (v != Version)
            {
                throw new System.FormatException($"Unsupported verion {v} for PersistentPerformerId");
            }

            BrokerId = BinaryHelper.ReadOptionalGuid(r, ref pos);
            LibraryPerformerId = BinaryHelper.ReadOptionalSooid(r, ref pos);
            ExternalPerformerIds = BinaryHelper.ReadSooidList(r, ref pos);
        }

        public byte[] ToBinary()
        {
            byte[] result;
            using (var ms = new MemoryStream())
            {
                WriteTo(ms);
                result = ms.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Reads from offset 0; any trailing bytes are left unread.
        /// </summary>
        public static PersistentPerformerId FromBinary(byte[] bs)
        {
            var pos = 0;
            return new PersistentPerformerId(bs, ref pos);
        }
    }

    /// <summary>
    /// Work id: tag Work, version, BrokerId, LibraryWorkId, ExternalWorkIds.
    /// </summary>
    [ByVal]
    public sealed class PersistentWorkId
    {
        public PersistentWorkId()
        {
            ExternalWorkIds = new System.Collections.Generic.List<System.Sooid>();
        }

        public System.Guid? BrokerId { get; set; }
        public System.Sooid? LibraryWorkId { get; set; }
        public System.Collections.Generic.IList<System.Sooid> ExternalWorkIds { get; set; }

        const byte Version = 1;

        /// <summary>
        /// Writes tag and version first so the reader can reject mismatched data before reading any
        /// field.
        /// </summary>
        public void WriteTo(Stream s)
        {
            BinaryHelper.WriteByte((byte) PersistentIdType.Work, s);
            BinaryHelper.WriteByte(Version, s);
            BinaryHelper.WriteOptionalGuid(BrokerId, s);
            BinaryHelper.WriteOptionalSooid(LibraryWorkId, s);
            BinaryHelper.WriteSooidList(ExternalWorkIds, s);
        }

        /// <summary>
        /// Reads the work fields in WriteTo's order, advancing the shared pos.
        /// </summary>
        public PersistentWorkId(byte[] r, ref int pos)
        {
            var type = (PersistentIdType) BinaryHelper.ReadByte(r, ref pos);
            if (type != PersistentIdType.Work)
            {
                throw new System.FormatException($"Unepxected type {type} for PersistentWorkId");
            }

            var v = BinaryHelper.ReadByte(r, ref pos);
            if (v != Version)
            {
                throw new System.FormatException($"Unsupported verion {v} for PersistentWorkId");
            }

            BrokerId = BinaryHelper.ReadOptionalGuid(r, ref pos);
            LibraryWorkId = BinaryHelper.ReadOptionalSooid(r, ref pos);
            ExternalWorkIds = BinaryHelper.ReadSooidList(r, ref pos);
        }

        public byte[] ToBinary()
        {
            byte[] result;
            using (var ms = new MemoryStream())
            {
                WriteTo(ms);
                result = ms.ToArray();
            }
            return result;
        }

        public static PersistentWorkId FromBinary(byte[] bs)
        {
            var pos = 0;
            return new PersistentWorkId(bs, ref pos);
        }
    }

    /// <summary>
    /// Performance id: tag Performance, version, BrokerId, LibraryPerformanceId,
    /// ExternalPerformanceIds.
    /// </summary>
    [ByVal]
    public sealed class PersistentPerformanceId
    {
        public PersistentPerformanceId()
        {
            ExternalPerformanceIds = new System.Collections.Generic.List<System.Sooid>();
        }

        public System.Guid? BrokerId { get; set; }
        public System.Sooid? LibraryPerformanceId { get; set; }
        public System.Collections.Generic.IList<System.Sooid> ExternalPerformanceIds { get; set; }

        const byte Version = 1;

        public void WriteTo(Stream s)
        {
            BinaryHelper.WriteByte((byte) PersistentIdType.Performance, s);
            BinaryHelper.WriteByte(Version, s);
            BinaryHelper.WriteOptionalGuid(BrokerId, s);
            BinaryHelper.WriteOptionalSooid(LibraryPerformanceId, s);
            BinaryHelper.WriteSooidList(ExternalPerformanceIds, s);
        }

        /// <summary>
        /// Rejects any tag other than Performance and any version other than the class's own before
        /// reading fields.
        /// </summary>
        public PersistentPerformanceId(byte[] r, ref int pos)
        {
            var type = (PersistentIdType) BinaryHelper.ReadByte(r, ref pos);
            if (type != PersistentIdType.Performance)
            {
                throw new System.FormatException($"Unepxected type {type} for PersistentPerformanceId");
            }

            var v = BinaryHelper.ReadByte(r, ref pos);
            if (v != Version)
            {
                throw new System.FormatException($"Unsupported verion {v} for PersistentPerformanceId");
            }

            BrokerId = BinaryHelper.ReadOptionalGuid(r, ref pos);
            LibraryPerformanceId = BinaryHelper.ReadOptionalSooid(r, ref pos);
            ExternalPerformanceIds = BinaryHelper.ReadSooidList(r, ref pos);
        }

        public byte[] ToBinary()
        {
            byte[] result;
            using (var ms = new MemoryStream())
            {
                WriteTo(ms);
                result = ms.ToArray();
            }
            return result;
        }

        public static PersistentPerformanceId FromBinary(byte[] bs)
        {
            var pos = 0;
            return new PersistentPerformanceId(bs, ref pos);
        }
    }

    /// <summary>
    /// Lyrics id: tag Lyrics, version, BrokerId, LibraryLyricsId, ExternalLyricsIds.
    /// </summary>
    [ByVal]
    public sealed class PersistentLyricsId
    {
        public PersistentLyricsId()
        {
            ExternalLyricsIds = new System.Collections.Generic.List<System.Sooid>();
        }

        public System.Guid? BrokerId { get; set; }
        public System.Sooid? LibraryLyricsId { get; set; }
        public System.Collections.Generic.IList<System.Sooid> ExternalLyricsIds { get; set; }

        const byte Version = 1;

        public void WriteTo(Stream s)
        {
            BinaryHelper.WriteByte((byte) PersistentIdType.Lyrics, s);
            BinaryHelper.WriteByte(Version, s);
            BinaryHelper.WriteOptionalGuid(BrokerId, s);
            BinaryHelper.WriteOptionalSooid(LibraryLyricsId, s);
            BinaryHelper.WriteSooidList(ExternalLyricsIds, s);
        }

        /// <summary>
        /// Reads one lyrics id at pos with the same tag and version checks as the other id types.
        /// </summary>
        public PersistentLyricsId(byte[] r, ref int pos)
        {
            var type = (PersistentIdType) BinaryHelper.ReadByte(r, ref pos);
            if (type != PersistentIdType.Lyrics)
            {
                throw new System.FormatException($"Unepxected type {type} for PersistentLyricsId");
            }

            var v = BinaryHelper.ReadByte(r, ref pos);
            if (v != Version)
            {
                throw new System.FormatException($"Unsupported verion {v} for PersistentLyricsId");
            }

            BrokerId = BinaryHelper.ReadOptionalGuid(r, ref pos);
            LibraryLyricsId = BinaryHelper.ReadOptionalSooid(r, ref pos);
            ExternalLyricsIds = BinaryHelper.ReadSooidList(r, ref pos);
        }

        public byte[] ToBinary()
        {
            byte[] result;
            using (var ms = new MemoryStream())
            {
                WriteTo(ms);
                result = ms.ToArray();
            }
            return result;
        }

        public static PersistentLyricsId FromBinary(byte[] bs)
        {
            var pos = 0;
            return new PersistentLyricsId(bs, ref pos);
        }
    }

    /// <summary>
    /// Codec for ProfileData&lt;int&gt; through ICustomValue: a count, then that many pairs of
    /// Sooid and integer, written and read with RemotingUtils.
    /// </summary>
    public class ProfileData_int_CustomValue : ICustomValue<ProfileData<int>>
    {
        public const int Version = 1;

        /// <summary>
        /// obj.ToArray() takes the entries once, so the count written matches the pairs that
        /// follow. Example: entries (a, 5) and (b, 7) become 2, a, 5, b, 7.
        /// </summary>
        public void WriteTo(ProfileData<int> obj, Stream s)
        {
            var array = obj.ToArray();

            RemotingUtils.WriteInteger(array.Length, s);
            foreach (var item in array)
            {
                RemotingUtils.WriteSooid(item.Item1, s);
                RemotingUtils.WriteInteger(item.Item2, s);
            }
        }

        /// <summary>
        /// Reads the count, then exactly that many pairs in stream order, advancing pos past each.
        /// A negative count makes the array allocation throw OverflowException before any pair is
        /// read. The pairs are wrapped in a RemoteProfileData whose default factory returns 0.
        /// </summary>
        public ProfileData<int> Read(byte[] r, ref int pos)
        {
            var count = RemotingUtils.ReadInteger(r, ref pos);
            var items = new System.Tuple<System.Sooid, int>[count];
            for(var i = 0; i < count; ++i)
            {
                var sooid = RemotingUtils.ReadSooid(r, ref pos);
                var num = RemotingUtils.ReadInteger(r, ref pos);

                items[i] = System.Tuple.Create(sooid, num);
            }

            // int zero
            return new RemoteProfileData<int>(items, () => 0);
        }
    }

    /// <summary>
    /// Same layout as the int codec, but values go through the optional-integer helpers, so an
    /// entry whose value is null keeps it across the round trip.
    /// </summary>
    public class ProfileData_nullint : ICustomValue<ProfileData<int?>>
    {
        public const int Version = 1;

        public void WriteTo(ProfileData<int?> obj, Stream s)
        {
            var array = obj.ToArray();

            RemotingUtils.WriteInteger(array.Length, s);
            foreach (var item in array)
            {
                RemotingUtils.WriteSooid(item.Item1, s);
                RemotingUtils.WriteOptionalInteger(item.Item2, s);
            }
        }

        /// <summary>
        /// Rebuilds the pairs in order and gives RemoteProfileData a factory returning null, where
        /// the int codec's returns 0.
        /// </summary>
        public ProfileData<int?> Read(byte[] r, ref int pos)
        {
            var count = RemotingUtils.ReadInteger(r, ref pos);
            var items = new System.Tuple<System.Sooid, int?>[count];
            for (var i = 0; i < count; ++i)
            {
                var sooid = RemotingUtils.ReadSooid(r, ref pos);
                var num = RemotingUtils.ReadOptionalInteger(r, ref pos);

                items[i] = System.Tuple.Create(sooid, num);
            }

            // null zero
            return new RemoteProfileData<int?>(items, () => null);
        }
    }
}
