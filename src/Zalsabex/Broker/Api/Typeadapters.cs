/*
 * Converts several broker API value types to and from a keyed binary form, with one ITypeAdapter
 * per type. Create builds an empty instance. Populate fills it by reading key/value pairs from a
 * byte array until it reaches a zero key. Serialize writes the same pairs to a stream, leaves out
 * fields that hold their default, null or empty-optional value, and ends with a zero key. Incoming
 * keys go through the PropertyMapping array and are dispatched on LocalId, so a LocalId the switch
 * does not handle is skipped instead of stopping the read. The adapters keep no per-object state
 * and answer every method call with NotSupported.
 */
namespace Zalsabex.Broker.Api
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using Zalsabex.Broker.Remoting;
	using Zalsabex.Broker.Api;
	using Base;

	/// <summary>
	/// Adapter for GetDiscoverDataParameters, which has three scalar fields: a Sooid under key 1
	/// and integers under keys 2 and 3.
	/// </summary>
	public class Eldelin_Broker_Api_GetDiscoverDataParameters_Adapter : ITypeAdapter {
		readonly IRemotingContext _cx;
		public Eldelin_Broker_Api_GetDiscoverDataParameters_Adapter(IRemotingContext cx) {
			this._cx = cx;
		}
		/// <summary>
		/// Ignores oid and returns a fresh instance whose fields start at their defaults, ready for
		/// Populate.
		/// </summary>
		public object Create(long oid) {
			return new GetDiscoverDataParameters();
		}
		/// <summary>
		/// Reads keys with ReadFlexInt until a key of 0. Each key indexes props, so a key outside
		/// the array throws IndexOutOfRangeException. The mapped LocalId picks the field to set,
		/// and pos moves past every value read, ending just after the terminating 0.
		/// </summary>
		public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
			GetDiscoverDataParameters v_obj = (GetDiscoverDataParameters)obj;
			int k;
			// A key of 0 ends the record, and Serialize always writes it last. A key seen twice
			// overwrites the field with the later value.
			while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
				PropertyMapping p = props[k];
				switch (p.LocalId) {
				case 1:
					v_obj.ProfileId = RemotingUtils.ReadSooid(r, ref pos);
					break;
				case 2:
					v_obj.BirthYear = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 3:
					v_obj.MaxCount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				default:
					// Any other LocalId lets the mapping consume its own value, so the next key is
					// read from the correct position.
					p.Skip(r, ref pos);
					break;
				}
			}
		}
		/// <summary>
		/// Writes the literal keys 1 to 3, which match the LocalIds in Populate, so reading back
		/// relies on props mapping each key to the same LocalId. Fields at their default are
		/// dropped. For example, BirthYear 0 and MaxCount 25 produce key 3, the integer 25, then 0,
		/// and the reader keeps its own default for BirthYear.
		/// </summary>
		public void Serialize(object obj, Stream stream) {
			GetDiscoverDataParameters v_obj = (GetDiscoverDataParameters)obj;
			if (v_obj.ProfileId != default(Sooid)) {
				RemotingUtils.WriteFlexInt(1, stream);
				RemotingUtils.WriteSooid(v_obj.ProfileId, stream);
			}
			if (v_obj.BirthYear != 0) {
				RemotingUtils.WriteFlexInt(2, stream);
				RemotingUtils.WriteInteger(v_obj.BirthYear, stream);
			}
			if (v_obj.MaxCount != 0) {
				RemotingUtils.WriteFlexInt(3, stream);
				RemotingUtils.WriteInteger(v_obj.MaxCount, stream);
			}
			// Closes the record for Populate's loop. It is written even when no field was, which
			// leaves a record made only of the 0 key.
			RemotingUtils.WriteFlexInt(0, stream);
		}
		public void Bind(object obj) {
		}
		public void Unbind(object obj) {
		}
		/// <summary>
		/// Reports NotSupported for every methodid and ignores args without reading them, so no
		/// method can be invoked through this adapter.
		/// </summary>
		public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
			cb_result(Status.NotSupported);
		}
	}

	/// <summary>
	/// Adapter for MobilePairingInfo, whose only field, the string Url, travels under key 1.
	/// </summary>
	public class Eldelin_Broker_Api_MobilePairingInfo_Adapter : ITypeAdapter {
		readonly IRemotingContext _cx;
		public Eldelin_Broker_Api_MobilePairingInfo_Adapter(IRemotingContext cx) {
			this._cx = cx;
		}
		public object Create(long oid) {
			return new MobilePairingInfo();
		}
		public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
			MobilePairingInfo v_obj = (MobilePairingInfo)obj;
			int k;
			while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
				PropertyMapping p = props[k];
				switch (p.LocalId) {
				case 1:
					v_obj.Url = RemotingUtils.ReadString(r, ref pos);
					break;
				default:
					p.Skip(r, ref pos);
					break;
				}
			}
		}
		public void Serialize(object obj, Stream stream) {
			MobilePairingInfo v_obj = (MobilePairingInfo)obj;
			// Only null is treated as absent, so an empty string is still written under key 1.
			// When Url is null, the reader's instance keeps whatever Url it already had.
			if (v_obj.Url != null) {
				RemotingUtils.WriteFlexInt(1, stream);
				RemotingUtils.WriteString(v_obj.Url, stream);
			}
			RemotingUtils.WriteFlexInt(0, stream);
		}
		public void Bind(object obj) {
		}
		public void Unbind(object obj) {
		}
		public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
			cb_result(Status.NotSupported);
		}
	}

	/// <summary>
	/// Adapter for PersistentLyricsId: an optional Guid under key 1, an optional Sooid under key 2
	/// and a list of Sooid under key 3. The adapters for performance, work, performer and album ids
	/// below use the same three-key layout with different field names.
	/// </summary>
	public class Eldelin_Broker_Api_PersistentLyricsId_Adapter : ITypeAdapter {
		readonly IRemotingContext _cx;
		public Eldelin_Broker_Api_PersistentLyricsId_Adapter(IRemotingContext cx) {
			this._cx = cx;
		}
		public object Create(long oid) {
			return new PersistentLyricsId();
		}
		public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
			PersistentLyricsId v_obj = (PersistentLyricsId)obj;
			int k;
			while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
				PropertyMapping p = props[k];
				switch (p.LocalId) {
				case 1:
					v_obj.BrokerId = RemotingUtils.ReadOptionalGuid(r, ref pos);
					break;
				case 2:
					v_obj.LibraryLyricsId = RemotingUtils.ReadOptionalSooid(r, ref pos);
					break;
				case 3: {
					// The list value starts with an integer that is read and discarded. It sits
					// where Serialize opens its BeginLengthPrefix before the count, and only the
					// element count that follows drives the loop.
					RemotingUtils.ReadInteger(r, ref pos);
					int v_tmp4_count = RemotingUtils.ReadInteger(r, ref pos);
					// The initial capacity is the count clamped to the bytes left in r and to at
					// least 0. A count of 1,000,000 with 40 bytes left reserves 40 slots; a count
					// of -3 reserves 0, and the loop below then runs zero times.
					v_obj.ExternalLyricsIds = new List<Sooid>(Math.Max(0, Math.Min(v_tmp4_count, r.Length - pos)));
					// Elements are read in order as pos advances. If key 3 appears again, a new
					// list replaces the earlier one instead of extending it.
					for (int v_i1 = 0; v_i1 < v_tmp4_count; v_i1++) {
						Sooid v_list_item = RemotingUtils.ReadSooid(r, ref pos);
						v_obj.ExternalLyricsIds.Add(v_list_item);
					}
					break;
				}
				default:
					p.Skip(r, ref pos);
					break;
				}
			}
		}
		public void Serialize(object obj, Stream stream) {
			PersistentLyricsId v_obj = (PersistentLyricsId)obj;
			// Optional fields are written only when HasValue is true. A null value is left out,
			// and the reader's field stays as it was.
			if (v_obj.BrokerId.HasValue) {
				RemotingUtils.WriteFlexInt(1, stream);
				RemotingUtils.WriteOptionalGuid(v_obj.BrokerId, stream);
			}
			if (v_obj.LibraryLyricsId.HasValue) {
				RemotingUtils.WriteFlexInt(2, stream);
				RemotingUtils.WriteOptionalSooid(v_obj.LibraryLyricsId, stream);
			}
			// A null list is left out, but an empty list is still written as a key 3 entry with a
			// count of 0 and no elements. The reader therefore gets an empty list back, not an
			// untouched field.
			if (v_obj.ExternalLyricsIds != null) {
				RemotingUtils.WriteFlexInt(3, stream);
				// The position returned here must be passed unchanged to EndLengthPrefix after the
				// last element, so the two calls bracket exactly the count and the elements.
				int v_cbpos3 = RemotingUtils.BeginLengthPrefix(stream);
				RemotingUtils.WriteInteger(v_obj.ExternalLyricsIds.Count, stream);
				foreach (Sooid v_list_item in v_obj.ExternalLyricsIds) {
					RemotingUtils.WriteSooid(v_list_item, stream);
				}
				RemotingUtils.EndLengthPrefix(stream, v_cbpos3);
			}
			RemotingUtils.WriteFlexInt(0, stream);
		}
		public void Bind(object obj) {
		}
		public void Unbind(object obj) {
		}
		public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
			cb_result(Status.NotSupported);
		}
	}

	/// <summary>
	/// Adapter for PersistentPerformanceId, with the same layout as the lyrics adapter: Guid key 1,
	/// Sooid key 2, Sooid list key 3.
	/// </summary>
	public class Eldelin_Broker_Api_PersistentPerformanceId_Adapter : ITypeAdapter {
		readonly IRemotingContext _cx;
		public Eldelin_Broker_Api_PersistentPerformanceId_Adapter(IRemotingContext cx) {
			this._cx = cx;
		}
		public object Create(long oid) {
			return new PersistentPerformanceId();
		}
		public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
			PersistentPerformanceId v_obj = (PersistentPerformanceId)obj;
			int k;
			while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
				PropertyMapping p = props[k];
				switch (p.LocalId) {
				case 1:
					v_obj.BrokerId = RemotingUtils.ReadOptionalGuid(r, ref pos);
					break;
				case 2:
					v_obj.LibraryPerformanceId = RemotingUtils.ReadOptionalSooid(r, ref pos);
					break;
				case 3: {
					// Discards the leading integer that pairs with the length prefix written by
					// Serialize; the count read next is the number of elements.
					RemotingUtils.ReadInteger(r, ref pos);
					int v_tmp5_count = RemotingUtils.ReadInteger(r, ref pos);
					// The capacity is clamped the same way as in the lyrics adapter, between 0 and
					// the bytes remaining in r.
					v_obj.ExternalPerformanceIds = new List<Sooid>(Math.Max(0, Math.Min(v_tmp5_count, r.Length - pos)));
					for (int v_i1 = 0; v_i1 < v_tmp5_count; v_i1++) {
						Sooid v_list_item = RemotingUtils.ReadSooid(r, ref pos);
						v_obj.ExternalPerformanceIds.Add(v_list_item);
					}
					break;
				}
				default:
					p.Skip(r, ref pos);
					break;
				}
			}
		}
		public void Serialize(object obj, Stream stream) {
			PersistentPerformanceId v_obj = (PersistentPerformanceId)obj;
			if (v_obj.BrokerId.HasValue) {
				RemotingUtils.WriteFlexInt(1, stream);
				RemotingUtils.WriteOptionalGuid(v_obj.BrokerId, stream);
			}
			if (v_obj.LibraryPerformanceId.HasValue) {
				RemotingUtils.WriteFlexInt(2, stream);
				RemotingUtils.WriteOptionalSooid(v_obj.LibraryPerformanceId, stream);
			}
			// A null list is left out, while an empty list is written with a count of 0.
			if (v_obj.ExternalPerformanceIds != null) {
				RemotingUtils.WriteFlexInt(3, stream);
				int v_cbpos3 = RemotingUtils.BeginLengthPrefix(stream);
				RemotingUtils.WriteInteger(v_obj.ExternalPerformanceIds.Count, stream);
				foreach (Sooid v_list_item in v_obj.ExternalPerformanceIds) {
					RemotingUtils.WriteSooid(v_list_item, stream);
				}
				RemotingUtils.EndLengthPrefix(stream, v_cbpos3);
			}
			RemotingUtils.WriteFlexInt(0, stream);
		}
		public void Bind(object obj) {
		}
		public void Unbind(object obj) {
		}
		public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
			cb_result(Status.NotSupported);
		}
	}

	/// <summary>
	/// Adapter for PersistentWorkId, with the same three-key layout; the library id is
	/// LibraryWorkId and the list is ExternalWorkIds.
	/// </summary>
	public class Eldelin_Broker_Api_PersistentWorkId_Adapter : ITypeAdapter {
		readonly IRemotingContext _cx;
		public Eldelin_Broker_Api_PersistentWorkId_Adapter(IRemotingContext cx) {
			this._cx = cx;
		}
		public object Create(long oid) {
			return new PersistentWorkId();
		}
		public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
			PersistentWorkId v_obj = (PersistentWorkId)obj;
			int k;
			while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
				PropertyMapping p = props[k];
				switch (p.LocalId) {
				case 1:
					v_obj.BrokerId = RemotingUtils.ReadOptionalGuid(r, ref pos);
					break;
				case 2:
					v_obj.LibraryWorkId = RemotingUtils.ReadOptionalSooid(r, ref pos);
					break;
				case 3: {
					// Skips the prefix integer, then reads the element count that bounds the loop.
					RemotingUtils.ReadInteger(r, ref pos);
					int v_tmp5_count = RemotingUtils.ReadInteger(r, ref pos);
					// The count is clamped to the remaining bytes for capacity only; the loop
					// still runs the full count.
					v_obj.ExternalWorkIds = new List<Sooid>(Math.Max(0, Math.Min(v_tmp5_count, r.Length - pos)));
					for (int v_i1 = 0; v_i1 < v_tmp5_count; v_i1++) {
						Sooid v_list_item = RemotingUtils.ReadSooid(r, ref pos);
						v_obj.ExternalWorkIds.Add(v_list_item);
					}
					break;
				}
				default:
					p.Skip(r, ref pos);
					break;
				}
			}
		}
		public void Serialize(object obj, Stream stream) {
			PersistentWorkId v_obj = (PersistentWorkId)obj;
			if (v_obj.BrokerId.HasValue) {
				RemotingUtils.WriteFlexInt(1, stream);
				RemotingUtils.WriteOptionalGuid(v_obj.BrokerId, stream);
			}
			if (v_obj.LibraryWorkId.HasValue) {
				RemotingUtils.WriteFlexInt(2, stream);
				RemotingUtils.WriteOptionalSooid(v_obj.LibraryWorkId, stream);
			}
			if (v_obj.ExternalWorkIds != null) {
				RemotingUtils.WriteFlexInt(3, stream);
				// BeginLengthPrefix and EndLengthPrefix must stay paired around the count and the
				// elements, or Populate's discarded integer and the record no longer line up.
				int v_cbpos3 = RemotingUtils.BeginLengthPrefix(stream);
				RemotingUtils.WriteInteger(v_obj.ExternalWorkIds.Count, stream);
				foreach (Sooid v_list_item in v_obj.ExternalWorkIds) {
					RemotingUtils.WriteSooid(v_list_item, stream);
				}
				RemotingUtils.EndLengthPrefix(stream, v_cbpos3);
			}
			RemotingUtils.WriteFlexInt(0, stream);
		}
		public void Bind(object obj) {
		}
		public void Unbind(object obj) {
		}
		public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
			cb_result(Status.NotSupported);
		}
	}

	/// <summary>
	/// Adapter for PersistentPerformerId, with the same three-key layout as the other Persistent
	/// adapters above.
	/// </summary>
	public class Eldelin_Broker_Api_PersistentPerformerId_Adapter : ITypeAdapter {
		readonly IRemotingContext _cx;
		public Eldelin_Broker_Api_PersistentPerformerId_Adapter(IRemotingContext cx) {
			this._cx = cx;
		}
		public object Create(long oid) {
			return new PersistentPerformerId();
		}
		public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
			PersistentPerformerId v_obj = (PersistentPerformerId)obj;
			int k;
			while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
				PropertyMapping p = props[k];
				switch (p.LocalId) {
				case 1:
					v_obj.BrokerId = RemotingUtils.ReadOptionalGuid(r, ref pos);
					break;
				case 2:
					v_obj.LibraryPerformerId = RemotingUtils.ReadOptionalSooid(r, ref pos);
					break;
				case 3: {
					// Reads and drops the prefix integer before the element count, matching what
					// Serialize writes.
					RemotingUtils.ReadInteger(r, ref pos);
					int v_tmp5_count = RemotingUtils.ReadInteger(r, ref pos);
					// For example, with a count of 5 and 100 bytes left, the capacity is 5; with a
					// count of 0, the list is empty but not null.
					v_obj.ExternalPerformerIds = new List<Sooid>(Math.Max(0, Math.Min(v_tmp5_count, r.Length - pos)));
					for (int v_i1 = 0; v_i1 < v_tmp5_count; v_i1++) {
						Sooid v_list_item = RemotingUtils.ReadSooid(r, ref pos);
						v_obj.ExternalPerformerIds.Add(v_list_item);
					}
					break;
				}
				default:
					p.Skip(r, ref pos);
					break;
				}
			}
		}
		public void Serialize(object obj, Stream stream) {
			PersistentPerformerId v_obj = (PersistentPerformerId)obj;
			if (v_obj.BrokerId.HasValue) {
				RemotingUtils.WriteFlexInt(1, stream);
				RemotingUtils.WriteOptionalGuid(v_obj.BrokerId, stream);
			}
			if (v_obj.LibraryPerformerId.HasValue) {
				RemotingUtils.WriteFlexInt(2, stream);
				RemotingUtils.WriteOptionalSooid(v_obj.LibraryPerformerId, stream);
			}
			// Only a null list is skipped; an empty list still produces key 3, the prefix and a
			// count of 0.
			if (v_obj.ExternalPerformerIds != null) {
				RemotingUtils.WriteFlexInt(3, stream);
				int v_cbpos3 = RemotingUtils.BeginLengthPrefix(stream);
				RemotingUtils.WriteInteger(v_obj.ExternalPerformerIds.Count, stream);
				foreach (Sooid v_list_item in v_obj.ExternalPerformerIds) {
					RemotingUtils.WriteSooid(v_list_item, stream);
				}
				RemotingUtils.EndLengthPrefix(stream, v_cbpos3);
			}
			RemotingUtils.WriteFlexInt(0, stream);
		}
		public void Bind(object obj) {
		}
		public void Unbind(object obj) {
		}
		public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
			cb_result(Status.NotSupported);
		}
	}

	/// <summary>
	/// Adapter for PersistentAlbumId, with the same three-key layout: optional Guid, optional
	/// Sooid, then the ExternalAlbumIds list.
	/// </summary>
	public class Eldelin_Broker_Api_PersistentAlbumId_Adapter : ITypeAdapter {
		readonly IRemotingContext _cx;
		public Eldelin_Broker_Api_PersistentAlbumId_Adapter(IRemotingContext cx) {
			this._cx = cx;
		}
		public object Create(long oid) {
			return new PersistentAlbumId();
		}
		public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
			PersistentAlbumId v_obj = (PersistentAlbumId)obj;
			int k;
			while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
				PropertyMapping p = props[k];
				switch (p.LocalId) {
				case 1:
					v_obj.BrokerId = RemotingUtils.ReadOptionalGuid(r, ref pos);
					break;
				case 2:
					v_obj.LibraryAlbumId = RemotingUtils.ReadOptionalSooid(r, ref pos);
					break;
				case 3: {
					// The discarded integer is the one that pairs with BeginLengthPrefix; the
					// element count follows it.
					RemotingUtils.ReadInteger(r, ref pos);
					int v_tmp5_count = RemotingUtils.ReadInteger(r, ref pos);
					// The capacity is capped by the bytes still unread and floored at 0, as in the
					// other list readers.
					v_obj.ExternalAlbumIds = new List<Sooid>(Math.Max(0, Math.Min(v_tmp5_count, r.Length - pos)));
					for (int v_i1 = 0; v_i1 < v_tmp5_count; v_i1++) {
						Sooid v_list_item = RemotingUtils.ReadSooid(r, ref pos);
						v_obj.ExternalAlbumIds.Add(v_list_item);
					}
					break;
				}
				default:
					p.Skip(r, ref pos);
					break;
				}
			}
		}
		public void Serialize(object obj, Stream stream) {
			PersistentAlbumId v_obj = (PersistentAlbumId)obj;
			if (v_obj.BrokerId.HasValue) {
				RemotingUtils.WriteFlexInt(1, stream);
				RemotingUtils.WriteOptionalGuid(v_obj.BrokerId, stream);
			}
			if (v_obj.LibraryAlbumId.HasValue) {
				RemotingUtils.WriteFlexInt(2, stream);
				RemotingUtils.WriteOptionalSooid(v_obj.LibraryAlbumId, stream);
			}
			if (v_obj.ExternalAlbumIds != null) {
				RemotingUtils.WriteFlexInt(3, stream);
				// The returned position is handed to EndLengthPrefix once the last element is
				// written.
				int v_cbpos3 = RemotingUtils.BeginLengthPrefix(stream);
				RemotingUtils.WriteInteger(v_obj.ExternalAlbumIds.Count, stream);
				foreach (Sooid v_list_item in v_obj.ExternalAlbumIds) {
					RemotingUtils.WriteSooid(v_list_item, stream);
				}
				RemotingUtils.EndLengthPrefix(stream, v_cbpos3);
			}
			RemotingUtils.WriteFlexInt(0, stream);
		}
		public void Bind(object obj) {
		}
		public void Unbind(object obj) {
		}
		public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
			cb_result(Status.NotSupported);
		}
	}

	/// <summary>
	/// Adapter for PersistentTrackId, which has five keys: optional Guid 1, optional Sooids 2 and
	/// 3, byte array 4 and Sooid list 5. Here the list is at key 5, not key 3 as in the other
	/// Persistent adapters.
	/// </summary>
	public class Eldelin_Broker_Api_PersistentTrackId_Adapter : ITypeAdapter {
		readonly IRemotingContext _cx;
		public Eldelin_Broker_Api_PersistentTrackId_Adapter(IRemotingContext cx) {
			this._cx = cx;
		}
		public object Create(long oid) {
			return new PersistentTrackId();
		}
		public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
			PersistentTrackId v_obj = (PersistentTrackId)obj;
			int k;
			while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
				PropertyMapping p = props[k];
				switch (p.LocalId) {
				case 1:
					v_obj.BrokerId = RemotingUtils.ReadOptionalGuid(r, ref pos);
					break;
				case 2:
					v_obj.LibraryTrackId = RemotingUtils.ReadOptionalSooid(r, ref pos);
					break;
				case 3:
					v_obj.ServiceTrackId = RemotingUtils.ReadOptionalSooid(r, ref pos);
					break;
				case 4:
					// The Signature field is replaced by the array read here; its contents are not
					// checked.
					v_obj.Signature = RemotingUtils.ReadByteArray(r, ref pos);
					break;
				case 5: {
					// Discards the prefix integer that comes before the element count of
					// ExternalTrackIds.
					RemotingUtils.ReadInteger(r, ref pos);
					int v_tmp8_count = RemotingUtils.ReadInteger(r, ref pos);
					// The capacity is clamped to the range from 0 to the bytes left, as in the
					// other list readers.
					v_obj.ExternalTrackIds = new List<Sooid>(Math.Max(0, Math.Min(v_tmp8_count, r.Length - pos)));
					for (int v_i1 = 0; v_i1 < v_tmp8_count; v_i1++) {
						Sooid v_list_item = RemotingUtils.ReadSooid(r, ref pos);
						v_obj.ExternalTrackIds.Add(v_list_item);
					}
					break;
				}
				default:
					p.Skip(r, ref pos);
					break;
				}
			}
		}
		public void Serialize(object obj, Stream stream) {
			PersistentTrackId v_obj = (PersistentTrackId)obj;
			if (v_obj.BrokerId.HasValue) {
				RemotingUtils.WriteFlexInt(1, stream);
				RemotingUtils.WriteOptionalGuid(v_obj.BrokerId, stream);
			}
			if (v_obj.LibraryTrackId.HasValue) {
				RemotingUtils.WriteFlexInt(2, stream);
				RemotingUtils.WriteOptionalSooid(v_obj.LibraryTrackId, stream);
			}
			// ServiceTrackId is independent of LibraryTrackId; each is written only when it has a
			// value, so either one, both or neither may appear.
			if (v_obj.ServiceTrackId.HasValue) {
				RemotingUtils.WriteFlexInt(3, stream);
				RemotingUtils.WriteOptionalSooid(v_obj.ServiceTrackId, stream);
			}
			// A null Signature is left out, but an empty array is still written under key 4.
			if (v_obj.Signature != null) {
				RemotingUtils.WriteFlexInt(4, stream);
				RemotingUtils.WriteByteArray(v_obj.Signature, stream);
			}
			if (v_obj.ExternalTrackIds != null) {
				RemotingUtils.WriteFlexInt(5, stream);
				// v_cbpos6 must reach EndLengthPrefix unchanged after the last element, so the
				// prefix covers exactly the count and the elements.
				int v_cbpos6 = RemotingUtils.BeginLengthPrefix(stream);
				RemotingUtils.WriteInteger(v_obj.ExternalTrackIds.Count, stream);
				foreach (Sooid v_list_item in v_obj.ExternalTrackIds) {
					RemotingUtils.WriteSooid(v_list_item, stream);
				}
				RemotingUtils.EndLengthPrefix(stream, v_cbpos6);
			}
			// Ends the track record with the 0 key that stops Populate's loop.
			RemotingUtils.WriteFlexInt(0, stream);
		}
		public void Bind(object obj) {
		}
		public void Unbind(object obj) {
		}
		public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
			// Like the other adapters, it refuses every methodid with NotSupported and leaves args
			// unread.
			cb_result(Status.NotSupported);
		}
	}

}
