/*
 * Defines small message classes that all follow one pattern: typed properties, a binary form
 * written and read by position through BinaryMessageUtils, and a named-field form written through
 * an IMessageWriter. Code that fills a message by name calls SetField or MakeObjectField. Names
 * that match no known property are kept in a DynamicMessage created on first need;
 * HasUnknownFields reports it, Clone copies it, and the named-field Serialize appends it, but the
 * binary form leaves it out. Validate checks required fields after filling, using null for
 * reference fields and a per-property bit in _setFlag0 for value fields.
 */
using System;
using Messaging;

namespace Eldelin.Msg.Common {

    /// <summary>
    /// Carries no typed fields. Both binary methods do nothing, so its binary form is empty, and
    /// anything set by name lands in the unknown-field store.
    /// </summary>
    public class InvalidResponseErrorResponse : IBinaryMessage, IMessage, ICloneable, IReportsUnknownFields {
        #region Constructors
        /// <summary>
        /// Holds the single shared instance behind Empty. The private constructor keeps the holder
        /// class itself from being instantiated.
        /// </summary>
        internal class Singleton { static public InvalidResponseErrorResponse Instance = new InvalidResponseErrorResponse(); private Singleton() {} }
        /// <summary>
        /// Returns the same object on every call, so a caller that sets fields on it changes it for
        /// every other user of Empty. Clone it first when a modifiable copy is needed.
        /// </summary>
        static public InvalidResponseErrorResponse Empty { get { return Singleton.Instance; } }
        #endregion

        #region Serialization/Deserialization

        /// <summary>
        /// The value is different for each class in this file (20, 21, 24, 25, 26, 29, 31, 33, 34).
        /// It is virtual, so a subclass can report another value.
        /// </summary>
        public virtual int TypeId { get { return 20; } }

        public virtual int SchemaId { get { return 1; } }

        public virtual void Serialize(System.IO.Stream s) {
        }

        /// <summary>
        /// Reads nothing and leaves pos unchanged, matching the empty binary Serialize above. A
        /// reader positioned after this message continues at the same offset.
        /// </summary>
        public virtual void Deserialize(byte[] r, ref int pos) {
        }

        #endregion

        #region Serialization
        public string MessageTypeName {
            get { return GetType().FullName; }
        }
        #endregion

        /// <summary>
        /// Created only when a name matches no known property and stays null otherwise.
        /// HasUnknownFields tests exactly this.
        /// </summary>
        private Messaging.DynamicMessage _dynamicmessage;

        public bool HasUnknownFields {
            get { return (_dynamicmessage != null); }
        }

        public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }


