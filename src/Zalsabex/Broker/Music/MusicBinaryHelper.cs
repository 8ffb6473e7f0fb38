/*
 * Serializes library metadata to a Stream and reads it back from a byte array, with a ref cursor
 * pos that each reader advances past the bytes it consumes. Every Write method has a matching Read
 * method that must take the same fields in the same order, because the stream has no field tags or
 * lengths per record. Lists are written as an integer count followed by each element, and optional
 * values are mostly written as a boolean presence flag followed by the value. SHA-1 hashes are
 * written as raw 20-byte blocks, and most other encoding is delegated to BinaryHelper primitives.
 */
using System;
using System.IO;
using System.Linq;
using Base;

namespace Zalsabex.Broker.Music
{
    internal static class MusicBinaryHelper
    {
        public static InstrumentationData ReadOptionalInstrumentation(byte[] r, ref int pos)
        {
            // The presence flag is read first; if it is false nothing more is consumed and null is
            // returned.
            bool exists = BinaryHelper.ReadBoolean(r, ref pos);
            return exists ? new InstrumentationData(r, ref pos) : null;
        }

        public static void WriteOptionalInstrumentation(InstrumentationData i, Stream ms)
        {
            // The flag is written even for null, and the body only when non-null, which is the
            // layout ReadOptionalInstrumentation expects.
            BinaryHelper.WriteBoolean(i!=null, ms);
            i?.WriteTo(ms);
        }
        
        /// <summary>
        /// There is no presence flag here, so the caller must know a value was written; mixing this
        /// with the optional form misaligns every later read.
        /// </summary>
        public static InstrumentationData ReadInstrumentation(byte[] r, ref int pos)
        {
            return new InstrumentationData(r, ref pos);
        }

        /// <summary>
        /// Unlike the optional form, i must be non-null.
        /// </summary>
        public static void WriteInstrumentation(InstrumentationData i, Stream ms)
        {
            i.WriteTo(ms);
        }

        /// <summary>
        /// Layout is count then each entry; a null list fails at list.Length, so callers pass an
        /// empty array instead.
        /// </summary>
        internal static void WriteCatalogNumberList(CatalogNumberData[] list, Stream ms)
        {
            var len = list.Length;
            BinaryHelper.WriteInteger(len, ms);
            for (int i = 0; i < len; ++i)
            {
                WriteCatalogNumber(list[i], ms);
            }
        }

        internal static CatalogNumberData[] ReadCatalogNumberList(byte[] r, ref int pos)
        {
            var len = BinaryHelper.ReadInteger(r, ref pos);
            // A zero count returns the shared empty array rather than allocating a new one.
            if (len == 0)
            {
                return Array.Empty<CatalogNumberData>();
            }
            var retval = new CatalogNumberData[len];
            for (int i = 0; i < len; ++i)
            {
                retval[i] = ReadCatalogNumber(r, ref pos);
            }
            return retval;
        }

        /// <summary>
        /// Object initializers run in textual order, so the reads happen as SystemName, Number,
        /// IsPartial, mirroring WriteCatalogNumber.
        /// </summary>
        static CatalogNumberData ReadCatalogNumber(byte[] r, ref int pos)
        {
            return new CatalogNumberData
            {
                    SystemName = BinaryHelper.ReadString(r, ref pos),
                    Number = BinaryHelper.ReadString(r, ref pos),
                    IsPartial = BinaryHelper.ReadBoolean(r, ref pos)
            };
        }

        static void WriteCatalogNumber(CatalogNumberData cat, Stream ms)
        {
            BinaryHelper.WriteString(cat.SystemName, ms);
            BinaryHelper.WriteString(cat.Number, ms);
            BinaryHelper.WriteBoolean(cat.IsPartial, ms);
        }

        internal static void WriteDiscOverlayList(DiscOverlayData[] list, Stream ms)
        {
            var len = list.Length;
            BinaryHelper.WriteInteger(len, ms);
            for (int i = 0; i < len; ++i)
            {
                WriteDiscOverlay(list[i], ms);
            }
        }
        
        internal static DiscOverlayData[] ReadDiscOverlayList(byte[] r, ref int pos)
        {
            var len = BinaryHelper.ReadInteger(r, ref pos);
            if (len == 0)
            {
                return Array.Empty<DiscOverlayData>();
            }
            var retval = new DiscOverlayData[len];
            for (int i = 0; i < len; ++i)
            {
                retval[i] = ReadDiscOverlay(r, ref pos);
            }
            return retval;
        }

