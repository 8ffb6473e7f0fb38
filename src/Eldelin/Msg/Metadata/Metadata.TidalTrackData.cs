using System.IO;
using Messaging;


namespace Eldelin.Msg.Metadata
{
public class TidalTrackData : IBinaryMessage, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    TidalTrackCopyright _Copyright;
    public TidalTrackCopyright Copyright {
        get { return _Copyright; }
        set { _Copyright = value; }
    }

    public TidalTrackData() 
    {
    }

    public virtual int TypeId { get { return 33; } }
    public virtual int SchemaId { get { return 2; } }
    public static TidalTrackData Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static TidalTrackData Instance = new TidalTrackData();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            if (_Copyright != null && _Copyright.HasUnknownFields) return true;
            return false;
        }
    }

    public virtual void Serialize(Stream s)
    {
        BinaryMessageUtils.WriteOptionalObject(Copyright, s);
    }

    public virtual void Deserialize(byte[] r, ref int pos)
    {
        Copyright = (TidalTrackCopyright)BinaryMessageUtils.ReadOptionalObject(2, 34, "Eldelin.Msg.Metadata.TidalTrackCopyright", r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch (name[0]) {
          case 'C': {
            {
                if (name == "Copyright") {
                    var tmp = (TidalTrackCopyright)value;
                    Copyright = tmp;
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
        var o = new TidalTrackData();
        if (_Copyright != null)
            o.Copyright = (TidalTrackCopyright)Copyright.Clone();
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    public void Serialize(IMessageWriter writer)
    {
        if (_Copyright != null)
            writer.WriteObject("Copyright", _Copyright);
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "Copyright": {
            _Copyright = new TidalTrackCopyright();
            return _Copyright;
          }
          default: {
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            return _dynamicmessage.MakeObjectField(name);
          }
        }
    }

    public void Validate(string prefix)
    {
        if (_Copyright != null)
            _Copyright.Validate(prefix + "/Copyright");
    }

    public void Clear()
    {
        // Unknown fields in _dynamicmessage are not cleared.
        _Copyright = null;
    }

}
}
