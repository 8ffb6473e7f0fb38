using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// A list of albums, each with its review.
/// </summary>
public class ReviewedAlbumLitesData : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    List<ReviewedAlbumLite> _Albums = new List<ReviewedAlbumLite>();
    public IList<ReviewedAlbumLite> Albums {
        get { return _Albums; }
        set { _Albums = new List<ReviewedAlbumLite>(value); }
    }

    public ReviewedAlbumLitesData() 
    {
    }

    public virtual int TypeId { get { return 27; } }
    public virtual int SchemaId { get { return 2; } }
    public static ReviewedAlbumLitesData Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static ReviewedAlbumLitesData Instance = new ReviewedAlbumLitesData();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            for (var e = _Albums.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            return false;
        }
    }

    /// <summary>
    /// This field order is the wire format. Deserialize reads in the same order, and any change to
    /// one must be made in the other.
    /// </summary>
    public virtual void Serialize(Stream s)
    {
        BinaryMessageUtils.WriteObjectArray(Albums, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        Albums =
          BinaryMessageUtils.ReadObjectArray<ReviewedAlbumLite>(
            2, 3, "Eldelin.Msg.Metadata.ReviewedAlbumLite",
            r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch (name[0]) {
          case 'A': {
            if (name == "Albums") {
                // Appends one element per call instead of replacing the list.
                _Albums.Add((ReviewedAlbumLite)value);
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
        var o = new ReviewedAlbumLitesData();
        for (var e = _Albums.GetEnumerator(); e.MoveNext(); )
            o.Albums.Add((ReviewedAlbumLite)e.Current.Clone());
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        writer.BeginArray("Albums");
        for (var e = _Albums.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Albums", e.Current);
        writer.EndArray("Albums");
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "Albums": {
            var tmp = new ReviewedAlbumLite();
            _Albums.Add(tmp);
            return tmp;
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
        {
            var index = 0;
            for (var e = _Albums.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/Albums");
                ++index;
            }
        }
    }

    public void Clear()
    {
        _Albums.Clear();
    }

}
}
