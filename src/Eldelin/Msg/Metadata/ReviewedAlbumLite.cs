/*
 * Holds a message with a required album and an optional review, and can write and read it as
 * binary, write it field by field, set fields by name, deep-clone it and validate it. Field names
 * it does not recognize are kept in a DynamicMessage, created on first use, and HasUnknownFields
 * reports them. The binary layout is the album followed by the optional review, so Serialize and
 * Deserialize must keep the same order.
 */
using System;
using System.Runtime.CompilerServices;
using Messaging;
using System.IO;

namespace Eldelin.Msg.Metadata {
	public class ReviewedAlbumLite : Messaging.IBinaryMessage, IMessage, ICloneable, Messaging.IReportsUnknownFields {
		Messaging.DynamicMessage _dynamicmessage;
		AlbumLite _Album;
		Review _Review;
		public ReviewedAlbumLite () {
		}
	
		#region Messaging.IBinaryMessage Members
	
		public virtual int TypeId {get {return 3;}}
		public virtual int SchemaId {get {return 2;}}
		static public ReviewedAlbumLite Empty {get {return Singleton.Instance;}}
		#endregion
	
		#region IMessage Members
		public string MessageTypeName {get {return GetType().FullName;}}
		/// <summary>
		/// True when this message holds unrecognized fields or when either child reports its own.
		/// </summary>
		public bool HasUnknownFields { get {
			if (_dynamicmessage != null) return true;
			if (_Album != null && _Album.HasUnknownFields) return true;
			if (_Review != null && _Review.HasUnknownFields) return true;
			return false;} }
		#endregion
	
		#region Public Properties

		public AlbumLite Album {
			get { return _Album; }
			set {_Album = value;}
		}

		public Review Review {
			get { return _Review; }
			set {_Review = value;}
		}
		#endregion
	
		#region Messaging.IBinaryMessage methods
		public virtual void Serialize (Stream s) {
			Messaging.BinaryMessageUtils.WriteObject(Album, s);
			Messaging.BinaryMessageUtils.WriteOptionalObject(Review, s);
		}
	
		/// <summary>
		/// Reads the album and then the optional review, advancing pos past each, in the order
		/// Serialize wrote them.
		/// </summary>
		public virtual void Deserialize (byte [] r, ref int pos) {
			_Album = (AlbumLite) Messaging.BinaryMessageUtils.ReadObject(2, 2, "Eldelin.Msg.Metadata.AlbumLite", r, ref pos);
			_Review = (Review) Messaging.BinaryMessageUtils.ReadOptionalObject(2, 25, "Eldelin.Msg.Metadata.Review", r, ref pos);
		}
		#endregion

		#region Messaging.IMessage methods
		public override string ToString () {
			return Messaging.StringMessageWriter.MessageToStringForLog(this);
		}

		/// <summary>
		/// Dispatches on the first character, then checks the exact name. For example, "Artist"
		/// reaches case 'A', fails the comparison and is stored dynamically. An empty name throws
		/// IndexOutOfRangeException, and a value of the wrong type throws InvalidCastException.
		/// </summary>
		public void SetField (string name, object value) {
			switch (name[0]) {
			case 'A':
				if (name == "Album") {
					AlbumLite val = (AlbumLite) value;
					_Album = val;
					return;
				}
				break;
			case 'R':
				if (name == "Review") {
					Review val = (Review) value;
					_Review = val;
					return;
				}
				break;
			}
			if (_dynamicmessage == null)
				_dynamicmessage = new Messaging.DynamicMessage ();
			_dynamicmessage.SetField (name, value);
		}

		/// <summary>
		/// Album is cloned without a null check, so it must be set before cloning.
		/// </summary>
		public object Clone () {
			ReviewedAlbumLite clone = new ReviewedAlbumLite ();
			clone.Album = (AlbumLite) this.Album.Clone ();
			if (_Review != null)
				clone.Review = (Review) this.Review.Clone ();
			if (_dynamicmessage != null)
				clone._dynamicmessage = (Messaging.DynamicMessage) _dynamicmessage.Clone ();
			return clone;
		}

		public void Serialize (IMessageWriter writer) {
			writer.WriteObject ("Album", _Album);
			if (_Review != null) {
				writer.WriteObject ("Review", _Review);
			}
			if (_dynamicmessage != null)
				_dynamicmessage.Serialize (writer);
		}

		/// <summary>
		/// Replaces any existing child with a new empty instance and returns it for the caller to
		/// fill.
		/// </summary>
		public IMessage MakeObjectField (string name) {
			if (name == "Album") {
				_Album = new AlbumLite ();
				return _Album;
			}
			if (name == "Review") {
				_Review = new Review ();
				return _Review;
			}
			if (_dynamicmessage == null)
				_dynamicmessage = new Messaging.DynamicMessage ();
			return _dynamicmessage.MakeObjectField (name);
		}

		/// <summary>
		/// Builds error paths from the prefix, so a prefix of "/root" validates the album as
		/// "/root/Album".
		/// </summary>
		public void Validate (string prefix) {
			if (_Album == null) {
				throw new System.FormatException (string.Format ("Non-nullable field {0}/Album is missing", prefix));
			}
			_Album.Validate (prefix + "/Album");
			if (_Review != null) {
				_Review.Validate (prefix + "/Review");
			}
		}

		public void Clear () {
			_Album = null;
			_Review = null;
		}
		#endregion
	
		#region Embedded Singleton
		/// <summary>
		/// Empty returns this one shared instance, so any change made to it is seen by every
		/// caller.
		/// </summary>
		internal class Singleton {
			Singleton () {}
			public static ReviewedAlbumLite Instance = new ReviewedAlbumLite();
		}
		#endregion
	}
}
