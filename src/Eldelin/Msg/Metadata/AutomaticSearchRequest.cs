using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// The discs' tables of contents and the files' tags, for the service to find the album.
/// </summary>
public class AutomaticSearchRequest : IMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    List<CdToc> _Tocs = new List<CdToc>();
    public IList<CdToc> Tocs {
        get { return _Tocs; }
        set { _Tocs = new List<CdToc>(value); }
    }

    List<FileInfo> _Files = new List<FileInfo>();
    public IList<FileInfo> Files {
        get { return _Files; }
        set { _Files = new List<FileInfo>(value); }
    }

    public AutomaticSearchRequest() 
    {
    }

    public static AutomaticSearchRequest Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static AutomaticSearchRequest Instance = new AutomaticSearchRequest();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            for (var e = _Tocs.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            for (var e = _Files.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            return false;
        }
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch (name[0]) {
          case 'T': {
            if (name == "Tocs") {
                // Appends one element per call instead of replacing the list.
                _Tocs.Add((CdToc)value);
                break;
            }
            goto default;
          }
          case 'F': {
            if (name == "Files") {
                // Appends one element per call instead of replacing the list.
                _Files.Add((FileInfo)value);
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
        var o = new AutomaticSearchRequest();
        for (var e = _Tocs.GetEnumerator(); e.MoveNext(); )
            o.Tocs.Add((CdToc)e.Current.Clone());
        for (var e = _Files.GetEnumerator(); e.MoveNext(); )
            o.Files.Add((FileInfo)e.Current.Clone());
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        writer.BeginArray("Tocs");
        for (var e = _Tocs.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Tocs", e.Current);
        writer.EndArray("Tocs");
        writer.BeginArray("Files");
        for (var e = _Files.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Files", e.Current);
        writer.EndArray("Files");
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "Tocs": {
            var tmp = new CdToc();
            _Tocs.Add(tmp);
            return tmp;
          }
          case "Files": {
            var tmp = new FileInfo();
            _Files.Add(tmp);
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
            for (var e = _Tocs.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/Tocs");
                ++index;
            }
        }
        {
            var index = 0;
            for (var e = _Files.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/Files");
                ++index;
            }
        }
    }

    public void Clear()
    {
        _Tocs.Clear();
        _Files.Clear();
    }

}
}