        /// <summary>
        /// Thirteen fields are read in initializer order and must match WriteDiscOverlay one for
        /// one; inserting, removing or reordering a field on only one side shifts every later value
        /// in the stream.
        /// </summary>
        static DiscOverlayData ReadDiscOverlay(byte[] r, ref int pos)
        {
            return new DiscOverlayData
                   {
                           MediaNumber = BinaryHelper.ReadInteger(r, ref pos),
                           AnchorTrackIds = BinaryHelper.ReadLongArray(r, ref pos),
                           ClearBaseTitle = BinaryHelper.ReadBoolean(r, ref pos),
                           PreferLocalTitle = BinaryHelper.ReadOptionalBoolean(r, ref pos),
                           Title = BinaryHelper.ReadOptionalString(r, ref pos),
                           ClearBaseReleaseDate = BinaryHelper.ReadBoolean(r, ref pos),
                           PreferLocalReleaseDate = BinaryHelper.ReadOptionalBoolean(r, ref pos),
                           ReleaseDate = ReadNullDateValue(r, ref pos),
                           ClearBaseLink = BinaryHelper.ReadBoolean(r, ref pos),
                           LinkAlbumId = BinaryHelper.ReadOptionalLong(r, ref pos),
                           ClearBaseImage = BinaryHelper.ReadBoolean(r, ref pos),
                           ImageId = BinaryHelper.ReadOptionalLong(r, ref pos),
                           PreferLocalImage = BinaryHelper.ReadOptionalBoolean(r, ref pos)
                   };
        }

        static void WriteDiscOverlay(DiscOverlayData disc, Stream ms)
        {
            BinaryHelper.WriteInteger(disc.MediaNumber, ms);
            // The anchor track ids go through BinaryHelper's long-array encoding, so their count
            // prefix is handled there rather than here.
            BinaryHelper.WriteLongArray(disc.AnchorTrackIds, ms);
            BinaryHelper.WriteBoolean(disc.ClearBaseTitle, ms);
            BinaryHelper.WriteOptionalBoolean(disc.PreferLocalTitle, ms);
            BinaryHelper.WriteOptionalString(disc.Title, ms);
            BinaryHelper.WriteBoolean(disc.ClearBaseReleaseDate, ms);
            BinaryHelper.WriteOptionalBoolean(disc.PreferLocalReleaseDate, ms);
            // The release date uses this file's ulong packing rather than an optional wrapper, so
            // no presence flag is written before it.
            WriteNullDateValue(disc.ReleaseDate, ms);
            BinaryHelper.WriteBoolean(disc.ClearBaseLink, ms);
            BinaryHelper.WriteOptionalLong(disc.LinkAlbumId, ms);
            BinaryHelper.WriteBoolean(disc.ClearBaseImage, ms);
            BinaryHelper.WriteOptionalLong(disc.ImageId, ms);
            BinaryHelper.WriteOptionalBoolean(disc.PreferLocalImage, ms);
        }

        internal static void WriteCreditList(CreditData[] list, Stream ms)
        {
            var len = list.Length;
            BinaryHelper.WriteInteger(len, ms);
            for (int i = 0; i < len; ++i)
            {
                WriteCredit(list[i], ms);
            }
        }

        internal static CreditData[] ReadCreditList(byte[] r, ref int pos)
        {
            var len = BinaryHelper.ReadInteger(r, ref pos);
            if (len == 0)
            {
                return Array.Empty<CreditData>();
            }
            var retval = new CreditData[len];
            for (int i = 0; i < len; ++i)
            {
                retval[i] = ReadCredit(r, ref pos);
            }
            return retval;
        }

        static CreditData ReadCredit(byte[] r, ref int pos)
        {
            return new CreditData
                   {
                           Role = BinaryHelper.ReadString(r, ref pos),
                           PerformerId = BinaryHelper.ReadLong(r, ref pos),
                           Type = (Broker.Api.CreditType) BinaryHelper.ReadByte(r, ref pos)
                   };
        }

        static void WriteCredit(CreditData credit, Stream ms)
        {
            BinaryHelper.WriteString(credit.Role, ms);
            BinaryHelper.WriteLong(credit.PerformerId, ms);
            BinaryHelper.WriteByte((byte) credit.Type, ms);
        }

