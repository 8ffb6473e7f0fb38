/*
 * Holds streaming rights for a track: a required AllowStreaming flag and optional start and end
 * dates. A bool cannot be null, so _setFlag0 tracks whether AllowStreaming was ever assigned, and
 * Validate fails if it was not. The binary form writes the flag and then the two dates as optional
 * objects, and Deserialize must read them in the same order. The named form leaves out null dates,
 * and unknown field names go to _dynamicmessage.
 */
using System;
using System.IO;
using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace Eldelin.Msg.Metadata
{
public class TidalTrackCopyright : IBinaryMessage, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// Bit 1 is set only by the AllowStreaming setter; it is the only thing that tells an assigned
    /// false from a never-assigned flag.
    /// </summary>
    uint _setFlag0;
    bool _AllowStreaming;
    public bool AllowStreaming {
        get { return _AllowStreaming; }
        set { _AllowStreaming = value; _setFlag0 |= 1u; }
    }

    DateTime _StreamingStartDate;
    public DateTime StreamingStartDate {
        get { return _StreamingStartDate; }
        set { _StreamingStartDate = value; }
    }

    DateTime _StreamingEndDate;
    public DateTime StreamingEndDate {
        get { return _StreamingEndDate; }
        set { _StreamingEndDate = value; }
    }

    public TidalTrackCopyright() 
    {
    }

    public virtual int TypeId { get { return 34; } }
    public virtual int SchemaId { get { return 2; } }
    public static TidalTrackCopyright Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static TidalTrackCopyright Instance = new TidalTrackCopyright();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            if (_StreamingStartDate != null && _StreamingStartDate.HasUnknownFields) return true;
            if (_StreamingEndDate != null && _StreamingEndDate.HasUnknownFields) return true;
            return false;
        }
    }

    public virtual void Serialize(Stream s)
    {
        BinaryMessageUtils.WriteBoolean(AllowStreaming, s);
        BinaryMessageUtils.WriteOptionalObject(StreamingStartDate, s);
        BinaryMessageUtils.WriteOptionalObject(StreamingEndDate, s);
    }

    public virtual void Deserialize(byte[] r, ref int pos)
    {
        // Reading through the setter sets bit 1, so every deserialized instance passes the
        // AllowStreaming check.
        AllowStreaming = BinaryMessageUtils.ReadBoolean(r, ref pos);
        StreamingStartDate = (DateTime)BinaryMessageUtils.ReadOptionalObject(1, 2, "Eldelin.Msg.Common.DateTime", r, ref pos);
        StreamingEndDate = (DateTime)BinaryMessageUtils.ReadOptionalObject(1, 2, "Eldelin.Msg.Common.DateTime", r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        // Both date names start with 'S', so they are tried in turn. The bool cast throws on a
        // null or non-bool value.
        switch (name[0]) {
          case 'A': {
            {
                if (name == "AllowStreaming") {
                    var tmp = (bool)value;
                    AllowStreaming = tmp;
                    break;
                }
            }
            goto default;
          }
          case 'S': {
            {
                if (name == "StreamingStartDate") {
                    var tmp = (DateTime)value;
                    StreamingStartDate = tmp;
                    break;
                }
            }
            {
                if (name == "StreamingEndDate") {
                    var tmp = (DateTime)value;
                    StreamingEndDate = tmp;
                    break;
                }
            }
            goto default;
          }
          default: {
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            _dynamicmessage.SetField(name, value);
            break;
          }
        }
    }

    public object Clone()
    {
        var o = new TidalTrackCopyright();
        // Copying through the setter marks AllowStreaming as set in the clone even if it was never
        // set here.
        o.AllowStreaming = AllowStreaming;
        if (_StreamingStartDate != null)
            o.StreamingStartDate = (DateTime)StreamingStartDate.Clone();
        if (_StreamingEndDate != null)
            o.StreamingEndDate = (DateTime)StreamingEndDate.Clone();
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    public void Serialize(IMessageWriter writer)
    {
        // AllowStreaming is always written; if it was never assigned it goes out as false.
        writer.WriteField("AllowStreaming", _AllowStreaming);
        if (_StreamingStartDate != null)
            writer.WriteObject("StreamingStartDate", _StreamingStartDate);
        if (_StreamingEndDate != null)
            writer.WriteObject("StreamingEndDate", _StreamingEndDate);
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          // Each call replaces the stored date with a new empty one for the caller to fill.
          case "StreamingStartDate": {
            _StreamingStartDate = new DateTime();
            return _StreamingStartDate;
          }
          case "StreamingEndDate": {
            _StreamingEndDate = new DateTime();
            return _StreamingEndDate;
          }
          default: {
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            return _dynamicmessage.MakeObjectField(name);
          }
        }
    }

    public void Validate(string prefix)
    {
        if ((_setFlag0 & 1u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/AllowStreaming is missing", prefix));
        // The dates are optional, so each is validated only when present.
        if (_StreamingStartDate != null)
            _StreamingStartDate.Validate(prefix + "/StreamingStartDate");
        if (_StreamingEndDate != null)
            _StreamingEndDate.Validate(prefix + "/StreamingEndDate");
    }

    public void Clear()
    {
        // _setFlag0 is not reset here, so an AllowStreaming assigned before Clear still counts as
        // present afterwards; unknown fields also remain.
        _AllowStreaming = false;
        _StreamingStartDate = null;
        _StreamingEndDate = null;
    }

}
}
