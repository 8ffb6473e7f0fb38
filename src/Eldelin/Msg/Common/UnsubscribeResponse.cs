/*
 * Declares no fields. The binary Serialize and Deserialize therefore move no bytes, and anything
 * set by name goes into a DynamicMessage created on first use. HasUnknownFields, Clone and the
 * IMessageWriter overload act on that dynamic part alone. Empty returns a single shared instance.
 */
namespace Eldelin.Msg.Common
{
    using System;
    using System.IO;
    using Messaging;
    public class UnsubscribeResponse : Messaging.IBinaryMessage, IMessage, ICloneable, IReportsUnknownFields
    {
        /// <summary>
        /// Null until SetField or MakeObjectField creates it. Its existence alone makes
        /// HasUnknownFields true.
        /// </summary>
        private DynamicMessage _dynamicmessage;
        public UnsubscribeResponse()
        {
        }
        public virtual int TypeId { get { return (int)7; } }
        public virtual int SchemaId { get { return (int)1; } }
        /// <summary>
        /// The same instance is returned every time, so fields set on it through SetField are
        /// shared by all callers.
        /// </summary>
        public static UnsubscribeResponse Empty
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
        public virtual void Serialize(Stream s)
        {
        }
        /// <summary>
        /// No bytes are read, so pos is left unchanged, matching the empty Serialize above.
        /// </summary>
        public virtual void Deserialize(byte[] r, ref int pos)
        {
        }
        public override string ToString()
        {
            return StringMessageWriter.MessageToStringForLog(this);
        }
        public void SetField(string name, object value)
        {
            // The empty switch routes every name to dynamic storage. An empty name throws
            // IndexOutOfRangeException at name[0].
            switch (name[0])
            {
            }
            if (_dynamicmessage == null)
            {
                _dynamicmessage = new DynamicMessage();
            }
            _dynamicmessage.SetField(name,value);
        }
        public Object Clone()
        {
            UnsubscribeResponse _newMessage = new UnsubscribeResponse();
            if (_dynamicmessage != null)
            {
                _newMessage._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
            }
            return _newMessage;
        }
        public void Serialize(IMessageWriter writer)
        {
            if (_dynamicmessage != null)
            {
                _dynamicmessage.Serialize(writer);
            }
        }
        /// <summary>
        /// Creates the dynamic part if needed, so after this call HasUnknownFields returns true.
        /// </summary>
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
        }
        public void Clear()
        {
        }

        internal class Singleton
        {
            public static UnsubscribeResponse Instance = new UnsubscribeResponse();
            private Singleton() {}
        }

    }


}
