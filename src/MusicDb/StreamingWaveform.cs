/*
 * Describes a waveform tied to a track. It has five required fields: a ServiceTrackId, the
 * Waveform bytes, LengthMs, WaveformVersion and a Source enum. It also has three optional ones:
 * ZalsabexTrackId, an Isrc string and a frame count. Required scalars record their assignment in
 * _setFlag0, so Validate can tell "never set" from a default value; the byte array is checked for
 * null instead. SetField maps names from a reader onto the properties, parses the enum through
 * EnumHelper and sends unrecognised names to a DynamicMessage. Serialize appends that store after
 * the known fields.
 */
using System;
using Messaging;

namespace MusicDb
{
    public class StreamingWaveform: IMessage, ICloneable, IReportsUnknownFields
    {
        /// <summary>
        /// Null until an unrecognised name reaches SetField or MakeObjectField is called;
        /// HasUnknownFields reports exactly whether it is non-null.
        /// </summary>
        private DynamicMessage _dynamicmessage;
        /// <summary>
        /// Bit 0x1 marks ServiceTrackId, 0x2 LengthMs, 0x4 WaveformVersion and 0x8 Source.
        /// Assigning all four gives 0xF, which Validate requires.
        /// </summary>
        private uint _setFlag0;
        private Sooid _ServiceTrackId;
        private Sooid? _ZalsabexTrackId;
        private string _Isrc;
        /// <summary>
        /// Required, but it has no flag bit; Validate treats null as missing.
        /// </summary>
        private byte[] _Waveform;
        private long _LengthMs;
        private int _WaveformVersion;
        private StreamingWaveformSource _Source;
        private long? _StreamAnalysisFrameCount;

        /// <summary>
        /// Returns one shared instance, held in a static field of the nested Singleton class.
        /// </summary>
        static public StreamingWaveform Empty { get { return Singleton.Instance; } }
        public string MessageTypeName { get { return GetType().FullName; } }