        public void SetField(string name, object value) {
            // The switch has no cases because the type has no properties, so every name falls
            // through to the unknown-field store. As in every SetField in this file, an empty name
            // throws IndexOutOfRangeException at name[0].
            switch(name[0]) {
           }
           // Created on first need, so a message filled only through known fields carries no extra
           // object.
           if (_dynamicmessage == null) {
               _dynamicmessage = new DynamicMessage();
           }

           _dynamicmessage.SetField(name, value);
        }
        public object Clone() {
            InvalidResponseErrorResponse result = new InvalidResponseErrorResponse();
            // Clones the unknown-field store instead of sharing it, so a later SetField on either
            // copy does not show up in the other.
            if (_dynamicmessage != null) result._dynamicmessage = (Messaging.DynamicMessage)this._dynamicmessage.Clone();
            return result;
        }
        public void Serialize(IMessageWriter writer) {
            // Only unknown fields are written, since the type has no typed ones.
            if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
        }
        /// <summary>
        /// No property holds a nested message, so every requested object field is created inside
        /// the unknown-field store and returned for the caller to fill.
        /// </summary>
        public IMessage MakeObjectField(string name) {
            if (_dynamicmessage == null) {
                _dynamicmessage = new DynamicMessage();
            }
            return _dynamicmessage.MakeObjectField(name);
        }
        /// <summary>
        /// There are no required fields, so validation always succeeds.
        /// </summary>
        public void Validate(string prefix) {
        }
        public void Clear() {
        }
    }

    /// <summary>
    /// Pairs an UpdateTime object with a Content string. The DateTime used here is not
    /// System.DateTime: it is compared with null, returned as IMessage, cloned and validated, so it
    /// is a message type of its own.
    /// </summary>
    public class Note : IBinaryMessage, IMessage, ICloneable, IReportsUnknownFields {
        #region Constructors
        internal class Singleton { static public Note Instance = new Note(); private Singleton() {} }
        static public Note Empty { get { return Singleton.Instance; } }
        #endregion

        #region Serialization/Deserialization

        public virtual int TypeId { get { return 21; } }

        public virtual int SchemaId { get { return 1; } }

        public virtual void Serialize(System.IO.Stream s) {
            // The write order must match Deserialize, which reads UpdateTime first and then
            // Content. Swapping the order on one side only would misread every byte that follows.
            BinaryMessageUtils.WriteObject(UpdateTime, s);
            BinaryMessageUtils.WriteString(Content, s);
        }

        public virtual void Deserialize(byte[] r, ref int pos) {
            // Reads the nested object and advances pos past it, so the ReadString that follows
            // starts where Serialize put Content.
            UpdateTime = (DateTime)BinaryMessageUtils.ReadObject(1, 2, "Eldelin.Msg.Common.DateTime", r, ref pos);
            Content = BinaryMessageUtils.ReadString(r, ref pos);
        }

        #endregion

        #region Serialization
        public string MessageTypeName {
            get { return GetType().FullName; }
        }
        #endregion

        private Messaging.DynamicMessage _dynamicmessage;

        public bool HasUnknownFields {
            // Also returns true when the nested UpdateTime holds unknown fields, so the check
            // reaches one level down. A null UpdateTime counts as having none.
            get { return (_dynamicmessage != null) || (_UpdateTime != null && _UpdateTime.HasUnknownFields); }
        }

        private DateTime _UpdateTime;
        public DateTime UpdateTime {
            get { return _UpdateTime; }
            set { _UpdateTime = value; }
        }

        private string _Content;
        public string Content {
            get { return _Content; }
            set { _Content = value; }
        }
        public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }


        public void SetField(string name, object value) {
            // Dispatches on the first character before comparing the full name. A name such as
            // "Url" reaches the 'U' case, fails the comparison, breaks out and is stored as an
            // unknown field.
            switch(name[0]) {
                case 'U':
                    if (name == "UpdateTime") {
                        // The cast throws InvalidCastException when value has another type, and in
                        // that case the unknown-field store is left untouched.
                        DateTime v = (DateTime)value;
                        UpdateTime = v;
                        return;
                    }
                    break;
                case 'C':
                    if (name == "Content") {
                        string v = (string)value;
                        Content = v;
                        return;
                    }
                    break;
           }
           if (_dynamicmessage == null) {
               _dynamicmessage = new DynamicMessage();
           }

           _dynamicmessage.SetField(name, value);
        }
        public object Clone() {
            Note result = new Note();
            // Calls Clone on UpdateTime so the copy gets its own nested object. Content is shared,
            // which is harmless because strings are immutable.
            result.UpdateTime = (DateTime) this.UpdateTime.Clone();
            result.Content = (string) this.Content;
            if (_dynamicmessage != null) result._dynamicmessage = (Messaging.DynamicMessage)this._dynamicmessage.Clone();
            return result;
        }
        public void Serialize(IMessageWriter writer) {
            // UpdateTime goes through WriteObject as a nested message, while Content is written as
            // a plain field. Unknown fields follow the known ones.
            writer.WriteObject("UpdateTime", _UpdateTime);
            writer.WriteField("Content", _Content);
            if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
        }
        public IMessage MakeObjectField(string name) {
            // Replaces any existing UpdateTime with a fresh empty object and returns it, so the
            // caller fills the nested fields through the returned reference.
            if (name == "UpdateTime") {
                _UpdateTime = new DateTime();
                return _UpdateTime;
            }
            if (_dynamicmessage == null) {
                _dynamicmessage = new DynamicMessage();
            }
            return _dynamicmessage.MakeObjectField(name);
        }
        public void Validate(string prefix) {
            // Both fields are references, so null means missing and no set flags are needed. For
            // example, with prefix "Reply" and UpdateTime null, this throws "Non-nullable field
            // Reply/UpdateTime is missing".
            if (_UpdateTime == null) throw new System.FormatException(String.Format("Non-nullable field {0}/UpdateTime is missing", prefix));
            // Extends the prefix so that errors raised inside the nested object begin with
            // Reply/UpdateTime in the example above.
            _UpdateTime.Validate(prefix + "/UpdateTime");
            if (_Content == null) throw new System.FormatException(String.Format("Non-nullable field {0}/Content is missing", prefix));
        }
        public void Clear() {
            // Sets both fields to null, so Validate fails afterwards until both are assigned
            // again.
            _UpdateTime = null;
            _Content = null;
        }
    }

    /// <summary>
    /// Trivial messages used in message templates.
    /// </summary>
    public class IntegerResponse : IBinaryMessage, IMessage, ICloneable, IReportsUnknownFields {
        #region Constructors
        internal class Singleton { static public IntegerResponse Instance = new IntegerResponse(); private Singleton() {} }
        static public IntegerResponse Empty { get { return Singleton.Instance; } }
        #endregion

        #region Serialization/Deserialization

        public virtual int TypeId { get { return 24; } }

        public virtual int SchemaId { get { return 1; } }

        public virtual void Serialize(System.IO.Stream s) {
            // The binary form holds only the integer itself, with no field name.
            BinaryMessageUtils.WriteInteger(Integer, s);
        }

        public virtual void Deserialize(byte[] r, ref int pos) {
            Integer = BinaryMessageUtils.ReadInteger(r, ref pos);
        }

        #endregion

        #region Serialization
        public string MessageTypeName {
            get { return GetType().FullName; }
        }
        #endregion

        private Messaging.DynamicMessage _dynamicmessage;

        public bool HasUnknownFields {
            get { return (_dynamicmessage != null); }
        }

        /// <summary>
        /// Records which value-typed properties have been assigned; bit 0 is set by the Integer
        /// setter. An int cannot be null, so without this bit Validate could not tell an unset 0
        /// from a 0 that was sent.
        /// </summary>
        private uint _setFlag0;
        private int _Integer;
        public int Integer {
            get { return _Integer; }
            // SetField, Clone and Deserialize all assign through this setter, so each of them sets
            // the bit.
            set { _Integer = value; _setFlag0 |= (1 << 0); }
        }
        public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }


        public void SetField(string name, object value) {
            switch(name[0]) {
                case 'I':
                    if (name == "Integer") {
                        // Unboxing needs value to be a boxed int exactly. A boxed long or short
                        // throws InvalidCastException.
                        int v = (int)value;
                        Integer = v;
                        return;
                    }
                    break;
           }
           if (_dynamicmessage == null) {
               _dynamicmessage = new DynamicMessage();
           }

           _dynamicmessage.SetField(name, value);
        }
        public object Clone() {
            IntegerResponse result = new IntegerResponse();
            // Copies the value through the property, which also marks it as set on the copy.
            result.Integer = this.Integer;
            if (_dynamicmessage != null) result._dynamicmessage = (Messaging.DynamicMessage)this._dynamicmessage.Clone();
            return result;
        }
        public void Serialize(IMessageWriter writer) {
            writer.WriteField("Integer", _Integer);
            if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
        }
        public IMessage MakeObjectField(string name) {
            if (_dynamicmessage == null) {
                _dynamicmessage = new DynamicMessage();
            }
            return _dynamicmessage.MakeObjectField(name);
        }
        public void Validate(string prefix) {
            // Example: a new IntegerResponse has _setFlag0 = 0, and 0 & 1 is 0, so this throws.
            // After Integer = 0 the flag is 1 and validation passes, even though the value is
            // still 0.
            if ((_setFlag0 & (1 << 0)) == 0) throw new System.FormatException(String.Format("Non-nullable field {0}/Integer is missing", prefix));
        }
        public void Clear() {
            // Writes the field directly instead of through the setter, so _setFlag0 keeps its
            // current bits.
            _Integer = 0;
        }
    }

    /// <summary>
    /// Same layout as IntegerResponse, but for a double: bit 0 of _setFlag0 marks Real as set, and
    /// the binary form holds only the value.
    /// </summary>
    public class RealResponse : IBinaryMessage, IMessage, ICloneable, IReportsUnknownFields {
        #region Constructors
        internal class Singleton { static public RealResponse Instance = new RealResponse(); private Singleton() {} }
        static public RealResponse Empty { get { return Singleton.Instance; } }
        #endregion

        #region Serialization/Deserialization

        public virtual int TypeId { get { return 25; } }

        public virtual int SchemaId { get { return 1; } }

        public virtual void Serialize(System.IO.Stream s) {
            BinaryMessageUtils.WriteDouble(Real, s);
        }

        public virtual void Deserialize(byte[] r, ref int pos) {
            Real = BinaryMessageUtils.ReadDouble(r, ref pos);
        }

        #endregion

        #region Serialization
        public string MessageTypeName {
            get { return GetType().FullName; }
        }
        #endregion

        private Messaging.DynamicMessage _dynamicmessage;

        public bool HasUnknownFields {
            get { return (_dynamicmessage != null); }
        }

        private uint _setFlag0;
        private double _Real;
        public double Real {
            get { return _Real; }
            set { _Real = value; _setFlag0 |= (1 << 0); }
        }
        public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }


        public void SetField(string name, object value) {
            switch(name[0]) {
                case 'R':
                    if (name == "Real") {
                        // value must be a boxed double. A boxed float or int throws
                        // InvalidCastException on unboxing.
                        double v = (double)value;
                        Real = v;
                        return;
                    }
                    break;
           }
           if (_dynamicmessage == null) {
               _dynamicmessage = new DynamicMessage();
           }

           _dynamicmessage.SetField(name, value);
        }
        public object Clone() {
            RealResponse result = new RealResponse();
            result.Real = this.Real;
            if (_dynamicmessage != null) result._dynamicmessage = (Messaging.DynamicMessage)this._dynamicmessage.Clone();
            return result;
        }
        public void Serialize(IMessageWriter writer) {
            writer.WriteField("Real", _Real);
            if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
        }
        public IMessage MakeObjectField(string name) {
            if (_dynamicmessage == null) {
                _dynamicmessage = new DynamicMessage();
            }
            return _dynamicmessage.MakeObjectField(name);
        }
        public void Validate(string prefix) {
            if ((_setFlag0 & (1 << 0)) == 0) throw new System.FormatException(String.Format("Non-nullable field {0}/Real is missing", prefix));
        }
        public void Clear() {
            _Real = 0.0;
        }
    }

    /// <summary>
    /// Trivial Message for when we just need to return a string.
    /// </summary>
    public class StringResponse : IBinaryMessage, IMessage, ICloneable, IReportsUnknownFields {
        #region Constructors
        internal class Singleton { static public StringResponse Instance = new StringResponse(); private Singleton() {} }
        static public StringResponse Empty { get { return Singleton.Instance; } }
        #endregion

        #region Serialization/Deserialization

        public virtual int TypeId { get { return 26; } }

        public virtual int SchemaId { get { return 1; } }

        public virtual void Serialize(System.IO.Stream s) {
            // String here is the property declared below, and the binary form holds only that one
            // string.
            BinaryMessageUtils.WriteString(String, s);
        }

        public virtual void Deserialize(byte[] r, ref int pos) {
            String = BinaryMessageUtils.ReadString(r, ref pos);
        }

        #endregion

        #region Serialization
        public string MessageTypeName {
            get { return GetType().FullName; }
        }
        #endregion

        private Messaging.DynamicMessage _dynamicmessage;

        public bool HasUnknownFields {
            get { return (_dynamicmessage != null); }
        }

        /// <summary>
        /// A reference field, so null marks it as missing and no set flag is kept.
        /// </summary>
        private string _String;
        public string String {
            get { return _String; }
            set { _String = value; }
        }
        public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }


        public void SetField(string name, object value) {
            switch(name[0]) {
                case 'S':
                    if (name == "String") {
                        string v = (string)value;
                        String = v;
                        return;
                    }
                    break;
           }
           if (_dynamicmessage == null) {
               _dynamicmessage = new DynamicMessage();
           }

           _dynamicmessage.SetField(name, value);
        }
        public object Clone() {
            StringResponse result = new StringResponse();
            result.String = (string) this.String;
            if (_dynamicmessage != null) result._dynamicmessage = (Messaging.DynamicMessage)this._dynamicmessage.Clone();
            return result;
        }
        public void Serialize(IMessageWriter writer) {
            writer.WriteField("String", _String);
            if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
        }
        public IMessage MakeObjectField(string name) {
            if (_dynamicmessage == null) {
                _dynamicmessage = new DynamicMessage();
            }
            return _dynamicmessage.MakeObjectField(name);
        }
        public void Validate(string prefix) {
            // An empty string passes this check; only null counts as missing.
            if (_String == null) throw new System.FormatException(String.Format("Non-nullable field {0}/String is missing", prefix));
        }
        public void Clear() {
            _String = null;
        }
    }

    /// <summary>
    /// Simple message to transmit a pair of sooids.
    /// </summary>
    public class SooidPair : IBinaryMessage, IMessage, ICloneable, IReportsUnknownFields {
        #region Constructors
        internal class Singleton { static public SooidPair Instance = new SooidPair(); private Singleton() {} }
        static public SooidPair Empty { get { return Singleton.Instance; } }
        #endregion

        #region Serialization/Deserialization

        public virtual int TypeId { get { return 29; } }

        public virtual int SchemaId { get { return 1; } }

        public virtual void Serialize(System.IO.Stream s) {
            BinaryMessageUtils.WriteSooid(First, s);
            BinaryMessageUtils.WriteSooid(Second, s);
        }

        public virtual void Deserialize(byte[] r, ref int pos) {
            First = BinaryMessageUtils.ReadSooid(r, ref pos);
            Second = BinaryMessageUtils.ReadSooid(r, ref pos);
        }

        #endregion

        #region Serialization
        public string MessageTypeName {
            get { return GetType().FullName; }
        }
        #endregion

        private Messaging.DynamicMessage _dynamicmessage;

        public bool HasUnknownFields {
            get { return (_dynamicmessage != null); }
        }

        /// <summary>
        /// Bit 0 tracks First and bit 1 tracks Second.
        /// </summary>
        private uint _setFlag0;
        private Sooid _First;
        public Sooid First {
            get { return _First; }
            set { _First = value; _setFlag0 |= (1 << 0); }
        }

        private Sooid _Second;
        public Sooid Second {
            get { return _Second; }
            set { _Second = value; _setFlag0 |= (1 << 1); }
        }
        public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }


        public void SetField(string name, object value) {
            switch(name[0]) {
                case 'F':
                    if (name == "First") {
                        Sooid v = (Sooid)value;
                        First = v;
                        return;
                    }
                    break;
                // This case checks only the full name Second. Any other name starting with S falls
                // through to the unknown-field store.
                case 'S':
                    if (name == "Second") {
                        Sooid v = (Sooid)value;
                        Second = v;
                        return;
                    }
                    break;
           }
           if (_dynamicmessage == null) {
               _dynamicmessage = new DynamicMessage();
           }

           _dynamicmessage.SetField(name, value);
        }
        public object Clone() {
            SooidPair result = new SooidPair();
            result.First = this.First;
            result.Second = this.Second;
            if (_dynamicmessage != null) result._dynamicmessage = (Messaging.DynamicMessage)this._dynamicmessage.Clone();
            return result;
        }
        public void Serialize(IMessageWriter writer) {
            // Both ids are written as plain named fields in declaration order, the same order the
            // binary form uses.
            writer.WriteField("First", _First);
            writer.WriteField("Second", _Second);
            if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
        }
        public IMessage MakeObjectField(string name) {
            if (_dynamicmessage == null) {
                _dynamicmessage = new DynamicMessage();
            }
            return _dynamicmessage.MakeObjectField(name);
        }
        public void Validate(string prefix) {
            // Example: after only First is set, _setFlag0 is 1. The check 1 & 1 passes here, but 1
            // & 2 is 0, so the next line throws for Second.
            if ((_setFlag0 & (1 << 0)) == 0) throw new System.FormatException(String.Format("Non-nullable field {0}/First is missing", prefix));
            if ((_setFlag0 & (1 << 1)) == 0) throw new System.FormatException(String.Format("Non-nullable field {0}/Second is missing", prefix));
        }
        public void Clear() {
            // Resets both ids to new default Sooid values and leaves _setFlag0 as it is.
            _First = new Sooid();
            _Second = new Sooid();
        }
    }

    /// <summary>
    /// Simple message to transmit a sequence of strings
    /// </summary>
    public class StringList : IBinaryMessage, IMessage, ICloneable, IReportsUnknownFields {
        #region Constructors
        internal class Singleton { static public StringList Instance = new StringList(); private Singleton() {} }
        static public StringList Empty { get { return Singleton.Instance; } }
        #endregion

        #region Serialization/Deserialization

        public virtual int TypeId { get { return 31; } }

        public virtual int SchemaId { get { return 1; } }

        public virtual void Serialize(System.IO.Stream s) {
            // Writes the whole list as one array. Deserialize replaces Items with the result of
            // ReadStringArray, going through the copying setter.
            BinaryMessageUtils.WriteStringArray(Items, s);
        }

        public virtual void Deserialize(byte[] r, ref int pos) {
            Items = BinaryMessageUtils.ReadStringArray(r, ref pos);
        }

        #endregion

        #region Serialization
        public string MessageTypeName {
            get { return GetType().FullName; }
        }
        #endregion

        private Messaging.DynamicMessage _dynamicmessage;

        public bool HasUnknownFields {
            get { return (_dynamicmessage != null); }
        }

        /// <summary>
        /// Starts as an empty list, so a new message serializes with zero items rather than null.
        /// </summary>
        private System.Collections.Generic.List<string> _Items = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.IList<string> Items {
            get { return _Items; }
            // Copies the given sequence into a new list, so later changes to the caller's
            // collection do not reach this message. A null value throws ArgumentNullException from
            // the List constructor.
            set { _Items = new System.Collections.Generic.List<string>(value); }
        }
        public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }


        public void SetField(string name, object value) {
            switch(name[0]) {
                case 'I':
                    if (name == "Items") {
                        string v = (string)value;
                        // Each call appends one item instead of replacing the list. Sending
                        // "Items" three times therefore builds a three-element list, appended
                        // after any items already present.
                        _Items.Add(v);
                        return;
                    }
                    break;
           }
           if (_dynamicmessage == null) {
               _dynamicmessage = new DynamicMessage();
           }

           _dynamicmessage.SetField(name, value);
        }
        public object Clone() {
            StringList result = new StringList();
            {
                // Items are added one by one to the fresh list of the copy, so the two lists are
                // independent. The strings themselves are shared, which is harmless because they
                // are immutable.
                System.Collections.Generic.IEnumerator<string> e = this._Items.GetEnumerator();
                while (e.MoveNext()) {
                    result.Items.Add(e.Current);
                }
            }
            if (_dynamicmessage != null) result._dynamicmessage = (Messaging.DynamicMessage)this._dynamicmessage.Clone();
            return result;
        }
        public void Serialize(IMessageWriter writer) {
            // Writes BeginArray, then one WriteField per element under the same name, then
            // EndArray. For ["a", "b"] that is BeginArray, WriteField "a", WriteField "b",
            // EndArray; an empty list still emits the begin and end pair.
            writer.BeginArray("Items");
            {
                System.Collections.Generic.IEnumerator<string> e = this._Items.GetEnumerator();
                while (e.MoveNext()) {
                    writer.WriteField("Items", e.Current);
                }
                writer.EndArray("Items");
            }
            if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
        }
        public IMessage MakeObjectField(string name) {
            if (_dynamicmessage == null) {
                _dynamicmessage = new DynamicMessage();
            }
            return _dynamicmessage.MakeObjectField(name);
        }
        /// <summary>
        /// Nothing is checked, since an empty list is a valid value.
        /// </summary>
        public void Validate(string prefix) {
        }
        public void Clear() {
            // Empties the existing list in place, so a reference obtained earlier from Items also
            // sees it emptied.
            _Items.Clear();
        }
    }

    /// <summary>
    /// Carries one Guid. Its assignment is tracked by bit 0 of _setFlag0, since a Guid cannot be
    /// null.
    /// </summary>
    public class CancelSubscriptionRequest : IBinaryMessage, IMessage, ICloneable, IReportsUnknownFields {
        #region Constructors
        internal class Singleton { static public CancelSubscriptionRequest Instance = new CancelSubscriptionRequest(); private Singleton() {} }
        static public CancelSubscriptionRequest Empty { get { return Singleton.Instance; } }
        #endregion

        #region Serialization/Deserialization

        public virtual int TypeId { get { return 33; } }

        public virtual int SchemaId { get { return 1; } }

        public virtual void Serialize(System.IO.Stream s) {
            BinaryMessageUtils.WriteGuid(SubscriptionId, s);
        }

        public virtual void Deserialize(byte[] r, ref int pos) {
            SubscriptionId = BinaryMessageUtils.ReadGuid(r, ref pos);
        }

        #endregion

        #region Serialization
        public string MessageTypeName {
            get { return GetType().FullName; }
        }
        #endregion

        private Messaging.DynamicMessage _dynamicmessage;

        public bool HasUnknownFields {
            get { return (_dynamicmessage != null); }
        }

        private uint _setFlag0;
        private Guid _SubscriptionId;
        public Guid SubscriptionId {
            get { return _SubscriptionId; }
            set { _SubscriptionId = value; _setFlag0 |= (1 << 0); }
        }
        public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }


        public void SetField(string name, object value) {
            switch(name[0]) {
                case 'S':
                    if (name == "SubscriptionId") {
                        // value must be a boxed Guid. A Guid given as a string throws
                        // InvalidCastException.
                        Guid v = (Guid)value;
                        SubscriptionId = v;
                        return;
                    }
                    break;
           }
           if (_dynamicmessage == null) {
               _dynamicmessage = new DynamicMessage();
           }

           _dynamicmessage.SetField(name, value);
        }
        public object Clone() {
            CancelSubscriptionRequest result = new CancelSubscriptionRequest();
            result.SubscriptionId = this.SubscriptionId;
            if (_dynamicmessage != null) result._dynamicmessage = (Messaging.DynamicMessage)this._dynamicmessage.Clone();
            return result;
        }
        public void Serialize(IMessageWriter writer) {
            writer.WriteField("SubscriptionId", _SubscriptionId);
            if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
        }
        public IMessage MakeObjectField(string name) {
            if (_dynamicmessage == null) {
                _dynamicmessage = new DynamicMessage();
            }
            return _dynamicmessage.MakeObjectField(name);
        }
        public void Validate(string prefix) {
            if ((_setFlag0 & (1 << 0)) == 0) throw new System.FormatException(String.Format("Non-nullable field {0}/SubscriptionId is missing", prefix));
        }
        public void Clear() {
            // Resets the id to the default Guid value and leaves the set bit as it is.
            _SubscriptionId = new Guid();
        }
    }

    /// <summary>
    /// Like InvalidResponseErrorResponse, this type has no typed fields: its binary form is empty
    /// and every named field goes to the unknown-field store.
    /// </summary>
    public class SubscriptionCanceledResponse : IBinaryMessage, IMessage, ICloneable, IReportsUnknownFields {
        #region Constructors
        internal class Singleton { static public SubscriptionCanceledResponse Instance = new SubscriptionCanceledResponse(); private Singleton() {} }
        static public SubscriptionCanceledResponse Empty { get { return Singleton.Instance; } }
        #endregion

        #region Serialization/Deserialization

        public virtual int TypeId { get { return 34; } }

        public virtual int SchemaId { get { return 1; } }

        public virtual void Serialize(System.IO.Stream s) {
        }

        public virtual void Deserialize(byte[] r, ref int pos) {
        }

        #endregion

        #region Serialization
        public string MessageTypeName {
            get { return GetType().FullName; }
        }
        #endregion

        private Messaging.DynamicMessage _dynamicmessage;

        public bool HasUnknownFields {
            get { return (_dynamicmessage != null); }
        }

        public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }


        public void SetField(string name, object value) {
            switch(name[0]) {
           }
           if (_dynamicmessage == null) {
               _dynamicmessage = new DynamicMessage();
           }

           _dynamicmessage.SetField(name, value);
        }
        public object Clone() {
            SubscriptionCanceledResponse result = new SubscriptionCanceledResponse();
            if (_dynamicmessage != null) result._dynamicmessage = (Messaging.DynamicMessage)this._dynamicmessage.Clone();
            return result;
        }
        public void Serialize(IMessageWriter writer) {
            if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
        }
        public IMessage MakeObjectField(string name) {
            if (_dynamicmessage == null) {
                _dynamicmessage = new DynamicMessage();
            }
            return _dynamicmessage.MakeObjectField(name);
        }
        /// <summary>
        /// Nothing is required, so validation always passes.
        /// </summary>
        public void Validate(string prefix) {
        }
        public void Clear() {
        }
    }

    /// <summary>
    /// Every member has an explicit number, so adding or reordering members does not change the
    /// integer of any existing one.
    /// </summary>
    public enum MusicFileType {
        Unknown = 0,
        Invalid = 1,
        Flac = 2,
        Wav = 3,
        Mp3 = 4,
        MP4Alac = 5,
        MP4Aac = 6,
        Rhapsody = 7,
        Silence = 8,
        Messaging_Unknown = 9,
    }
}
