using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Zalsabex.Broker.Music {
    /// <summary>
    /// Builds the shared query keys of MusicQueryShareKeys: the kind, the profile id, the serialized
    /// criteria, then the request fields the suffix writes. Every value is tagged with its type and
    /// strings, byte arrays and lists carry their length, so two different inputs never give the
    /// same bytes.
    /// </summary>
    internal static class SharedQueryKey {
        public static byte[] Build(string kind, Sooid profileid, byte[] content, Action<SharedQueryKeyWriter> suffix) {
            var w = new SharedQueryKeyWriter();
            w.Write(kind);
            w.Write(profileid.ToByteArray());
            w.Write(content);
            suffix?.Invoke(w);
            return w.ToArray();
        }

        /// <summary>
        /// A short name for a key in the query trace: the first 8 bytes of its SHA-256, in hex.
        /// </summary>
        public static string ShortHash(byte[] key) {
            return Convert.ToHexStringLower(SHA256.HashData(key ?? Array.Empty<byte>()), 0, 8);
        }
    }

    internal sealed class SharedQueryKeyWriter {
        readonly MemoryStream _stream = new MemoryStream();
        readonly BinaryWriter _writer;

        public SharedQueryKeyWriter() {
            _writer = new BinaryWriter(_stream, Encoding.UTF8);
        }

        public void Write(bool value) {
            _writer.Write((byte)1);
            _writer.Write(value);
        }

        public void Write(int value) {
            _writer.Write((byte)2);
            _writer.Write(value);
        }

        /// <summary>A null string is kept apart from an empty one.</summary>
        public void Write(string value) {
            if (value == null) {
                _writer.Write((byte)0);
                return;
            }
            _writer.Write((byte)3);
            var bytes = Encoding.UTF8.GetBytes(value);
            _writer.Write(bytes.Length);
            _writer.Write(bytes);
        }

        public void Write(byte[] value) {
            if (value == null) {
                _writer.Write((byte)0);
                return;
            }
            _writer.Write((byte)4);
            _writer.Write(value.Length);
            _writer.Write(value);
        }

        public void Write(IList<string> values) {
            if (values == null) {
                _writer.Write((byte)0);
                return;
            }
            _writer.Write((byte)5);
            _writer.Write(values.Count);
            foreach (var v in values)
                Write(v);
        }

        public byte[] ToArray() {
            _writer.Flush();
            return _stream.ToArray();
        }
    }
}