        public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; } return false; } }

        public Sooid ServiceTrackId
        {
            get { return _ServiceTrackId; }
            set { _ServiceTrackId = value; _setFlag0 |= 0x1; }
        }
        public Sooid? ZalsabexTrackId
        {
            get { return _ZalsabexTrackId; }
            set { _ZalsabexTrackId = value; }
        }
        public string Isrc
        {
            get { return _Isrc; }
            set { _Isrc = value; }
        }
        public byte[] Waveform
        {
            get { return _Waveform; }
            // Stores the given reference without copying the bytes.
            set { _Waveform = value; }
        }
        public long LengthMs
        {
            get { return _LengthMs; }
            set { _LengthMs = value; _setFlag0 |= 0x2; }
        }
        public int WaveformVersion
        {
            get { return _WaveformVersion; }
            set { _WaveformVersion = value; _setFlag0 |= 0x4; }
        }
        public StreamingWaveformSource Source
        {
            get { return _Source; }
            set { _Source = value; _setFlag0 |= 0x8; }
        }
        public long? StreamAnalysisFrameCount
        {
            get { return _StreamAnalysisFrameCount; }
            set { _StreamAnalysisFrameCount = value; }
        }

        public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }

        public void SetField(string name, object value)
        {
            // Dispatches on the first character, then the exact name. For example,
            // "StreamAnalysisFrameCount" enters case 'S', misses "ServiceTrackId" and "Source",
            // and matches the third test. A null or empty name fails at name[0] before any test
            // runs. Each plain cast unboxes, so the value must have the exact type: (long) needs a
            // boxed long, and a boxed int throws InvalidCastException.
            switch(name[0])
            {
            case 'S':
                if (name == "ServiceTrackId")  {
                     var value2 = (Sooid) value;
                    ServiceTrackId = value2; return;
                }
                if (name == "Source")  {
                     // Source is parsed by EnumHelper.SetFieldParse, which receives the target
                     // enum type and the unknown-field store by reference. Its result is cast to
                     // StreamingWaveformSource before the setter raises bit 0x8.
                     var value2 = (StreamingWaveformSource) EnumHelper.SetFieldParse(name, typeof(StreamingWaveformSource), value, ref _dynamicmessage);
                    Source = value2; return;
                }
                if (name == "StreamAnalysisFrameCount")  {
                    var value2 = (long) value;
                    StreamAnalysisFrameCount = value2; return;
                }
                break;
            case 'R':
                if (name == "ZalsabexTrackId")  {
                    var value2 = (Sooid) value;
                    ZalsabexTrackId = value2; return;
                }
                break;
            case 'I':
                if (name == "Isrc")  {
                    var value2 = (string) value;
                    Isrc = value2; return;
                }
                break;
            case 'W':
                if (name == "Waveform")  {
                    var value2 = (byte[]) value;
                    Waveform = value2; return;
                }
                if (name == "WaveformVersion")  {
                    var value2 = (int) value;
                    WaveformVersion = value2; return;
                }
                break;
            case 'L':
                if (name == "LengthMs")  {
                    var value2 = (long) value;
                    LengthMs = value2; return;
                }
                break;
            }
            // Reached only when no case returned, so the name is kept as an unknown field and
            // written out later by Serialize.
            if (_dynamicmessage == null)
            {
                _dynamicmessage = new DynamicMessage();
            }
            _dynamicmessage.SetField(name, value);
        }

        public object Clone()
        {
            // Values are copied through the setters. Sooid, Sooid? and the numeric fields copy by
            // value, while Isrc and Waveform hand the same string and array references to the
            // clone. Changing bytes inside the array therefore shows in both objects.
            var ret = new StreamingWaveform();
            ret.ServiceTrackId = ServiceTrackId;
            ret.ZalsabexTrackId = ZalsabexTrackId;
            ret.Isrc = Isrc;
            ret.Waveform = Waveform;
            ret.LengthMs = LengthMs;
            ret.WaveformVersion = WaveformVersion;
            ret.Source = Source;
            ret.StreamAnalysisFrameCount = StreamAnalysisFrameCount;
            // The unknown-field store is cloned rather than shared.
            if (_dynamicmessage != null)
            {
                ret._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
            }
            return ret;
        }

        public void Serialize(IMessageWriter writer)
        {
            // ServiceTrackId, Waveform, LengthMs and WaveformVersion are written unconditionally.
            // ZalsabexTrackId, Isrc and StreamAnalysisFrameCount are written only when non-null.
            writer.WriteField("ServiceTrackId",  _ServiceTrackId);
            if (_ZalsabexTrackId.HasValue)
            {
                writer.WriteField("ZalsabexTrackId",  _ZalsabexTrackId.Value);
            }
            if (_Isrc != null)
            {
                writer.WriteField("Isrc",  _Isrc);
            }
            writer.WriteField("Waveform",  _Waveform);
            writer.WriteField("LengthMs",  _LengthMs);
            writer.WriteField("WaveformVersion",  _WaveformVersion);
            // Source is written as its enum member name and is skipped when that name is
            // "Messaging_Unknown", so that member never reaches the output.
            if (_Source.ToString() != "Messaging_Unknown")
            {
                writer.WriteField("Source",  _Source.ToString());
            }
            if (_StreamAnalysisFrameCount.HasValue)
            {
                writer.WriteField("StreamAnalysisFrameCount",  _StreamAnalysisFrameCount.Value);
            }
            if (_dynamicmessage != null)
                _dynamicmessage.Serialize(writer);
        }

        public IMessage MakeObjectField(string name)
        {
            if (_dynamicmessage == null)
                _dynamicmessage = new DynamicMessage();
            return _dynamicmessage.MakeObjectField(name);
        }

        /// <summary>
        /// Checks the required fields in declaration order and throws FormatException for the first
        /// one missing. For example, with all four flags set but Waveform null and prefix "x", the
        /// message is "Non-nullable field x/Waveform is missing".
        /// </summary>
        public void Validate(string prefix)
        {
            if ((_setFlag0 & 0x1) == 0x0)
                throw new FormatException(string.Format("Non-nullable field {0}/ServiceTrackId is missing", prefix));
            if (_Waveform == null)
                throw new FormatException(string.Format("Non-nullable field {0}/Waveform is missing", prefix));
            if ((_setFlag0 & 0x2) == 0x0)
                throw new FormatException(string.Format("Non-nullable field {0}/LengthMs is missing", prefix));
            if ((_setFlag0 & 0x4) == 0x0)
                throw new FormatException(string.Format("Non-nullable field {0}/WaveformVersion is missing", prefix));
            if ((_setFlag0 & 0x8) == 0x0)
                throw new FormatException(string.Format("Non-nullable field {0}/Source is missing", prefix));
        }

        public void Clear()
        {
            _ServiceTrackId = (default(Sooid));
            _ZalsabexTrackId = (default(Sooid?));
            _Isrc = (default(string));
            _Waveform = (default(byte[]));
            _LengthMs = (default(long));
            _WaveformVersion = (default(int));
            // Source is reset to the named member LocalDecode, not to
            // default(StreamingWaveformSource); every other field returns to its type's default.
            _Source = StreamingWaveformSource.LocalDecode;
            _StreamAnalysisFrameCount = (default(long?));
        }

        class Singleton
        {
            Singleton() { }
            public static StreamingWaveform Instance = new StreamingWaveform();
        }
    }
}
