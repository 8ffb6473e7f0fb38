/*
 * Turns messages into bytes, base64 text or a ByteBuffer and back, with every encoder going
 * through EncodeBinaryMessageToStream and every decoder through the byte[] DecodeBinaryMessage.
 * For a field-form message the helper writes the outer type name and End byte itself and lets
 * BinaryFieldWriter write the fields between them. On decode it makes the instance with
 * CreateByName and hands it to BinaryFieldWriter.ReadFields, which recurses into nested messages
 * and calls CreateByName again for any nested type the parent does not make. The only shared state
 * is the static name-to-type cache, a ConcurrentDictionary, so decoders on several threads can use
 * it at once.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;

namespace Messaging
{
    /// <summary>
    /// Whole messages to bytes and back. A binary message is stored as a 1, its schema and type
    /// ids and its binary body; any other message as a 2, its type name and its fields through
    /// BinaryFieldWriter, read back by setting them on a new instance of that type.
    /// </summary>
    public static class PELRAVIAMessageHelper
    {
        /// <summary>
        /// Bytes written with these values read back only while the values stay the same; any other
        /// leading byte makes DecodeBinaryMessage throw InvalidDocumentVersionException.
        /// </summary>
        const byte BinaryForm = 1;
        const byte FieldForm = 2;

        /// <summary>
        /// The whole encoding is buffered in a MemoryStream, and ToArray returns a copy of exactly
        /// the bytes written.
        /// </summary>
        public static byte[] EncodeBinaryMessage(this IMessage m)
        {
            var ms = new MemoryStream();
            EncodeBinaryMessageToStream(m, ms);
            return ms.ToArray();
        }

        /// <summary>
        /// A null message is not an IBinaryMessage, so it reaches m.MessageTypeName and throws
        /// NullReferenceException. Without WriteEnd, ReadFields would read on past this message and
        /// throw its truncation FormatException at the end of the array.
        /// </summary>
        public static void EncodeBinaryMessageToStream(IMessage m, Stream s)
        {
            if (m is IBinaryMessage b)
            {
                s.WriteByte(BinaryForm);
                BinaryMessageUtils.WriteMessage(b, s);
                return;
            }
            s.WriteByte(FieldForm);
            BinaryMessageUtils.WriteString(m.MessageTypeName, s);
            m.Serialize(new BinaryFieldWriter(s));
            BinaryFieldWriter.WriteEnd(s);
        }

        /// <summary>
        /// pos moves forward with each piece read and is passed by ref to every reader, so each
        /// step starts where the last one stopped. Example: for the bytes 2, a type name, some
        /// fields, 0, form 2 selects the field path, the name selects the type, and ReadFields
        /// returns once it has consumed the 0.
        /// </summary>
        public static IMessage DecodeBinaryMessage(byte[] data)
        {
            int pos = 0;
            if (data == null || data.Length == 0) throw new FormatException("Empty message");
            byte form = data[pos++];
            // Form 1 leaves everything after the form byte to BinaryMessageUtils.ReadMessage.
            if (form == BinaryForm) return BinaryMessageUtils.ReadMessage(data, ref pos);
            if (form != FieldForm) throw new InvalidDocumentVersionException("Unknown message form " + form);
            // The name is the MessageTypeName the encoder wrote; CreateByName throws
            // FormatException when no loaded assembly has an IMessage type of that name.
            IMessage m = CreateByName(BinaryMessageUtils.ReadString(data, ref pos));
            BinaryFieldWriter.ReadFields(m, data, ref pos);
            return m;
        }

        /// <summary>
        /// When Length equals the length of Data, Data is passed as it is; otherwise the bytes come
        /// from data.ToArray().
        /// </summary>
        public static IMessage DecodeBinaryMessage(Base.ByteBuffer data)
        {
            return DecodeBinaryMessage(data.Length == data.Data.Length ? data.Data : data.ToArray());
        }

        /// <summary>
        /// The cast throws InvalidCastException when the bytes hold a message of a type other than
        /// T.
        /// </summary>
        public static T DecodeBinaryMessage<T>(this byte[] data) where T : IMessage
        {
            return (T)DecodeBinaryMessage(data);
        }

        /// <summary>
        /// The binary form as base64 text, for a message kept in a string field (a track's rights
        /// in its tags). DecodeTextMessage reads it back.
        /// </summary>
        public static string EncodeCompactTextMessage(this IMessage m)
        {
            return Convert.ToBase64String(EncodeBinaryMessage(m));
        }

        /// <summary>
        /// Convert.FromBase64String throws FormatException on text that isn't valid base64, before
        /// any message decoding starts.
        /// </summary>
        public static IMessage DecodeTextMessage(string text)
        {
            return DecodeBinaryMessage(Convert.FromBase64String(text));
        }

        public static T DecodeTextMessage<T>(string text) where T : IMessage
        {
            return (T)DecodeTextMessage(text);
        }

        public static T DecodeBinaryMessage<T>(Base.ByteBuffer data) where T : IMessage
        {
            return (T)DecodeBinaryMessage(data);
        }

        /// <summary>
        /// Goes through EncodeBinaryMessage, so the buffer holds the same bytes that
        /// DecodeBinaryMessage(ByteBuffer) reads.
        /// </summary>
        public static Base.ByteBuffer ToByteBuffer(this IMessage m)
        {
            return Base.ByteBuffer.Get(EncodeBinaryMessage(m));
        }

        /// <summary>
        /// Maps full type names to resolved types so the assembly scan in CreateByName runs once
        /// per name; a name that resolves to nothing is not kept.
        /// </summary>
        static readonly ConcurrentDictionary<string, Type> _typesByName = new ConcurrentDictionary<string, Type>();

        /// <summary>
        /// A new, empty message of the named type, looked up among the loaded assemblies.
        /// </summary>
        public static IMessage CreateByName(string typename)
        {
            // GetOrAdd may run this factory more than once when threads race on a new name, which
            // only repeats the scan. Assembly.GetType wants the namespace-qualified name, and the
            // first loaded assembly holding an IMessage type of that name wins; a type of the same
            // name that is not an IMessage is passed over.
            Type t = _typesByName.GetOrAdd(typename, n => {
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var found = a.GetType(n, false);
                    if (found != null && typeof(IMessage).IsAssignableFrom(found)) return found;
                }
                return null;
            });
            if (t == null)
            {
                // GetOrAdd has already stored the null result, so it is removed again; otherwise
                // the name would keep failing from the cache even after an assembly holding the
                // type is loaded.
                _typesByName.TryRemove(typename, out _);
                throw new FormatException("Unknown message type " + typename);
            }
            // Activator.CreateInstance needs a public parameterless constructor and throws
            // MissingMethodException without one.
            return (IMessage)Activator.CreateInstance(t);
        }
    }

    /// <summary>
    /// Writes a message's fields as a tagged stream: per field a kind byte, the name and the value;
    /// a nested message as its type name, its fields and an end byte. ReadFields puts them back
    /// through SetField and MakeObjectField.
    /// </summary>
    public class BinaryFieldWriter : IMessageWriter
    {
        /// <summary>
        /// The byte values follow declaration order (End 0, Null 1, String 2 and so on up to
        /// TimeSpan 21) and go into the stream, so a new kind goes at the end; inserting one
        /// earlier would shift every later value and misread bytes already written.
        /// </summary>
        enum Kind : byte { End = 0, Null, String, Int, Long, Double, Bool, Bytes, Guid, Sooid, Object, Enum, Float, DateTime, UInt, ULong, Short, UShort, Byte, SByte, Decimal, TimeSpan }

        readonly Stream _s;

        /// <summary>
        /// The writer keeps no state but the stream, so one instance serves a message and all of
        /// its nested messages.
        /// </summary>
        public BinaryFieldWriter(Stream s) { _s = s; }

        /// <summary>
        /// Also closes the outer message written by PELRAVIAMessageHelper, which ReadFields needs
        /// in order to stop.
        /// </summary>
        internal static void WriteEnd(Stream s) { s.WriteByte((byte)Kind.End); }

        /// <summary>
        /// Every field starts this way, so ReadFields can read the kind and the name before it
        /// knows how to read the value.
        /// </summary>
        void _Head(Kind k, string name)
        {
            _s.WriteByte((byte)k);
            BinaryMessageUtils.WriteString(name, _s);
        }

        /// <summary>
        /// Cases are tried in order, so a value that is an IMessage is written as a nested object
        /// before any other test. Example: a uint 7 goes out as kind UInt, the name, then
        /// WriteLong(7), and ReadFields casts the long back to uint. In an unchecked context, a
        /// ulong above long.MaxValue is written as a negative long, and the cast on reading
        /// restores the same bits.
        /// </summary>
        public void WriteField(string name, object value)
        {
            switch (value)
            {
                case null: _Head(Kind.Null, name); break;
                case IMessage m: WriteObject(name, m); break;
                case string v: _Head(Kind.String, name); BinaryMessageUtils.WriteString(v, _s); break;
                // The assembly-qualified type name lets ReadFields rebuild the enum.
                // Convert.ToInt64 throws OverflowException for a ulong-based value above
                // long.MaxValue.
                case Enum v:
                    _Head(Kind.Enum, name);
                    BinaryMessageUtils.WriteString(v.GetType().AssemblyQualifiedName, _s);
                    BinaryMessageUtils.WriteLong(Convert.ToInt64(v), _s);
                    break;
                case int v: _Head(Kind.Int, name); BinaryMessageUtils.WriteInteger(v, _s); break;
                case long v: _Head(Kind.Long, name); BinaryMessageUtils.WriteLong(v, _s); break;
                case double v: _Head(Kind.Double, name); BinaryMessageUtils.WriteDouble(v, _s); break;
                // A float widens to double exactly, so the (float) cast in ReadFields gives back
                // the same value.
                case float v: _Head(Kind.Float, name); BinaryMessageUtils.WriteDouble(v, _s); break;
                case bool v: _Head(Kind.Bool, name); BinaryMessageUtils.WriteBoolean(v, _s); break;
                case byte[] v: _Head(Kind.Bytes, name); BinaryMessageUtils.WriteByteArray(v, _s); break;
                case Guid v: _Head(Kind.Guid, name); BinaryMessageUtils.WriteGuid(v, _s); break;
                case Sooid v: _Head(Kind.Sooid, name); BinaryMessageUtils.WriteSooid(v, _s); break;
                // ToBinary keeps the DateTimeKind along with the ticks, and FromBinary restores
                // both.
                case System.DateTime v: _Head(Kind.DateTime, name); BinaryMessageUtils.WriteLong(v.ToBinary(), _s); break;
                case TimeSpan v: _Head(Kind.TimeSpan, name); BinaryMessageUtils.WriteLong(v.Ticks, _s); break;
                case uint v: _Head(Kind.UInt, name); BinaryMessageUtils.WriteLong(v, _s); break;
                case ulong v: _Head(Kind.ULong, name); BinaryMessageUtils.WriteLong((long)v, _s); break;
                case short v: _Head(Kind.Short, name); BinaryMessageUtils.WriteInteger(v, _s); break;
                case ushort v: _Head(Kind.UShort, name); BinaryMessageUtils.WriteInteger(v, _s); break;
                case byte v: _Head(Kind.Byte, name); BinaryMessageUtils.WriteInteger(v, _s); break;
                case sbyte v: _Head(Kind.SByte, name); BinaryMessageUtils.WriteInteger(v, _s); break;
                // Invariant-culture text keeps the decimal's digits and scale, and the decimal
                // point doesn't depend on the current culture.
                case decimal v: _Head(Kind.Decimal, name); BinaryMessageUtils.WriteString(v.ToString(System.Globalization.CultureInfo.InvariantCulture), _s); break;
                default: throw new NotSupportedException("Field " + name + " has a value of type " + value.GetType() + " that no message writer takes");
            }
        }

        /// <summary>
        /// The nested message is written with this same writer between its type name and its own
        /// End byte, so ReadFields can recurse into it and stop in the right place.
        /// </summary>
        public void WriteObject(string name, IMessage value)
        {
            if (value == null) { _Head(Kind.Null, name); return; }
            _Head(Kind.Object, name);
            BinaryMessageUtils.WriteString(value.MessageTypeName, _s);
            value.Serialize(this);
            WriteEnd(_s);
        }

        /// <summary>
        /// Written exactly as WriteObject writes it, so the bytes don't record which of the two was
        /// called.
        /// </summary>
        public void WriteMessage(string name, IMessage value) { WriteObject(name, value); }

        /// <summary>
        /// Arrays get no markers. Serialize writes each element as its own field under the array
        /// name, and the reading message adds one element per field of that name. An empty list
        /// therefore writes nothing and reads back as the list a new instance already has.
        /// </summary>
        public void BeginArray(string name) { }

        public void EndArray(string name) { }

        /// <summary>
        /// Reads fields up to the End byte onto m. A nested message goes where m.MakeObjectField
        /// puts it; where m makes none (a field of any message type), one of the written type is
        /// made and handed to SetField.
        /// </summary>
        public static void ReadFields(IMessage m, byte[] r, ref int pos)
        {
            // Each turn reads one kind byte and returns on End; otherwise it reads a name and one
            // value. The length check guards only the kind byte, and reads inside a value are left
            // to BinaryMessageUtils.
            while (true)
            {
                if (pos >= r.Length) throw new FormatException("Message fields are truncated");
                var k = (Kind)r[pos++];
                if (k == Kind.End) return;
                string name = BinaryMessageUtils.ReadString(r, ref pos);
                switch (k)
                {
                    case Kind.Null: m.SetField(name, null); break;
                    case Kind.String: m.SetField(name, BinaryMessageUtils.ReadString(r, ref pos)); break;
                    case Kind.Int: m.SetField(name, BinaryMessageUtils.ReadInteger(r, ref pos)); break;
                    case Kind.Long: m.SetField(name, BinaryMessageUtils.ReadLong(r, ref pos)); break;
                    case Kind.Double: m.SetField(name, BinaryMessageUtils.ReadDouble(r, ref pos)); break;
                    case Kind.Float: m.SetField(name, (float)BinaryMessageUtils.ReadDouble(r, ref pos)); break;
                    case Kind.Bool: m.SetField(name, BinaryMessageUtils.ReadBoolean(r, ref pos)); break;
                    case Kind.Bytes: m.SetField(name, BinaryMessageUtils.ReadByteArray(r, ref pos)); break;
                    case Kind.Guid: m.SetField(name, BinaryMessageUtils.ReadGuid(r, ref pos)); break;
                    case Kind.Sooid: m.SetField(name, BinaryMessageUtils.ReadSooid(r, ref pos)); break;
                    case Kind.DateTime: m.SetField(name, System.DateTime.FromBinary(BinaryMessageUtils.ReadLong(r, ref pos))); break;
                    case Kind.TimeSpan: m.SetField(name, new TimeSpan(BinaryMessageUtils.ReadLong(r, ref pos))); break;
                    case Kind.UInt: m.SetField(name, (uint)BinaryMessageUtils.ReadLong(r, ref pos)); break;
                    case Kind.ULong: m.SetField(name, (ulong)BinaryMessageUtils.ReadLong(r, ref pos)); break;
                    case Kind.Short: m.SetField(name, (short)BinaryMessageUtils.ReadInteger(r, ref pos)); break;
                    case Kind.UShort: m.SetField(name, (ushort)BinaryMessageUtils.ReadInteger(r, ref pos)); break;
                    case Kind.Byte: m.SetField(name, (byte)BinaryMessageUtils.ReadInteger(r, ref pos)); break;
                    case Kind.SByte: m.SetField(name, (sbyte)BinaryMessageUtils.ReadInteger(r, ref pos)); break;
                    case Kind.Decimal: m.SetField(name, decimal.Parse(BinaryMessageUtils.ReadString(r, ref pos), System.Globalization.CultureInfo.InvariantCulture)); break;
                    case Kind.Enum:
                    {
                        string typename = BinaryMessageUtils.ReadString(r, ref pos);
                        long v = BinaryMessageUtils.ReadLong(r, ref pos);
                        // With throwOnError false, Type.GetType returns null for a type it can't
                        // find, and the raw long is stored in place of an enum value.
                        Type t = Type.GetType(typename, false);
                        m.SetField(name, t != null ? Enum.ToObject(t, v) : (object)v);
                        break;
                    }
                    case Kind.Object:
                    {
                        // The type name must be read even when m makes the child itself, to move
                        // pos past it; in that case the child's type is whatever MakeObjectField
                        // chose, and the name goes unused.
                        string typename = BinaryMessageUtils.ReadString(r, ref pos);
                        IMessage child = m.MakeObjectField(name);
                        if (child != null) { ReadFields(child, r, ref pos); break; }
                        // Reached only when MakeObjectField returns null; the child is filled
                        // before SetField, so m receives it complete.
                        child = PELRAVIAMessageHelper.CreateByName(typename);
                        ReadFields(child, r, ref pos);
                        m.SetField(name, child);
                        break;
                    }
                    // A kind it doesn't know can't be skipped, because the length of its value is
                    // unknown, so the whole read fails.
                    default: throw new FormatException("Unknown field kind " + (byte)k);
                }
            }
        }
    }
}
