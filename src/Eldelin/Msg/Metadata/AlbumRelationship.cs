/*
 * Carries one album-to-album link as a message. It has three required fields (relationship type,
 * target album id and strength) and optional ones (disc range, sequence, basis, confidence and
 * authoring release id). Each setter of a required property ORs one bit into _setFlag0, and
 * Validate reads those bits back to throw FormatException for any required field never assigned.
 * Serialize(Stream) and Deserialize write and read the fields in one fixed, untagged order.
 * SetField and Serialize(IMessageWriter) exchange fields by name, and any name that matches no
 * field is kept in a lazily created DynamicMessage. Equality and hashing look only at AlbumId and
 * RelationshipType.
 */
using System;
using System.IO;
using Messaging;

namespace Eldelin.Msg.Metadata
{
    public class AlbumRelationship : IBinaryMessage, IMessage, ICloneable, IReportsUnknownFields
    {
        /// <summary>
        /// Holds fields set by a name this class does not know. It stays null until the first such
        /// field arrives, and HasUnknownFields is true exactly when it is non-null.
        /// </summary>
        DynamicMessage _dynamicmessage = null;
        /// <summary>
        /// Bit 0x1 marks RelationshipType as assigned, 0x2 AlbumId and 0x4 Strength. Optional
        /// fields have no bit because null already means absent. Example: after setting only
        /// RelationshipType and Strength the value is 0x5, so Validate passes the 0x1 check and
        /// then throws for AlbumId.
        /// </summary>
        uint _setFlag0;
        AlbumRelationshipType _RelationshipType;
        System.Sooid _AlbumId;
        int _Strength;
        int? _FirstDisc = null;
        int? _LastDisc = null;
        int? _Sequence = null;
        AlbumRelationshipBasis? _Basis = null;
        int? _Confidence = null;
        System.Sooid? _AuthoringReleaseId = null;

        public override bool Equals (object o) {
            AlbumRelationship msg = o as AlbumRelationship;
            if (msg == null) {
              return false;
            }
            // Strength and all optional fields are ignored, so two links to the same album with
            // the same type but different strengths compare equal. GetHashCode XORs the same two
            // values, so objects that are equal also hash alike.
            return msg.AlbumId == this.AlbumId &&
              msg.RelationshipType == this.RelationshipType;
        }

        public override int GetHashCode() {
            return this.AlbumId.GetHashCode() ^
              this.RelationshipType.GetHashCode();
        }

        public virtual int TypeId
        {
            get
            {
                // Matches type id 7 under schema 2, which metadata_sooschema.Register maps to this
                // class.
                return 7;
            }
        }

        public virtual int SchemaId
        {
            get
            {
                return 2;
            }
        }

