/*
 * Holds a required long Offset and an optional long MaxCount. It reads and writes them as a fixed
 * binary sequence or by field name, and stores unrecognised names in a DynamicMessage created on
 * demand. The Offset setter sets bit 0 of _setFlag0, and Validate throws when that bit is clear. A
 * null MaxCount already signals absence, so it needs no flag. Binary field order must match
 * between Serialize and Deserialize, and dynamic fields are carried only by the IMessageWriter
 * overload.
 */
namespace Eldelin.Msg.Common
{
    using System;
    using System.IO;
    using Messaging;
    public class Range64 : Messaging.IBinaryMessage, IMessage, ICloneable, IReportsUnknownFields
    {
        private DynamicMessage _dynamicmessage;
        /// <summary>
        /// Only bit 0 is used, and it marks that Offset was assigned. The value 0 in _Offset is not
        /// enough to tell an explicit zero from a missing field.
        /// </summary>
        private uint _setFlag0;
        private long _Offset;
        private Nullable<Int64> _MaxCount;
        public Range64()
        {
        }
        public virtual int TypeId { get { return (int)8; } }
        public virtual int SchemaId { get { return (int)1; } }
        /// <summary>
        /// Returns one shared instance, so assigning its properties or calling SetField on it
        /// affects every caller.
        /// </summary>
        public static Range64 Empty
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
        public long Offset
        {
            get
            {
                return _Offset;
            }
            // The flag is set for any value, including 0 and negative values.
            set
            {
                _Offset = value;
                _setFlag0 |= (uint)(1 << 0);
            }
        }
        public Nullable<Int64> MaxCount
        {
            get
            {
                return _MaxCount;
            }
            // Null stands for absent, so no flag bit tracks this field.
            set
            {
                _MaxCount = value;
            }
        }
        /// <summary>
        /// Offset goes first and MaxCount second. Deserialize depends on exactly this order.
        /// </summary>
        public virtual void Serialize(Stream s)
        {
            BinaryMessageUtils.WriteLong(this.Offset, s);
            BinaryMessageUtils.WriteOptionalLong(this.MaxCount, s);
        }
        /// <summary>
        /// Reads advance pos in step with Serialize. Going through the Offset setter marks the
        /// flag, so a decoded Range64 validates.
        /// </summary>
        public virtual void Deserialize(byte[] r, ref int pos)
        {
            {
                long tmp;
                tmp = BinaryMessageUtils.ReadLong(r, ref pos);
                this.Offset = tmp;
            }
            {
                Nullable<Int64> tmp;
                tmp = BinaryMessageUtils.ReadOptionalLong(r, ref pos);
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
                        // The value must be a boxed long. A boxed int throws InvalidCastException
                        // even though the number would fit.
                        var tmp = (long)value;
                        Offset = tmp;
                        return;
                    }
                    break;
                case 'M':
                    if (name == "MaxCount")
                    {
                        // Unboxing null throws NullReferenceException, so a null MaxCount cannot
                        // be set through this path.
                        var tmp = (Int64)value;
                        MaxCount = tmp;
                        return;
                    }
                    break;
            }
            // Any name not matched exactly above, such as "maxCount", falls through to dynamic
            // storage.
            if (_dynamicmessage == null)
            {
                _dynamicmessage = new DynamicMessage();
            }
            _dynamicmessage.SetField(name,value);
        }
        public Object Clone()
        {
            Range64 _newMessage = new Range64();
            // The setter marks the clone's flag unconditionally. A Range64 whose Offset was never
            // set therefore clones into one that passes Validate with Offset 0.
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
            // Offset is written unconditionally, whether or not its flag is set. MaxCount is
            // written only when it has a value.
            writer.WriteField("Offset", _Offset);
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
            // For example, with prefix "q" and no Offset assigned, the exception message is
            // "Non-nullable field q/Offset is missing".
            if ((0 == (_setFlag0 & (uint)(1 << 0))))
            {
                throw new System.FormatException(string.Format("Non-nullable field {0}/{1} is missing", prefix,"Offset"));
            }
        }
        public void Clear()
        {
            // Zeroes Offset and nulls MaxCount but keeps _setFlag0 and the dynamic part. Validate
            // therefore still passes after Clear if Offset had been set before.
            _Offset = default;
            _MaxCount = default;
        }

        internal class Singleton
        {
            public static Range64 Instance = new Range64();
            private Singleton() {}
        }

    }


}
