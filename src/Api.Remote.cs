/*
 * Converts several broker API data types to and from a keyed binary form for the remoting layer,
 * with one adapter class per type. Create returns an empty instance. Populate fills it by reading
 * key/value pairs until a zero key. Serialize writes the fields that are not null or default as
 * key/value pairs, then a zero key. Each incoming key indexes the caller's PropertyMapping array,
 * and the entry's LocalId picks the field, so wire keys need not equal the local ids. Nested
 * objects and list items go through the shared IRemotingContext with GetObject and PutObject, so
 * nested objects are written and read in the same stream.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.Collections.Concurrent;
using System.IO;
using Zalsabex.Broker;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

/// <summary>
/// Adapter for Instrumentation, whose only fields are two lists of InstrumentationElement (Summary
/// and Details), each written as a length-prefixed, counted sequence.
/// </summary>
public class Zalsabex_Broker_Api_Instrumentation_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
	/// <summary>
	/// Shared remoting context, set once in the constructor, used to read and write each list
	/// element.
	/// </summary>
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Zalsabex_Broker_Api_Instrumentation_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }

	/// <summary>
	/// The oid argument is not used; every call returns a fresh instance with unset lists.
	/// </summary>
	public object Create(long oid) { return new Zalsabex.Broker.Api.Instrumentation(); }

	/// <summary>
	/// Reads keys with ReadFlexInt until a zero key, and keeps pos pointing just past the last byte
	/// consumed. A field whose key does not appear keeps its current value, because Populate only
	/// assigns fields it reads. A key outside the bounds of props throws IndexOutOfRangeException
	/// before anything is read for it.
	/// </summary>
	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos) {
		Zalsabex.Broker.Api.Instrumentation h = (Zalsabex.Broker.Api.Instrumentation)obj;
		int key;
		while ( (key = RemotingUtils.ReadFlexInt(r,ref pos)) != 0 ) {
			var p = props[key];
			switch (p.LocalId) {
				case 1: {  // Summary
						// This integer sits where Serialize places its BeginLengthPrefix value. It
						// is read only to move past it, because the element count that follows is
						// enough to parse the items.
						RemotingUtils.ReadInteger(r,ref pos);
						var length = RemotingUtils.ReadInteger(r,ref pos);
						// The starting capacity is clamped to the bytes left in r, so a huge or
						// negative count cannot force a large allocation. For example, a count of
						// 1000000 with 40 bytes left gives capacity 40, and a count of -3 gives
						// capacity 0 and the loop below runs zero times.
						h.Summary = new List<Zalsabex.Broker.Api.InstrumentationElement>(Math.Max(0,Math.Min(length,r.Length-pos)));
						for ( int i1=0; i1<length; i1++ ) {
							// The context reads one element and advances pos past it. The cast
							// throws if the context returns an object of another type.
							var item1 = (Zalsabex.Broker.Api.InstrumentationElement)_cx.GetObject(r,ref pos);
							h.Summary.Add(item1);
						}
						break; }
				case 2: {  // Details
						RemotingUtils.ReadInteger(r,ref pos);
						var length = RemotingUtils.ReadInteger(r,ref pos);
						// Same layout and capacity clamp as Summary. Details is replaced with a
						// new list, not appended to.
						h.Details = new List<Zalsabex.Broker.Api.InstrumentationElement>(Math.Max(0,Math.Min(length,r.Length-pos)));
						for ( int i2=0; i2<length; i2++ ) {
							var item2 = (Zalsabex.Broker.Api.InstrumentationElement)_cx.GetObject(r,ref pos);
							h.Details.Add(item2);
						}
						break; }
				default:
					// Keys whose mapping has no local case are passed over with the mapping
					// entry's Skip, so the keys that follow stay aligned in the buffer.
					p.Skip(r,ref pos); break;
			}
		}
	}

	/// <summary>
	/// Writes key 1 and key 2 only for non-null lists. An empty list is still written with a count
	/// of zero, which Populate turns back into an empty list rather than null.
	/// </summary>
	public void Serialize(object obj,System.IO.Stream stream) {
		var h = (Zalsabex.Broker.Api.Instrumentation)obj;
		if ( h.Summary != null ) {
			RemotingUtils.WriteFlexInt(1,stream);
			// The marker returned here must be passed to EndLengthPrefix after the last item. The
			// prefix then covers the count and every element.
			var length = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.Summary.Count,stream);
			foreach ( var item in h.Summary ) {
				_cx.PutObject(item,stream,false);
			}
			RemotingUtils.EndLengthPrefix(stream,length);
		}
		if ( h.Details != null ) {
			RemotingUtils.WriteFlexInt(2,stream);
			var length = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.Details.Count,stream);
			foreach ( var item in h.Details ) {
				_cx.PutObject(item,stream,false);
			}
			RemotingUtils.EndLengthPrefix(stream,length);
		}
		// The zero key ends this object. The loop in Populate stops on it, so every Serialize path
		// must finish with it.
		RemotingUtils.WriteFlexInt(0,stream);
	}

	/// <summary>
	/// Binding has no effect for this data-only type.
	/// </summary>
	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	/// <summary>
	/// Every method call is answered with Status.NotSupported, without reading args or moving pos.
	/// </summary>
	public void Call(object obj,int methodid,byte[] args,ref int pos,Base.ResultCallback<byte[]> cb_result) {
		cb_result(Status.NotSupported); }}


/// <summary>
/// Adapter for Disc. Scalar and string fields are written inline, Image goes through the context,
/// and ReleaseDate is a length-prefixed custom value.
/// </summary>
public class Zalsabex_Broker_Api_Disc_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Zalsabex_Broker_Api_Disc_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }

	public object Create(long oid) { return new Zalsabex.Broker.Api.Disc(); }

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos) {
		Zalsabex.Broker.Api.Disc h = (Zalsabex.Broker.Api.Disc)obj;
		int key;
		while ( (key = RemotingUtils.ReadFlexInt(r,ref pos)) != 0 ) {
			var p = props[key];
			switch (p.LocalId) {
				case 1: {  // MediaNumber
						h.MediaNumber = RemotingUtils.ReadInteger(r,ref pos);
						break; }
				case 2: {  // Title
						h.Title = RemotingUtils.ReadString(r,ref pos);
						break; }
				case 3: {  // Year
						// Read as an optional integer, so Year can be null on the reading side.
						// The field is assigned whatever that read returns.
						h.Year = RemotingUtils.ReadOptionalInteger(r,ref pos);
						break; }
				case 4: {  // TrackCount
						h.TrackCount = RemotingUtils.ReadInteger(r,ref pos);
						break; }
				case 5: {  // LengthSeconds
						h.LengthSeconds = RemotingUtils.ReadInteger(r,ref pos);
						break; }
				case 6: {  // Image
						// The nested Image is decoded by the shared context, which advances pos
						// past it.
						h.Image = (Zalsabex.Broker.Api.Image)_cx.GetObject(r,ref pos);
						break; }
				case 7: {  // MemberAlbumId
						h.MemberAlbumId = RemotingUtils.ReadOptionalLong(r,ref pos);
						break; }
				case 8: {  // LinkSource
						var linkSource = RemotingUtils.ReadOptionalInteger(r,ref pos);
						// The optional integer is cast straight to DiscLinkSource without a range
						// check, so any integer the sender wrote becomes an enum value.
						h.LinkSource = linkSource.HasValue ? (Zalsabex.Broker.Api.DiscLinkSource)linkSource.Value : (Zalsabex.Broker.Api.DiscLinkSource?)null;
						break; }
				case 9: {  // MemberAlbumTitle
						h.MemberAlbumTitle = RemotingUtils.ReadString(r,ref pos);
						break; }
				case 10: {  // MemberAlbumArtist
						h.MemberAlbumArtist = RemotingUtils.ReadString(r,ref pos);
						break; }
				case 11: {  // MemberAlbumYear
						h.MemberAlbumYear = RemotingUtils.ReadOptionalInteger(r,ref pos);
						break; }
				case 12: {  // ReleaseDate
						// Passes over the length prefix that Serialize writes around ReleaseDate
						// before handing the bytes to the custom value reader.
						RemotingUtils.ReadInteger(r,ref pos);
						h.ReleaseDate = CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.Read(r,ref pos);
						break; }
				default:
					p.Skip(r,ref pos); break;
			}
		}
	}

	public void Serialize(object obj,System.IO.Stream stream) {
		var h = (Zalsabex.Broker.Api.Disc)obj;
		// Zero counts as unset and is not sent. A receiver's Populate therefore leaves MediaNumber
		// as it was, which is zero for an instance from Create.
		if ( h.MediaNumber != (default(int)) ) {
			RemotingUtils.WriteFlexInt(1,stream);
			RemotingUtils.WriteInteger(h.MediaNumber,stream);
		}
		if ( h.Title != null ) {
			RemotingUtils.WriteFlexInt(2,stream);
			RemotingUtils.WriteString(h.Title,stream);
		}
		// Only a non-null Year is sent, so a null Year leaves the receiver's value unchanged.
		if ( h.Year != null ) {
			RemotingUtils.WriteFlexInt(3,stream);
			RemotingUtils.WriteOptionalInteger(h.Year,stream);
		}
		if ( h.TrackCount != (default(int)) ) {
			RemotingUtils.WriteFlexInt(4,stream);
			RemotingUtils.WriteInteger(h.TrackCount,stream);
		}
		if ( h.LengthSeconds != (default(int)) ) {
			RemotingUtils.WriteFlexInt(5,stream);
			RemotingUtils.WriteInteger(h.LengthSeconds,stream);
		}
		if ( h.Image != null ) {
			RemotingUtils.WriteFlexInt(6,stream);
			_cx.PutObject(h.Image,stream,false);
		}
		if ( h.MemberAlbumId != null ) {
			RemotingUtils.WriteFlexInt(7,stream);
			RemotingUtils.WriteOptionalLong(h.MemberAlbumId,stream);
		}
		if ( h.LinkSource != null ) {
			RemotingUtils.WriteFlexInt(8,stream);
			// The enum is sent as its underlying integer, matching the cast back in Populate.
			RemotingUtils.WriteOptionalInteger(h.LinkSource.HasValue ? (int)h.LinkSource.Value : (int?)null,stream);
		}
		if ( h.MemberAlbumTitle != null ) {
			RemotingUtils.WriteFlexInt(9,stream);
			RemotingUtils.WriteString(h.MemberAlbumTitle,stream);
		}
		if ( h.MemberAlbumArtist != null ) {
			RemotingUtils.WriteFlexInt(10,stream);
			RemotingUtils.WriteString(h.MemberAlbumArtist,stream);
		}
		if ( h.MemberAlbumYear != null ) {
			RemotingUtils.WriteFlexInt(11,stream);
			RemotingUtils.WriteOptionalInteger(h.MemberAlbumYear,stream);
		}
		if ( h.ReleaseDate != null ) {
			RemotingUtils.WriteFlexInt(12,stream);
			// The custom value is wrapped in a length prefix. Populate reads past that prefix with
			// the discarded ReadInteger for key 12.
			var length = RemotingUtils.BeginLengthPrefix(stream);
			CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(h.ReleaseDate,stream);
			RemotingUtils.EndLengthPrefix(stream,length);
		}
		RemotingUtils.WriteFlexInt(0,stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj,int methodid,byte[] args,ref int pos,Base.ResultCallback<byte[]> cb_result) {
		cb_result(Status.NotSupported); }}


/// <summary>
/// Adapter for ImportCandidateStatus: a file path string plus an optional nested TrackLite that the
/// context reads and writes.
/// </summary>
public class Zalsabex_Broker_Api_ImportCandidateStatus_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Zalsabex_Broker_Api_ImportCandidateStatus_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }

	public object Create(long oid) { return new Zalsabex.Broker.Api.ImportCandidateStatus(); }

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos) {
		Zalsabex.Broker.Api.ImportCandidateStatus h = (Zalsabex.Broker.Api.ImportCandidateStatus)obj;
		int key;
		while ( (key = RemotingUtils.ReadFlexInt(r,ref pos)) != 0 ) {
			var p = props[key];
			switch (p.LocalId) {
				case 1: {  // LocalFilePath
						h.LocalFilePath = RemotingUtils.ReadString(r,ref pos);
						break; }
				case 2: {  // DuplicateOf
						// DuplicateOf is decoded by the context, and the cast requires the result
						// to be a TrackLite.
						h.DuplicateOf = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(r,ref pos);
						break; }
				default:
					p.Skip(r,ref pos); break;
			}
		}
	}

	public void Serialize(object obj,System.IO.Stream stream) {
		var h = (Zalsabex.Broker.Api.ImportCandidateStatus)obj;
		if ( h.LocalFilePath != null ) {
			RemotingUtils.WriteFlexInt(1,stream);
			RemotingUtils.WriteString(h.LocalFilePath,stream);
		}
		// When DuplicateOf is null, key 2 is omitted, and the receiver's DuplicateOf keeps its
		// previous value.
		if ( h.DuplicateOf != null ) {
			RemotingUtils.WriteFlexInt(2,stream);
			_cx.PutObject(h.DuplicateOf,stream,false);
		}
		RemotingUtils.WriteFlexInt(0,stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj,int methodid,byte[] args,ref int pos,Base.ResultCallback<byte[]> cb_result) {
		cb_result(Status.NotSupported); }}


/// <summary>
/// Adapter for ImportCandidate: a path string and a FileSignature byte array, each sent only when
/// non-null.
/// </summary>
public class Zalsabex_Broker_Api_ImportCandidate_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Zalsabex_Broker_Api_ImportCandidate_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }

	public object Create(long oid) { return new Zalsabex.Broker.Api.ImportCandidate(); }

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos) {
		Zalsabex.Broker.Api.ImportCandidate h = (Zalsabex.Broker.Api.ImportCandidate)obj;
		int key;
		while ( (key = RemotingUtils.ReadFlexInt(r,ref pos)) != 0 ) {
			var p = props[key];
			switch (p.LocalId) {
				case 1: {  // LocalFilePath
						h.LocalFilePath = RemotingUtils.ReadString(r,ref pos);
						break; }
				case 2: {  // FileSignature
						// Reads the byte array that WriteByteArray produces under key 2 in
						// Serialize.
						h.FileSignature = RemotingUtils.ReadByteArray(r,ref pos);
						break; }
				default:
					p.Skip(r,ref pos); break;
			}
		}
	}

	public void Serialize(object obj,System.IO.Stream stream) {
		var h = (Zalsabex.Broker.Api.ImportCandidate)obj;
		if ( h.LocalFilePath != null ) {
			RemotingUtils.WriteFlexInt(1,stream);
			RemotingUtils.WriteString(h.LocalFilePath,stream);
		}
		if ( h.FileSignature != null ) {
			RemotingUtils.WriteFlexInt(2,stream);
			RemotingUtils.WriteByteArray(h.FileSignature,stream);
		}
		RemotingUtils.WriteFlexInt(0,stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj,int methodid,byte[] args,ref int pos,Base.ResultCallback<byte[]> cb_result) {
		cb_result(Status.NotSupported); }}


/// <summary>
/// Adapter for TrackExportInfo. It adds an id, an enum, a recursive list of TrackExportInfo and a
/// list of string pairs, each pair wrapped in its own length prefix.
/// </summary>
public class Zalsabex_Broker_Api_TrackExportInfo_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Zalsabex_Broker_Api_TrackExportInfo_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }

	public object Create(long oid) { return new Zalsabex.Broker.Api.TrackExportInfo(); }

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos) {
		Zalsabex.Broker.Api.TrackExportInfo h = (Zalsabex.Broker.Api.TrackExportInfo)obj;
		int key;
		while ( (key = RemotingUtils.ReadFlexInt(r,ref pos)) != 0 ) {
			var p = props[key];
			switch (p.LocalId) {
				case 1: {  // TrackId
						// Sooid values have their own read and write pair, WriteSooid in
						// Serialize.
						h.TrackId = RemotingUtils.ReadSooid(r,ref pos);
						break; }
				case 2: {  // Track
						h.Track = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(r,ref pos);
						break; }
				case 3: {  // Format
						// The integer is cast to FileFormat with no range check.
						h.Format = (Zalsabex.Broker.Api.FileFormat)RemotingUtils.ReadInteger(r,ref pos);
						break; }
				case 4: {  // FilePath
						h.FilePath = RemotingUtils.ReadString(r,ref pos);
						break; }
				case 5: {  // HttpPath
						h.HttpPath = RemotingUtils.ReadString(r,ref pos);
						break; }
				case 6: {  // DuplicateTracks
						RemotingUtils.ReadInteger(r,ref pos);
						var length = RemotingUtils.ReadInteger(r,ref pos);
						// Items of this list are themselves TrackExportInfo, so the context may
						// call this adapter again for each one.
						h.DuplicateTracks = new List<Zalsabex.Broker.Api.TrackExportInfo>(Math.Max(0,Math.Min(length,r.Length-pos)));
						for ( int i1=0; i1<length; i1++ ) {
							var item1 = (Zalsabex.Broker.Api.TrackExportInfo)_cx.GetObject(r,ref pos);
							h.DuplicateTracks.Add(item1);
						}
						break; }
				case 7: {  // FileTags
						RemotingUtils.ReadInteger(r,ref pos);
						var length = RemotingUtils.ReadInteger(r,ref pos);
						h.FileTags = new List<Tuple<string,string>>(Math.Max(0,Math.Min(length,r.Length-pos)));
						for ( int i1=0; i1<length; i1++ ) {
							// Passes over the per-pair length prefix that Serialize writes around
							// each tuple.
							RemotingUtils.ReadInteger(r,ref pos);
							// C# evaluates arguments left to right, so Item1 is read before Item2,
							// which matches the order in which Serialize writes them.
							var item1 = Tuple.Create(RemotingUtils.ReadString(r,ref pos),RemotingUtils.ReadString(r,ref pos));
							h.FileTags.Add(item1);
						}
						break; }
				case 8: {  // MQAOriginalSampleRate
						h.MQAOriginalSampleRate = RemotingUtils.ReadOptionalInteger(r,ref pos);
						break; }
				default:
					p.Skip(r,ref pos); break;
			}
		}
	}

	public void Serialize(object obj,System.IO.Stream stream) {
		var h = (Zalsabex.Broker.Api.TrackExportInfo)obj;
		// The default Sooid is treated as unset and not sent.
		if ( h.TrackId != (default(System.Sooid)) ) {
			RemotingUtils.WriteFlexInt(1,stream);
			RemotingUtils.WriteSooid(h.TrackId,stream);
		}
		if ( h.Track != null ) {
			RemotingUtils.WriteFlexInt(2,stream);
			_cx.PutObject(h.Track,stream,false);
		}
		// The enum member with value zero is not sent. A receiver then keeps its existing Format,
		// which is that same zero value for an instance from Create.
		if ( h.Format != (default(Zalsabex.Broker.Api.FileFormat)) ) {
			RemotingUtils.WriteFlexInt(3,stream);
			RemotingUtils.WriteInteger((int)h.Format,stream);
		}
		if ( h.FilePath != null ) {
			RemotingUtils.WriteFlexInt(4,stream);
			RemotingUtils.WriteString(h.FilePath,stream);
		}
		if ( h.HttpPath != null ) {
			RemotingUtils.WriteFlexInt(5,stream);
			RemotingUtils.WriteString(h.HttpPath,stream);
		}
		if ( h.DuplicateTracks != null ) {
			RemotingUtils.WriteFlexInt(6,stream);
			var length = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.DuplicateTracks.Count,stream);
			foreach ( var item in h.DuplicateTracks ) {
				_cx.PutObject(item,stream,false);
			}
			RemotingUtils.EndLengthPrefix(stream,length);
		}
		if ( h.FileTags != null ) {
			RemotingUtils.WriteFlexInt(7,stream);
			var length = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.FileTags.Count,stream);
			foreach ( var item in h.FileTags ) {
				// Each pair gets its own prefix inside the outer list prefix. Populate reads past
				// it before reading the two strings.
				var ilength = RemotingUtils.BeginLengthPrefix(stream);
				RemotingUtils.WriteString(item.Item1,stream);
				RemotingUtils.WriteString(item.Item2,stream);
				RemotingUtils.EndLengthPrefix(stream,ilength);
			}
			RemotingUtils.EndLengthPrefix(stream,length);
		}
		if ( h.MQAOriginalSampleRate != null ) {
			RemotingUtils.WriteFlexInt(8,stream);
			RemotingUtils.WriteOptionalInteger(h.MQAOriginalSampleRate,stream);
		}
		RemotingUtils.WriteFlexInt(0,stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj,int methodid,byte[] args,ref int pos,Base.ResultCallback<byte[]> cb_result) {
		cb_result(Status.NotSupported); }}


/// <summary>
/// Adapter for SearchCloudTypeTrace: three long counters or timings, each sent only when nonzero.
/// </summary>
public class Zalsabex_Broker_Api_SearchCloudTypeTrace_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Zalsabex_Broker_Api_SearchCloudTypeTrace_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }

	public object Create(long oid) { return new Zalsabex.Broker.Api.SearchCloudTypeTrace(); }

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos) {
		Zalsabex.Broker.Api.SearchCloudTypeTrace h = (Zalsabex.Broker.Api.SearchCloudTypeTrace)obj;
		int key;
		while ( (key = RemotingUtils.ReadFlexInt(r,ref pos)) != 0 ) {
			var p = props[key];
			switch (p.LocalId) {
				case 1: {  // ElasticTimeInMs
						// Read with ReadLong to match WriteLong in Serialize. Using an integer
						// reader here would misalign every later key.
						h.ElasticTimeInMs = RemotingUtils.ReadLong(r,ref pos);
						break; }
				case 2: {  // TotalResults
						h.TotalResults = RemotingUtils.ReadLong(r,ref pos);
						break; }
				case 3: {  // MetadataFetchingTimeInMs
						h.MetadataFetchingTimeInMs = RemotingUtils.ReadLong(r,ref pos);
						break; }
				default:
					p.Skip(r,ref pos); break;
			}
		}
	}

	public void Serialize(object obj,System.IO.Stream stream) {
		var h = (Zalsabex.Broker.Api.SearchCloudTypeTrace)obj;
		// A timing of exactly zero is not sent, so the receiver keeps its current value. For an
		// instance from Create, that value is also zero.
		if ( h.ElasticTimeInMs != (default(long)) ) {
			RemotingUtils.WriteFlexInt(1,stream);
			RemotingUtils.WriteLong(h.ElasticTimeInMs,stream);
		}
		if ( h.TotalResults != (default(long)) ) {
			RemotingUtils.WriteFlexInt(2,stream);
			RemotingUtils.WriteLong(h.TotalResults,stream);
		}
		if ( h.MetadataFetchingTimeInMs != (default(long)) ) {
			RemotingUtils.WriteFlexInt(3,stream);
			RemotingUtils.WriteLong(h.MetadataFetchingTimeInMs,stream);
		}
		// The terminating zero key is written even when all three values were zero, so the
		// smallest output is that single key.
		RemotingUtils.WriteFlexInt(0,stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj,int methodid,byte[] args,ref int pos,Base.ResultCallback<byte[]> cb_result) {
		cb_result(Status.NotSupported); }}
