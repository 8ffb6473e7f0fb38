/*
 * Converts a tag multi-map to and from a flat binary form: a version byte, a pair count, then each
 * key and value string in turn.
 */
using Eldelin;
using Base;

namespace Zalsabex.Broker.Music
{
    public static class TagSerializer
    {
        public const byte Version = 1;

        public static ByteBuffer Serialize(MultiDictionary<string, string> tags)
        {
            using (var mem = new ByteBufferStream())
            {
                BinaryHelper.WriteByte(Version, mem);
                // The pairs are counted in a first pass because the count is written ahead of
                // them. For example, {"artist": ["A","B"]} counts 2 and writes artist,A then
                // artist,B.
                var count = 0;
                foreach (var p in tags)
                    foreach (var s in p)
                        count++;
                BinaryHelper.WriteInteger(count, mem);

                foreach (var p in tags)
                    foreach (var s in p)
                    {
                        BinaryHelper.WriteString(p.Key, mem);
                        BinaryHelper.WriteString(s, mem);
                    }

                return mem.Buffer.Retain();
            }
        }

        public static MultiDictionary<string, string> Deserialize(ByteBuffer bytebuf)
        {
            var data = bytebuf.Data;
            var offset = 0;
            var version = BinaryHelper.ReadByte(data, ref offset);
            // Data written with any version other than 1 is rejected with an exception.
            if (version != Version)
                throw new System.InvalidOperationException(string.Format("Unsupported version {0} in TagSerializer", version));

            var count = BinaryHelper.ReadInteger(data, ref offset);
            var tags = new MultiDictionary<string, string>();
            for (var i = 0; i < count; i++)
            {
                var key = BinaryHelper.ReadString(data, ref offset);
                var val = BinaryHelper.ReadString(data, ref offset);
                // Add groups repeated keys back together. A count of zero yields an empty
                // dictionary.
                tags.Add(key, val);
            }

            return tags;
        }
    }
}
