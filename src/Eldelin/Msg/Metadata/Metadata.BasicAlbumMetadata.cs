/*
 * Holds one album record (a performer list, an optional performed-by string, a required title and
 * an optional date) and moves it between a positional binary form, a named-field writer form and
 * field-by-field filling by a reader. Serialize(Stream) and Deserialize must keep the same field
 * order, because the binary form carries no field names. SetField and MakeObjectField fill the
 * object by name, and any name they do not recognise goes into _dynamicmessage, which
 * Serialize(IMessageWriter) writes back out last. Validate requires the title and recurses into
 * every performer and into the date when present.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace Eldelin.Msg.Metadata
{
public class BasicAlbumMetadata : IBinaryMessage, IReportsUnknownFields
{
    /// <summary>
    /// Created only when SetField or MakeObjectField receives a field name this class does not
    /// declare; its presence alone makes HasUnknownFields return true.
    /// </summary>
    DynamicMessage _dynamicmessage;

    List<BasicPerformerMetadata> _MainPerformers = new List<BasicPerformerMetadata>();
    public IList<BasicPerformerMetadata> MainPerformers {
        get { return _MainPerformers; }
        // Copies the incoming sequence into a new list, so later changes to the caller's
        // collection do not reach this object; a null value makes the List constructor throw
        // ArgumentNullException.
        set { _MainPerformers = new List<BasicPerformerMetadata>(value); }
    }

    string _PerformedBy;
    public string PerformedBy {
        get { return _PerformedBy; }
        set { _PerformedBy = value; }
    }

    string _Title;
    public string Title {
        get { return _Title; }
        set { _Title = value; }
    }

    /// <summary>
    /// This is the message type Eldelin.Msg.Common.DateTime, not System.DateTime, so it can be
    /// null.
    /// </summary>
    DateTime _Date;
    public DateTime Date {
        get { return _Date; }
        set { _Date = value; }
    }

    public BasicAlbumMetadata() 
    {
    }

    public virtual int TypeId { get { return 30; } }
    public virtual int SchemaId { get { return 2; } }
    /// <summary>
    /// Returns one instance built when Singleton is first used, so every caller of Empty receives
    /// the same mutable object.
    /// </summary>
    public static BasicAlbumMetadata Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static BasicAlbumMetadata Instance = new BasicAlbumMetadata();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    /// <summary>
    /// True if this record holds unrecognised fields or any performer or the date does. The check
    /// stops at the first hit.
    /// </summary>
    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            for (var e = _MainPerformers.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            if (_Date != null && _Date.HasUnknownFields) return true;
            return false;
        }
    }

    /// <summary>
    /// Writes performers, performed-by, title and date positionally in that order, and Deserialize
    /// reads them back in the same order. Reordering only one of the two methods would shift every
    /// later field.
    /// </summary>
    public virtual void Serialize(Stream s)
    {
        BinaryMessageUtils.WriteObjectArray(MainPerformers, s);
        BinaryMessageUtils.WriteOptionalString(PerformedBy, s);
        BinaryMessageUtils.WriteString(Title, s);
        BinaryMessageUtils.WriteOptionalObject(Date, s);
    }

    public virtual void Deserialize(byte[] r, ref int pos)
    {
        // The 2 and 31 are the SchemaId and TypeId that BasicPerformerMetadata reports.
        MainPerformers =
          BinaryMessageUtils.ReadObjectArray<BasicPerformerMetadata>(
            2, 31, "Eldelin.Msg.Metadata.BasicPerformerMetadata",
            r, ref pos);
        PerformedBy = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        Title = BinaryMessageUtils.ReadString(r, ref pos);
        // If ReadOptionalObject returns null, the cast passes it through and Date stays null.
        Date = (DateTime)BinaryMessageUtils.ReadOptionalObject(1, 2, "Eldelin.Msg.Common.DateTime", r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        // Switches on the first character before comparing the full name. A name that matches no
        // declared field falls through goto default into _dynamicmessage. An empty name throws
        // IndexOutOfRangeException and a null name throws NullReferenceException.
        switch (name[0]) {
          case 'M': {
            {
                if (name == "MainPerformers") {
                    var tmp = (BasicPerformerMetadata)value;
                    // Each call appends one performer rather than replacing the list, so array
                    // elements that arrive one at a time build the whole list.
                    _MainPerformers.Add(tmp);
                    break;
                }
            }
            goto default;
          }
          case 'P': {
            {
                if (name == "PerformedBy") {
                    var tmp = (string)value;
                    PerformedBy = tmp;
                    break;
                }
            }
            goto default;
          }
          case 'T': {
            {
                if (name == "Title") {
                    var tmp = (string)value;
                    Title = tmp;
                    break;
                }
            }
            goto default;
          }
          case 'D': {
            {
                if (name == "Date") {
                    var tmp = (DateTime)value;
                    Date = tmp;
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

    /// <summary>
    /// Deep copy: performers, the date and unknown fields are cloned, while the immutable strings
    /// are shared.
    /// </summary>
    public object Clone()
    {
        var o = new BasicAlbumMetadata();
        for (var e = _MainPerformers.GetEnumerator(); e.MoveNext(); )
            o.MainPerformers.Add((BasicPerformerMetadata)e.Current.Clone());
        o.PerformedBy = PerformedBy;
        o.Title = Title;
        if (_Date != null)
            o.Date = (DateTime)Date.Clone();
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// The performer array is always opened and closed, even when empty. PerformedBy and Date are
    /// skipped when null, Title is always written, and unknown fields come last.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        writer.BeginArray("MainPerformers");
        for (var e = _MainPerformers.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("MainPerformers", e.Current);
        writer.EndArray("MainPerformers");
        if (_PerformedBy != null)
            writer.WriteField("PerformedBy", _PerformedBy);
        writer.WriteField("Title", _Title);
        if (_Date != null)
            writer.WriteObject("Date", _Date);
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// Creates the nested object for a field, attaches it and returns it for the caller to fill.
    /// Each MainPerformers call appends a new performer, while Date replaces any existing date.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "MainPerformers": {
            {
                var tmp = new BasicPerformerMetadata();
                _MainPerformers.Add(tmp);
                return tmp;
            }
          }
          case "Date": {
            _Date = new DateTime();
            return _Date;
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
            for (var e = _MainPerformers.GetEnumerator(); e.MoveNext(); ) {
                // With prefix "/a", the first performer is checked under "/a[0]/MainPerformers":
                // the index comes before the field name.
                e.Current.Validate(prefix + "[" + index + "]" + "/MainPerformers");
                ++index;
            }
        }
        if (_Title == null)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Title is missing", prefix));
        if (_Date != null)
            _Date.Validate(prefix + "/Date");
    }

    /// <summary>
    /// Resets only the declared fields. Unknown fields in _dynamicmessage stay, so HasUnknownFields
    /// can still return true afterwards.
    /// </summary>
    public void Clear()
    {
        _MainPerformers.Clear();
        _PerformedBy = null;
        _Title = null;
        _Date = null;
    }

}
}
