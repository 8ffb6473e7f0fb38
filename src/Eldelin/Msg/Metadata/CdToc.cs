using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// One disc's table of contents, entry by entry.
/// </summary>
public class CdToc : IMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    List<int> _Toc = new List<int>();
    public IList<int> Toc {
        get { return _Toc; }
        set { _Toc = new List<int>(value); }
    }

    public CdToc() 
    {
    }

    public static CdToc Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static CdToc Instance = new CdToc();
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

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch (name[0]) {
          case 'T': {
            if (name == "Toc") {
                // Appends one element per call instead of replacing the list.
                _Toc.Add((int)value);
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
        var o = new CdToc();
        for (var e = _Toc.GetEnumerator(); e.MoveNext(); )
            o.Toc.Add(e.Current);
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        writer.BeginArray("Toc");
        for (var e = _Toc.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("Toc", e.Current);
        writer.EndArray("Toc");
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
    }

    public void Clear()
    {
        _Toc.Clear();
    }

}
}
