/*
 * Carries one required Guid, Id, in a binary form or by name, and keeps unknown names in a
 * DynamicMessage created when first needed. Assigning Id through its property sets bit 0 of
 * _setFlag0, and Validate throws when that bit is clear. Decoding, SetField and Clone all assign
 * through the property and so set the flag. The IMessageWriter overload writes Id, then any
 * dynamic fields.
 */
namespace Eldelin.Msg.Common
{
    using System;
    using System.IO;
    using Messaging;
    public class SubscribeResponse : Messaging.IBinaryMessage, IMessage, ICloneable, IReportsUnknownFields
    {
        private DynamicMessage _dynamicmessage;
        /// <summary>
        /// Bit 0 marks that Id was assigned. This is what separates an explicitly set Guid.Empty
        /// from an Id that was never given.
        /// </summary>
        private uint _setFlag0;
        private Guid _Id;
        public SubscribeResponse()
        {
        }
        public virtual int TypeId { get { return (int)5; } }
        public virtual int SchemaId { get { return (int)1; } }
        /// <summary>
        /// All callers share this instance, so setting Id on it is visible to each of them.
        /// </summary>
        public static SubscribeResponse Empty
        {
            get
            {
                return Singleton.Instance;
            }
        }
        public string MessageTypeName
        {
            get
            {
                return GetType().FullName;
            }
        }
        public bool HasUnknownFields
        {
            get
            {
                if (_dynamicmessage != null)
                {
                    return ((bool)(true));
                }
                return false;
            }
        }
        public Guid Id
        {
            get
            {
                return _Id;
            }
            // Sets the flag for every value, Guid.Empty included.
            set
            {
                _Id = value;
                _setFlag0 |= (uint)(1 << 0);
            }
        }
        public virtual void Serialize(Stream s)
        {
            BinaryMessageUtils.WriteGuid(this.Id,s);
        }
        /// <summary>
        /// Reads one Guid and advances pos past it. The setter marks the flag, so the decoded
        /// message validates.
        /// </summary>
        public virtual void Deserialize(byte[] r, ref int pos)
        {
            {
                Guid tmp;
                tmp = BinaryMessageUtils.ReadGuid(r, ref pos);
                this.Id = tmp;
            }
        }
        public override string ToString()
        {
            return StringMessageWriter.MessageToStringForLog(this);
        }
        public void SetField(string name, object value)
        {
            switch (name[0])
            {
                case 'I':
                    if (name == "Id")
                    {
                        // The value must be a boxed Guid. A string form of a Guid throws
                        // InvalidCastException rather than being parsed.
                        var tmp = (Guid)value;
                        Id = tmp;
                        return;
                    }
                    break;
            }
            // Any name other than "Id" is stored dynamically.
            if (_dynamicmessage == null)
            {
                _dynamicmessage = new DynamicMessage();
            }
            _dynamicmessage.SetField(name,value);
        }
        public Object Clone()
        {
            SubscribeResponse _newMessage = new SubscribeResponse();
            // The setter marks the clone's flag even if the source's was clear. The clone of an
            // unset message therefore validates with Guid.Empty.
            _newMessage.Id = this.Id;
            if (_dynamicmessage != null)
            {
                _newMessage._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
            }
            return _newMessage;
        }
        public void Serialize(IMessageWriter writer)
        {
            writer.WriteField("Id", _Id);
            if (_dynamicmessage != null)
            {
                _dynamicmessage.Serialize(writer);
            }
        }
        public IMessage MakeObjectField(string name)
        {
            if (_dynamicmessage == null)
            {
                _dynamicmessage = new DynamicMessage();
            }
            return _dynamicmessage.MakeObjectField(name);
        }
        public void Validate(string prefix)
        {
            // With prefix "resp" and Id never assigned, the message is "Non-nullable field resp/Id
            // is missing".
            if ((0 == (_setFlag0 & (uint)(1 << 0))))
            {
                throw new System.FormatException(string.Format("Non-nullable field {0}/{1} is missing", prefix,"Id"));
            }
        }
        public void Clear()
        {
            // Resets Id to Guid.Empty but keeps the flag and any dynamic fields, so Validate still
            // passes if Id had been set earlier.
            _Id = default;
        }

        internal class Singleton
        {
            public static SubscribeResponse Instance = new SubscribeResponse();
            private Singleton() {}
        }

    }


}
