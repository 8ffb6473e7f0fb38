using System;
using System.Collections.Generic;
using Messaging;

namespace Eldelin.Msg.Rhapsody
{
    /// <summary>
    /// Message type with required Name, ChannelId and Type; any field name not listed here is kept
    /// in a DynamicMessage so it survives clone and serialize.
    /// </summary>
    public class Channel : IMessage, ICloneable, IReportsUnknownFields
    {
        DynamicMessage _dynamicmessage;
        /// <summary>
        /// Bit 0x01 records that ChannelId was assigned, since a Sooid value cannot be tested for
        /// null the way the string fields are.
        /// </summary>
        uint _setFlag0;

        /// <summary>
        ///  empty instance
        /// </summary>
        public static Channel Empty { get { return Singleton.Instance; } }

        /// <summary>
        /// full type name of message
        /// </summary>
        public string MessageTypeName { get { return GetType().FullName; } }

        /// <summary>
        /// Tells us if other versions of the XML definition contain fields that we are not aware of.
        /// </summary>
        public bool HasUnknownFields { get {
                // Only fields this class does not declare ever create _dynamicmessage, so its
                // presence alone means unknown fields were seen.
                if (_dynamicmessage != null)
                    return true;
                return false;
            } }

        /// <summary>
        /// Field "Name"
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Field "ChannelId"
        /// </summary>
        public Sooid ChannelId { get { return _ChannelId; } set { _ChannelId = value; _setFlag0 |= 0x01; } }
        /// <summary>
        /// Field "Type"
        /// </summary>
        public string Type { get; set; }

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
            // Dispatch on the first character, then compare the full name; a name that shares the
            // letter but not the whole string falls through to the unknown-field store. An empty
            // name throws IndexOutOfRangeException on name[0].
            case 'N':  if(name == "Name") {
                var typedvalue = (string)value;
                Name = typedvalue;
                return; } break;
            case 'C':  if(name == "ChannelId") {
                // The cast throws InvalidCastException if the caller passes another type, and a
                // null value throws too when Sooid is a value type.
                var typedvalue = (Sooid)value;
                // Goes through the property so the set flag is raised; assigning _ChannelId
                // directly would make Validate report the field as missing.
                ChannelId = typedvalue;
                return; } break;
            case 'T':  if(name == "Type") {
                var typedvalue = (string)value;
                Type = typedvalue;
                return; } break;
                }
            // Created lazily so that a message with only known fields reports HasUnknownFields as
            // false.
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
            var result = new Channel();
            result.Name = Name;
            // Assigning through the property also marks ChannelId as set on the clone, even if the
            // source never had it set, so a clone can pass Validate where the source failed.
            result.ChannelId = ChannelId;
            result.Type = Type;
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
            writer.WriteField("Name", Name);
            // Written even when never set, in which case the default Sooid goes out.
            writer.WriteField("ChannelId", ChannelId);
            writer.WriteField("Type", Type);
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
            // Channel has no nested object fields of its own, so every name here lands in the
            // unknown-field store.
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
            if (Name == null)
                throw new FormatException(String.Format("Non-nullable field {0}/Name is missing", prefix));
            // Tests the set flag rather than the value, so an explicitly assigned default Sooid
            // still counts as present.
            if ((_setFlag0 & 0x01) == 0)
                throw new FormatException(String.Format("Non-nullable field {0}/ChannelId is missing", prefix));
            if (Type == null)
                throw new FormatException(String.Format("Non-nullable field {0}/Type is missing", prefix));
        }
        /// <summary>
        /// Leaves _setFlag0 and _dynamicmessage as they are, so after Clear ChannelId still counts
        /// as set for Validate and unknown fields are still reported and serialized.
        /// </summary>
        public void Clear()
        {
            Name = null;
            ChannelId = default(Sooid);
            Type = null;
        }



        Sooid _ChannelId;



        /// <summary>
        /// Holder class: the shared empty instance is built when Empty is first read. It is a
        /// single mutable object, so changes made through Empty are visible to every caller.
        /// </summary>
        internal class Singleton // https://en.wikipedia.org/wiki/Initialization_on_demand_holder_idiom
        {
            private Singleton() { }

            public static Channel Instance = new Channel();
        }
    }

    /// <summary>
    /// List of Channel messages; each "Channels" entry adds one element, and it never replaces the
    /// list.
    /// </summary>
    public class ChannelList : IMessage, ICloneable, IReportsUnknownFields
    {
        DynamicMessage _dynamicmessage;

        /// <summary>
        /// Field "Channels"
        /// </summary>
        public IList<Channel> Channels { get { return _Channels; } set { _Channels = new List<Channel>(value); } }

        /// <summary>
        ///  empty instance
        /// </summary>
        public static ChannelList Empty { get { return Singleton.Instance; } }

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
                // Also true when any contained channel holds unknown fields.
                foreach(var n in _Channels)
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
            // Repeated fields append, so setting "Channels" twice yields two elements, not one.
            case 'C':  if(name == "Channels") {
                var typedvalue = (Channel)value;
                _Channels.Add(typedvalue);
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
            var result = new ChannelList();
            // Adds to the list of the new instance, which starts empty, so element order is kept.
            foreach(var n in _Channels) result.Channels.Add ((Channel)n.Clone());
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
            // The array is written even when empty, so readers see an empty "Channels" array
            // rather than no field at all.
            writer.BeginArray("Channels");
            foreach(var n in _Channels) writer.WriteObject("Channels", n);
            writer.EndArray("Channels");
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
            // Every call adds a new Channel, so each call produces one more element, even for the
            // same name.
            if(name == "Channels") {
                var x = new Channel();
                _Channels.Add(x);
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
            var i=0;
            // Prefix per element, for example prefix "/x" and the third element gives
            // "/x[2]/Channels".
            foreach(var n in _Channels)
                n.Validate(String.Format("{0}[{1}]/Channels", prefix, i++));
        }
        /// <summary>
        /// Leaves _dynamicmessage untouched, so unknown fields still remain after Clear.
        /// </summary>
        public void Clear()
        {
            _Channels.Clear();
        }




    List<Channel> _Channels = new List<Channel>();
        internal class Singleton // https://en.wikipedia.org/wiki/Initialization_on_demand_holder_idiom
        {
            private Singleton() { }

            public static ChannelList Instance = new ChannelList();
        }
    }

    /// <summary>
    /// Gallery with required Headline, Title and Images; Images is validated recursively.
    /// </summary>
    public class Gallery : IMessage, ICloneable, IReportsUnknownFields
    {
        DynamicMessage _dynamicmessage;

        /// <summary>
        ///  empty instance
        /// </summary>
        public static Gallery Empty { get { return Singleton.Instance; } }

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
                // Images is null until set, so it is checked before it is asked about unknown
                // fields.
                if ((Images != null) && Images.HasUnknownFields)
                    return true;
                return false;
            } }

        /// <summary>
        /// Field "Headline"
        /// </summary>
        public string Headline { get; set; }
        /// <summary>
        /// Field "Title"
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Field "Images"
        /// </summary>
        public ImageList Images { get; set; }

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
            case 'H':  if(name == "Headline") {
                var typedvalue = (string)value;
                Headline = typedvalue;
                return; } break;
            case 'T':  if(name == "Title") {
                var typedvalue = (string)value;
                Title = typedvalue;
                return; } break;
            case 'I':  if(name == "Images") {
                var typedvalue = (ImageList)value;
                Images = typedvalue;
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
            var result = new Gallery();
            result.Headline = Headline;
            result.Title = Title;
            // A null Images stays null in the clone; otherwise the list is deep-copied.
            result.Images = Images == null ? null : (ImageList)Images.Clone();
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
            writer.WriteField("Headline", Headline);
            writer.WriteField("Title", Title);
            // Passed to the writer even when null; how a null object is written is up to the
            // writer.
            writer.WriteObject("Images", Images);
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
            if(name == "Images") {
                // Unlike the list fields, this replaces any existing Images with a new empty one,
                // so earlier content is dropped.
                Images = new ImageList();
                return Images;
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
            if (Headline == null)
                throw new FormatException(String.Format("Non-nullable field {0}/Headline is missing", prefix));
            if (Title == null)
                throw new FormatException(String.Format("Non-nullable field {0}/Title is missing", prefix));
            if (Images == null)
                throw new FormatException(String.Format("Non-nullable field {0}/Images is missing", prefix));
            // Runs only after the null check above, so it cannot be called on a null Images.
            Images.Validate(prefix + "/Images");
        }
        public void Clear()
        {
            Headline = null;
            Title = null;
            Images = null;
        }

        internal class Singleton // https://en.wikipedia.org/wiki/Initialization_on_demand_holder_idiom
        {
            private Singleton() { }

            public static Gallery Instance = new Gallery();
        }
    }

    /// <summary>
    /// Stored account credential; Username and Password are required, and Disabled is optional.
    /// </summary>
    public class Login : IMessage, ICloneable, IReportsUnknownFields
    {
        DynamicMessage _dynamicmessage;

        /// <summary>
        /// Field "Username"
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// Field "Password"
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Field "Disabled"
        /// </summary>
        public bool? Disabled { get; set; }

        /// <summary>
        ///  empty instance
        /// </summary>
        public static Login Empty { get { return Singleton.Instance; } }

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
            case 'U':  if(name == "Username") {
                var typedvalue = (string)value;
                Username = typedvalue;
                return; } break;
            case 'P':  if(name == "Password") {
                var typedvalue = (string)value;
                Password = typedvalue;
                return; } break;
            case 'D':  if(name == "Disabled") {
                // A null value fails this unboxing, so SetField cannot be used to reset Disabled
                // to null.
                var typedvalue = (bool)value;
                Disabled = typedvalue;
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
            var result = new Login();
            result.Username = Username;
            result.Password = Password;
            result.Disabled = Disabled;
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
            writer.WriteField("Username", Username);
            writer.WriteField("Password", Password);
            // Disabled is omitted from the output when unset, so readers can tell unset from
            // false.
            if (Disabled != null)
                writer.WriteField("Disabled", (bool)Disabled);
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
            // Disabled is not checked because it may stay null.
            if (Username == null)
                throw new FormatException(String.Format("Non-nullable field {0}/Username is missing", prefix));
            if (Password == null)
                throw new FormatException(String.Format("Non-nullable field {0}/Password is missing", prefix));
        }
        public void Clear()
        {
            Username = null;
            Password = null;
            Disabled = null;
        }

        internal class Singleton // https://en.wikipedia.org/wiki/Initialization_on_demand_holder_idiom
        {
            private Singleton() { }

            public static Login Instance = new Login();
        }
    }
}
