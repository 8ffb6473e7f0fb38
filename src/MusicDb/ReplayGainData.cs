/*
 * Holds optional ReplayGain values as nullable doubles: track and album gain and peak, plus a
 * reference loudness. Because they are nullable, an absent value stays distinct from 0.0. SetField
 * assigns recognised names from a reader and passes any other name to a DynamicMessage. Serialize
 * writes only the values that are present, followed by any unknown fields. With no required
 * fields, Validate accepts any state. Clone copies each value and clones the unknown-field store.
 */
using System;
using Messaging;

namespace MusicDb
{
    public class ReplayGainData: IMessage, ICloneable, IReportsUnknownFields
    {
        /// <summary>
        /// Null until an unrecognised name reaches SetField or MakeObjectField is called;
        /// HasUnknownFields is true exactly when it is non-null.
        /// </summary>
        private DynamicMessage _dynamicmessage;
        private double? _TrackGainDb;
        private double? _TrackPeakLinear;
        private double? _AlbumGainDb;
        private double? _AlbumPeakLinear;
        private double? _ReferenceLoudnessLUFS;

        /// <summary>
        /// Returns one shared instance, held in a static field of the nested Singleton class.
        /// </summary>
        static public ReplayGainData Empty { get { return Singleton.Instance; } }
        public string MessageTypeName { get { return GetType().FullName; } }

        public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; } return false; } }

        public double? TrackGainDb
        {
            get { return _TrackGainDb; }
            set { _TrackGainDb = value; }
        }
        public double? TrackPeakLinear
        {
            get { return _TrackPeakLinear; }
            set { _TrackPeakLinear = value; }
        }
        public double? AlbumGainDb
        {
            get { return _AlbumGainDb; }
            set { _AlbumGainDb = value; }
        }
        public double? AlbumPeakLinear
        {
            get { return _AlbumPeakLinear; }
            set { _AlbumPeakLinear = value; }
        }
        public double? ReferenceLoudnessLUFS
        {
            get { return _ReferenceLoudnessLUFS; }
            set { _ReferenceLoudnessLUFS = value; }
        }

        public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }

        public void SetField(string name, object value)
        {
            // Dispatches on the first character, then the exact name. For example,
            // "AlbumPeakLinear" enters case 'A', fails the "AlbumGainDb" test and matches the
            // second. A name starting with any other letter, such as "Gain", skips the switch and
            // goes to the unknown-field store. Each cast unboxes, so only a boxed double is
            // accepted; a boxed int or float throws InvalidCastException.
            switch(name[0])
            {
            case 'T':
                if (name == "TrackGainDb")  {
                    var value2 = (double) value;
                    TrackGainDb = value2; return;
                }
                if (name == "TrackPeakLinear")  {
                    var value2 = (double) value;
                    TrackPeakLinear = value2; return;
                }
                break;
            case 'A':
                if (name == "AlbumGainDb")  {
                    var value2 = (double) value;
                    AlbumGainDb = value2; return;
                }
                if (name == "AlbumPeakLinear")  {
                    var value2 = (double) value;
                    AlbumPeakLinear = value2; return;
                }
                break;
            case 'R':
                if (name == "ReferenceLoudnessLUFS")  {
                    var value2 = (double) value;
                    ReferenceLoudnessLUFS = value2; return;
                }
                break;
            }
            // The store is created only here or in MakeObjectField, so an object that never sees
            // an unknown field keeps it null and reports no unknown fields.
            if (_dynamicmessage == null)
            {
                _dynamicmessage = new DynamicMessage();
            }
            _dynamicmessage.SetField(name, value);
        }

        /// <summary>
        /// Each nullable double is copied by value. The unknown-field store is cloned rather than
        /// shared, so later SetField calls on either object do not affect the other.
        /// </summary>
        public object Clone()
        {
            var ret = new ReplayGainData();
            ret.TrackGainDb = TrackGainDb;
            ret.TrackPeakLinear = TrackPeakLinear;
            ret.AlbumGainDb = AlbumGainDb;
            ret.AlbumPeakLinear = AlbumPeakLinear;
            ret.ReferenceLoudnessLUFS = ReferenceLoudnessLUFS;
            if (_dynamicmessage != null)
            {
                ret._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
            }
            return ret;
        }

        public void Serialize(IMessageWriter writer)
        {
            // Every HasValue check drops an absent field from the output instead of writing a
            // default. A stored 0.0 is written, but null is not.
            if (_TrackGainDb.HasValue)
            {
                writer.WriteField("TrackGainDb",  _TrackGainDb.Value);
            }
            if (_TrackPeakLinear.HasValue)
            {
                writer.WriteField("TrackPeakLinear",  _TrackPeakLinear.Value);
            }
            if (_AlbumGainDb.HasValue)
            {
                writer.WriteField("AlbumGainDb",  _AlbumGainDb.Value);
            }
            if (_AlbumPeakLinear.HasValue)
            {
                writer.WriteField("AlbumPeakLinear",  _AlbumPeakLinear.Value);
            }
            if (_ReferenceLoudnessLUFS.HasValue)
            {
                writer.WriteField("ReferenceLoudnessLUFS",  _ReferenceLoudnessLUFS.Value);
            }
            if (_dynamicmessage != null)
                _dynamicmessage.Serialize(writer);
        }

        /// <summary>
        /// Every object-valued field goes to the unknown-field store, since none of the named
        /// fields here holds a nested message. The caller fills the message that the store returns.
        /// </summary>
        public IMessage MakeObjectField(string name)
        {
            if (_dynamicmessage == null)
                _dynamicmessage = new DynamicMessage();
            return _dynamicmessage.MakeObjectField(name);
        }

        /// <summary>
        /// Left empty because every field is nullable, so no combination of missing values is
        /// rejected.
        /// </summary>
        public void Validate(string prefix)
        {
        }

        /// <summary>
        /// Returns all five values to null, the state that Serialize treats as absent and omits.
        /// </summary>
        public void Clear()
        {
            _TrackGainDb = (default(double?));
            _TrackPeakLinear = (default(double?));
            _AlbumGainDb = (default(double?));
            _AlbumPeakLinear = (default(double?));
            _ReferenceLoudnessLUFS = (default(double?));
        }

        class Singleton
        {
            Singleton() { }
            public static ReplayGainData Instance = new ReplayGainData();
        }
    }
}
