/*
 * Has no declared fields, so the binary Serialize and Deserialize move no bytes. Values set by
 * name are kept in a DynamicMessage allocated lazily. HasUnknownFields, Clone and the
 * IMessageWriter overload depend only on that dynamic part. Empty returns a single shared
 * instance.
 */
namespace Eldelin.Msg.Common
{
    using System;
    using System.IO;
    using Messaging;
    public class NotSupportedErrorResponse : Messaging.IBinaryMessage, IMessage, ICloneable, IReportsUnknownFields
    {
        /// <summary>
        /// Null until SetField or MakeObjectField creates it. HasUnknownFields is true from then
        /// on.
        /// </summary>
        private DynamicMessage _dynamicmessage;
        public NotSupportedErrorResponse()
        {
        }
        public virtual int TypeId { get { return (int)12; } }
        public virtual int SchemaId { get { return (int)1; } }
        /// <summary>
        /// One instance is returned to all callers, so changes made through SetField are seen
        /// everywhere.
        /// </summary>
        public static NotSupportedErrorResponse Empty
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
        /// <summary>
        /// Writes nothing, and Deserialize reads nothing in step with it, so dynamic fields are
        /// absent from the binary form.
        /// </summary>
        public virtual void Serialize(Stream s)
        {
        }
        public virtual void Deserialize(byte[] r, ref int pos)
        {
        }
        public override string ToString()
        {
            return StringMessageWriter.MessageToStringForLog(this);
        }
        public void SetField(string name, object value)
        {
            // With no cases, every name is stored dynamically. An empty name throws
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
            NotSupportedErrorResponse _newMessage = new NotSupportedErrorResponse();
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
        /// Creates the dynamic part when missing, so this call on its own makes HasUnknownFields
        /// true.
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
            public static NotSupportedErrorResponse Instance = new NotSupportedErrorResponse();
            private Singleton() {}
        }

    }


}
