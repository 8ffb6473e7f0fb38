/*
 * Carries one required Guid Id, read from or written to a binary form, set by name, or cloned.
 * Unrecognised names are kept in a DynamicMessage allocated on first use. Each path that assigns
 * Id uses the property, which sets bit 0 of _setFlag0. Validate throws a FormatException when that
 * bit is clear.
 */
namespace Eldelin.Msg.Common
{
    using System;
    using System.IO;
    using Messaging;
    public class UnsubscribeRequest : Messaging.IBinaryMessage, IMessage, ICloneable, IReportsUnknownFields
    {
        private DynamicMessage _dynamicmessage;
        /// <summary>
        /// Bit 0 tells whether Id was ever assigned, so Guid.Empty can still be a deliberately
        /// chosen value.
        /// </summary>
        private uint _setFlag0;
        private Guid _Id;
        public UnsubscribeRequest()
        {
        }
        public virtual int TypeId { get { return (int)6; } }
        public virtual int SchemaId { get { return (int)1; } }
        /// <summary>
        /// The one instance is shared by every caller, so assigning Id on it changes it for all of
        /// them.
        /// </summary>
        public static UnsubscribeRequest Empty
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
            // Every assignment sets the flag, whatever the value.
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
        /// Consumes one Guid and advances pos. Assigning via the property marks Id as present for
        /// Validate.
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
                        // Unboxing requires a boxed Guid. Any other boxed type throws
                        // InvalidCastException, and null throws NullReferenceException.
                        var tmp = (Guid)value;
                        Id = tmp;
                        return;
                    }
                    break;
            }
            // Names other than an exact "Id", such as "id", end up in the dynamic part.
            if (_dynamicmessage == null)
            {
                _dynamicmessage = new DynamicMessage();
            }
            _dynamicmessage.SetField(name,value);
        }
        public Object Clone()
        {
            UnsubscribeRequest _newMessage = new UnsubscribeRequest();
            // The setter sets the clone's flag unconditionally, so a clone of a message without Id
            // passes Validate with Guid.Empty.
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
            // With prefix "req" and no Id assigned, this throws "Non-nullable field req/Id is
            // missing".
            if ((0 == (_setFlag0 & (uint)(1 << 0))))
            {
                throw new System.FormatException(string.Format("Non-nullable field {0}/{1} is missing", prefix,"Id"));
            }
        }
        public void Clear()
        {
            // Only the value is reset to Guid.Empty. The flag and any dynamic fields remain, so
            // Validate still passes if Id had been set before.
            _Id = default;
        }

        internal class Singleton
        {
            public static UnsubscribeRequest Instance = new UnsubscribeRequest();
            private Singleton() {}
        }

    }


}
