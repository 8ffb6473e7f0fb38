/*
 * Keeps one zone's playback state in a LevelDB database. That state covers string settings, a
 * single swim record, a single channel record, a play history list and one record per queue item.
 * Each kind is kept apart by a record-type byte at the start of its key. Older stored formats are
 * read through the *Old classes and converted to the current record classes. The old channel
 * record is then rewritten in the new format, and old queue keys are deleted once their scan
 * finishes. The record classes serialize fields with BinaryHelper in a fixed order, so each reader
 * must consume exactly what the matching writer produced.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using MusicDb;
using Base;
using Eldelin.Broker.Api;
using System.Text;
using LevelDb;

namespace Eldelin.Broker.Transport
{
	/// <summary>
	/// Owns one open Database for its whole lifetime; every public method goes straight to that
	/// database, and no state is cached in memory.
	/// </summary>
	public class ZoneDb : IDisposable
	{
		readonly string _dbpath;
		Database _db;

		// old values we need to be able to read when loading the database:
		const int HISTORYITEM_RECORD_OLD = 27;
		const int NOWPLAYING_RECORD_OLD = 28;
		const int QUEUEITEM_RECORD_OLD = 32;
		const int QUEUEITEM_RECORD_OLDV2 = 34;
		const int CHANNEL_RECORD_OLD = 29;

		/// <summary>
		/// Current record-type bytes. Each one is the first byte of its keys, so every value here
		/// and among the old values above must stay distinct, or two kinds of record would share a
		/// key range.
		/// </summary>
		const int KEYVALUE_RECORD = 30;
		const int CHANNEL_RECORD = 36;
		const int SWIM_RECORD = 31;
		const int QUEUEITEM_RECORD = 35;
		const int HISTORY_RECORD = 33;

		public ZoneDb(string dbpath)
		{
			_dbpath = dbpath;
			_db = new Database(_dbpath);
            // Database errors are re-raised through the Error event, with this ZoneDb as the
            // sender.
            _db.Error += delegate(Database _, LevelDb.Exception e) { OnError(e); };
		}

        /// <summary>
        /// Asks the database to close temporarily so its files can be copied; PostBackup must
        /// follow to reopen it.
        /// </summary>
        public void PreBackup()
        {
            _db.BeginTemporaryClose();
        }

        public void PostBackup()
        {
            _db.EndTemporaryClose();
        }

        void OnError(LevelDb.Exception e)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            var handler = Error;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event Action<ZoneDb, System.Exception> Error;

		//
		// misc parameters
		//
		public void DeleteCursor()
		{
			Delete("cursor");
		}

		public void SetCursor(long itemid, int trackidx)
		{
			// Stored as "itemid:trackidx"; for example SetCursor(42, 3) stores "42:3", which
			// TryGetCursor splits back into 42 and 3.
			Put("cursor", itemid.ToString() + ":" + trackidx.ToString());
		}

		public bool TryGetCursor(out long itemid, out int trackidx)
		{
			string value;
			if (TryGetValue("cursor", out value))
			{
				// Expects exactly the "itemid:trackidx" form written by SetCursor; a value without
				// a colon makes parts[1] throw, because this method has no catch.
				var parts = value.Split(':');
				itemid = Utils.ParseLong(parts[0]);
				trackidx = Utils.ParseInt(parts[1]);
				return true;
			}
			else
			{
				itemid = 0;
				trackidx = 0;
				return false;
			}
		}

        public int SavedSeekPosition
        {
            get
            {
                // A missing key and a value that fails to parse both give -1, so callers cannot
                // tell the two apart.
                try
                {
                    string value;
                    if (TryGetValue("savedseek", out value))
                    {
                        return Utils.ParseInt(value);
                    }

                    return -1;
                }
                catch
                {
                    return -1;
                }
            }

            set
            {
                Put("savedseek", value.ToString());
            }            
        }

        public int CurrentQueueItemIndex
        {
			get
			{
				try
				{
					string value;
					if (TryGetValue("currentqueueitemindex", out value))
					{
						return Utils.ParseInt(value);
					}

					return -1;
				}
				catch
				{
					return -1;
				}
			}

			set
			{
				Put("currentqueueitemindex", value.ToString());
			}
        }

        public int NowPlayingTrackIndex
        {
			get
			{
				try
				{
					string value;
					if (TryGetValue("nowplayingtrackindex", out value))
					{
						return Utils.ParseInt(value);
					}

					return -1;
				}
				catch
				{
					return -1;
				}
			}

			set
			{
				Put("nowplayingtrackindex", value.ToString());
			}
        }

		public LoopMode Loop
		{
			get
			{
				try
				{
					string value;
					if (TryGetValue("loop", out value))
					{
						// Parsing ignores case; a stored name that matches no LoopMode member
						// throws and falls back to LoopMode.None.
						return (LoopMode)Enum.Parse(typeof(LoopMode), value, true);
					}

					return LoopMode.None;
				}
				catch
				{
					return LoopMode.None;
				}
			}	

			set
			{
				Put("loop", value.ToString());
			}
		}

		public bool RadioLibraryOnly
		{
			get
			{
				try
				{
					string value;
					if (TryGetValue("radiolibraryonly", out value))
					{
						// Only the exact string "true" counts as true; any other stored text reads
						// as false.
						return value == "true";
					}

					return false;
				}
				catch
				{
					return false;
				}
			}	

			set
			{
				Put("radiolibraryonly", value ? "true" : "false");
			}
		}

		public bool RadioExplicitFilter
		{
			get
			{
				try
				{
					string value;
					if (TryGetValue("radioexplicitfilter", out value))
					{
						return value == "true";
					}

					return false;
				}
				catch
				{
					return false;
				}
			}

			set
			{
				Put("radioexplicitfilter", value ? "true" : "false");
			}
		}

		public bool AutoSwim
        {
			get
			{
				try
				{
					string value;
					if (TryGetValue("autoswim", out value))
					{
						return value == "true";
					}

					// Unlike the other flags, AutoSwim reads as true when it was never stored, but
					// as false if reading throws.
					return true;
				}
				catch
				{
					return false;
				}
			}

			set
			{
				Put("autoswim", value ? "true" : "false");
			}
        }

		public bool Shuffle
		{
			get
			{
				try
				{
					string value;
					if (TryGetValue("shuffle", out value))
					{
						return value == "true";
					}

					return false;
				}
				catch
				{
					return false;
				}
			}

			set
			{
				Put("shuffle", value ? "true" : "false");
			}
		}

		#region misc-keyvalue
		/// <summary>
		/// Key = KEYVALUE_RECORD byte followed by the setting name written by
		/// BinaryHelper.WriteString. All setting keys therefore share one prefix and cannot clash
		/// with the single-byte swim, channel or history keys.
		/// </summary>
		byte[] _MakeKeyValueKey(string s)
		{
			using (var ms = new MemoryStream())
			{
				BinaryHelper.WriteByte(KEYVALUE_RECORD, ms);
                BinaryHelper.WriteString(s, ms);
				return ms.ToArray();
			}
		}

		bool TryGetValue(string key, out string value)
		{
			ByteBuffer buf;
			if (this._db.TryGetValue(this._MakeKeyValueKey(key), out buf))
			{
                value = Encoding.UTF8.GetString(buf);
				// The buffer is released once its bytes have been decoded into the string.
				buf.Release();
				return true;
			}
			else
			{
				value = null;
				return false;
			}
		}

		void Put(string key, string value)
		{
			this._db.Put(this._MakeKeyValueKey(key), Encoding.UTF8.GetBytes(value));
		}

		void Delete(string key)
		{
			this._db.Delete(this._MakeKeyValueKey(key));
		}

		#endregion misc-keyvalue

		#region swim
		/// <summary>
		/// The swim record has a fixed one-byte key, so each Put replaces the previous record. The
		/// buffer from ToByteBuffer is released after the write.
		/// </summary>
		public void PutSwim(SwimRecord media)
		{
			var value = media.ToByteBuffer();
			this._db.Put(new byte[] { SWIM_RECORD }, value);
			value.Release();
		}

		public void DeleteSwim()
		{
			this._db.Delete(new byte[] { SWIM_RECORD });
		}

		public bool TryGetSwim(out SwimRecord rec)
		{
			ByteBuffer value;
			if (this._db.TryGetValue(new byte[] { SWIM_RECORD }, out value))
			{
                int pos = 0;
				// The record is parsed from offset 0 of the stored value.
				rec = new SwimRecord(value.Data, ref pos);
				value.Release();
				return true;
			}
			else
			{
				rec = null;
				return false;
			}
		}
		#endregion

		#region channel
		public void PutChannel(ChannelRecord media)
		{
			var value = media.ToByteBuffer();
			this._db.Put(new byte[] { CHANNEL_RECORD }, value);
			value.Release();
		}

		public void DeleteChannel()
		{
			this._db.Delete(new byte[] { CHANNEL_RECORD });
		}

        /// <summary>
        /// Prefers the current-format key. If only the old key exists, it converts that record,
        /// deletes the old key and writes the current one, so later calls take the first branch.
        /// </summary>
        public bool TryGetChannel(out ChannelRecord rec)
        {
			ByteBuffer buf;
			if (this._db.TryGetValue(new byte[] { CHANNEL_RECORD }, out buf))
			{
				var pos = 0;
                // Unlike the other record parsers here, ChannelRecord also receives the buffer
                // length.
                rec = new ChannelRecord(buf.Data, buf.Length, ref pos);
                buf.Release();
                return true;
			}
            else if (this._db.TryGetValue(new byte[] { CHANNEL_RECORD_OLD }, out buf))
            {
                int pos = 0;
                rec = new ChannelRecord(new ChannelRecordOld(buf.Data, ref pos));
                buf.Release();

                // The old key is deleted before PutChannel writes the new one; the two writes are
                // separate and not batched.
                this._db.Delete(new byte[] { CHANNEL_RECORD_OLD });
                this.PutChannel(rec);
                return true;
            }
			else
			{
				rec = null;
				return false;
			}
        }

        #endregion

        //
        // History
        //
        public void PutHistory(IEnumerable<Tuple<long, int>> itemids)
        {
            // The sequence is enumerated twice, once to count it and once to write it, so it must
            // yield the same items both times. Value layout: an item count, then for each entry
            // the long item id followed by the int.
            int count = itemids.Count();
            using (var ms = new ByteBufferStream())
            {
                BinaryHelper.WriteInteger(count, ms);
                foreach (var v in itemids)
                {
                    BinaryHelper.WriteLong(v.Item1, ms);
                    BinaryHelper.WriteInteger(v.Item2, ms);
                }

                this._db.Put(new byte[] { HISTORY_RECORD }, ms.Buffer);
            }
        }

        public void DeleteHistory()
        {
            this._db.Delete(new byte[] { HISTORY_RECORD });
        }

        /// <summary>
        /// An iterator, so the database is read only when enumeration starts. With no stored
        /// history it yields nothing.
        /// </summary>
        public IEnumerable<Tuple<long, int>> GetHistory()
        {
            ByteBuffer buf;
            if (this._db.TryGetValue(new byte[] { HISTORY_RECORD }, out buf))
            {
                int pos = 0;
                // The count written first by PutHistory fixes how many (long, int) pairs are read
                // back.
                var count = BinaryHelper.ReadInteger(buf.Data, ref pos);
                for (var x = 0; x < count; x++)
                {
                    var itemid = BinaryHelper.ReadLong(buf.Data, ref pos);
                    var useridx = BinaryHelper.ReadInteger(buf.Data, ref pos);

                    yield return Tuple.Create(itemid, useridx);
                }
                // Reached only after the last pair has been yielded.
                buf.Release();
            }
        }

        #region queueitems

        /// <summary>
        /// Key = QUEUEITEM_RECORD byte followed by the item id. The old key builders below differ
        /// only in that first byte, which lets _UnpackQueueItemKey read all three formats.
        /// </summary>
        byte[] _MakeQueueItemKey(long itemid)
		{
			using (var ms = new MemoryStream())
			{
				BinaryHelper.WriteByte(QUEUEITEM_RECORD, ms);
				BinaryHelper.WriteLong(itemid, ms);
				return ms.ToArray();
			}
		}

		byte[] _MakeOldQueueItemKey(long itemid)
		{
			using (var ms = new MemoryStream())
			{
				BinaryHelper.WriteByte(QUEUEITEM_RECORD_OLD, ms);
				BinaryHelper.WriteLong(itemid, ms);
				return ms.ToArray();
			}
		}

		byte[] _MakeOldV2QueueItemKey(long itemid)
		{
			using (var ms = new MemoryStream())
			{
				BinaryHelper.WriteByte(QUEUEITEM_RECORD_OLDV2, ms);
				BinaryHelper.WriteLong(itemid, ms);
				return ms.ToArray();
			}
		}

		void _UnpackQueueItemKey(byte[] key, out long itemid)
		{
			// Starts at offset 1 to skip the record-type byte, and reads the long that follows.
			int i = 1;
			itemid = BinaryHelper.ReadLong(key, ref i);
		}

		/// <summary>
		/// Lazy iterator that makes three passes in order: current, OldV2, then oldest format. An
		/// item id already yielded by an earlier pass is skipped later, so the newest format wins.
		/// The deletes of old keys happen only if the caller enumerates that far.
		/// </summary>
		public IEnumerable<Tuple<long, TransportItemRecord>> LoadQueueItems()
		{
			HashSet<long> seen = new HashSet<long>();
			List<long> olditems;
			{
				// The scan starts at item id 0 under the current prefix and stops at the first key
				// whose leading byte is not QUEUEITEM_RECORD, which marks the end of that record
				// type's range.
				foreach (var rec in this._db.LoadFrom(this._MakeQueueItemKey(0), 0))
				{
                    if (rec.Key[0] != QUEUEITEM_RECORD)
                        break;

					long itemid;
					this._UnpackQueueItemKey(rec.Key, out itemid);
					seen.Add(itemid);

					int pos = 0;
					var item = new TransportItemRecord(rec.Value.Data, ref pos);
					yield return Tuple.Create(itemid, item);
					// Runs only when the caller asks for the next item, after the yield above.
					rec.Value.Release();
				}
			}
			{
				// Every V2 id found is collected, including ids skipped as duplicates, so all V2
				// keys are deleted once the pass ends.
				var v2items = new List<long>();
				foreach (var rec in this._db.LoadFrom(this._MakeOldV2QueueItemKey(0), 0))
				{
                    if (rec.Key[0] != QUEUEITEM_RECORD_OLDV2)
                        break;

					long itemid;
					this._UnpackQueueItemKey(rec.Key, out itemid);
					v2items.Add(itemid);
					if (!seen.Contains(itemid))
					{
						seen.Add(itemid);
						int pos = 0;
						var item = new TransportItemRecord(new TransportItemRecordOldV2(rec.Value.Data, ref pos));
						yield return Tuple.Create(itemid, item);
					}
					rec.Value.Release();
				}
				// Only the V2 keys are deleted here; the converted items exist only in what this
				// enumeration returns.
				if (v2items.Count > 0)
				{
					Log.WriteWarning($"found {v2items.Count} v2 queue item records, migrating to current format");
					this.DeleteQueueItemsOldV2(v2items);
				}
			}
			{
				// The oldest format is the last pass, so ids found here are not added to seen; the
				// check only skips ids from the two newer passes.
				olditems = new List<long>();
				foreach (var rec in this._db.LoadFrom(this._MakeOldQueueItemKey(0), 0))
				{
                    if (rec.Key[0] != QUEUEITEM_RECORD_OLD)
                        break;

					long itemid;
					this._UnpackQueueItemKey(rec.Key, out itemid);
					olditems.Add(itemid);
					if (!seen.Contains(itemid))
					{
						int pos = 0;
						yield return Tuple.Create(itemid, new TransportItemRecord(new TransportItemRecordOld(rec.Value.Data, ref pos)));
					}
					rec.Value.Release();
				}
			}
			// As with V2, every key found under the oldest prefix is deleted, whether or not it
			// was yielded.
			if (olditems.Count > 0)
			{
				Log.WriteWarning($"found {olditems.Count} old queue item record entries, deleting them from the db");
				this.DeleteQueueItemsOld(olditems);
			}
		}

		/// <summary>
		/// All puts go into one WriteBatch applied by a single Write call. Existing keys with the
		/// same item id are overwritten.
		/// </summary>
		public void PutQueueItems(IEnumerable<Tuple<long, TransportItemRecord>> items)
		{
			using (var wb = new WriteBatch())
			{
				foreach (var item in items)
				{
					var value = item.Item2.ToByteBuffer();
					wb.Put(this._MakeQueueItemKey(item.Item1), value);
					value.Release();
				}
				this._db.Write(wb);
			}
		}

		/// <summary>
		/// Batch-deletes keys under the QUEUEITEM_RECORD_OLDV2 prefix; LoadQueueItems calls it
		/// after its V2 pass.
		/// </summary>
		public void DeleteQueueItemsOldV2(IEnumerable<long> itemids)
		{
			using (var wb = new WriteBatch())
			{
				foreach (var itemid in itemids)
				{
					wb.Delete(this._MakeOldV2QueueItemKey(itemid));
				}
				this._db.Write(wb);
			}
		}

		public void DeleteQueueItemsOld(IEnumerable<long> itemids)
		{
			using (var wb = new WriteBatch())
			{
				foreach (var itemid in itemids)
				{
					wb.Delete(this._MakeOldQueueItemKey(itemid));
				}
				this._db.Write(wb);
			}
		}

		/// <summary>
		/// Removes current-format queue keys only; old-format keys are removed only through
		/// LoadQueueItems.
		/// </summary>
		public void DeleteQueueItems(IEnumerable<long> itemids)
		{
			using (var wb = new WriteBatch())
			{
				foreach (var itemid in itemids)
				{
					wb.Delete(this._MakeQueueItemKey(itemid));
				}
				this._db.Write(wb);
			}
		}

		#endregion

		#region IDisposable
		public void Dispose()
		{
			this._db.Dispose();
		}
		#endregion
	}

	/// <summary>
	/// In-memory form of one queue item, holding its tracks and playback position. The byte
	/// constructor and WriteTo define its stored layout and must change together.
	/// </summary>
	public class TransportItemRecord
	{
		public TransportTrackRecord[] Tracks { get; set; }
		public DateTime DateAdded { get; set; }
		public int Index { get; set; }
		public int ShuffleIndex { get; set; }

		public bool IsFromSwim { get; set; }
		public bool IsFromMix { get; set; }

		public int TrackIndex { get; set; }
		public bool IsThumbsUp { get; set; }

		public TransportAutoSwimMode? AutoSwimMode { get; set; }

        public Dictionary<string, string> AnalyticsProps { get; set; }

        /// <summary>
        /// Index and ShuffleIndex default to -1, TrackIndex to 0. A null analyticsprops becomes an
        /// empty dictionary.
        /// </summary>
        public TransportItemRecord(
			TransportTrackRecord[] tracks,
			DateTime dateadded, 
			bool isfromswim = false,
			bool isfrommix = false,
			int index = -1, 
			int shuffleindex = -1, 
			int trackindex = 0, 
			bool isthumbsup = false,
			TransportAutoSwimMode? autoswimmode = null,
			Dictionary<string, string> analyticsprops = null)
		{
			this.Tracks = tracks;
			this.DateAdded = dateadded;
			this.Index = index;
			this.ShuffleIndex = shuffleindex;
			this.IsFromMix = isfrommix;
			this.IsFromSwim = isfromswim;
			this.TrackIndex = trackindex;
			this.IsThumbsUp = isthumbsup;
			this.AutoSwimMode = autoswimmode;
			this.AnalyticsProps = analyticsprops ?? new Dictionary<string, string>();
		}

		/// <summary>
		/// Field-for-field copy from the V2 item; each track is converted through the
		/// TransportTrackRecord(TransportTrackRecordOldV2) constructor.
		/// </summary>
		public TransportItemRecord(TransportItemRecordOldV2 old)
		{
			this.Tracks = old.Tracks.Select(
				delegate (TransportTrackRecordOldV2 t)
				{
					return new TransportTrackRecord(t);
				}).ToArray();
			this.DateAdded = old.DateAdded;
			this.Index = old.Index;
			this.ShuffleIndex = old.ShuffleIndex;
			this.IsFromMix = old.IsFromMix;
			this.IsFromSwim = old.IsFromSwim;
			this.TrackIndex = old.TrackIndex;
			this.IsThumbsUp = old.IsThumbsUp;
			this.AutoSwimMode = old.AutoSwimMode;
			this.AnalyticsProps = old.AnalyticsProps ?? new Dictionary<string, string>();
		}

		/// <summary>
		/// Oldest format. Its tracks convert the same way as V2 tracks, and it brings no analytics
		/// properties, so an empty dictionary is used.
		/// </summary>
		public TransportItemRecord(TransportItemRecordOld old)
		{
			this.Tracks =
				old.Tracks.Select(
					delegate (TransportTrackRecordOldV2 t)
					{
						return new TransportTrackRecord(t);
					}).ToArray();
			this.DateAdded = old.DateAdded;
			this.Index = old.Index;
			this.ShuffleIndex = old.ShuffleIndex;
			this.IsFromMix = old.IsFromMix;
			this.IsFromSwim = old.IsFromSwim;
			this.TrackIndex = old.TrackIndex;
			this.IsThumbsUp = old.IsThumbsUp;
			this.AutoSwimMode = old.AutoSwimMode;
			this.AnalyticsProps = new Dictionary<string, string>();
		}

        /// <summary>
        /// Layout: DateAdded, Index, ShuffleIndex, TrackIndex, a flags byte, a track count and the
        /// tracks, then the AutoSwimMode byte only if flag 0x4 is set, then an analytics pair count
        /// and key/value strings. pos ends just past the record.
        /// </summary>
        public TransportItemRecord(byte[] r, ref int pos)
		{
			this.DateAdded = BinaryHelper.ReadDateTime(r, ref pos);
			this.Index = BinaryHelper.ReadInteger(r, ref pos);
			this.ShuffleIndex = BinaryHelper.ReadInteger(r, ref pos);
			this.TrackIndex = BinaryHelper.ReadInteger(r, ref pos);

			// Bit 0x1 is IsFromSwim, 0x2 is IsThumbsUp, 0x4 means an AutoSwimMode byte follows the
			// tracks, and 0x8 is IsFromMix. For example, flags 0x9 means from swim and from a mix.
			byte flags = BinaryHelper.ReadByte(r, ref pos);
			this.IsFromSwim =      (flags & 0x1) != 0;
			this.IsThumbsUp =      (flags & 0x2) != 0;
			bool hasautoswimmode = (flags & 0x4) != 0;
			this.IsFromMix =       (flags & 0x8) != 0;

			int ncount = BinaryHelper.ReadInteger(r, ref pos);
			this.Tracks = new TransportTrackRecord[ncount];
			for (int i = 0; i < this.Tracks.Length; i++)
			{
				this.Tracks[i] = new TransportTrackRecord(r, ref pos);
			}
			if (hasautoswimmode)
				this.AutoSwimMode = (TransportAutoSwimMode)BinaryHelper.ReadByte(r, ref pos);

			// The pair count is always read, so the data must contain it even when it is zero.
			int the_count = BinaryHelper.ReadInteger(r, ref pos);
			this.AnalyticsProps = new Dictionary<string, string>();
			for (int i = 0; i < the_count; i++)
			{
				this.AnalyticsProps[BinaryHelper.ReadString(r, ref pos)] = BinaryHelper.ReadString(r, ref pos);
			}
		}

		/// <summary>
		/// Writes fields in exactly the order the byte constructor reads them. Adding a field means
		/// changing both methods, and older stored values need a separate reader such as
		/// TransportItemRecordOldV2.
		/// </summary>
		public void WriteTo(Stream ms)
		{
			BinaryHelper.WriteDateTime(this.DateAdded, ms);
			BinaryHelper.WriteInteger(this.Index, ms);
			BinaryHelper.WriteInteger(this.ShuffleIndex, ms);
			BinaryHelper.WriteInteger(this.TrackIndex, ms);

			// For example, IsFromSwim with an AutoSwimMode set gives 0x1 | 0x4 = 0x5.
			byte flags = (byte)(
					(this.IsFromSwim ? 0x1 : 0) |
					(this.IsThumbsUp ? 0x2 : 0) |
					(this.AutoSwimMode.HasValue ? 0x4 : 0) |
					(this.IsFromMix ? 0x8 : 0));
			BinaryHelper.WriteByte(flags, ms);

			BinaryHelper.WriteInteger(this.Tracks.Length, ms);
			foreach (var track in this.Tracks)
			{
				track.WriteTo(ms);
			}

			if (this.AutoSwimMode.HasValue)
				BinaryHelper.WriteByte((byte)this.AutoSwimMode.Value, ms);

			// The count and pairs are written only when AnalyticsProps is non-null. All three
			// constructors set it to a dictionary.
			if (this.AnalyticsProps != null)
			{
				BinaryHelper.WriteInteger(this.AnalyticsProps.Count, ms);
				foreach (var v in this.AnalyticsProps)
				{
					BinaryHelper.WriteString(v.Key, ms);
					BinaryHelper.WriteString(v.Value, ms);
				}
			}
		}

		public ByteBuffer ToByteBuffer()
		{
			using (var ms = new ByteBufferStream())
			{
				this.WriteTo(ms);
				// Retain gives the caller a reference to hold. Every caller in this file releases
				// it after the database write.
				return ms.Buffer.Retain();
			}
		}
	}

	/// <summary>
	/// One track within a queue item, with its play progress and the logging and scrobble state. It
	/// is stored as a fixed sequence of fields inside the item's value.
	/// </summary>
	public class TransportTrackRecord : TrackMediaData
	{
		public Sooid ProfileId { get; set; }
		public long TrackId { get; set; }
		public long? PlaylistItemId { get; set; }
		public byte[] ExtraData { get; set; } // optional

		public int SecondsPlayed { get; set; }
		public DateTime? LastPlayed { get; set; }

		public bool PlayLogged { get; set; }
		public bool LastFmScrobbled { get; set; }
		public bool ListenBrainzScrobbled { get; set; }

		public long PlayId { get; set; }

		public int AccountingSeconds { get; set; }

		public TransportTrackRecord(
			Sooid profileid,
			long trackid,
			long? playlistitemid = null,
			byte[] extradata = null,
			DateTime? lastplayed = null,
			int secondsplayed = 0,
			bool playLogged = false,
			bool lastFmScrobbled = false,
			bool listenBrainzScrobbled = false,
			long playId = 0,
			int accountingSeconds = 0)
		{
			this.ProfileId = profileid;
			this.TrackId = trackid;
			this.ExtraData = extradata;
			this.PlaylistItemId = playlistitemid;

			this.LastPlayed = lastplayed;
			this.SecondsPlayed = secondsplayed;
			this.PlayLogged = playLogged;
			this.LastFmScrobbled = lastFmScrobbled;
			this.ListenBrainzScrobbled = listenBrainzScrobbled;
			this.PlayId = playId;
			this.AccountingSeconds = accountingSeconds;
		}

		/// <summary>
		/// Copies the six fields the V2 format has. PlayLogged, both scrobble flags, PlayId and
		/// AccountingSeconds keep their default values of false or zero.
		/// </summary>
		public TransportTrackRecord(TransportTrackRecordOldV2 old)
		{
			this.ProfileId = old.ProfileId;
			this.TrackId = old.TrackId;
			this.ExtraData = old.ExtraData;
			this.PlaylistItemId = old.PlaylistItemId;
			this.LastPlayed = old.LastPlayed;
			this.SecondsPlayed = old.SecondsPlayed;
		}

		/// <summary>
		/// Reads the same six leading fields as the V2 track, then the three booleans, PlayId and
		/// AccountingSeconds. The order must match WriteTo.
		/// </summary>
		public TransportTrackRecord(byte[] r, ref int pos)
		{
			this.ProfileId = BinaryHelper.ReadSooid(r, ref pos);
			this.TrackId = BinaryHelper.ReadLong(r, ref pos);
			this.ExtraData = BinaryHelper.ReadByteArray(r, ref pos);
			this.PlaylistItemId = BinaryHelper.ReadOptionalLong(r, ref pos);
			this.SecondsPlayed = BinaryHelper.ReadInteger(r, ref pos);
			this.LastPlayed = BinaryHelper.ReadOptionalDateTime(r, ref pos);
			this.PlayLogged = BinaryHelper.ReadBoolean(r, ref pos);
			this.LastFmScrobbled = BinaryHelper.ReadBoolean(r, ref pos);
			this.ListenBrainzScrobbled = BinaryHelper.ReadBoolean(r, ref pos);
			this.PlayId = BinaryHelper.ReadLong(r, ref pos);
			this.AccountingSeconds = BinaryHelper.ReadInteger(r, ref pos);
		}

		public void WriteTo(Stream ms)
		{
			BinaryHelper.WriteSooid(this.ProfileId, ms);
			BinaryHelper.WriteLong(this.TrackId, ms);
			BinaryHelper.WriteByteArray(this.ExtraData, ms);
			BinaryHelper.WriteOptionalLong(this.PlaylistItemId, ms);
			BinaryHelper.WriteInteger(this.SecondsPlayed, ms);
			BinaryHelper.WriteOptionalDateTime(this.LastPlayed, ms);
			BinaryHelper.WriteBoolean(this.PlayLogged, ms);
			BinaryHelper.WriteBoolean(this.LastFmScrobbled, ms);
			BinaryHelper.WriteBoolean(this.ListenBrainzScrobbled, ms);
			BinaryHelper.WriteLong(this.PlayId, ms);
			BinaryHelper.WriteInteger(this.AccountingSeconds, ms);
		}

		public ByteBuffer ToByteBuffer()
		{
			using (var ms = new ByteBufferStream())
			{
				this.WriteTo(ms);
				return ms.Buffer.Retain();
			}
		}
	}

	/// <summary>
	/// Read-only form of the V2 item layout, used only for conversion. It matches the current item
	/// layout except that its tracks use the shorter V2 track layout.
	/// </summary>
	public class TransportItemRecordOldV2
	{
		public TransportTrackRecordOldV2[] Tracks { get; set; }
		public DateTime DateAdded { get; set; }
		public int Index { get; set; }
		public int ShuffleIndex { get; set; }
		public bool IsFromSwim { get; set; }
		public bool IsFromMix { get; set; }
		public int TrackIndex { get; set; }
		public bool IsThumbsUp { get; set; }
		public TransportAutoSwimMode? AutoSwimMode { get; set; }
		public Dictionary<string, string> AnalyticsProps { get; set; }

		public TransportItemRecordOldV2(byte[] r, ref int pos)
		{
			this.DateAdded = BinaryHelper.ReadDateTime(r, ref pos);
			this.Index = BinaryHelper.ReadInteger(r, ref pos);
			this.ShuffleIndex = BinaryHelper.ReadInteger(r, ref pos);
			this.TrackIndex = BinaryHelper.ReadInteger(r, ref pos);

			byte flags = BinaryHelper.ReadByte(r, ref pos);
			this.IsFromSwim =      (flags & 0x1) != 0;
			this.IsThumbsUp =      (flags & 0x2) != 0;
			bool hasautoswimmode = (flags & 0x4) != 0;
			this.IsFromMix =       (flags & 0x8) != 0;

			int ncount = BinaryHelper.ReadInteger(r, ref pos);
			this.Tracks = new TransportTrackRecordOldV2[ncount];
			for (int i = 0; i < this.Tracks.Length; i++)
			{
				this.Tracks[i] = new TransportTrackRecordOldV2(r, ref pos);
			}
			if (hasautoswimmode)
				this.AutoSwimMode = (TransportAutoSwimMode)BinaryHelper.ReadByte(r, ref pos);

			int the_count = BinaryHelper.ReadInteger(r, ref pos);
			this.AnalyticsProps = new Dictionary<string, string>();
			for (int i = 0; i < the_count; i++)
			{
				this.AnalyticsProps[BinaryHelper.ReadString(r, ref pos)] = BinaryHelper.ReadString(r, ref pos);
			}
		}
	}

	public class TransportTrackRecordOldV2 : TrackMediaData
	{
		public Sooid ProfileId { get; set; }
		public long TrackId { get; set; }
		public long? PlaylistItemId { get; set; }
		public byte[] ExtraData { get; set; } // optional

		public int SecondsPlayed { get; set; }
		public DateTime? LastPlayed { get; set; }

		/// <summary>
		/// Six fields; the current track layout starts with the same six and appends five more.
		/// </summary>
		public TransportTrackRecordOldV2(byte[] r, ref int pos)
		{
			this.ProfileId = BinaryHelper.ReadSooid(r, ref pos);
			this.TrackId = BinaryHelper.ReadLong(r, ref pos);
			this.ExtraData = BinaryHelper.ReadByteArray(r, ref pos);
			this.PlaylistItemId = BinaryHelper.ReadOptionalLong(r, ref pos);
			this.SecondsPlayed = BinaryHelper.ReadInteger(r, ref pos);
			this.LastPlayed = BinaryHelper.ReadOptionalDateTime(r, ref pos);
		}
	}

	/// <summary>
	/// Old channel layout (ProfileId, ChannelId, ExtraData), read only by TryGetChannel when it
	/// converts an old channel record.
	/// </summary>
	public class ChannelRecordOld : ChannelMediaData
	{
		public Sooid ProfileId { get; set; }
		public long ChannelId { get; set; }
		public byte[] ExtraData { get; set; }

		public ChannelRecordOld(byte[] r, ref int pos)
		{
			this.ProfileId = BinaryHelper.ReadSooid(r, ref pos);
			this.ChannelId = BinaryHelper.ReadLong(r, ref pos);
			this.ExtraData = BinaryHelper.ReadByteArray(r, ref pos);
		}
	}
}
