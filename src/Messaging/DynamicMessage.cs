using System;
using System.Collections.Generic;

namespace Messaging
{
    /// <summary>
    /// Holds fields by name, in the order they were set: the fields a typed message did not know,
    /// so that they are written back out unchanged. A name set more than once keeps every value
    /// (array elements arrive one at a time).
    /// </summary>
    public class DynamicMessage : IMessage, ICloneable, IReportsUnknownFields
    {
        readonly List<KeyValuePair<string, object>> _fields = new List<KeyValuePair<string, object>>();

        public string MessageTypeName { get { return GetType().FullName; } }
        public bool HasUnknownFields { get { return _fields.Count != 0; } }
        public IList<KeyValuePair<string, object>> Fields { get { return _fields; } }

        public void SetField(string name, object value)
        {
            _fields.Add(new KeyValuePair<string, object>(name, value));
        }

        public IMessage MakeObjectField(string name)
        {
            var m = new DynamicMessage();
            _fields.Add(new KeyValuePair<string, object>(name, m));
            return m;
        }

        public void Serialize(IMessageWriter writer)
        {
            foreach (var f in _fields)
            {
                if (f.Value is IMessage m) writer.WriteObject(f.Key, m);
                else writer.WriteField(f.Key, f.Value);
            }
        }

        public object Clone()
        {
            var copy = new DynamicMessage();
            foreach (var f in _fields)
            {
                object v = f.Value;
                if (v is ICloneable c && (v is IMessage || v is byte[])) v = c.Clone();
                copy._fields.Add(new KeyValuePair<string, object>(f.Key, v));
            }
            return copy;
        }

        public void Validate(string prefix)
        {
        }

        public void Clear()
        {
            _fields.Clear();
        }

        public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
    }

    public static class EnumHelper
    {
        /// <summary>
        /// Turns a field value read from a message (the enum itself, its name or its number) into a
        /// value of enumType. A name the enum does not hold is kept in the unknown-field store and
        /// the enum's Messaging_Unknown (or, where it has none, its default) is returned.
        /// </summary>
        public static object SetFieldParse(string name, Type enumType, object value, ref DynamicMessage unknown)
        {
            if (value != null && value.GetType() == enumType) return value;
            if (value is string s)
            {
                if (Enum.TryParse(enumType, s, false, out object parsed)) return parsed;
                if (unknown == null) unknown = new DynamicMessage();
                unknown.SetField(name, value);
                return Enum.IsDefined(enumType, "Messaging_Unknown") ? Enum.Parse(enumType, "Messaging_Unknown") : Enum.ToObject(enumType, 0);
            }
            return Enum.ToObject(enumType, value);
        }

        public static T SetFieldParse<T>(string name, object value, ref DynamicMessage unknown)
        {
            return (T)SetFieldParse(name, typeof(T), value, ref unknown);
        }
    }
}
