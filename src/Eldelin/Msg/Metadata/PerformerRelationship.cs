/*
 * Carries one performer-to-performer link as a message with three required fields: relationship
 * type, performer id and strength. Each setter ORs its own bit into _setFlag0, and Validate throws
 * FormatException for any field whose bit is still clear. Binary Serialize and Deserialize use a
 * fixed field order. SetField and Serialize(IMessageWriter) work by name, and unrecognised names
 * go to a lazily created DynamicMessage that HasUnknownFields reports.
 */
using System;
using System.IO;
using Messaging;

namespace Eldelin.Msg.Metadata
{
    public class PerformerRelationship : IBinaryMessage, IMessage, ICloneable, IReportsUnknownFields
    {
        DynamicMessage _dynamicmessage = null;
        /// <summary>
        /// Bit 0x1 is RelationshipType, 0x2 PerformerId and 0x4 Strength. For example, 0x6 means
        /// the type was never assigned.
        /// </summary>
        uint _setFlag0;
        PerformerRelationshipType _RelationshipType;
        System.Sooid _PerformerId;
        int _Strength;

        public override bool Equals (object o) {
            PerformerRelationship msg = o as PerformerRelationship;
            if (msg == null) {
              return false;
            }
            // Strength is ignored, so links to the same performer with the same type are equal
            // whatever their strengths. The hash XORs the same two values.
            return msg.PerformerId == this.PerformerId &&
              msg.RelationshipType == this.RelationshipType;
        }

        public override int GetHashCode() {
            return this.PerformerId.GetHashCode() ^
              this.RelationshipType.GetHashCode();
        }

        public virtual int TypeId
        {
            get
            {
                // Matches type id 8 under schema 2 in metadata_sooschema.Register.
                return 8;
            }
        }

        public virtual int SchemaId
        {
            get
            {
                return 2;
            }
        }

        public static PerformerRelationship Empty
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

        public PerformerRelationshipType RelationshipType
        {
            get
            {
                return this._RelationshipType;
            }
            set
            {
                this._RelationshipType = value;
                this._setFlag0 |= 0x1;
            }
        }
        public System.Sooid PerformerId
        {
            get
            {
                return this._PerformerId;
            }
            set
            {
                this._PerformerId = value;
                this._setFlag0 |= 0x2;
            }
        }
        public int Strength
        {
            get
            {
                return this._Strength;
            }
            set
            {
                this._Strength = value;
                this._setFlag0 |= 0x4;
            }
        }

        public virtual void Serialize(Stream s) 
        {
            // Deserialize reads these three values back in this exact order, so both methods must
            // change together.
            BinaryMessageUtils.WriteInteger((int)this.RelationshipType, s);
            BinaryMessageUtils.WriteSooid(this.PerformerId, s);
            BinaryMessageUtils.WriteInteger(this.Strength, s);
        }

        public virtual void Deserialize(byte[] r, ref int pos) 
        {
            // Going through the setters sets all three required bits, so the result passes
            // Validate.
            this.RelationshipType = (PerformerRelationshipType)BinaryMessageUtils.ReadInteger(r, ref pos);
            this.PerformerId = BinaryMessageUtils.ReadSooid(r, ref pos);
            this.Strength = BinaryMessageUtils.ReadInteger(r, ref pos);
        }

        public override string ToString() {
            return StringMessageWriter.MessageToStringForLog(this);
        }

        public void SetField(string name, object value) {
            // Only exact, case-sensitive names reach a typed field. An empty name throws
            // IndexOutOfRangeException at name[0], and (int)value requires a boxed int.
            switch (name[0]) {
                case 'R':
                    if ("RelationshipType" == name) {
                        this.RelationshipType = (PerformerRelationshipType)EnumHelper.SetFieldParse(name, typeof(PerformerRelationshipType), value, ref this._dynamicmessage);
                        return;
                    }
                    break;
                case 'P':
                    if ("PerformerId" == name) {
                        this.PerformerId = (Sooid)value;
                        return;
                    }
                    break;
                case 'S':
                    if ("Strength" == name) {
                        this.Strength = (int)value;
                        return;
                    }
                    break;
            }
            // Names that match no field, such as "Source", are kept as unknown fields.
            if (this._dynamicmessage == null) {
                this._dynamicmessage = new DynamicMessage();
            }
            this._dynamicmessage.SetField(name, value);
        }

        public object Clone() {
           Eldelin.Msg.Metadata.PerformerRelationship result = new Eldelin.Msg.Metadata.PerformerRelationship();
           // The setters mark every required bit on the copy, and unknown fields are copied with
           // DynamicMessage.Clone.
           result.RelationshipType = this.RelationshipType;
           result.PerformerId = this.PerformerId;
           result.Strength = this.Strength;
           if (this._dynamicmessage != null) {
               result._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
           }

           return result;
        }

        public void Serialize(IMessageWriter writer) {
            // The type is written by name and skipped when that name is "Messaging_Unknown". Both
            // other fields are always written, followed by any unknown fields.
            if (this._RelationshipType.ToString() != "Messaging_Unknown")
            {
              writer.WriteField( "RelationshipType", this._RelationshipType.ToString());
            }
            writer.WriteField( "PerformerId", this._PerformerId);
            writer.WriteField( "Strength", this._Strength);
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

            // Only the first missing field is reported, under the given prefix.
            if ((this._setFlag0 & 0x1) == 0) { throw new System.FormatException(String.Format("Non-nullable field {0}/RelationshipType is missing", prefix)); }
            if ((this._setFlag0 & 0x2) == 0) { throw new System.FormatException(String.Format("Non-nullable field {0}/PerformerId is missing", prefix)); }
            if ((this._setFlag0 & 0x4) == 0) { throw new System.FormatException(String.Format("Non-nullable field {0}/Strength is missing", prefix)); }
        }

        public void Clear() {

            // Resets values only; _setFlag0 and the unknown-field store keep their state.
            this._RelationshipType = PerformerRelationshipType.ArtistSimilarTo;
            this._PerformerId = new System.Sooid();
            this._Strength = 0;
        }

        internal class Singleton
        {
            Singleton() {}
            public static PerformerRelationship Instance = new Eldelin.Msg.Metadata.PerformerRelationship();
        }
    }
}
