/*
 * Models analytics events and their typed property values, with a versioned binary form, a JSON
 * form and a readable text form. The public Event constructor takes user ids and super properties
 * from EventManager. WriteTo validates, then writes the version byte, user ids, timestamp, type,
 * kept properties and super properties, and the byte-array constructor reads them back in that
 * order. Older records still decode: version 1 takes super properties from the manager, versions 2
 * and 3 parse them from text, and broker ids appear from version 3. PropertyValue pairs a type tag
 * with a boxed payload and converts plain values implicitly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using Base;

using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;

namespace Zalsabex.Analytics
{
    /// <summary>
    /// Events are mutable and checked only when serialized, so an invalid event is accepted while
    /// being built and fails only when WriteTo or ToArray runs.
    /// </summary>
    public sealed class Event
    {
        /// <summary>
        /// Written as one byte at the head of each record. Readers accept any version up to this
        /// value and reject higher ones, so a new layout needs a matching branch in both the
        /// reading constructor and the PropertyValue reader.
        /// </summary>
        public const int EventSerializationVersion = 4;

        public string Type { get; set; }

        /// <summary>
        /// WriteTo calls this before writing any byte, so a failing check leaves the stream
        /// untouched. Each user id needs at least one colon, so 'web:42' passes and 'web42' throws.
        /// Null property values pass here and are filtered later.
        /// </summary>
        private void Validate()
        {
            if (EventUserIds == null || EventUserIds.Count == 0)
                throw new FormatException("UserIds must be non-empty");
            if (EventUserIds.Any(x => !x.Contains(':')))
                throw new FormatException("All UserIds must start with a namespace, e.g. zalsabex:xxxxx, web:xxxxx");
            if (Type == null)
                throw new FormatException("Type must be non-empty");
            foreach (var kvp in Properties)
            {
                if (kvp.Key == null)
                    throw new FormatException("Properties must have non-null names");
            }
        }

        /// <summary>
        /// Serializes into a fresh MemoryStream. A FormatException from validation propagates, so
        /// no partial array is returned.
        /// </summary>
        internal byte[] ToArray()
        {
            using (var ms = new MemoryStream())
            {
                WriteTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Reading is positional and has no field tags, so the order of writes here must match the
        /// reading constructor step for step.
        /// </summary>
        internal void WriteTo(Stream s)
        {
            Validate();

            BinaryHelper.WriteByte((byte)EventSerializationVersion, s);
            BinaryHelper.WriteStringList(EventUserIds, s);
            BinaryHelper.WriteDateTime(Timestamp, s);
            BinaryHelper.WriteString(Type, s);
            // A property is left out when its PropertyValue is null or holds a null payload, and
            // the count covers only the kept ones: three entries with one null payload write a
            // count of 2.
            var propPairs = Properties.Where(x => x.Value != null && !x.Value.IsNull).ToList();
            BinaryHelper.WriteInteger(propPairs.Count, s);
            foreach (var kvp in propPairs)
            {
                BinaryHelper.WriteString(kvp.Key, s);
                kvp.Value.WriteTo(s);
            }

            // Super properties follow as a second count-prefixed block of name plus fully tagged
            // value, which is the layout readers expect from version 4 onward.
            var superPairs = SuperProperties.Where(x => x.Value != null).ToList();
            BinaryHelper.WriteInteger(superPairs.Count, s);
            foreach (var kvp in superPairs)
            {
                BinaryHelper.WriteString(kvp.Key, s);
                kvp.Value.WriteTo(s);
            }
        }

        /// <summary>
        /// Holds namespaced ids of the form 'prefix:rest'; Validate requires at least one.
        /// </summary>
        internal IList<string> EventUserIds { get; set; } = new List<string>();

        /// <summary>
        /// Defaults to the moment of construction; the reading constructor overwrites it with the
        /// stored value.
        /// </summary>
        public DateTime Timestamp { get; set; } = Zalsabex.RealTime.UtcNow;

        public IDictionary<string, PropertyValue> Properties { get; set; } = new Dictionary<string, PropertyValue>();

        /// <summary>
        /// The property is get-only, so it can be replaced only inside a constructor; the public
        /// one does this, and so does the reader for version 1.
        /// </summary>
        internal Dictionary<string, PropertyValue> SuperProperties { get; } = new Dictionary<string, PropertyValue>();

        /// <summary>
        /// User ids are copied into this event's own list, so later changes to the manager's ids
        /// don't alter an event that already exists.
        /// </summary>
        public Event()
        {
            var em = EventManager.Instance;
            SuperProperties = em.GetSuperProperties();

            var ids = em.UserIds;
            // Ids with the "zalsabex:" prefix go first, then the rest, each group keeping its order
            // from the manager.
            foreach (var id in ids.Where(x => x.StartsWith("zalsabex:", StringComparison.Ordinal)))
                EventUserIds.Add(id);
            foreach (var id in ids.Where(x => !x.StartsWith("zalsabex:", StringComparison.Ordinal)))
                EventUserIds.Add(id);
        }

        /// <summary>
        /// Reads one event starting at pos and leaves pos just past it, so one buffer can hold
        /// several records decoded back to back. Field initializers still run first, so Properties
        /// starts as an empty dictionary.
        /// </summary>
        internal Event(byte[] r, ref int pos)
        {
            // Older versions are accepted and decoded through the per-version branches below.
            int version = BinaryHelper.ReadByte(r, ref pos);
            if (version > EventSerializationVersion)
                throw new InvalidVersionException(
                    $"when loading analytics event: expected version <= {EventSerializationVersion}, got {version}");
            EventUserIds = BinaryHelper.ReadStringList(r, ref pos);
            Timestamp = BinaryHelper.ReadDateTime(r, ref pos);
            Type = BinaryHelper.ReadString(r, ref pos);
            int n_properties = BinaryHelper.ReadInteger(r, ref pos);
            for (int i = 0; i < n_properties; i++)
            {
                string key = BinaryHelper.ReadString(r, ref pos);
                var val = new PropertyValue(r, ref pos, version);
                // A key that appears twice keeps its last value.
                Properties[key] = val;
            }

            // Version 1 records carry no super properties, so the manager's current ones are
            // attached instead. A version of 0 matches neither branch and leaves them empty.
            if (version == 1)
            {
                SuperProperties = EventManager.Instance.GetSuperProperties();
            }
            else if (version > 1)
            {
                int n_super = BinaryHelper.ReadInteger(r, ref pos);
                for (int i = 0; i < n_super; i++)
                {
                    string wire = BinaryHelper.ReadString(r, ref pos);
                    // From version 4 on, each super property is a fully tagged PropertyValue, read
                    // the same way as a regular property.
                    if (version >= 4)
                    {
                        SuperProperties[wire] = new PropertyValue(r, ref pos, version);
                    }
                    else
                    {
                        // Legacy format: <name>:PropertyValueType and text value
                        string text = BinaryHelper.ReadString(r, ref pos);
                        // The text is read before it is parsed, so an entry that fails to parse is
                        // dropped without throwing pos out of step for the next entry.
                        if (TryParseLegacySuperProperty(wire, text, out var name, out var value))
                            SuperProperties[name] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Splits at the last colon, so a name may itself hold colons: 'plan:tier:STRING' with text
        /// 'pro' gives name 'plan:tier' and a string value. A key with no colon, an unknown type
        /// name, text that fails to parse, or a type with no case below (such as the repeated
        /// types) returns false.
        /// </summary>
        private static bool TryParseLegacySuperProperty(string wireKey, string text,
            out string name, out PropertyValue value)
        {
            name = null;
            value = null;
            int i = wireKey.LastIndexOf(':');
            if (i < 0 || !Enum.TryParse(wireKey.Substring(i + 1), out PropertyValueType t))
                return false;
            name = wireKey.Substring(0, i);
            switch (t)
            {
                case PropertyValueType.STRING:
                    value = new PropertyValue(text);
                    return true;
                case PropertyValueType.INTEGER:
                    // No format provider is passed, so long.TryParse and double.TryParse below use
                    // the current culture.
                    if (long.TryParse(text, out var ll))
                        value = new PropertyValue(ll);
                    break;
                case PropertyValueType.FLOAT:
                    if (double.TryParse(text, out var d))
                        value = new PropertyValue(d);
                    break;
                case PropertyValueType.BOOLEAN:
                    if (bool.TryParse(text, out var bval))
                        value = new PropertyValue(bval);
                    break;
                case PropertyValueType.TIMESTAMP:
                    // RoundtripKind keeps the Kind the text implies, so a trailing 'Z' gives a UTC
                    // value rather than a local conversion.
                    if (DateTime.TryParse(text, null, DateTimeStyles.RoundtripKind, out var dt))
                        value = new PropertyValue(dt);
                    break;
            }

            // A failed parse leaves value null, and that is what turns into false here.
            return value != null;
        }

        /// <summary>
        /// Properties are sorted by key and null payloads skipped. Type 'launch' with b=1 and a='x'
        /// gives 'launch', then '•   a:STRING:    x' and '•   b:INTEGER:    1' on their own lines.
        /// With no properties the result is just the type.
        /// </summary>
        public override string ToString()
        {
            var properties = String.Join("\n•   ", Properties.OrderBy(x => x.Key).Where(x => x.Value != null && !x.Value.IsNull).Select(x => $"{x.Key}:{x.Value.Type}:    {x.Value.ToString()}"));
            return properties != "" ? $"{Type}\n•   {properties}" : Type;
        }

        /// <summary>
        /// Property keys carry their type name as a suffix, e.g. 'plan:STRING', so a reader can
        /// recover the type from the key alone.
        /// </summary>
        internal JDictionary ToJson()
        {
            var properties = new JDictionary();
            // Super properties are added first, so a regular property with the same name and type
            // maps to the same key and is assigned after the super property.
            foreach (var kvp in SuperProperties)
                properties[kvp.Key + ":" + kvp.Value.Type.ToString()] = kvp.Value.ToJson();
            foreach (var kvp in Properties)
            {
                // Values whose payload is null are dropped here, as the binary writer drops them.
                if (kvp.Value == null || kvp.Value.IsNull)
                    continue;
                properties[kvp.Key + ":" + kvp.Value.Type.ToString()] = kvp.Value.ToJson();
            }

            var d = new JDictionary();
            d.Add("user_ids", new JList(EventUserIds.Select(x => x)));
            // The 'o' format is the ISO 8601 round-trip form, which keeps fractional seconds and
            // the kind marker.
            d.Add("timestamp", Timestamp.ToString("o"));
            d.Add("type", Type);
            d.Add("properties", properties);
            return d;
        }
    }

    /// <summary>
    /// The runtime type of the payload must match the tag, because WriteTo, ToString, ToJson and
    /// the typed accessors all cast it directly.
    /// </summary>
    public sealed class PropertyValue
    {
        private readonly PropertyValueType _type;
        private readonly object _value;

        /// <summary>
        /// Nothing ties value to type here. A mismatch, such as INTEGER with a boxed int, fails
        /// only later, when a cast like (long)_value throws InvalidCastException.
        /// </summary>
        public PropertyValue(PropertyValueType type, object value)
        {
            _type = type;
            _value = value;
        }

        public PropertyValueType Type => _type;

        internal byte[] ToArray()
        {
            using (var ms = new MemoryStream())
            {
                WriteTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Writes the tag as an int and then the payload in that tag's encoding. Unboxing a null
        /// payload for a value-type tag throws, which is why Event drops null payloads from its
        /// properties before calling this.
        /// </summary>
        internal void WriteTo(Stream s)
        {
            BinaryHelper.WriteInteger((int)_type, s);
            switch (_type)
            {
                case PropertyValueType.INTEGER:
                    BinaryHelper.WriteLong((long)_value, s);
                    return;
                case PropertyValueType.TINYSOOID:
                    BinaryHelper.WriteLong((long)_value, s);
                    // The optional broker id is written for every TINYSOOID value, so a reader
                    // told version 2 or lower would not consume it.
                    BinaryHelper.WriteOptionalString(_tinySooidBrokerId?.ToString(), s);
                    return;
                case PropertyValueType.FLOAT:
                    BinaryHelper.WriteDouble((double)_value, s);
                    return;
                case PropertyValueType.TIMESTAMP:
                    BinaryHelper.WriteDateTime((DateTime)_value, s);
                    return;
                case PropertyValueType.BOOLEAN:
                    BinaryHelper.WriteBoolean((bool)_value, s);
                    return;
                case PropertyValueType.STRING:
                    BinaryHelper.WriteString((string)_value, s);
                    return;
                case PropertyValueType.INTEGER_REPEATED:
                    BinaryHelper.WriteLongList((long[])_value, s);
                    return;
                case PropertyValueType.FLOAT_REPEATED:
                    BinaryHelper.WriteDoubleList((double[])_value, s);
                    return;
                case PropertyValueType.TIMESTAMP_REPEATED:
                    BinaryHelper.WriteDateTimeList((DateTime[])_value, s);
                    return;
                case PropertyValueType.BOOLEAN_REPEATED:
                    BinaryHelper.WriteBooleanList((bool[])_value, s);
                    return;
                case PropertyValueType.STRING_REPEATED:
                    BinaryHelper.WriteStringList((string[])_value, s);
                    return;
                default:
                    throw new InvalidOperationException($"Invalid Type: {_type}");
            }
        }

        /// <summary>
        /// eventVersion selects the layout of an older record; it defaults to the current version
        /// when a value is read on its own.
        /// </summary>
        internal PropertyValue(byte[] r, ref int pos, int eventVersion = Event.EventSerializationVersion)
        {
            // An unknown tag number becomes an undefined enum value and reaches the default
            // branch, which throws.
            _type = (PropertyValueType)BinaryHelper.ReadInteger(r, ref pos);
            switch (_type)
            {
                case PropertyValueType.INTEGER:
                    _value = BinaryHelper.ReadLong(r, ref pos);
                    break;
                case PropertyValueType.TINYSOOID:
                    _value = BinaryHelper.ReadLong(r, ref pos);
                    // Broker ids exist only from version 3, so older TINYSOOID values keep a null
                    // broker id. Guid.Parse throws on a malformed id string.
                    if (eventVersion >= 3)
                    {
                        var brokerId = BinaryHelper.ReadOptionalString(r, ref pos);
                        _tinySooidBrokerId = brokerId is null ? (Guid?)null : Guid.Parse(brokerId);
                    }
                    break;
                case PropertyValueType.FLOAT:
                    _value = BinaryHelper.ReadDouble(r, ref pos);
                    break;
                case PropertyValueType.TIMESTAMP:
                    _value = BinaryHelper.ReadDateTime(r, ref pos);
                    break;
                case PropertyValueType.BOOLEAN:
                    _value = BinaryHelper.ReadBoolean(r, ref pos);
                    break;
                case PropertyValueType.STRING:
                    _value = BinaryHelper.ReadString(r, ref pos);
                    break;
                case PropertyValueType.INTEGER_REPEATED:
                    _value = BinaryHelper.ReadLongList(r, ref pos);
                    break;
                case PropertyValueType.FLOAT_REPEATED:
                    _value = BinaryHelper.ReadDoubleList(r, ref pos);
                    break;
                case PropertyValueType.TIMESTAMP_REPEATED:
                    _value = BinaryHelper.ReadDateTimeList(r, ref pos);
                    break;
                case PropertyValueType.BOOLEAN_REPEATED:
                    _value = BinaryHelper.ReadBooleanList(r, ref pos);
                    break;
                case PropertyValueType.STRING_REPEATED:
                    _value = BinaryHelper.ReadStringList(r, ref pos);
                    break;
                default:
                    throw new InvalidOperationException($"Invalid Type: {_type}");
            }
        }

        public override string ToString()
        {
            // An empty string stands for a null payload, whatever the tag.
            if (_value is null)
                return "";

            switch (_type)
            {
                case PropertyValueType.INTEGER:
                    return $"{_value}";
                case PropertyValueType.TINYSOOID:
                    // A payload of 42 with no broker prints 'tinysooid:42@(no broker)'.
                    return $"tinysooid:{_value}" + (_tinySooidBrokerId is Guid g ? $"@{g}" : "@(no broker)");
                case PropertyValueType.FLOAT:
                    return $"{_value}";
                case PropertyValueType.TIMESTAMP:
                    return ((DateTime)_value).ToString("o");
                case PropertyValueType.BOOLEAN:
                    return $"{_value}";
                case PropertyValueType.STRING:
                    return $"{_value}";
                case PropertyValueType.INTEGER_REPEATED:
                    // Repeated values are joined by commas with no spaces, so [1, 2, 3] prints as
                    // '1,2,3'.
                    return String.Join(",", ((long[])_value).Select(x => x.ToString()));
                case PropertyValueType.FLOAT_REPEATED:
                    return String.Join(",", ((double[])_value).Select(x => x.ToString()));
                case PropertyValueType.TIMESTAMP_REPEATED:
                    return String.Join(",", ((DateTime[])_value).Select(x => x.ToString()));
                case PropertyValueType.BOOLEAN_REPEATED:
                    return String.Join(",", ((bool[])_value).Select(x => x.ToString()));
                case PropertyValueType.STRING_REPEATED:
                    return String.Join(",", (string[])_value);
                default:
                    throw new InvalidOperationException($"Invalid Type: {_type}");
            }
        }

        /// <summary>
        /// Scalars pass through as their boxed values. Timestamps, single or repeated, become ISO
        /// 8601 round-trip strings, and arrays become JLists.
        /// </summary>
        internal object ToJson()
        {
            switch (_type)
            {
                case PropertyValueType.INTEGER:
                    return _value;
                case PropertyValueType.FLOAT:
                    return _value;
                case PropertyValueType.TIMESTAMP:
                    return ((DateTime)_value).ToString("o");
                case PropertyValueType.BOOLEAN:
                    return _value;
                case PropertyValueType.STRING:
                    return _value;
                case PropertyValueType.INTEGER_REPEATED:
                    return new JList(((long[])_value).Select(x => (object)x));
                case PropertyValueType.FLOAT_REPEATED:
                    return new JList(((double[])_value).Select(x => (object)x));
                case PropertyValueType.TIMESTAMP_REPEATED:
                    return new JList(((DateTime[])_value).Select(x => x.ToString("o")));
                case PropertyValueType.BOOLEAN_REPEATED:
                    return new JList(((bool[])_value).Select(x => (object)x));
                case PropertyValueType.STRING_REPEATED:
                    return new JList(((string[])_value).Select(x => x));
                default:
                    throw new InvalidOperationException($"Invalid Type: {_type}");
            }
        }

        /// <summary>
        /// True, for example, after converting a null Guid? or a null list, since those conversions
        /// pass null through as the payload.
        /// </summary>
        public bool IsNull => _value is null;

        /// <summary>
        /// The typed accessors cast without checking the tag, so reading the wrong one throws
        /// InvalidCastException, and a value-type accessor throws on a null payload.
        /// </summary>
        public string StringValue => (string)_value;

        /// <summary>
        /// Integers are stored boxed as long, so the payload is unboxed as long and then narrowed.
        /// </summary>
        public int IntValue => (int)(long)_value;

        public double DoubleValue => (double)_value;

        public bool BoolValue => (bool)_value;

        public DateTime DateTimeValue => (DateTime)_value;

        /// <summary>
        /// TINYSOOID payloads are also boxed longs, so this accessor reads them as well.
        /// </summary>
        public long LongValue => (long)_value;

        /// <summary>
        /// Set only for TINYSOOID values, either by the TinySooid factory or by reading a record of
        /// version 3 or later.
        /// </summary>
        private Guid? _tinySooidBrokerId;

        public Guid? TinySooidBrokerId => _tinySooidBrokerId;

        public static PropertyValue TinySooid(long tinySooidValue, Guid brokerId) =>
            new PropertyValue(PropertyValueType.TINYSOOID, tinySooidValue) { _tinySooidBrokerId = brokerId };

        public PropertyValue(string s) : this(PropertyValueType.STRING, s)
        {
        }

        public PropertyValue(double d) : this(PropertyValueType.FLOAT, d)
        {
        }

        /// <summary>
        /// Widened to long so that every INTEGER payload is boxed as long, which WriteTo, LongValue
        /// and IntValue rely on.
        /// </summary>
        public PropertyValue(int i) : this(PropertyValueType.INTEGER, (long)i)
        {
        }

        public PropertyValue(long i) : this(PropertyValueType.INTEGER, i)
        {
        }

        public PropertyValue(bool b) : this(PropertyValueType.BOOLEAN, b)
        {
        }

        /// <summary>
        /// Stored in UTC: a Local value is converted, and an Unspecified one is treated as local
        /// time before conversion.
        /// </summary>
        public PropertyValue(DateTime ts) : this(PropertyValueType.TIMESTAMP, ts.ToUniversalTime())
        {
        }

        /// <summary>
        /// The collection constructors copy their input into a new array, so later changes to the
        /// source don't reach the value. A null source gives a null payload.
        /// </summary>
        public PropertyValue(IEnumerable<string> s) : this(PropertyValueType.STRING_REPEATED, s?.ToArray())
        {
        }

        public PropertyValue(IEnumerable<double> d) : this(PropertyValueType.FLOAT_REPEATED, d?.ToArray())
        {
        }

        public PropertyValue(IEnumerable<int> i) : this(PropertyValueType.INTEGER_REPEATED, i?.Select(x => (long)x).ToArray())
        {
        }

        public PropertyValue(IEnumerable<long> i) : this(PropertyValueType.INTEGER_REPEATED, i?.ToArray())
        {
        }

        public PropertyValue(IEnumerable<bool> b) : this(PropertyValueType.BOOLEAN_REPEATED, b?.ToArray())
        {
        }

        /// <summary>
        /// Each element is converted to UTC, just as the single-timestamp constructor does.
        /// </summary>
        public PropertyValue(IEnumerable<DateTime> ts) : this(PropertyValueType.TIMESTAMP_REPEATED,
            ts?.Select(x => x.ToUniversalTime()).ToArray())
        {
        }

        public static implicit operator PropertyValue(int v) => new PropertyValue((long)v);

        public static implicit operator PropertyValue(long v) => new PropertyValue(v);

        public static implicit operator PropertyValue(double v) => new PropertyValue(v);

        public static implicit operator PropertyValue(string v) => new PropertyValue(v);

        public static implicit operator PropertyValue(bool v) => new PropertyValue(v);

        /// <summary>
        /// Guid and Sooid values are stored as STRING through ToString, so they come back as text
        /// rather than as their own types.
        /// </summary>
        public static implicit operator PropertyValue(Guid v) => new PropertyValue(v.ToString());
        public static implicit operator PropertyValue(Sooid v) => new PropertyValue(v.ToString());
        /// <summary>
        /// A null Guid? or Sooid? gives a STRING value with a null payload, which Event drops when
        /// it writes.
        /// </summary>
        public static implicit operator PropertyValue(Guid? v) => new PropertyValue(v?.ToString());
        public static implicit operator PropertyValue(Sooid? v) => new PropertyValue(v?.ToString());

        public static implicit operator PropertyValue(DateTime dt) => new PropertyValue(dt);

        /// <summary>
        /// int lists and arrays are widened to long sequences, so they become INTEGER_REPEATED like
        /// long collections.
        /// </summary>
        public static implicit operator PropertyValue(List<int> v) => new PropertyValue(v?.Select(x => (long)x));

        public static implicit operator PropertyValue(List<long> v) => new PropertyValue((IEnumerable<long>)v);

        public static implicit operator PropertyValue(List<double> v) => new PropertyValue((IEnumerable<double>)v);

        public static implicit operator PropertyValue(List<string> v) => new PropertyValue((IEnumerable<string>)v);

        public static implicit operator PropertyValue(List<bool> v) => new PropertyValue((IEnumerable<bool>)v);

        public static implicit operator PropertyValue(List<Guid> v) => new PropertyValue(v?.Select(x => x.ToString()));
        public static implicit operator PropertyValue(List<Sooid> v) => new PropertyValue(v?.Select(x => x.ToString()));

        public static implicit operator PropertyValue(List<DateTime> dts) => new PropertyValue((IEnumerable<DateTime>)dts);

        public static implicit operator PropertyValue(int[] v) => new PropertyValue(v?.Select(x => (long)x));

        public static implicit operator PropertyValue(long[] v) => new PropertyValue((IEnumerable<long>)v);

        public static implicit operator PropertyValue(double[] v) => new PropertyValue((IEnumerable<double>)v);

        public static implicit operator PropertyValue(string[] v) => new PropertyValue((IEnumerable<string>)v);

        public static implicit operator PropertyValue(bool[] v) => new PropertyValue((IEnumerable<bool>)v);

        public static implicit operator PropertyValue(Guid[] v) => new PropertyValue(v?.Select(x => x.ToString()));
        public static implicit operator PropertyValue(Sooid[] v) => new PropertyValue(v?.Select(x => x.ToString()));

        public static implicit operator PropertyValue(DateTime[] dts) => new PropertyValue((IEnumerable<DateTime>)dts);
    }
}
