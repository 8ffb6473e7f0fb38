/*
 * Holds one node of a genre tree as a message that a generic reader and writer can fill and walk
 * by field name. A reader fills plain values through SetField. It builds child nodes through
 * MakeObjectField, which creates each one empty, attaches it and returns it to be filled in place.
 * Names the class does not know go into a DynamicMessage that is created on first use. Serialize,
 * Clone, Validate and HasUnknownFields all recurse into Children, so each covers the whole subtree
 * below this node. Title is the only required field, and Validate is what enforces it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// One genre in the service's genre tree, with its description, sample performers and child genres.
/// </summary>
public class GenreNode : IMessage, ICloneable, IReportsUnknownFields
{
    /// <summary>
    /// Stays null until the first field name that matches nothing, and its being non-null is enough
    /// to make HasUnknownFields true. It is written after all known fields.
    /// </summary>
    DynamicMessage _dynamicmessage;

    string _Title;
    public string Title {
        get { return _Title; }
        set { _Title = value; }
    }

    string _Description;
    public string Description {
        get { return _Description; }
        set { _Description = value; }
    }

    /// <summary>
    /// The setter copies the given sequence into a new list, so later edits to the caller's
    /// collection are not seen here. The getter returns the live list, so Add on it changes this
    /// node. A null value makes the List constructor throw ArgumentNullException.
    /// </summary>
    List<System.Sooid> _SamplePerformerIds = new List<System.Sooid>();
    public IList<System.Sooid> SamplePerformerIds {
        get { return _SamplePerformerIds; }
        set { _SamplePerformerIds = new List<System.Sooid>(value); }
    }

    List<GenreNode> _Children = new List<GenreNode>();
    public IList<GenreNode> Children {
        get { return _Children; }
        set { _Children = new List<GenreNode>(value); }
    }

    public GenreNode() 
    {
    }

    /// <summary>
    /// Returns the same shared instance on every call. It is mutable, so a change made through
    /// Empty is seen by every other user of it.
    /// </summary>
    public static GenreNode Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static GenreNode Instance = new GenreNode();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    /// <summary>
    /// Checks this node's own store first, then walks the children depth first and stops at the
    /// first one that reports unknown fields. SamplePerformerIds hold plain values and are not
    /// checked.
    /// </summary>
    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            for (var e = _Children.GetEnumerator(); e.MoveNext(); ) 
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
        // Dispatches on the first character, then compares the full name. An empty name throws
        // IndexOutOfRangeException and a null name throws NullReferenceException. A value of the
        // wrong type throws InvalidCastException from the cast in the matching branch.
        switch (name[0]) {
          case 'T': {
            if (name == "Title") {
                Title = (string)value;
                break;
            }
            goto default;
          }
          case 'D': {
            if (name == "Description") {
                Description = (string)value;
                break;
            }
            goto default;
          }
          case 'S': {
            if (name == "SamplePerformerIds") {
                // Appends one element per call instead of replacing the list.
                _SamplePerformerIds.Add((System.Sooid)value);
                break;
            }
            goto default;
          }
          case 'C': {
            if (name == "Children") {
                // Appends one element per call instead of replacing the list.
                _Children.Add((GenreNode)value);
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

    /// <summary>
    /// Makes a deep copy. Each child node is cloned recursively, and the id list is copied element
    /// by element into the new node's own list. System.Sooid is used with ? in this program, so it
    /// is a value type and the copied ids are independent of the originals.
    /// </summary>
    public object Clone()
    {
        var o = new GenreNode();
        o._Title = _Title;
        o._Description = _Description;
        for (var e = _SamplePerformerIds.GetEnumerator(); e.MoveNext(); )
            o.SamplePerformerIds.Add(e.Current);
        for (var e = _Children.GetEnumerator(); e.MoveNext(); )
            o.Children.Add((GenreNode)e.Current.Clone());
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        // Title is written without a null check because it is required; Validate is the step that
        // rejects a null Title.
        writer.WriteField("Title", _Title);
        if (_Description != null) writer.WriteField("Description", _Description);
        // The two arrays are written even when empty, so a reader always sees both array fields.
        // Description appears only when it is set.
        writer.BeginArray("SamplePerformerIds");
        for (var e = _SamplePerformerIds.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("SamplePerformerIds", e.Current);
        writer.EndArray("SamplePerformerIds");
        writer.BeginArray("Children");
        for (var e = _Children.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Children", e.Current);
        writer.EndArray("Children");
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// Creates an empty child, appends it to Children and returns it so the reader can fill it in
    /// place; each call adds one more child.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "Children": {
            var tmp = new GenreNode();
            _Children.Add(tmp);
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
        if (_Title == null)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Title is missing", prefix));
        {
            var index = 0;
            for (var e = _Children.GetEnumerator(); e.MoveNext(); ) {
                // Each child's path puts the index before the field name. For prefix "", a third
                // child with no Title gets the prefix "[2]/Children" and throws "Non-nullable
                // field [2]/Children/Title is missing".
                e.Current.Validate(prefix + "[" + index + "]" + "/Children");
                ++index;
            }
        }
    }

    /// <summary>
    /// Empties the lists in place, so references obtained earlier from the getters stay valid and
    /// see the empty lists.
    /// </summary>
    public void Clear()
    {
        _Title = null;
        _Description = null;
        _SamplePerformerIds.Clear();
        _Children.Clear();
    }

}
}
