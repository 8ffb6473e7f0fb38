/*
 * Stores an R128 loudness record: two required doubles, Loudness and LoudnessRange, and two lists
 * of peak values. SetField fills these from a reader and adds one list element per call. Any field
 * name it does not recognise goes into a DynamicMessage so that it can be written back out.
 * Validate checks that both doubles were assigned, using bits in _setFlag0 that the property
 * setters raise. Serialize writes the doubles, then each list as a named array, then any unknown
 * fields.
 */
using System;
using Messaging;
using System.Collections;
using System.Collections.Generic;

namespace MusicDb
{
    public class R128Data: IMessage, ICloneable, IReportsUnknownFields
    {
        /// <summary>
        /// Null until an unrecognised name reaches SetField or MakeObjectField is called;
        /// HasUnknownFields reports exactly whether it is non-null.
        /// </summary>
        private DynamicMessage _dynamicmessage;
        /// <summary>
        /// Bit 0x1 marks Loudness as assigned and bit 0x2 marks LoudnessRange; only the property
        /// setters raise them.
        /// </summary>
        private uint _setFlag0;
        private double _Loudness;
        private double _LoudnessRange;
        private List<double> _TruePeak = new List<double>();
        private List<double> _SamplePeak = new List<double>();

        /// <summary>
        /// Returns one shared instance, held in a static field of the nested Singleton class.
        /// </summary>
        static public R128Data Empty { get { return Singleton.Instance; } }
        public string MessageTypeName { get { return GetType().FullName; } }

        public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; } return false; } }

        public double Loudness
        {
            get { return _Loudness; }
            set { _Loudness = value; _setFlag0 |= 0x1; }
        }
        public double LoudnessRange
        {
            get { return _LoudnessRange; }
            set { _LoudnessRange = value; _setFlag0 |= 0x2; }
        }
        public IList<double> TruePeak
        {
            get { return _TruePeak; }
            // Copies the given sequence into a new list, so later changes to the caller's
            // collection do not reach this object.
            set { _TruePeak = new List<double>(value); }
        }
        public IList<double> SamplePeak
        {
            get { return _SamplePeak; }
            set { _SamplePeak = new List<double>(value); }
        }

        public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }

        public void SetField(string name, object value)
        {
            // Dispatches on the first character, then compares the full name. For example,
            // "LoudnessRange" enters case 'L', misses "Loudness", matches the second test and
            // raises bit 0x2. The casts unbox, so the value must be a boxed double; a boxed int
            // throws InvalidCastException.
            switch(name[0])
            {
            case 'L':
                if (name == "Loudness")  {
                    var value2 = (double) value;
                    Loudness = value2; return;
                }
                if (name == "LoudnessRange")  {
                    var value2 = (double) value;
                    LoudnessRange = value2; return;
                }
                break;
            case 'T':
                if (name == "TruePeak")  {
                     // Each call appends one element, so an array of three peaks arrives as three
                     // calls, kept in arrival order.
                     double value2 = (double) value;
                    _TruePeak.Add(value2); return;
                }
                break;
            case 'S':
                if (name == "SamplePeak")  {
                     double value2 = (double) value;
                    _SamplePeak.Add(value2); return;
                }
                break;
            }
            if (_dynamicmessage == null)
            {
                _dynamicmessage = new DynamicMessage();
            }
            _dynamicmessage.SetField(name, value);
        }

        public object Clone()
        {
            var ret = new R128Data();
            // The peak lists are copied element by element into the clone's own lists, so the two
            // objects never share a list.
            ret.Loudness = Loudness;
            ret.LoudnessRange = LoudnessRange;
            { var e = _TruePeak.GetEnumerator(); while (e.MoveNext()) { ret.TruePeak.Add(e.Current); } }
            { var e = _SamplePeak.GetEnumerator(); while (e.MoveNext()) { ret.SamplePeak.Add(e.Current); } }
            if (_dynamicmessage != null)
            {
                ret._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
            }
            return ret;
        }

        public void Serialize(IMessageWriter writer)
        {
            writer.WriteField("Loudness",  _Loudness);
            writer.WriteField("LoudnessRange",  _LoudnessRange);
            // Each list is bracketed by BeginArray/EndArray, with every element written under the
            // list's own name; an empty list still produces an empty array.
            writer.BeginArray("TruePeak");
            { var e = _TruePeak.GetEnumerator(); while (e.MoveNext()) { writer.WriteField("TruePeak",  e.Current); } }
            writer.EndArray("TruePeak");
            writer.BeginArray("SamplePeak");
            { var e = _SamplePeak.GetEnumerator(); while (e.MoveNext()) { writer.WriteField("SamplePeak",  e.Current); } }
            writer.EndArray("SamplePeak");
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
        /// Throws FormatException for the first missing field, with prefix used as a path: prefix
        /// "track" gives "Non-nullable field track/Loudness is missing".
        /// </summary>
        public void Validate(string prefix)
        {
            if ((_setFlag0 & 0x1) == 0x0)
                throw new FormatException(string.Format("Non-nullable field {0}/Loudness is missing", prefix));
            if ((_setFlag0 & 0x2) == 0x0)
                throw new FormatException(string.Format("Non-nullable field {0}/LoudnessRange is missing", prefix));
        }

        public void Clear()
        {
            _Loudness = (default(double));
            _LoudnessRange = (default(double));
            _TruePeak.Clear();
            _SamplePeak.Clear();
        }

        class Singleton
        {
            Singleton() { }
            public static R128Data Instance = new R128Data();
        }
    }
}
