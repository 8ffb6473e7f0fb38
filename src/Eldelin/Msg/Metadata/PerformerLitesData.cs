using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// A list of performer lites, as the metadata service returns them.
/// </summary>
public class PerformerLitesData : IMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    List<PerformerLite> _Performers = new List<PerformerLite>();
    public IList<PerformerLite> Performers {
        get { return _Performers; }
        set { _Performers = new List<PerformerLite>(value); }
    }

    public PerformerLitesData() 
    {
    }

    public static PerformerLitesData Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static PerformerLitesData Instance = new PerformerLitesData();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            for (var e = _Performers.GetEnumerator(); e.MoveNext(); ) 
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
          case 'P': {
            if (name == "Performers") {
                // Appends one element per call instead of replacing the list.
                _Performers.Add((PerformerLite)value);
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
        var o = new PerformerLitesData();
        for (var e = _Performers.GetEnumerator(); e.MoveNext(); )
            o.Performers.Add((PerformerLite)e.Current.Clone());
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        writer.BeginArray("Performers");
        for (var e = _Performers.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Performers", e.Current);
        writer.EndArray("Performers");
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "Performers": {
            var tmp = new PerformerLite();
            _Performers.Add(tmp);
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
            for (var e = _Performers.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/Performers");
                ++index;
            }
        }
    }

    public void Clear()
    {
        _Performers.Clear();
    }

}
}
