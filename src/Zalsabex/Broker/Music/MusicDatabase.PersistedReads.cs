/*
 * Reads music database records by key prefix and turns the raw keys and values into ids and
 * records. Each reader scans every entry under a prefix built by KEY and parses the rest of the
 * key from a fixed offset. The file-key readers build FileKeyData from each value. The signature
 * reader resolves each backend and file key pair through TryGetValue. The live album reader
 * combines committed SQLite rows with tracks still pending in the track cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Base;
using Eldelin;
using Messaging;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Meltelio;
using Zalsabex.FileSystem;
using LevelDb;
using Database = LevelDb.Database;
using System.Security.Cryptography;
using Zalsabex.Metadata;
using Sqlite.Kv;
using Sqlite.Schema;
using Microsoft.Data.Sqlite;

namespace Zalsabex.Broker.Music
{
	public partial class MusicDatabase : IDisposable
	{
		#region Persisted File Key Data
		public IEnumerable<FileKeyData> _LoadPersistedFileKeyDatas()
		{
			int count = 0;
			foreach( var kv in _LoadPrefixedByUnordered( KEY( FILEKEY_DATA )))
			{
				// Offset 1 skips the leading prefix byte that KEY writes, which FileKeyData also
				// strips with [1..]; the Guid and Sooid follow.
				int pos = 1;
				Guid storagebackendid = BinaryHelper.ReadGuid( kv.Key, ref pos );
				Sooid filekey = BinaryHelper.ReadSooid( kv.Key, ref pos );
				count++;
				yield return new FileKeyData( kv.Value, storagebackendid, filekey );
				// This runs only when the caller asks for the next record, so FileKeyData must
				// finish reading the value in its constructor, which it does through _ReadValue.
				kv.Value.Release();
			}
			if( _trace ) Eldelin.Debug.WriteTrace( "[music/db] loaded {0} FileKeyData records", count );
		}

		public IEnumerable<FileKeyData> _LoadPersistedFileKeyDatasFor( Guid storagebackendid )
		{
			int count = 0;
			// Adding the backend id to the prefix limits the scan to that backend's records, so
			// the Guid read back always equals storagebackendid.
			foreach( var kv in _LoadPrefixedByUnordered( KEY( FILEKEY_DATA, storagebackendid )))
			{
				int pos = 1;
				Guid backendid = BinaryHelper.ReadGuid( kv.Key, ref pos );
				Sooid filekey = BinaryHelper.ReadSooid( kv.Key, ref pos );
				count++;
				yield return new FileKeyData( kv.Value, backendid, filekey );
				kv.Value.Release();
			}
			if( _trace ) Eldelin.Debug.WriteTrace( "[music/db] loaded {0} FileKeyData records for storage backend id {1}", count, storagebackendid );
		}
		#endregion

		internal IEnumerable<long> _LoadPersistedTrackIdsForAlbum( long albumid )
		{
			foreach( var kv in _LoadPrefixedByUnordered( KEY( (byte)111, albumid )))
			{
				int pos = 1;
				// The first long in the key is the album id, which already matched the prefix; it
				// is read only to move pos to the track id.
				BinaryHelper.ReadLong( kv.Key, ref pos );
				yield return BinaryHelper.ReadLong( kv.Key, ref pos );
			}
		}

		internal IEnumerable<long> _LiveTrackIdsForAlbum( long albumid )
		{
			// An album id of 0 yields nothing and runs no query.
			if( albumid==0 ) yield break;
			Sooid album = TinySooid.Get( albumid );
			List<Sooid> trackids = new List<Sooid>();
			foreach( object[] row in (List<object[]>)_TypedTx.QueryRowsCommitted( LiveByAlbumSql, PromotedAccessors.ToKeyTail( album ), 1 ))
			{
				int pos = 0;
				Sooid trackid = BinaryHelper.ReadSooid( (byte[])row[0], ref pos );
				// A track with a pending local change is skipped here because the pending copy is
				// added below; this keeps it from appearing twice.
				if( !_trackcache.IsLocalPending( trackid )) trackids.Add( trackid );
			}
			trackids.AddRange( _trackcache.PendingLocals.Where( t => t.AlbumId == album ).Select( t => t.TrackId ));
			// Ids are collected into a list before any are yielded, so the query rows and the
			// pending set are read in full first.
			foreach( var trackid in trackids ) yield return TinySooid.Get( trackid );
		}

		internal IEnumerable<TrackLiteData> _LoadPersistedTrackLiteDatasFor( SHA1Hash sig )
		{
			int count = 0;
			foreach( var kv in _LoadPrefixedByUnordered( KEY( (byte)102, sig )))
			{
				int pos = 21; // type byte + signature
				Guid storagebackendid = BinaryHelper.ReadGuid( kv.Key, ref pos );
				Sooid filekey = BinaryHelper.ReadSooid( kv.Key, ref pos );
				TrackLiteData track;
				// The signature index stores only backend id and file key, and TryGetValue turns
				// that pair into the track; when that fails, a warning is logged and the entry is
				// skipped.
				if( TryGetValue( storagebackendid, filekey, out track ))
				{
					count++;
					yield return track;
					continue;
				}
				Eldelin.Debug.WriteWarning( "[music/db] missing filekeydata for track signature. db inconsistency?" );
			}
			if( _trace ) Eldelin.Debug.WriteTrace( "[music/db] loaded {0} TrackLiteData records for signature {1}", count, sig );
		}

		#region TX/RX Models
		private enum MergedRead
		{
			NotFound,
			Message,
			NoBlob,
			Unloadable
		}

		internal enum BlobVerdict
		{
			Deleted,
			Kept,
			NotRebuilt
		}
		#endregion

		#region Migration Surface
		internal enum MigrationPoint
		{
			AfterCopyCommit,
			AfterCheckCommit,
			BeforeStamp,
			AfterMoveIndexDrop,
			AfterMoveBatchCommit,
			BeforeMoveIndexCreate,
			AfterMoveIndexCreate,
			AfterColumnFillCommit,
			AfterFileKeyCopyCommit,
			AfterScalarFillCommit,
			BeforeTagsScan,
			AfterTagsCopyCommit,
			AfterLocalMetadataFillCommit,
			AfterLocalTrackListsFillCommit,
			AfterWaveformLyricsFillCommit,
			AfterMetadataTrackFillCommit,
			AfterLocalizedTitleFillCommit,
			BeforeStripCheck,
			AfterStripCheckCommit
		}
		#endregion
	}
}
