/*
 * Holds a login status message: an optional primary username plus five account lists grouped by
 * state, three holding Login items and two holding AccountProperties items. A reader fills it in
 * one of two ways. SetField appends a ready-made item to the matching list. MakeObjectField
 * appends a fresh empty item and returns it so the caller can fill it. Field names the class does
 * not recognise go to a DynamicMessage that is created on first need, so Clone and Serialize still
 * carry them. Serialize writes the username only when it is set, then every list as an array in a
 * fixed order, then any unknown fields.
 */
using System;
using System.Collections.Generic;
using Messaging;

namespace Eldelin.Msg.Rhapsody
{
    public class LoginStatus : IMessage, ICloneable, IReportsUnknownFields
    {
        /// <summary>
        /// Stays null until an unrecognised field name arrives; from then on, its mere existence
        /// makes HasUnknownFields true.
        /// </summary>
        DynamicMessage _dynamicmessage;
        /// <summary>
        /// Each list starts empty and is only replaced by a property setter, which copies the given
        /// sequence into a new List, or emptied by Clear. The lists are therefore never null, which
        /// is why the loops below skip null checks; passing null to a setter throws from the List
        /// constructor.
        /// </summary>
        List<Login> _InProgress = new List<Login>();
        List<Login> _NotLoggedIn = new List<Login>();
        List<Login> _Disabled = new List<Login>();
        List<AccountProperties> _Suspended = new List<AccountProperties>();
        List<AccountProperties> _LoggedIn = new List<AccountProperties>();

        /// <summary>
        /// Field "PrimaryUsername"
        /// </summary>
        public string PrimaryUsername { get; set; }
        /// <summary>
        /// Field "LoggedIn"
        /// </summary>
        public IList<AccountProperties> LoggedIn { get { return _LoggedIn; } set { _LoggedIn = new List<AccountProperties>(value); } }
        /// <summary>
        /// Field "InProgress"
        /// </summary>
        public IList<Login> InProgress { get { return _InProgress; } set { _InProgress = new List<Login>(value); } }
        /// <summary>
        /// Field "NotLoggedIn"
        /// </summary>
        public IList<Login> NotLoggedIn { get { return _NotLoggedIn; } set { _NotLoggedIn = new List<Login>(value); } }
        /// <summary>
        /// Field "Disabled"
        /// </summary>
        public IList<Login> Disabled { get { return _Disabled; } set { _Disabled = new List<Login>(value); } }
        /// <summary>
        /// Field "Suspended"
        /// </summary>
        public IList<AccountProperties> Suspended { get { return _Suspended; } set { _Suspended = new List<AccountProperties>(value); } }

        /// <summary>
        ///  empty instance
        /// </summary>
        public static LoginStatus Empty { get { return Singleton.Instance; } }

        /// <summary>
        /// full type name of message
        /// </summary>
        public string MessageTypeName { get { return GetType().FullName; } }

        /// <summary>
        /// Tells us if other versions of the XML definition contain fields that we are not aware of.
        /// </summary>
        public bool HasUnknownFields { get {
                // Looks at this message's own unknown fields first, then at each item of each
                // list, and returns at the first hit. A new instance with empty lists and no
                // DynamicMessage reports false.
                if (_dynamicmessage != null)
                    return true;
                foreach(var n in _LoggedIn)
                    if (n.HasUnknownFields) return true;
                foreach(var n in _InProgress)
                    if (n.HasUnknownFields) return true;
                foreach(var n in _NotLoggedIn)
                    if (n.HasUnknownFields) return true;
                foreach(var n in _Disabled)
                    if (n.HasUnknownFields) return true;
                foreach(var n in _Suspended)
                    if (n.HasUnknownFields) return true;
                return false;
            } }

        /// <summary>
        /// Dump the values of all fields in the message to a string.
        /// </summary>
        /// <returns>a string describing the message</returns>
        public override string ToString()
        {
            // Delegates formatting for logs to StringMessageWriter, which receives the whole
            // message.
            return StringMessageWriter.MessageToStringForLog(this);
        }

