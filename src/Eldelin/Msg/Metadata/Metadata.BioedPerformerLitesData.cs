/*
 * Wraps a list of BioedPerformerLite entries in the message contract. The binary form is one
 * object array, and the named form is a "Performers" array followed by any unknown fields. Reading
 * by name appends one entry per SetField or MakeObjectField call. The list may be empty and there
 * is no required field, so Validate only checks each entry in turn.
 */
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
public class BioedPerformerLitesData : IBinaryMessage, IReportsUnknownFields
{
    /// <summary>
    /// Allocated on the first unrecognised field name; once present, HasUnknownFields reports true.
    /// </summary>
    DynamicMessage _dynamicmessage;

    List<BioedPerformerLite> _Performers = new List<BioedPerformerLite>();
    public IList<BioedPerformerLite> Performers {
        get { return _Performers; }
        // Copies the given sequence into a new list; a null value makes the List constructor throw
        // ArgumentNullException.
        set { _Performers = new List<BioedPerformerLite>(value); }
    }

    public BioedPerformerLitesData() 
    {
    }

    public virtual int TypeId { get { return 28; } }
    public virtual int SchemaId { get { return 2; } }
    public static BioedPerformerLitesData Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static BioedPerformerLitesData Instance = new BioedPerformerLitesData();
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

    public virtual void Serialize(Stream s)
    {
        BinaryMessageUtils.WriteObjectArray(Performers, s);
    }

    public virtual void Deserialize(byte[] r, ref int pos)
    {
        // Replaces the whole list through the setter with the array read at pos, identified by
        // schema 2, type 11 and the element's full name.
        Performers =
          BinaryMessageUtils.ReadObjectArray<BioedPerformerLite>(
            2, 11, "Eldelin.Msg.Metadata.BioedPerformerLite",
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
            {
                if (name == "Performers") {
                    var tmp = (BioedPerformerLite)value;
                    // Each call appends one performer, so repeated calls accumulate rather than
                    // overwrite.
                    _Performers.Add(tmp);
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
        var o = new BioedPerformerLitesData();
        // Each entry is cloned, so the copy shares no performer objects with this one.
        for (var e = _Performers.GetEnumerator(); e.MoveNext(); )
            o.Performers.Add((BioedPerformerLite)e.Current.Clone());
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    public void Serialize(IMessageWriter writer)
    {
        // The array markers are written even when the list is empty.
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
            {
                var tmp = new BioedPerformerLite();
                _Performers.Add(tmp);
                return tmp;
            }
          }
          default: {
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            return _dynamicmessage.MakeObjectField(name);
          }
        }
    }

    public void Validate(string prefix)
    {
        {
            var index = 0;
            // With prefix "/p", an invalid third entry is reported under "/p[2]/Performers".
            for (var e = _Performers.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/Performers");
                ++index;
            }
        }
    }

    public void Clear()
    {
        // Empties the list; unknown fields in _dynamicmessage are kept.
        _Performers.Clear();
    }

}
}
