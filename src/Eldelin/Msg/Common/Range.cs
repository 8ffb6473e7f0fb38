/*
 * Holds a required int Offset and an optional MaxCount. They can be filled from a compact binary
 * form or by field name, and unknown names are kept in a lazily created DynamicMessage. Assigning
 * Offset through its property sets bit 0 of _setFlag0, which Validate checks. MaxCount needs no
 * flag because null already means absent. The binary Serialize and Deserialize must keep the same
 * field order, and dynamic fields travel only through the IMessageWriter overload.
 */
namespace Eldelin.Msg.Common
{
    using System;
    using System.IO;
    using Messaging;
    public class Range : Messaging.IBinaryMessage, IMessage, ICloneable, IReportsUnknownFields
    {
        private DynamicMessage _dynamicmessage;
        /// <summary>
        /// Bit 0 records that Offset was assigned through its property. Reading 0 from Offset alone
        /// cannot tell an explicit 0 from an unset value.
        /// </summary>
        private uint _setFlag0;
        private int _Offset;
        private Nullable<Int32> _MaxCount;
        public Range()
        {
        }
        public virtual int TypeId { get { return (int)9; } }
        public virtual int SchemaId { get { return (int)1; } }
        /// <summary>
        /// Shared by every caller, so setting Offset or MaxCount on it changes what all of them
        /// see.
        /// </summary>
        public static Range Empty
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
        public int Offset
        {
            get
            {
                return _Offset;
            }
            // Every assignment sets the flag, including an assignment of 0.
            set
            {
                _Offset = value;
                _setFlag0 |= (uint)(1 << 0);
            }
        }
        public Nullable<Int32> MaxCount
        {
            get
            {
                return _MaxCount;
            }
            // Null means absent, so no set flag is kept for this field.
            set
            {
                _MaxCount = value;
            }
        }
        /// <summary>
        /// Offset is written before MaxCount, and Deserialize reads them in that order. Changing
        /// one order without the other misreads the bytes.
        /// </summary>
        public virtual void Serialize(Stream s)
        {
            BinaryMessageUtils.WriteInteger(this.Offset,s);
            BinaryMessageUtils.WriteOptionalInteger(this.MaxCount,s);
        }
        /// <summary>
        /// Each read advances pos past its value. Assigning through the properties sets the Offset
        /// flag, so a decoded Range passes Validate.
        /// </summary>
        public virtual void Deserialize(byte[] r, ref int pos)
        {
            {
                int tmp;
                tmp = BinaryMessageUtils.ReadInteger(r, ref pos);
                this.Offset = tmp;
            }
            {
                Nullable<Int32> tmp;
                tmp = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
                this.MaxCount = tmp;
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
                case 'O':
                    if (name == "Offset")
                    {
                        // Unboxing needs a boxed int. A boxed long, for example, throws
                        // InvalidCastException.
                        var tmp = (int)value;
                        Offset = tmp;
                        return;
                    }
                    break;
                case 'M':
                    if (name == "MaxCount")
                    {
                        // A null value throws NullReferenceException on unboxing, so MaxCount
                        // cannot be cleared by name.
                        var tmp = (Int32)value;
                        MaxCount = tmp;
                        return;
                    }
                    break;
            }
            // Names that matched no case fall through to the dynamic part, for example "offset" in
            // lower case or "Other".
            if (_dynamicmessage == null)
            {
                _dynamicmessage = new DynamicMessage();
            }
            _dynamicmessage.SetField(name,value);
        }
        public Object Clone()
        {
            Range _newMessage = new Range();
            // Copying through the setter sets the clone's Offset flag even when the source's flag
            // is clear. As a result, cloning a never-set Range gives one that passes Validate with
            // Offset 0.
            _newMessage.Offset = this.Offset;
            _newMessage.MaxCount = this.MaxCount;
            if (_dynamicmessage != null)
            {
                _newMessage._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
            }
            return _newMessage;
        }
        public void Serialize(IMessageWriter writer)
        {
            writer.WriteField("Offset", _Offset);
            // Offset is always written, while MaxCount is skipped when null. Dynamic fields follow
            // both.
            if (_MaxCount.HasValue)
            {
                writer.WriteField("MaxCount", _MaxCount.Value);
            }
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
            // With prefix "req" and Offset never assigned, this throws with the message
            // "Non-nullable field req/Offset is missing".
            if ((0 == (_setFlag0 & (uint)(1 << 0))))
            {
                throw new System.FormatException(string.Format("Non-nullable field {0}/{1} is missing", prefix,"Offset"));
            }
        }
        public void Clear()
        {
            // Resets the values to 0 and null but leaves _setFlag0 and any dynamic fields as they
            // were. A Range whose Offset was set still passes Validate after Clear.
            _Offset = default;
            _MaxCount = default;
        }

        internal class Singleton
        {
            public static Range Instance = new Range();
            private Singleton() {}
        }

    }


}
