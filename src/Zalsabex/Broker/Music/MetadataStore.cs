/*
 * Stores a track's tags as a single record whose value is a versioned blob of name/value pairs.
 * TrackTags converts between a MultiDictionary and a flat TagPair list, and carries a key tail
 * derived from the track id. Blob writes a version byte, a pair count, then each name and value
 * string. Reading decodes into a MultiDictionary first and flattens that back into pairs. A wrong
 * version, a negative count or trailing bytes make a read throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Base;
using Messaging;

namespace Zalsabex.Broker.Music
{
   public class TagPair
   {
      public string Name { get; set; }
      public string Value { get; set; }

      public TagPair() { }

      public TagPair(string name, string value)
      {
         Name = name;
         Value = value;
      }
   }

   // Where a track tag's pairs live: 25 -> track id -> Zalsabex.Broker.Music.TrackTags. One row per track, whatever
   // its tags are.
   public class TrackTags : IStoredRecord
   {
      public byte[] KeyTail { get; set; }
      /// <summary>
      /// Starts empty, so a record built with the parameterless constructor writes a count of zero.
      /// </summary>
      public List<TagPair> Tags { get; set; } = [];

      public TrackTags() { }

      /// <summary>
      /// Takes the full key built from 25 and the track id, and drops its first byte.
      /// </summary>
      public static byte[] KeyTailOf(Sooid trackid)
         => MusicDatabase.KEY((byte)25, trackid)[1..];

      public static TrackTags FromMultiDictionary(MultiDictionary<string, string> tags, Sooid trackid)
      {
         // The private overload flattens the tags, and this one adds the key tail. A record from
         // the private overload alone has a null KeyTail.
         var t = FromMultiDictionary(tags);
         t.KeyTail = KeyTailOf(trackid);
         return t;
      }

      private static TrackTags FromMultiDictionary(MultiDictionary<string, string> tags)
      {
         var ret = new TrackTags();
         // Each entry is one name with all its values, so pairs that share a name come out next to
         // each other.
         foreach (var p in tags)
            foreach (var k in p)
               ret.Tags.Add(new TagPair(p.Key, k));
         return ret;
      }

      public MultiDictionary<string, string> ToMultiDictionary()
      {
         var tags = new MultiDictionary<string, string>();
         foreach (var x in Tags)
            tags.Add(x.Name, x.Value);
         return tags;
      }

      /// <summary>
      /// Keeps the given key tail as is, and decodes the tags through Blob.Read.
      /// </summary>
      public static TrackTags FromStored(byte[] keytail, ByteBuffer value)
         => new() { KeyTail = keytail, Tags = Blob.Read(value) };

      public static MultiDictionary<string, string> ReadMultiDictionary(ByteBuffer value)
         => Blob.ReadMultiDictionary(value);

      public ByteBuffer ToStoredValue()
         => Blob.Write(Tags);

      string IStoredRecord.RecordTypeName => "Zalsabex.Broker.Music.TrackTags";
      bool IStoredRecord.HasUnknownFields => false;

      // Version 1 is the pairs: a count, then per pair a string and a string.
      private static class Blob
      {
         private const byte Version = 1;

         internal static ByteBuffer Write(IReadOnlyList<TagPair> pairs)
         {
            using ByteBufferStream bbs = new();
            BinaryHelper.WriteByte(Version, bbs);
            BinaryHelper.WriteInteger(pairs.Count, bbs);
            foreach (var p in pairs)
            {
               BinaryHelper.WriteString(p.Name, bbs);
               BinaryHelper.WriteString(p.Value, bbs);
            }
            return bbs.Buffer.Retain();
         }

         /// <summary>
         /// Goes through ReadMultiDictionary, so a pair whose value reads as null is dropped. Pairs
         /// come back grouped by name, in the order FromMultiDictionary walks them.
         /// </summary>
         internal static List<TagPair> Read(ByteBuffer bytebuf)
            => FromMultiDictionary(ReadMultiDictionary(bytebuf)).Tags;

         internal static MultiDictionary<string, string> ReadMultiDictionary(ByteBuffer bytebuf)
         {
            // BinaryHelper's helpers still run on plain bytes, and a value out of the engine is a ByteBuffer
            // that via Data addresses [0, Length) -- or the retained buffer slot, so check the length first.
            var bytes = bytebuf.Data.Length == bytebuf.Length ? bytebuf.Data : bytebuf.ToArray();
            var offset = 0;
            if (BinaryHelper.ReadByte(bytes, ref offset) != Version)
               throw new InvalidVersionException();
            var pairs = BinaryHelper.ReadInteger(bytes, ref offset);
            // Without this check a negative count would skip the loop, and the trailing-bytes
            // check would then report the wrong fault.
            if (pairs < 0) throw new InvalidDataException("[music/db] a tag blob has a negative pair count");
            var tags = new MultiDictionary<string, string>();
            for (int i = 0; i < pairs; i++)
            {
               var name = BinaryHelper.ReadString(bytes, ref offset);
               var value = BinaryHelper.ReadString(bytes, ref offset);
               // A null value is skipped, so the pair count after a read can be lower than the
               // stored count.
               if (value != null)
                  tags.Add(name, value);
            }
            // Every byte must belong to a pair. A longer blob is refused, not partly read.
            if (offset != bytes.Length)
               throw new InvalidDataException("[music/db] a tag blob has bytes after its last pair");
            return tags;
         }
      }
   }
}
