/*
 * Holds one file-key record: the key tail is a 16-byte storage backend Guid followed by a Sooid
 * file key, and the value stores the object id, deleted flag, modification time and an optional
 * creation time. Instances are built from local tracks and aux files, or decoded from stored
 * bytes. Values round-trip through _Encode and _ReadValue. The mapping structs below compare by
 * field value.
 */
using System;
using Base;
using Eldelin;
using Messaging;
using LevelDb;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Keeps track of the backend folder's associated file keys in the database.
	/// In this file, the keybyte[] does not include the 0x65 type identifier.
	/// </summary>
	public class FileKeyData:IStoredRecord
	{
		/// <summary>
		/// Written as the first value byte and checked when reading; nothing in this class assigns
		/// it, so both sides use its default.
		/// </summary>
		byte Version;

		public byte[] KeyTail{ get; set; }

		public Guid StorageBackendId
		{
			get
			{
				// The first 16 bytes of the key tail are the storage backend Guid.
				return new Guid( new ReadOnlySpan<byte>( KeyTail, 0, 16 ));
			}
		}

		public Sooid FileKey
		{
			get
			{
				int pos = 16;
				return BinaryHelper.ReadSooid( KeyTail, ref pos );
			}
		}

		/// <summary>
		/// Track and aux-file status come from the Sooid type packed into ObjectId, not from a
		/// separate field.
		/// </summary>
		public bool IsTrack { get { return TinySooid.GetType( ObjectId ) == SooidType.BrokerTrack; } }
		public bool IsAuxFile { get { return TinySooid.GetType( ObjectId ) == SooidType.BrokerAuxFile; } }
		public long ObjectId { get; set; }
		public bool IsDeleted { get; set; }
		public long ModificationTime { get; set; }
		public long? CreationTime { get; set; }
		string IStoredRecord.RecordTypeName { get { return "Zalsabex.Broker.Music.FileKeyData"; } }
		bool IStoredRecord.HasUnknownFields { get { return false; } }

		internal static bool Equals( FileKeyData a, FileKeyData b )
		{
			// If only one side is null they differ; if both are null they are equal.
			if( ( a==null ) != ( b==null )) return false;
			if( a==null ) return true;
			return
			a.StorageBackendId == b.StorageBackendId
			&& a.FileKey == b.FileKey
			&& a.ObjectId == b.ObjectId
			&& a.IsDeleted == b.IsDeleted
			&& a.ModificationTime == b.ModificationTime
			&& a.CreationTime == b.CreationTime;
		}

		public FileKeyData( Guid storagebackendid, Sooid filekey )
		{
			// KEY puts a prefix byte first, and [1..] drops it so KeyTail holds only the Guid and
			// Sooid.
			KeyTail = MusicDatabase.KEY( MusicDatabase.FILEKEY_DATA, storagebackendid, filekey )[1..];
		}

		public FileKeyData( MusicDb.LocalAuxFile auxfile ) : this( auxfile.StorageBackendId, auxfile.FileKey )
		{
			ObjectId = TinySooid.Get( auxfile.AuxFileId );
			// A null deleted flag counts as not deleted. An aux file keeps a null CreationTime,
			// while the track constructor below turns it into 0.
			IsDeleted = auxfile.IsDeleted ?? false;
			ModificationTime = auxfile.ModificationTime;
			CreationTime = auxfile.CreationTime;
		}

		public FileKeyData( MusicDb.LocalTrack track ) : this( track.StorageBackendId, track.FileKey )
		{
			ObjectId = TinySooid.Get( track.TrackId );
			IsDeleted = track.IsDeleted ?? false;
			ModificationTime = track.ModificationTime;
			CreationTime = track.CreationTime ?? 0;
		}

		public FileKeyData( ByteBuffer b, Guid storagebackendid, Sooid filekey ) : this( storagebackendid, filekey )
		{
			_ReadValue( b );
			// Values of 18 bytes carry no creation time, so records loaded through this
			// constructor report 0 rather than null.
			CreationTime ??= 0;
		}

		public FileKeyData()
		{
		}

		/// <summary>
		/// Rebuilds a FileKeyData from its key tail plus the packed value bytes
		/// (the layout <see cref="ToStoredValue"/> emits).
		/// </summary>
		public static FileKeyData FromStored( byte[] keytail, ByteBuffer value )
		{
			// Only the two packed sizes are accepted, 18 or 26 bytes; any other length throws
			// before decoding.
			if( value.Length!=ValueLength && value.Length!=ValueLengthWithCreation )
			throw new IndexOutOfRangeException( "a FileKeyData value is "+ValueLength+" or "+ValueLengthWithCreation+" bytes, not "+value.Length );
			var r = new FileKeyData { KeyTail = keytail };
			r._ReadValue( value );
			return r;
		}

		private void _ReadValue( ByteBuffer b )
		{
			int pos = 0;
			// A version byte that does not match throws InvalidVersionException before any field
			// is read.
			if( BinaryHelper.ReadByte( b.Data, ref pos ) != Version ) throw new InvalidVersionException();
			ObjectId = BinaryHelper.ReadLong( b.Data, ref pos );
			IsDeleted = BinaryHelper.ReadBoolean( b.Data, ref pos );
			ModificationTime = BinaryHelper.ReadLong( b.Data, ref pos );
			// CreationTime is read only when bytes remain after the 18 fixed bytes; otherwise it
			// keeps its current value.
			if( pos!=b.Length ) CreationTime = BinaryHelper.ReadLong( b.Data, ref pos );
		}

		public override string ToString()
		{
			return string.Format( "FileKeyData[StorageBackendId={0} FileKey={1} ObjectId={2} IsDeleted={3} ModificationTime={4} CreationTime={5}]",
				StorageBackendId, FileKey, ObjectId, IsDeleted, ModificationTime, CreationTime );
		}
		public ByteBuffer ToByteBuffer()
		{
			// Always writes 26 bytes, storing 0 when CreationTime is null.
			return _Encode( CreationTime ?? 0 );
		}
		public ByteBuffer ToStoredValue()
		{
			// Writes 18 bytes when CreationTime is null and 26 otherwise, so null survives a round
			// trip through FromStored.
			return _Encode( CreationTime );
		}
		private ByteBuffer _Encode( long? creationtime )
		{
			using( var bb = new ByteBufferStream() )
			{
				BinaryHelper.WriteByte( Version, bb );
				BinaryHelper.WriteLong( ObjectId, bb );
				BinaryHelper.WriteBoolean( IsDeleted, bb );
				BinaryHelper.WriteLong( ModificationTime, bb );
				if( creationtime!=null ) BinaryHelper.WriteLong( creationtime.Value, bb );
				// Retain is called before the using block disposes the stream, and the caller gets
				// that retained buffer.
				return bb.Buffer.Retain();
			}
		}

		/// <summary>
		/// 1 + 8 + 1 + 8 = 18 bytes, since a C# bool takes one byte here.
		/// </summary>
		private const int ValueLength = sizeof(byte)
			+ sizeof(long) // ObjectId
			+ sizeof(bool) // IsDeleted
			+ sizeof(long) // ModificationTime
			;

		private const int ValueLengthWithCreation = ValueLength + sizeof(long); // CreationTime
	}

	public struct PerformerMapping:IEquatable<PerformerMapping>
	{
		public long SourcePerformerId;
		public long TargetPerformerId;
		public PerformerMappingType Type;

		public PerformerMapping( long source_id, long target_id, PerformerMappingType type )
		{
			this.SourcePerformerId = source_id;
			this.TargetPerformerId = target_id;
			this.Type = type;
		}

		public bool IsExplicit { get { return this.Type == PerformerMappingType.Explicit; } }

		public bool Equals( PerformerMapping other )
		{
			return
				other.SourcePerformerId == this.SourcePerformerId
				&& other.TargetPerformerId == this.TargetPerformerId
				&& other.Type == this.Type
			;
		}

		public override int GetHashCode()
		{
			// XOR lets equal ids cancel: with source and target both 5 the hash is just the Type
			// hash, so such mappings share hash values.
			return SourcePerformerId.GetHashCode() ^ TargetPerformerId.GetHashCode() ^ Type.GetHashCode();
		}

		public override bool Equals( object other )
		{
			if( !( other is PerformerMapping ))return false;
			return Equals( (PerformerMapping)other );
		}
	}

	public struct WorkMapping:IEquatable<WorkMapping>
	{
		public long SourceWorkId;
		public long TargetWorkId;
		public bool IsExplicit;

		public WorkMapping( long source_id, long target_id, bool is_explicit )
		{
			this.SourceWorkId = source_id;
			this.TargetWorkId = target_id;
			this.IsExplicit = is_explicit;
		}

		public bool Equals( WorkMapping other )
		{
			return
				other.SourceWorkId == this.SourceWorkId
				&& other.TargetWorkId == this.TargetWorkId
				&& other.IsExplicit == this.IsExplicit
			;
		}

		public override int GetHashCode()
		{
			// Swapping source and target gives the same hash, although Equals treats the two
			// mappings as different.
			return SourceWorkId.GetHashCode() ^ TargetWorkId.GetHashCode() ^ IsExplicit.GetHashCode();
		}

		public override bool Equals( object other )
		{
			if( !( other is WorkMapping ))return false;
			return Equals( (WorkMapping)other );
		}
	}

	public struct WorkMergeKey:IEquatable<WorkMergeKey>
	{
		public LibraryPerformer Composer;
		public string MergeKey;

		public override string ToString()
		{
			return string.Format( "WorkMergeKey[{0}, {1}]", Composer, MergeKey );
		}

		public WorkMergeKey( LibraryPerformer composer, string mergekey )
		{
			this.Composer = composer;
			this.MergeKey = mergekey;
		}

		public bool Equals( WorkMergeKey other )
		{
			// Composer is compared with ==, so equality follows whatever LibraryPerformer defines
			// for that operator.
			return
				other.Composer==this.Composer
				&& other.MergeKey == this.MergeKey
			;
		}

		public override int GetHashCode()
		{
			return Composer.GetHashCode() ^ MergeKey.GetHashCode();
		}

		public override bool Equals( object other )
		{
			if( !( other is WorkMergeKey ))return false;
			return Equals( (WorkMergeKey)other );
		}
	}

}
