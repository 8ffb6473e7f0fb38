using System;
using System.Collections.Generic;
using Messaging;

namespace Eldelin.Msg.Rhapsody
{
    /// <summary>
    /// Saved logins plus an optional primary username; only the Login entries are validated.
    /// </summary>
    public class StoredLogins : IMessage, ICloneable, IReportsUnknownFields
    {
        DynamicMessage _dynamicmessage;
        List<Login> _Logins = new List<Login>();

        /// <summary>
        /// Field "Logins"
        /// </summary>
        public IList<Login> Logins { get { return _Logins; } set { _Logins = new List<Login>(value); } }
        /// <summary>
        /// Field "PrimaryUsername"
        /// </summary>
        public string PrimaryUsername { get; set; }

        /// <summary>
        ///  empty instance
        /// </summary>
        public static StoredLogins Empty { get { return Singleton.Instance; } }

        /// <summary>
        /// full type name of message
        /// </summary>
        public string MessageTypeName { get { return GetType().FullName; } }

        /// <summary>
        /// Tells us if other versions of the XML definition contain fields that we are not aware of.
        /// </summary>
        public bool HasUnknownFields { get {
                if (_dynamicmessage != null)
                    return true;
                // Also true when any stored login carries unknown fields.
                foreach(var n in _Logins)
                    if (n.HasUnknownFields) return true;
                return false;
            } }

        /// <summary>
        /// Dump the values of all fields in the message to a string.
        /// </summary>
        /// <returns>a string describing the message</returns>
        public override string ToString()
        {
            return StringMessageWriter.MessageToStringForLog(this);
        }

        /// <summary>
        /// Set the value of a field in the message.
        /// </summary>
        /// <param name="name">name of message</param>
        /// <param name="value">new value</param>
        public void SetField(string name, object value)
        { switch(name[0]) {
            // Each "Logins" value is appended as one more entry; a null value is appended as null
            // and would fail later in Validate or HasUnknownFields.
            case 'L':  if(name == "Logins") {
                var typedvalue = (Login)value;
                _Logins.Add(typedvalue);
                return; } break;
            case 'P':  if(name == "PrimaryUsername") {
                var typedvalue = (string)value;
                PrimaryUsername = typedvalue;
                return; } break;
                }
            if(_dynamicmessage == null)
            _dynamicmessage = new DynamicMessage();
            _dynamicmessage.SetField(name, value);
        }
        /// <summary>
        /// Make a clone (deep copy of the object).
        /// </summary>
        /// <returns>a new list</returns>
        public object Clone()
        {
            var result = new StoredLogins();
            // Each login is cloned, so the copy shares no Login objects with the source.
            foreach(var n in _Logins) result.Logins.Add ((Login)n.Clone());
            result.PrimaryUsername = PrimaryUsername;
            if(_dynamicmessage != null)
                result._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
            return result;
        }

        /// <summary>
        /// Send the contents of the message to a message writer.
        /// </summary>
        /// <param name="writer">a message writer</param>
        public void Serialize(IMessageWriter writer)
        {
            // The Logins array is always written, even when empty; PrimaryUsername is skipped when
            // null.
            writer.BeginArray("Logins");
            foreach(var n in _Logins) writer.WriteObject("Logins", n);
            writer.EndArray("Logins");
            if (PrimaryUsername != null)
                writer.WriteField("PrimaryUsername", PrimaryUsername);
            if(_dynamicmessage != null)
                _dynamicmessage.Serialize(writer);
        }
        /// <summary>
        /// Ensure existence of a nested object field.
        /// </summary>
        /// <param name="name">name of nested objectt field</param>
        /// <returns>either an existing value or a new value</returns>
        public IMessage MakeObjectField(string name)
        {
            // Each call appends a fresh Login for the reader to fill in.
            if(name == "Logins") {
                var x = new Login();
                _Logins.Add(x);
                return x;
            }
            if (_dynamicmessage == null)
                _dynamicmessage = new DynamicMessage();
            return _dynamicmessage.MakeObjectField(name);
        }
        /// <summary>
        /// Check that all non-nullable fields in the structure have been assigned a value.
        /// </summary>
        /// <param name="prefix">prefix to add to field names; may be ""</param>
        public void Validate(string prefix)
        {
            // PrimaryUsername may be null and is not checked, and nothing here requires it to
            // match a stored Username.
            var i=0;
            // Error prefix per entry, for example prefix "" and the first entry gives
            // "[0]/Logins".
            foreach(var n in _Logins)
                n.Validate(String.Format("{0}[{1}]/Logins", prefix, i++));
        }
        /// <summary>
        /// Unknown fields in _dynamicmessage are kept.
        /// </summary>
        public void Clear()
        {
            _Logins.Clear();
            PrimaryUsername = null;
        }



        internal class Singleton // https://en.wikipedia.org/wiki/Initialization_on_demand_holder_idiom
        {
            private Singleton() { }

            public static StoredLogins Instance = new StoredLogins();
        }
    }
}