        public static AlbumRelationship Empty
        {
            get 
            { 
                // Every caller gets the same instance, created once by Singleton's static
                // initializer with no fields set, so any change made to it is seen by all other
                // users of Empty.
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

        public AlbumRelationshipType RelationshipType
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
        public System.Sooid AlbumId
        {
            get
            {
                return this._AlbumId;
            }
            set
            {
                this._AlbumId = value;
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
        public int? FirstDisc
        {
            get
            {
                return this._FirstDisc;
            }
            set
            {
                this._FirstDisc = value;
            }
        }
        public int? LastDisc
        {
            get
            {
                return this._LastDisc;
            }
            set
            {
                this._LastDisc = value;
            }
        }
        public int? Sequence
        {
            get
            {
                return this._Sequence;
            }
            set
            {
                this._Sequence = value;
            }
        }
        public AlbumRelationshipBasis? Basis
        {
            get
            {
                return this._Basis;
            }
            set
            {
                this._Basis = value;
            }
        }
        public int? Confidence
        {
            get
            {
                return this._Confidence;
            }
            set
            {
                this._Confidence = value;
            }
        }
        public System.Sooid? AuthoringReleaseId
        {
            get
            {
                return this._AuthoringReleaseId;
            }
            set
            {
                this._AuthoringReleaseId = value;
            }
        }

        public virtual void Serialize(Stream s) 
        {
            // Fields carry no names or tags, and Deserialize reads them back in exactly this
            // order. Adding, removing or reordering a write without the matching read shifts every
            // later field.
            BinaryMessageUtils.WriteInteger((int)this.RelationshipType, s);
            BinaryMessageUtils.WriteSooid(this.AlbumId, s);
            BinaryMessageUtils.WriteInteger(this.Strength, s);
            BinaryMessageUtils.WriteOptionalInteger(this.FirstDisc, s);
            BinaryMessageUtils.WriteOptionalInteger(this.LastDisc, s);
            BinaryMessageUtils.WriteOptionalInteger(this.Sequence, s);
            BinaryMessageUtils.WriteOptionalInteger(this.Basis == null ? (int?)null : (int?)this.Basis, s);
            BinaryMessageUtils.WriteOptionalInteger(this.Confidence, s);
            BinaryMessageUtils.WriteOptionalSooid(this.AuthoringReleaseId, s);
        }

        public virtual void Deserialize(byte[] r, ref int pos) 
        {
            // Assigning through the properties rather than the backing fields sets the required
            // bits in _setFlag0, so a freshly deserialized message passes Validate.
            this.RelationshipType = (AlbumRelationshipType)BinaryMessageUtils.ReadInteger(r, ref pos);
            this.AlbumId = BinaryMessageUtils.ReadSooid(r, ref pos);
            this.Strength = BinaryMessageUtils.ReadInteger(r, ref pos);
            this.FirstDisc = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
            this.LastDisc = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
            this.Sequence = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
            int? basis = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
            // Casting an int to an enum does no range check, so a number with no named member is
            // kept as it is.
            this.Basis = basis == null ? (AlbumRelationshipBasis?)null : (AlbumRelationshipBasis)basis;
            this.Confidence = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
            this.AuthoringReleaseId = BinaryMessageUtils.ReadOptionalSooid(r, ref pos);
        }

        public override string ToString() {
            return StringMessageWriter.MessageToStringForLog(this);
        }

        public void SetField(string name, object value) {
            // Dispatches on the first character and then compares the full name, so only exact,
            // case-sensitive matches reach a typed field. An empty name throws
            // IndexOutOfRangeException here.
            switch (name[0]) {
                case 'R':
                    if ("RelationshipType" == name) {
                        // EnumHelper.SetFieldParse receives the unknown-field store by reference,
                        // so that call can create or replace it.
                        this.RelationshipType = (AlbumRelationshipType)EnumHelper.SetFieldParse(name, typeof(AlbumRelationshipType), value, ref this._dynamicmessage);
                        return;
                    }
                    break;
                case 'A':
                    if ("AlbumId" == name) {
                        this.AlbumId = (Sooid)value;
                        return;
                    }
                    if ("AuthoringReleaseId" == name) {
                        this.AuthoringReleaseId = (Sooid)value;
                        return;
                    }
                    break;
                case 'S':
                    if ("Strength" == name) {
                        // These casts unbox without converting, so value must already be a boxed
                        // int; a boxed long, for instance, throws InvalidCastException.
                        this.Strength = (int)value;
                        return;
                    }
                    if ("Sequence" == name) {
                        this.Sequence = (int)value;
                        return;
                    }
                    break;
                case 'F':
                    if ("FirstDisc" == name) {
                        this.FirstDisc = (int)value;
                        return;
                    }
                    break;
                case 'L':
                    if ("LastDisc" == name) {
                        this.LastDisc = (int)value;
                        return;
                    }
                    break;
                case 'B':
                    if ("Basis" == name) {
                        this.Basis = (AlbumRelationshipBasis)EnumHelper.SetFieldParse(name, typeof(AlbumRelationshipBasis), value, ref this._dynamicmessage);
                        return;
                    }
                    break;
                case 'C':
                    if ("Confidence" == name) {
                        this.Confidence = (int)value;
                        return;
                    }
                    break;
            }
            // Any name that fell through the switch, even one with a known first letter such as
            // "Rank", is stored as an unknown field, which makes HasUnknownFields true.
            if (this._dynamicmessage == null) {
                this._dynamicmessage = new DynamicMessage();
            }
            this._dynamicmessage.SetField(name, value);
        }

        public object Clone() {
           Eldelin.Msg.Metadata.AlbumRelationship result = new Eldelin.Msg.Metadata.AlbumRelationship();
           // Copying through the setters marks all three required bits on the copy, whatever the
           // source's flags were.
           result.RelationshipType = this.RelationshipType;
           result.AlbumId = this.AlbumId;
           result.Strength = this.Strength;
           result.FirstDisc = this.FirstDisc;
           result.LastDisc = this.LastDisc;
           result.Sequence = this.Sequence;
           result.Basis = this.Basis;
           result.Confidence = this.Confidence;
           result.AuthoringReleaseId = this.AuthoringReleaseId;
           if (this._dynamicmessage != null) {
               result._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
           }

           return result;
        }

        public void Serialize(IMessageWriter writer) {
            // Enums are written by member name and omitted when that name is "Messaging_Unknown".
            // AlbumId and Strength are always written, optional fields only when non-null, and
            // unknown fields come last.
            if (this._RelationshipType.ToString() != "Messaging_Unknown")
            {
              writer.WriteField( "RelationshipType", this._RelationshipType.ToString());
            }
            writer.WriteField( "AlbumId", this._AlbumId);
            writer.WriteField( "Strength", this._Strength);
            if (this._FirstDisc != null)
            {
              writer.WriteField( "FirstDisc", (int)this._FirstDisc);
            }
            if (this._LastDisc != null)
            {
              writer.WriteField( "LastDisc", (int)this._LastDisc);
            }
            if (this._Sequence != null)
            {
              writer.WriteField( "Sequence", (int)this._Sequence);
            }
            if (this._Basis != null )
            {
              if (this._Basis.ToString() != "Messaging_Unknown" ) {
                writer.WriteField( "Basis", this._Basis.ToString());
              }
            }
            if (this._Confidence != null)
            {
              writer.WriteField( "Confidence", (int)this._Confidence);
            }
            if (this._AuthoringReleaseId != null)
            {
              writer.WriteField( "AuthoringReleaseId", (System.Sooid)this._AuthoringReleaseId);
            }
            if (_dynamicmessage != null) {
                this._dynamicmessage.Serialize(writer);
            }
        }

        public IMessage MakeObjectField(string name)
        {
            // Creates the unknown-field store on first use, so even a call whose result is ignored
            // leaves HasUnknownFields true.
            if (this._dynamicmessage == null) {
                this._dynamicmessage = new DynamicMessage();
            }
            return this._dynamicmessage.MakeObjectField(name);
        }

        public void Validate(string prefix) {

            // Checks run in field order, so when several required fields are missing only the
            // first is named. prefix goes before the field name: for example, "album" gives
            // "album/RelationshipType".
            if ((this._setFlag0 & 0x1) == 0) { throw new System.FormatException(String.Format("Non-nullable field {0}/RelationshipType is missing", prefix)); }
            if ((this._setFlag0 & 0x2) == 0) { throw new System.FormatException(String.Format("Non-nullable field {0}/AlbumId is missing", prefix)); }
            if ((this._setFlag0 & 0x4) == 0) { throw new System.FormatException(String.Format("Non-nullable field {0}/Strength is missing", prefix)); }
        }

        public void Clear() {

            // Resets values to their defaults but leaves _setFlag0 and the unknown-field store as
            // they are.
            this._RelationshipType = AlbumRelationshipType.SeeAlso;
            this._AlbumId = new System.Sooid();
            this._Strength = 0;
            this._FirstDisc = null;
            this._LastDisc = null;
            this._Sequence = null;
            this._Basis = null;
            this._Confidence = null;
            this._AuthoringReleaseId = null;
        }

        internal class Singleton
        {
            Singleton() {}
            public static AlbumRelationship Instance = new Eldelin.Msg.Metadata.AlbumRelationship();
        }
    }
}
