/*
 * Turns a message into JSON text by letting the message drive a JsonMessageWriter through the
 * IMessageWriter calls in its Serialize method. EncodeTextMessage opens and closes the outer
 * object itself, so Serialize only writes fields. The writer keeps a stack recording whether the
 * current container is an array, because array elements must be written without property names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Messaging
{
    /// <summary>
    /// Whole messages as JSON text: one object per message holding its fields by name, arrays as
    /// JSON arrays and nested messages as nested objects. Byte arrays are base64, enums their names.
    /// </summary>
    public static class JsonMessageHelper
    {
        public static string EncodeTextMessage(IMessage m)
        {
            var ms = new MemoryStream();
            // Disposing the Utf8JsonWriter flushes its buffered output into ms before the bytes
            // are read back.
            using (var json = new Utf8JsonWriter(ms))
            {
                var w = new JsonMessageWriter(json);
                json.WriteStartObject();
                m.Serialize(w);
                json.WriteEndObject();
            }
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        class JsonMessageWriter : IMessageWriter
        {
            readonly Utf8JsonWriter _json;
            /// <summary>
            /// Holds one entry per open container, starting with false for the outer object; each
            /// nested object or BeginArray pushes and the matching end pops, so calls must nest
            /// correctly.
            /// </summary>
            readonly Stack<bool> _inarray = new Stack<bool>();

            public JsonMessageWriter(Utf8JsonWriter json) { _json = json; _inarray.Push(false); }

            void _Name(string name)
            {
                if (!_inarray.Peek()) _json.WritePropertyName(name);
            }

            public void WriteField(string name, object value)
            {
                // Messages go to WriteObject before _Name runs, because WriteObject writes the
                // property name itself.
                if (value is IMessage m) { WriteObject(name, m); return; }
                _Name(name);
                switch (value)
                {
                    case null: _json.WriteNullValue(); break;
                    case string v: _json.WriteStringValue(v); break;
                    case bool v: _json.WriteBooleanValue(v); break;
                    case Enum v: _json.WriteStringValue(v.ToString()); break;
                    case byte[] v: _json.WriteBase64StringValue(v); break;
                    case int v: _json.WriteNumberValue(v); break;
                    case long v: _json.WriteNumberValue(v); break;
                    case double v: _json.WriteNumberValue(v); break;
                    case float v: _json.WriteNumberValue(v); break;
                    case decimal v: _json.WriteNumberValue(v); break;
                    case Guid v: _json.WriteStringValue(v); break;
                    case System.DateTime v: _json.WriteStringValue(v); break;
                    // Number types not listed above, such as short, land here and become
                    // invariant-culture strings like "7" rather than JSON numbers.
                    case IFormattable v: _json.WriteStringValue(v.ToString(null, System.Globalization.CultureInfo.InvariantCulture)); break;
                    default: _json.WriteStringValue(value.ToString()); break;
                }
            }

            public void WriteObject(string name, IMessage value)
            {
                _Name(name);
                if (value == null) { _json.WriteNullValue(); return; }
                _json.WriteStartObject();
                _inarray.Push(false);
                value.Serialize(this);
                _inarray.Pop();
                _json.WriteEndObject();
            }

            public void WriteMessage(string name, IMessage value) { WriteObject(name, value); }

            public void BeginArray(string name)
            {
                _Name(name);
                _json.WriteStartArray();
                _inarray.Push(true);
            }

            public void EndArray(string name)
            {
                // The name is not checked; the most recently opened container is the one closed.
                _inarray.Pop();
                _json.WriteEndArray();
            }
        }
    }
}