        /// <summary>
        /// This is private and has no presence flag, so it is reached only through
        /// ReadOptionalTrackRights.
        /// </summary>
        static TrackRightsData ReadTrackRights(byte[] r, ref int pos)
        {
            return new TrackRightsData
                   {
                           AllowStreaming = BinaryHelper.ReadBoolean(r, ref pos),
                           StreamingStartDate = BinaryHelper.ReadOptionalDateTime(r, ref pos),
                           StreamingEndDate = BinaryHelper.ReadOptionalDateTime(r, ref pos)
                   };
        }

        static void WriteTrackRights(TrackRightsData data, Stream ms)
        {
            BinaryHelper.WriteBoolean(data.AllowStreaming, ms);
            BinaryHelper.WriteOptionalDateTime(data.StreamingStartDate, ms);
            BinaryHelper.WriteOptionalDateTime(data.StreamingEndDate, ms);
        }

        public static void WriteOptionalTrackRights(TrackRightsData data, Stream ms)
        {
            // Writes flag true with the three fields, or false alone; the reader relies on this to
            // decide whether to read the fields.
            BinaryHelper.WriteBoolean(data != null, ms);
            if (data != null)
            {
                WriteTrackRights(data, ms);
            }
        }

        public static TrackRightsData ReadOptionalTrackRights(byte[] r, ref int pos)
        {
            bool exists = BinaryHelper.ReadBoolean(r, ref pos);
            return exists ? ReadTrackRights(r, ref pos) : null;
        }
        
        internal static Broker.Api.PerformerType ReadPerformerType(byte[] r, ref int pos)
        {
            // The performer type is stored through ReadInteger rather than a byte, unlike
            // CreditType, and is cast without a range check.
            return (Broker.Api.PerformerType) BinaryHelper.ReadInteger(r, ref pos);
        }

        internal static void WritePerformerType(Broker.Api.PerformerType performerType, Stream ms)
        {
            BinaryHelper.WriteInteger((int) performerType, ms);
        }
        
        internal static NullDateValue ReadNullDateValue(byte[] r, ref int pos)
        {
            ulong value = BinaryHelper.ReadULong(r, ref pos);
            return NullDateValue.FromBinary(value);
        }

        /// <summary>
        /// A false flag yields YearRangeValue.Empty with nothing more read; true is followed by
        /// start year then length.
        /// </summary>
        internal static YearRangeValue ReadYearRange(byte[] r, ref int pos)
        {
            bool hasValue = BinaryHelper.ReadBoolean(r, ref pos);
            if (hasValue)
            {
                var startYear = BinaryHelper.ReadInteger(r, ref pos);
                var length = BinaryHelper.ReadInteger(r, ref pos);
                return new YearRangeValue(startYear, length);
            }
            return YearRangeValue.Empty;
        }

        internal static void WriteYearRange(YearRangeValue r, Stream ms)
        {
            if (r.HasValue)
            {
                BinaryHelper.WriteBoolean(true, ms);
                // StartYear is cast to int on write and read back as an int, so the reader
                // receives it as int.
                BinaryHelper.WriteInteger((int) r.StartYear, ms);
                BinaryHelper.WriteInteger(r.Length, ms);
            }
            else
            {
                BinaryHelper.WriteBoolean(false, ms);
            }
        }

        internal static void WriteNullDateValue(NullDateValue nullDate, Stream ms)
        {
            // ToBinary packs the whole value into one ulong and FromBinary reverses it; no
            // separate flag is written, so any null state must travel inside that ulong.
            ulong value = NullDateValue.ToBinary(nullDate);
            BinaryHelper.WriteULong(value, ms);
        }

        internal static void WriteSHA1Hash(SHA1Hash hash, Stream ms)
        {
            // Exactly 20 raw bytes with no length prefix; the reader depends on that fixed size to
            // find the next field.
            ms.Write(hash.ToByteArray(), 0, 20);
        }

        internal static SHA1Hash ReadSHA1Hash(byte[] r, ref int pos)
        {
            // The hash is built from the 20 bytes at pos and the cursor then moves past them, e.g.
            // pos 10 becomes 30.
            var hash = new SHA1Hash(r, pos);
            pos += 20;
            return hash;
        }

