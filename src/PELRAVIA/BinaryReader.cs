using System;
using System.Collections.Generic;
using System.IO;
using Messaging;

namespace PELRAVIA
{
    /// <summary>
    /// What a field read by <see cref="BinaryReader.Read"/> holds: a Sooid, a whole number
    /// (an Int64), or anything else.
    /// </summary>
    public enum DataType
    {
        Other,
        Int64,
        Sooid,
    }

    /// <summary>
    /// The stream that binary PELRAVIA messages are read from; PELRAVIAMessageDecoder reads each
    /// message through it. Read walks the fields of the one message the stream holds, nested
    /// messages' fields included, in the order the message writes them.
    /// </summary>
    public class BinaryReader
    {
        public BinaryReader(Stream stream)
        {
            BaseStream = stream;
        }

        public BinaryReader(byte[] data) : this(new MemoryStream(data, false))
        {
        }

        public Stream BaseStream { get; private set; }

        List<KeyValuePair<string, object>> _fields;
        int _next;

        public string Name { get; private set; }
        public DataType DataType { get; private set; }
        public System.Sooid Sooid { get; private set; }
        public long Int64 { get; private set; }

        /// <summary>
        /// Moves to the next field; false once every field has been read.
        /// </summary>
        public bool Read()
        {
            if (_fields == null)
            {
                var ms = new MemoryStream();
                BaseStream.CopyTo(ms);
                var collector = new FieldCollector();
                PELRAVIAMessageHelper.DecodeBinaryMessage(ms.ToArray()).Serialize(collector);
                _fields = collector.Fields;
            }
            if (_next >= _fields.Count)
                return false;
            var field = _fields[_next++];
            Name = field.Key;
            switch (field.Value)
            {
                case System.Sooid v: DataType = DataType.Sooid; Sooid = v; break;
                case long v: DataType = DataType.Int64; Int64 = v; break;
                default: DataType = DataType.Other; break;
            }
            return true;
        }

        sealed class FieldCollector : IMessageWriter
        {
            public readonly List<KeyValuePair<string, object>> Fields = new List<KeyValuePair<string, object>>();

            public void WriteField(string name, object value) { Fields.Add(new KeyValuePair<string, object>(name, value)); }

            public void WriteObject(string name, IMessage value) { value?.Serialize(this); }

            public void WriteMessage(string name, IMessage value) { WriteObject(name, value); }

            public void BeginArray(string name) { }

            public void EndArray(string name) { }
        }
    }
}
