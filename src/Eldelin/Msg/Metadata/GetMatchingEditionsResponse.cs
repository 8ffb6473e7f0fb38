/*
 * Carries a list of matching editions together with one optional LiteMetadata object holding the
 * data they depend on. It follows the same field-name protocol as the other messages here:
 * SetField and MakeObjectField fill it while reading, and Serialize writes it back. Clone,
 * Validate and HasUnknownFields recurse into each edition, and into Dependencies when it is
 * present. No field is required at this level, so Validate only hands its prefix down to the
 * nested messages.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// The editions that match, and the album and track lites they refer to.
/// </summary>
public class GetMatchingEditionsResponse : IMessage, ICloneable, IReportsUnknownFields
{
    /// <summary>
    /// Null until a field name arrives that matches nothing; after that it holds those fields and
    /// writes them after the known ones.
    /// </summary>
    DynamicMessage _dynamicmessage;

    List<MatchingEdition> _Editions = new List<MatchingEdition>();
    /// <summary>
    /// The setter copies the given editions into a new list, so the caller's collection is not
    /// shared. The getter exposes the live list that SetField and MakeObjectField append to.
    /// </summary>
    public IList<MatchingEdition> Editions {
        get { return _Editions; }
        set { _Editions = new List<MatchingEdition>(value); }
    }

    LiteMetadata _Dependencies;
    public LiteMetadata Dependencies {
        get { return _Dependencies; }
        set { _Dependencies = value; }
    }

    public GetMatchingEditionsResponse() 
    {
    }

    public static GetMatchingEditionsResponse Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static GetMatchingEditionsResponse Instance = new GetMatchingEditionsResponse();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    /// <summary>
    /// Returns at the first hit: this message's own store, then any edition, then Dependencies if
    /// it is set.
    /// </summary>
    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            for (var e = _Editions.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            if (_Dependencies != null && _Dependencies.HasUnknownFields) return true;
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
          case 'E': {
            if (name == "Editions") {
                // Appends one element per call instead of replacing the list.
                _Editions.Add((MatchingEdition)value);
                break;
            }
            goto default;
          }
          case 'D': {
            if (name == "Dependencies") {
                // Replaces any earlier Dependencies rather than merging into it.
                Dependencies = (LiteMetadata)value;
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
        var o = new GetMatchingEditionsResponse();
        // Each edition is cloned, so editing an edition in the copy leaves this response
        // unchanged.
        for (var e = _Editions.GetEnumerator(); e.MoveNext(); )
            o.Editions.Add((MatchingEdition)e.Current.Clone());
        // A null Dependencies stays null in the copy; otherwise the copy gets its own clone.
        if (_Dependencies != null) o._Dependencies = (LiteMetadata)_Dependencies.Clone();
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        // Editions is written even when empty, while Dependencies is skipped when null. A reader
        // therefore always sees an Editions array but sees Dependencies only when it was set.
        writer.BeginArray("Editions");
        for (var e = _Editions.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Editions", e.Current);
        writer.EndArray("Editions");
        if (_Dependencies != null) writer.WriteObject("Dependencies", _Dependencies);
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "Editions": {
            var tmp = new MatchingEdition();
            _Editions.Add(tmp);
            return tmp;
          }
          // Each call makes a fresh LiteMetadata and drops the previous one, unlike Editions,
          // where each call appends a new element.
          case "Dependencies": {
            _Dependencies = new LiteMetadata();
            return _Dependencies;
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
            for (var e = _Editions.GetEnumerator(); e.MoveNext(); ) {
                // Each edition gets a prefix with its position. For prefix "r", the second edition
                // gets "r[1]/Editions", so an edition without AlbumId throws "Non-nullable field
                // r[1]/Editions/AlbumId is missing".
                e.Current.Validate(prefix + "[" + index + "]" + "/Editions");
                ++index;
            }
        }
        if (_Dependencies != null) _Dependencies.Validate(prefix + "/Dependencies");
    }

    /// <summary>
    /// Keeps the Editions list object and only empties it, so a reference taken earlier from the
    /// getter still belongs to this response.
    /// </summary>
    public void Clear()
    {
        _Editions.Clear();
        _Dependencies = null;
    }

}
}
