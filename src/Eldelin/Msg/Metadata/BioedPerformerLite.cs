using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// A performer's short form with its biography, as ReviewedAlbumLite pairs an album with its
/// review.
/// </summary>
public class BioedPerformerLite : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    PerformerLite _Performer;
    public PerformerLite Performer {
        get { return _Performer; }
        set { _Performer = value; }
    }

    Biography _Biography;
    public Biography Biography {
        get { return _Biography; }
        set { _Biography = value; }
    }

    public BioedPerformerLite() 
    {
    }

    public virtual int TypeId { get { return 11; } }
    public virtual int SchemaId { get { return 2; } }
    public static BioedPerformerLite Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static BioedPerformerLite Instance = new BioedPerformerLite();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            if (_Performer != null && _Performer.HasUnknownFields) return true;
            if (_Biography != null && _Biography.HasUnknownFields) return true;
            return false;
        }
    }

    /// <summary>
    /// This field order is the wire format. Deserialize reads in the same order, and any change to
    /// one must be made in the other.
    /// </summary>
    public virtual void Serialize(Stream s)
    {
        BinaryMessageUtils.WriteObject(Performer, s);
        BinaryMessageUtils.WriteOptionalObject(Biography, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        Performer = (PerformerLite)
          BinaryMessageUtils.ReadObject(
            2, 10, "Eldelin.Msg.Metadata.PerformerLite",
            r, ref pos);
        Biography = (Biography)
          BinaryMessageUtils.ReadOptionalObject(
            2, 22, "Eldelin.Msg.Metadata.Biography",
            r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch (name[0]) {
          case 'P': {
            if (name == "Performer") {
                Performer = (PerformerLite)value;
                break;
            }
            goto default;
          }
          case 'B': {
            if (name == "Biography") {
                Biography = (Biography)value;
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
        var o = new BioedPerformerLite();
        if (_Performer != null) o._Performer = (PerformerLite)_Performer.Clone();
        if (_Biography != null) o._Biography = (Biography)_Biography.Clone();
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        writer.WriteObject("Performer", _Performer);
        if (_Biography != null) writer.WriteObject("Biography", _Biography);
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "Performer": {
            _Performer = new PerformerLite();
            return _Performer;
          }
          case "Biography": {
            _Biography = new Biography();
            return _Biography;
          }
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
        if (_Performer == null)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Performer is missing", prefix));
        _Performer.Validate(prefix + "/Performer");
        if (_Biography != null) _Biography.Validate(prefix + "/Biography");
    }

    public void Clear()
    {
        _Performer = null;
        _Biography = null;
    }

}
}
