using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// The file format of a track.
/// </summary>
public class TrackFormat : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    FileFormat _Format;
    public FileFormat Format {
        get { return _Format; }
        set { _Format = value; _setFlag0 |= 1u; }
    }

    int _SampleRate;
    public int SampleRate {
        get { return _SampleRate; }
        set { _SampleRate = value; _setFlag0 |= 2u; }
    }

    int _BitsPerSample;
    public int BitsPerSample {
        get { return _BitsPerSample; }
        set { _BitsPerSample = value; _setFlag0 |= 4u; }
    }

    int _Channels;
    public int Channels {
        get { return _Channels; }
        set { _Channels = value; _setFlag0 |= 8u; }
    }

    int? _MQAOriginalSampleRate = null;
    public int? MQAOriginalSampleRate {
        get { return _MQAOriginalSampleRate; }
        set { _MQAOriginalSampleRate = value; }
    }

    public TrackFormat() 
    {
    }

    public virtual int TypeId { get { return 35; } }
    public virtual int SchemaId { get { return 2; } }
    public static TrackFormat Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static TrackFormat Instance = new TrackFormat();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            return false;
        }
    }

    /// <summary>
    /// This field order is the wire format. Deserialize reads in the same order, and any change to
    /// one must be made in the other.
    /// </summary>
    public virtual void Serialize(Stream s)
    {
        BinaryMessageUtils.WriteInteger((int)Format, s);
        BinaryMessageUtils.WriteInteger(SampleRate, s);
        BinaryMessageUtils.WriteInteger(BitsPerSample, s);
        BinaryMessageUtils.WriteInteger(Channels, s);
        BinaryMessageUtils.WriteOptionalInteger(MQAOriginalSampleRate, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        Format = (FileFormat)BinaryMessageUtils.ReadInteger(r, ref pos);
        SampleRate = BinaryMessageUtils.ReadInteger(r, ref pos);
        BitsPerSample = BinaryMessageUtils.ReadInteger(r, ref pos);
        Channels = BinaryMessageUtils.ReadInteger(r, ref pos);
        MQAOriginalSampleRate = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch (name[0]) {
          case 'F': {
            if (name == "Format") {
                Format = (FileFormat)EnumHelper.SetFieldParse(name, typeof(FileFormat), value, ref _dynamicmessage);
                break;
            }
            goto default;
          }
          case 'S': {
            if (name == "SampleRate") {
                SampleRate = (int)value;
                break;
            }
            goto default;
          }
          case 'B': {
            if (name == "BitsPerSample") {
                BitsPerSample = (int)value;
                break;
            }
            goto default;
          }
          case 'C': {
            if (name == "Channels") {
                Channels = (int)value;
                break;
            }
            goto default;
          }
          case 'M': {
            if (name == "MQAOriginalSampleRate") {
                MQAOriginalSampleRate = (int)value;
                break;
            }
            goto default;
          }
          // Names that match no field, or a name that only shares a first letter with one, are
          // stored as unknown fields.
          default: {
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            _dynamicmessage.SetField(name, value);
            break;
          }
        }
    }

    public object Clone()
    {
        var o = new TrackFormat();
        if ((_setFlag0 & 1u) != 0u) o.Format = Format;
        if ((_setFlag0 & 2u) != 0u) o.SampleRate = SampleRate;
        if ((_setFlag0 & 4u) != 0u) o.BitsPerSample = BitsPerSample;
        if ((_setFlag0 & 8u) != 0u) o.Channels = Channels;
        o._MQAOriginalSampleRate = _MQAOriginalSampleRate;
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        if (_Format.ToString() != "Messaging_Unknown") writer.WriteField("Format", _Format.ToString());
        writer.WriteField("SampleRate", _SampleRate);
        writer.WriteField("BitsPerSample", _BitsPerSample);
        writer.WriteField("Channels", _Channels);
        if (_MQAOriginalSampleRate != null) writer.WriteField("MQAOriginalSampleRate", (int)_MQAOriginalSampleRate);
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          default: {
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            return _dynamicmessage.MakeObjectField(name);
          }
        }
    }

    /// <summary>
    /// Checks required fields in declaration order and throws at the first one missing.
    /// </summary>
    public void Validate(string prefix)
    {
        if ((_setFlag0 & 1u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Format is missing", prefix));
        if ((_setFlag0 & 2u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/SampleRate is missing", prefix));
        if ((_setFlag0 & 4u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/BitsPerSample is missing", prefix));
        if ((_setFlag0 & 8u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Channels is missing", prefix));
    }

    public void Clear()
    {
        _Format = default(FileFormat);
        _SampleRate = 0;
        _BitsPerSample = 0;
        _Channels = 0;
        _MQAOriginalSampleRate = null;
    }

}
}
