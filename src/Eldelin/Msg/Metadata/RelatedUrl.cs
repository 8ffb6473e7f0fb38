/*
 * Carries a URL string paired with a UrlType as a message. Only Type has a bit in _setFlag0; Url
 * has none, so Validate treats a null Url as missing instead. Binary and named forms follow the
 * same pattern as the other metadata messages, with unknown names kept in a DynamicMessage.
 */
using System;
using System.IO;
using Messaging;

namespace Eldelin.Msg.Metadata
{
    public class RelatedUrl : IBinaryMessage, IMessage, ICloneable, IReportsUnknownFields
    {
        DynamicMessage _dynamicmessage = null;
        /// <summary>
        /// Only bit 0x1 is used, marking Type as assigned.
        /// </summary>
        uint _setFlag0;
        string _Url;
        UrlType _Type;

        public override bool Equals (object o) {
            RelatedUrl msg = o as RelatedUrl;
            if (msg == null) {
              return false;
            }
            // String == compares by value, ordinally and case-sensitively, so URLs that differ
            // only in letter case are unequal.
            return msg.Url == this.Url &&
              msg.Type == this.Type;
        }

        public override int GetHashCode() {
            return this.Url.GetHashCode() ^
              this.Type.GetHashCode();
        }

        public virtual int TypeId
        {
            get
            {
                // Matches type id 32 under schema 2 in metadata_sooschema.Register.
                return 32;
            }
        }

        public virtual int SchemaId
        {
            get
            {
                return 2;
            }
        }

        public static RelatedUrl Empty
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
                return this.GetType ().FullName;
            }
        }

        public bool HasUnknownFields
        {
            get
            {
                if (this._dynamicmessage != null) 
                    return true;
                return false;
            }
        }

        public string Url
        {
            get
            {
                return this._Url;
            }
            set
            {
                this._Url = value;
            }
        }
        public UrlType Type
        {
            get
            {
                return this._Type;
            }
            set
            {
                this._Type = value;
                this._setFlag0 |= 0x1;
            }
        }

        public virtual void Serialize(Stream s) 
        {
            // The string comes first and the integer second, the same order Deserialize reads.
            BinaryMessageUtils.WriteString(this.Url, s);
            BinaryMessageUtils.WriteInteger((int)this.Type, s);
        }

        public virtual void Deserialize(byte[] r, ref int pos) 
        {
            this.Url = BinaryMessageUtils.ReadString(r, ref pos);
            this.Type = (UrlType)BinaryMessageUtils.ReadInteger(r, ref pos);
        }

        public override string ToString() {
            return StringMessageWriter.MessageToStringForLog(this);
        }

        public void SetField(string name, object value) {
            switch (name[0]) {
                case 'U':
                    if ("Url" == name) {
                        this.Url = (string)value;
                        return;
                    }
                    break;
                case 'T':
                    if ("Type" == name) {
                        this.Type = (UrlType)EnumHelper.SetFieldParse(name, typeof(UrlType), value, ref this._dynamicmessage);
                        return;
                    }
                    break;
            }
            if (this._dynamicmessage == null) {
                this._dynamicmessage = new DynamicMessage();
            }
            this._dynamicmessage.SetField(name, value);
        }

        public object Clone() {
           Eldelin.Msg.Metadata.RelatedUrl result = new Eldelin.Msg.Metadata.RelatedUrl();
           result.Url = this.Url;
           result.Type = this.Type;
           if (this._dynamicmessage != null) {
               result._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
           }

           return result;
        }

        public void Serialize(IMessageWriter writer) {
            // Url is passed to the writer whatever its value, while Type is skipped when its name
            // is "Messaging_Unknown".
            writer.WriteField( "Url", this._Url);
            if (this._Type.ToString() != "Messaging_Unknown")
            {
              writer.WriteField( "Type", this._Type.ToString());
            }
            if (_dynamicmessage != null) {
                this._dynamicmessage.Serialize(writer);
            }
        }

        public IMessage MakeObjectField(string name)
        {
            if (this._dynamicmessage == null) {
                this._dynamicmessage = new DynamicMessage();
            }
            return this._dynamicmessage.MakeObjectField(name);
        }

        public void Validate(string prefix) {

            // Url is checked against null rather than a bit, so an empty string passes. Clear sets
            // Url back to null, so a cleared message fails here.
            if (this._Url == null) { throw new System.FormatException(String.Format("Non-nullable field {0}/Url is missing", prefix)); }
            if ((this._setFlag0 & 0x1) == 0) { throw new System.FormatException(String.Format("Non-nullable field {0}/Type is missing", prefix)); }
        }

        public void Clear() {

            this._Url = null;
            // Type gets a default value, but the Type bit stays set if it was set before.
            this._Type = UrlType.AllMusic;
        }

        internal class Singleton
        {
            Singleton() {}
            public static RelatedUrl Instance = new Eldelin.Msg.Metadata.RelatedUrl();
        }
    }
}