        /// <summary>
        /// Set the value of a field in the message.
        /// </summary>
        /// <param name="name">name of message</param>
        /// <param name="value">new value</param>
        public void SetField(string name, object value)
        { switch(name[0]) {
            // Dispatches on the first character, then compares the full name. A name that shares
            // the letter but not the whole name, such as "Password", reaches break and falls
            // through to the dynamic store. An empty name throws IndexOutOfRangeException at
            // name[0].
            case 'P':  if(name == "PrimaryUsername") {
                var typedvalue = (string)value;
                PrimaryUsername = typedvalue;
                return; } break;
            // List fields accumulate: each call appends one item instead of replacing the list, so
            // setting "LoggedIn" twice leaves two entries. A value of the wrong type throws
            // InvalidCastException, and a null value is appended as null.
            case 'L':  if(name == "LoggedIn") {
                var typedvalue = (AccountProperties)value;
                _LoggedIn.Add(typedvalue);
                return; } break;
            case 'I':  if(name == "InProgress") {
                var typedvalue = (Login)value;
                _InProgress.Add(typedvalue);
                return; } break;
            case 'N':  if(name == "NotLoggedIn") {
                var typedvalue = (Login)value;
                _NotLoggedIn.Add(typedvalue);
                return; } break;
            case 'D':  if(name == "Disabled") {
                var typedvalue = (Login)value;
                _Disabled.Add(typedvalue);
                return; } break;
            case 'S':  if(name == "Suspended") {
                var typedvalue = (AccountProperties)value;
                _Suspended.Add(typedvalue);
                return; } break;
                }
            // Any unmatched name, whatever its first letter, lands here.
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
            // Copies each item through its own Clone into the result's empty lists, keeping source
            // order, so the result shares no list object with this instance.
            var result = new LoginStatus();
            result.PrimaryUsername = PrimaryUsername;
            foreach(var n in _LoggedIn) result.LoggedIn.Add ((AccountProperties)n.Clone());
            foreach(var n in _InProgress) result.InProgress.Add ((Login)n.Clone());
            foreach(var n in _NotLoggedIn) result.NotLoggedIn.Add ((Login)n.Clone());
            foreach(var n in _Disabled) result.Disabled.Add ((Login)n.Clone());
            foreach(var n in _Suspended) result.Suspended.Add ((AccountProperties)n.Clone());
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
            // PrimaryUsername is left out entirely when null. Each array is always written as a
            // Begin/End pair, even when empty, so an empty list still appears in the output.
            if (PrimaryUsername != null)
                writer.WriteField("PrimaryUsername", PrimaryUsername);
            // Arrays go out in this order: LoggedIn, InProgress, NotLoggedIn, Disabled, Suspended.
            // This differs from field declaration order and is the same order Clone and Validate
            // use.
            writer.BeginArray("LoggedIn");
            foreach(var n in _LoggedIn) writer.WriteObject("LoggedIn", n);
            writer.EndArray("LoggedIn");
            writer.BeginArray("InProgress");
            foreach(var n in _InProgress) writer.WriteObject("InProgress", n);
            writer.EndArray("InProgress");
            writer.BeginArray("NotLoggedIn");
            foreach(var n in _NotLoggedIn) writer.WriteObject("NotLoggedIn", n);
            writer.EndArray("NotLoggedIn");
            writer.BeginArray("Disabled");
            foreach(var n in _Disabled) writer.WriteObject("Disabled", n);
            writer.EndArray("Disabled");
            writer.BeginArray("Suspended");
            foreach(var n in _Suspended) writer.WriteObject("Suspended", n);
            writer.EndArray("Suspended");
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
            // Every call adds a new item rather than reusing an existing one, so three calls with
            // "LoggedIn" give three entries. The caller fills the returned object after it is
            // already in the list.
            if(name == "LoggedIn") {
                var x = new AccountProperties();
                _LoggedIn.Add(x);
                return x;
            }
            if(name == "InProgress") {
                var x = new Login();
                _InProgress.Add(x);
                return x;
            }
            if(name == "NotLoggedIn") {
                var x = new Login();
                _NotLoggedIn.Add(x);
                return x;
            }
            if(name == "Disabled") {
                var x = new Login();
                _Disabled.Add(x);
                return x;
            }
            if(name == "Suspended") {
                var x = new AccountProperties();
                _Suspended.Add(x);
                return x;
            }
            // Unrecognised nested objects are created inside the dynamic store, which is made on
            // first need just as in SetField.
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
            // Checks list items only, not PrimaryUsername. The index restarts at 0 for each list:
            // with prefix "" the second Disabled item is validated under "[1]/Disabled". The first
            // item whose Validate throws stops the whole check.
            var i=0;
            foreach(var n in _LoggedIn)
                n.Validate(String.Format("{0}[{1}]/LoggedIn", prefix, i++));
            i=0;
            foreach(var n in _InProgress)
                n.Validate(String.Format("{0}[{1}]/InProgress", prefix, i++));
            i=0;
            foreach(var n in _NotLoggedIn)
                n.Validate(String.Format("{0}[{1}]/NotLoggedIn", prefix, i++));
            i=0;
            foreach(var n in _Disabled)
                n.Validate(String.Format("{0}[{1}]/Disabled", prefix, i++));
            i=0;
            foreach(var n in _Suspended)
                n.Validate(String.Format("{0}[{1}]/Suspended", prefix, i++));
        }
        /// <summary>
        /// Empties the lists in place, so references obtained earlier from the getters also become
        /// empty. Any DynamicMessage is left untouched, so HasUnknownFields can still be true after
        /// Clear.
        /// </summary>
        public void Clear()
        {
            PrimaryUsername = null;
            _LoggedIn.Clear();
            _InProgress.Clear();
            _NotLoggedIn.Clear();
            _Disabled.Clear();
            _Suspended.Clear();
        }



        /// <summary>
        /// Holds the instance returned by Empty, created when this nested class is first used;
        /// every access to Empty returns that same object.
        /// </summary>
        internal class Singleton // https://en.wikipedia.org/wiki/Initialization_on_demand_holder_idiom
        {
            private Singleton() { }

            public static LoginStatus Instance = new LoginStatus();
        }
    }
}