        internal static void WriteOptionalSHA1Hash(SHA1Hash? hash, Stream ms)
        {
            // This uses a raw marker byte (0 or 1) instead of BinaryHelper.WriteBoolean, and
            // ReadOptionalSHA1Hash reads that byte directly.
            if (hash == null)
            {
                ms.WriteByte(0);
                return;
            }
            ms.WriteByte(1);
            ms.Write(hash.Value.ToByteArray(), 0, 20);
        }

        internal static SHA1Hash? ReadOptionalSHA1Hash(byte[] r, ref int pos)
        {
            // The marker is consumed here; zero means absent, and any non-zero value is treated as
            // present and followed by 20 hash bytes.
            var exists = r[pos++];
            if (exists == 0)
            {
                return null;
            }
            var hash = new SHA1Hash(r, pos);
            pos += 20;
            return hash;
        }

        public static SHA1Hash[] ReadSHA1HashList(byte[] r, ref int pos)
        {
            // A count of 3 consumes the count field plus 3 × 20 hash bytes.
            var count = BinaryHelper.ReadInteger(r, ref pos);
            if (count == 0)
            {
                return Array.Empty<SHA1Hash>();
            }
            var hashes = new SHA1Hash[count];
            for (int i = 0; i < count; ++i)
            {
                hashes[i] = ReadSHA1Hash(r, ref pos);
            }
            return hashes;
        }

        public static void WriteSHA1HashList(SHA1Hash[] list, Stream ms)
        {
            var len = list.Length;
            BinaryHelper.WriteInteger(len, ms);
            for (int i = 0; i < len; ++i)
            {
                WriteSHA1Hash(list[i], ms);
            }
        }

        /// <summary>
        /// Each date takes one ulong, following the same count-then-elements layout as the other
        /// lists.
        /// </summary>
        public static NullDateValue[] ReadNullDateValueList(byte[] r, ref int pos)
        {
            var count = BinaryHelper.ReadInteger(r, ref pos);
            if (count == 0)
            {
                return Array.Empty<NullDateValue>();
            }
            var dates = new NullDateValue[count];
            for (int i = 0; i < count; ++i)
            {
                dates[i] = ReadNullDateValue(r, ref pos);
            }
            return dates;
        }

        public static void WriteNullDateValueList(NullDateValue[] list, Stream ms)
        {
            var len = list.Length;
            BinaryHelper.WriteInteger(len, ms);
            for (int i = 0; i < len; ++i)
            {
                WriteNullDateValue(list[i], ms);
            }
        }

        /// <summary>
        /// The type argument is not used for reading and is only passed on to
        /// LibraryUtils.ConvertLocalizedTextToApi along with false.
        /// </summary>
        public static Broker.Api.LocalizedTextLookup ReadLocalizedTextData(byte[] r, ref int pos, string type)
        {
            var count = BinaryHelper.ReadInteger(r, ref pos);
            if (count == 0)
            {
                // A zero count returns null rather than an empty lookup; since the writer also
                // writes zero for a lookup with no entries, such a lookup reads back as null.
                return null;
            }
            var texts = new Eldelin.Msg.Metadata.LocalizedText[count];
            for (int i = 0; i < count; ++i)
            {
                texts[i] = new Eldelin.Msg.Metadata.LocalizedText
                           {
                                   Languages = BinaryHelper.ReadStringList(r, ref pos),
                                   Text = BinaryHelper.ReadString(r, ref pos),
                                   IsNative = BinaryHelper.ReadBoolean(r, ref pos),
                                   SortKey = BinaryHelper.ReadOptionalString(r, ref pos)
                           };
            }
            return LibraryUtils.ConvertLocalizedTextToApi(texts, type, false);
        }

        public static void WriteLocalizedTextData(Broker.Api.LocalizedTextLookup ltl, Stream ms)
        {
            // A null lookup is written as count zero, which ReadLocalizedTextData turns back into
            // null.
            var list = ltl?.List.ToArray() ?? Array.Empty<Broker.Api.LocalizedText>();
            var len = list.Length;
            BinaryHelper.WriteInteger(len, ms);
            for (int i = 0; i < len; ++i)
            {
                // The per-entry order is Languages, Text, IsNative, SortKey, matching the object
                // initializer in ReadLocalizedTextData.
                BinaryHelper.WriteStringList(list[i].Languages, ms);
                BinaryHelper.WriteString(list[i].Text, ms);
                BinaryHelper.WriteBoolean(list[i].IsNative, ms);
                BinaryHelper.WriteOptionalString(list[i].SortKey, ms);
            }
        }
        
    }
}
