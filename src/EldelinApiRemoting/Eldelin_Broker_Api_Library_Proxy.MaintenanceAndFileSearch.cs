/*
 * Turns each Library operation into a remote call: the arguments are written into a memory stream,
 * sent with a per-operation method number through _cx.CallMethod against the remote object _oid,
 * and the reply bytes are decoded back into typed values. Every operation has three forms. The
 * callback form does the real work inside Post and delivers a typed Result through clientcx. The
 * Begin form wraps an Async helper in an Either left instance, and the End form blocks on that
 * wrapper and returns its value or raises its error. List replies are read as a skipped length, an
 * element count and that many objects, while single-object replies are read as one object from
 * position zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public partial class Eldelin_Broker_Api_Library_Proxy : 
	SharedObject<Eldelin_Broker_Api_Library_Proxy, RemotingThread>,
	IReferenceTypeProxy,
	Zalsabex.Broker.Api.Library
{
	/// <summary>
	/// Sends the album list and returns the decoded alternate versions through the callback.
	/// </summary>
	void Zalsabex.Broker.Api.Library.AlbumlessNameMultipleVersionOfAlbumAlreadyDefinedAsAlternate(IEnumerable<Zalsabex.Broker.Api.AlbumBase> albums,
		Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.AlternateAlbumVersion>> cb_result
		) 
	{
		// The request is built and sent inside the posted work item, so the arguments are read
		// there and not at call time; changing them before it runs changes what is sent.
		Post((clientcx) =>
		{
			// The stream exists only to build the request, and ms.ToArray copies its bytes before
			// CallMethod returns, so the reply handler never touches the stream after the using
			// block disposes it.
			using (MemoryStream ms = new MemoryStream())
			{int size___656576 = RemotingUtils.BeginLengthPrefix(ms);
#line 189 "Base/Api/Library.cs"
			// The collection is enumerated twice, once by Count and once by the foreach below, so
			// a lazily built sequence must yield the same items both times or the count will not
			// match the elements written.
			RemotingUtils.WriteInteger(System.Linq.Enumerable.Count(albums), ms);
			
			// Albums are written in enumeration order, and that is the order in which the
			// receiving side reads them back; each one is encoded by _cx.PutObject directly after
			// the previous one, with no separator.
			foreach (var key in albums)
			{
#line 189 "Base/Api/Library.cs"
				// Every album goes through the same PutObject call with the same flag, so the list
				// cannot mix encodings; the element type written is whatever runtime type each
				// AlbumBase has.
				_cx.PutObject(key, ms, false);
			}
#line 189 "Base/Api/Library.cs"
			// This closes the length prefix opened above; writing anything between the elements
			// and this call would be counted inside the list's length.
			RemotingUtils.EndLengthPrefix(ms, size___656576);
			
			// The number identifies the remote method and must match what the server expects for
			// this call; the reply is handed back on the remoting thread, not the caller's.
			_cx.CallMethod(_oid, (uint)642, ms.ToArray(), (result) =>
			{
				// IsSuccess alone selects the branch; on success the result is cast to
				// Result<byte[]>, so a successful result is expected to carry the raw reply bytes
				// that the rest of this branch decodes.
				if (result.IsSuccess)
				{
					// pos is the read cursor passed by ref to every ReadInteger and GetObject call
					// below, so each read starts where the previous one stopped and the reads must
					// follow the order in which the reply was written.
					int pos = 0;
					byte[] buffer = ((Base.Result<byte[]>)result).Value;
					// The reply to a list-returning call starts with an outer length prefix that
					// is read and discarded; the element count follows it, so skipping this read
					// would take the prefix as the count.
					RemotingUtils.ReadInteger(buffer, ref pos); // length
					IList<Zalsabex.Broker.Api.AlternateAlbumVersion> ret;
					// For a reply holding two versions, the reads go: outer length (ignored),
					// count 2, then two GetObject calls. A negative count here would make the List
					// constructor below throw ArgumentOutOfRangeException inside the reply
					// handler, before any callback is posted.
					int ret___656589 = RemotingUtils.ReadInteger(buffer, ref pos);
					// The decoded count is used as the initial capacity; a count of zero yields an
					// empty list rather than null.
					ret = new List<Zalsabex.Broker.Api.AlternateAlbumVersion>(ret___656589);
					// A count of zero skips the loop and delivers an empty list; the loop bound
					// comes only from the decoded count, never from the buffer size.
					for (int i___656589 = 0; i___656589 < ret___656589; i___656589++)
					{
						Zalsabex.Broker.Api.AlternateAlbumVersion item___656589;
						// Each element is decoded in order from the shared position, so items must
						// be read exactly as many times as the count says.
						item___656589 = (Zalsabex.Broker.Api.AlternateAlbumVersion)_cx.GetObject(buffer, ref pos);
						// Items are appended in the order they were decoded, so the returned list
						// keeps the server's order.
						ret.Add(item___656589);
					}
					// The callback is reposted to the caller's context so it never runs on the
					// remoting thread; a null callback means the reply is decoded and then
					// dropped.
					if (cb_result != null) clientcx.Post(()=>cb_result.Invoke(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.AlternateAlbumVersion>>(ret)));
					}
					else
					{
						// On failure the error result is rewrapped into the typed result so the
						// caller receives the same error through the same callback type.
						if (cb_result != null) clientcx.Post(()=> cb_result.Invoke(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.AlternateAlbumVersion>>((Base.Result)result)));
					}
				});
			}
		});
	}
	/// <summary>
	/// Starts the same call as an async operation that End... can later wait on.
	/// </summary>
	Base.IApplicationAsyncResult Zalsabex.Broker.Api.Library.BeginAlbumlessNameMultipleVersionOfAlbumAlreadyDefinedAsAlternate(IEnumerable<Zalsabex.Broker.Api.AlbumBase> albums,
		Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.AlternateAlbumVersion>> cb_result
		)
	{
		// The Type array and the argument array line up index for index: here the single entry
		// typeof(IEnumerable<AlbumBase>) describes albums. cb_result is handed to Start along with
		// them, and the LeftInstance returned is the only token the matching End method accepts.
		return new Base.Either<Async<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.AlternateAlbumVersion>>>>.LeftInstance(
			new Zalsabex.Broker.Api.Proxies.Async.LibraryAlbumlessNameMultipleVersionOfAlbumAlreadyDefinedAsAlternate(this, new System.Type[] {typeof(IEnumerable<Zalsabex.Broker.Api.AlbumBase>)})
			.Start(new object[] {albums}, cb_result));
	}
	
	/// <summary>
	/// Returns only after the remote call has completed; a failed call shows up here as an
	/// exception rather than through a callback.
	/// </summary>
	IList<Zalsabex.Broker.Api.AlternateAlbumVersion> Zalsabex.Broker.Api.Library.EndAlbumlessNameMultipleVersionOfAlbumAlreadyDefinedAsAlternate(
		Base.IApplicationAsyncResult ar
		)
	{
		Base.Either<Async<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.AlternateAlbumVersion>>>> either = ar as Base.Either<Async<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.AlternateAlbumVersion>>>>;
		// Only the left case carries the Async value created by Begin, so the check is on
		// LeftInstance and not just on the Either type.
		if (either is Base.Either<Async<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.AlternateAlbumVersion>>>>.LeftInstance)
		{
			Base.Either<Async<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.AlternateAlbumVersion>>>>.LeftInstance instance = (Base.Either<Async<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.AlternateAlbumVersion>>>>.LeftInstance) either;
			// Blocks with no timeout until the reply arrives, so calling this on the thread that
			// must deliver the reply would never return.
			instance.value.Wait(true, -1);
			// Returns the decoded value, or raises the error carried by a failed result.
			return instance.value.Value.GetValueOrRaiseException();
		}
		// Only results created by the matching Begin... method are accepted; any other object,
		// including null, ends here.
		throw new System.Exception("Unknown Type");
	}
	
	/// <summary>
	/// The request is the parameters object followed by count as a plain integer, with no length
	/// prefix on either; the reply is decoded exactly like the album-version list, as a skipped
	/// length, a count and that many FileSearchResult objects.
	/// </summary>
	void Zalsabex.Broker.Api.Library.FileSearch(Zalsabex.Broker.Api.FileSearchParameters ps, int count,
		Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.FileSearchResult>> cb_result
		) 
	{
		Post((clientcx) =>
		{
			using (MemoryStream ms = new MemoryStream())
			{_cx.PutObject((object)ps, ms, false);
			RemotingUtils.WriteInteger(count, ms);
			// Each operation's method number is paired with its own request and reply layout;
			// reusing a number with a different argument order would make the server read the
			// bytes wrongly.
			_cx.CallMethod(_oid, (uint)643, ms.ToArray(), (result) =>
			{
				if (result.IsSuccess)
				{
					int pos = 0;
					byte[] buffer = ((Base.Result<byte[]>)result).Value;
					// Same as every list reply: the outer length is read only to move pos past it,
					// and its value is never compared with the buffer.
					RemotingUtils.ReadInteger(buffer, ref pos); // length
					IList<Zalsabex.Broker.Api.FileSearchResult> ret;
					int ret___683047 = RemotingUtils.ReadInteger(buffer, ref pos);
					// With a count of 0 this is an empty list, and the callback still receives a
					// successful result holding it.
					ret = new List<Zalsabex.Broker.Api.FileSearchResult>(ret___683047);
					for (int i___683047 = 0; i___683047 < ret___683047; i___683047++)
					{
						Zalsabex.Broker.Api.FileSearchResult item___683047;
						item___683047 = (Zalsabex.Broker.Api.FileSearchResult)_cx.GetObject(buffer, ref pos);
						ret.Add(item___683047);
					}
					// The list is built on the reply path and only the finished list is posted, so
					// the callback never sees a partly filled list.
					if (cb_result != null) clientcx.Post(()=>cb_result.Invoke(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.FileSearchResult>>(ret)));
					}
					else
					{
						if (cb_result != null) clientcx.Post(()=> cb_result.Invoke(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.FileSearchResult>>((Base.Result)result)));
					}
				});
			}
		});
	}
	/// <summary>
	/// typeof(FileSearchParameters) pairs with ps and typeof(int) pairs with count, which is boxed
	/// into the object array; adding a parameter means extending both arrays at the same index.
	/// </summary>
	Base.IApplicationAsyncResult Zalsabex.Broker.Api.Library.BeginFileSearch(Zalsabex.Broker.Api.FileSearchParameters ps, int count,
		Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.FileSearchResult>> cb_result
		)
	{
		return new Base.Either<Async<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.FileSearchResult>>>>.LeftInstance(
			new Zalsabex.Broker.Api.Proxies.Async.LibraryFileSearch(this, new System.Type[] {typeof(Zalsabex.Broker.Api.FileSearchParameters),typeof(int)})
			.Start(new object[] {ps,count}, cb_result));
	}
	
	/// <summary>
	/// Same unwrapping as the other End methods; FileSearchResult items come back as the list built
	/// by the async helper.
	/// </summary>
	IList<Zalsabex.Broker.Api.FileSearchResult> Zalsabex.Broker.Api.Library.EndFileSearch(
		Base.IApplicationAsyncResult ar
		)
	{
		Base.Either<Async<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.FileSearchResult>>>> either = ar as Base.Either<Async<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.FileSearchResult>>>>;
		if (either is Base.Either<Async<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.FileSearchResult>>>>.LeftInstance)
		{
			Base.Either<Async<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.FileSearchResult>>>>.LeftInstance instance = (Base.Either<Async<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.FileSearchResult>>>>.LeftInstance) either;
			instance.value.Wait(true, -1);
			return instance.value.Value.GetValueOrRaiseException();
		}
		throw new System.Exception("Unknown Type");
	}
	
	/// <summary>
	/// Takes no arguments, so the request stream stays empty and ms.ToArray sends a zero-length
	/// payload to method 650.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GelLibraryMaintenanceInfo(
		Base.ResultCallback<Zalsabex.Broker.Api.LibraryMaintenanceInfo> cb_result
		) 
	{
		Post((clientcx) =>
		{
			using (MemoryStream ms = new MemoryStream())
			{_cx.CallMethod(_oid, (uint)650, ms.ToArray(), (result) =>
			{
				if (result.IsSuccess)
				{
					int pos = 0;
					byte[] buffer = ((Base.Result<byte[]>)result).Value;
					Zalsabex.Broker.Api.LibraryMaintenanceInfo ret;
					// Single-object replies carry no outer length prefix, unlike the list replies,
					// so decoding starts directly at position zero.
					ret = (Zalsabex.Broker.Api.LibraryMaintenanceInfo)_cx.GetObject(buffer, ref pos);
					// ret is not checked; the callback receives whatever GetObject returned after
					// the cast, wrapped as a successful result.
					if (cb_result != null) clientcx.Post(()=>cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.LibraryMaintenanceInfo>(ret)));
					}
					else
					{
						if (cb_result != null) clientcx.Post(()=> cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.LibraryMaintenanceInfo>((Base.Result)result)));
					}
				});
			}
		});
	}
	/// <summary>
	/// The empty Type and argument arrays match the parameterless operation; the callback is the
	/// only thing Start receives besides them.
	/// </summary>
	Base.IApplicationAsyncResult Zalsabex.Broker.Api.Library.BeginGelLibraryMaintenanceInfo(
		Base.ResultCallback<Zalsabex.Broker.Api.LibraryMaintenanceInfo> cb_result
		)
	{
		return new Base.Either<Async<Base.Result<Zalsabex.Broker.Api.LibraryMaintenanceInfo>>>.LeftInstance(
			new Zalsabex.Broker.Api.Proxies.Async.LibraryGelLibraryMaintenanceInfo(this, new System.Type[] {})
			.Start(new object[] {}, cb_result));
	}
	
	/// <summary>
	/// The End method for the maintenance info, unwrapping the single object decoded from the
	/// reply.
	/// </summary>
	Zalsabex.Broker.Api.LibraryMaintenanceInfo Zalsabex.Broker.Api.Library.EndGelLibraryMaintenanceInfo(
		Base.IApplicationAsyncResult ar
		)
	{
		Base.Either<Async<Base.Result<Zalsabex.Broker.Api.LibraryMaintenanceInfo>>> either = ar as Base.Either<Async<Base.Result<Zalsabex.Broker.Api.LibraryMaintenanceInfo>>>;
		if (either is Base.Either<Async<Base.Result<Zalsabex.Broker.Api.LibraryMaintenanceInfo>>>.LeftInstance)
		{
			Base.Either<Async<Base.Result<Zalsabex.Broker.Api.LibraryMaintenanceInfo>>>.LeftInstance instance = (Base.Either<Async<Base.Result<Zalsabex.Broker.Api.LibraryMaintenanceInfo>>>.LeftInstance) either;
			instance.value.Wait(true, -1);
			return instance.value.Value.GetValueOrRaiseException();
		}
		throw new System.Exception("Unknown Type");
	}
	
	/// <summary>
	/// Works like the maintenance info call, with an empty request and a single-object reply, but
	/// uses method 652 and decodes a LibrarySettingsInfo.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetLibrarySettingsInfo(
		Base.ResultCallback<Zalsabex.Broker.Api.LibrarySettingsInfo> cb_result
		) 
	{
		Post((clientcx) =>
		{
			using (MemoryStream ms = new MemoryStream())
			{_cx.CallMethod(_oid, (uint)652, ms.ToArray(), (result) =>
			{
				if (result.IsSuccess)
				{
					int pos = 0;
					byte[] buffer = ((Base.Result<byte[]>)result).Value;
					Zalsabex.Broker.Api.LibrarySettingsInfo ret;
					// The explicit cast throws InvalidCastException on the reply path if the
					// decoded object is of another type, and then no callback is posted.
					ret = (Zalsabex.Broker.Api.LibrarySettingsInfo)_cx.GetObject(buffer, ref pos);
					if (cb_result != null) clientcx.Post(()=>cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.LibrarySettingsInfo>(ret)));
					}
					else
					{
						if (cb_result != null) clientcx.Post(()=> cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.LibrarySettingsInfo>((Base.Result)result)));
					}
				});
			}
		});
	}
	Base.IApplicationAsyncResult Zalsabex.Broker.Api.Library.BeginGetLibrarySettingsInfo(
		Base.ResultCallback<Zalsabex.Broker.Api.LibrarySettingsInfo> cb_result
		)
	{
		return new Base.Either<Async<Base.Result<Zalsabex.Broker.Api.LibrarySettingsInfo>>>.LeftInstance(
			new Zalsabex.Broker.Api.Proxies.Async.LibraryGetLibrarySettingsInfo(this, new System.Type[] {})
			.Start(new object[] {}, cb_result));
	}
	
	Zalsabex.Broker.Api.LibrarySettingsInfo Zalsabex.Broker.Api.Library.EndGetLibrarySettingsInfo(
		Base.IApplicationAsyncResult ar
		)
	{
		Base.Either<Async<Base.Result<Zalsabex.Broker.Api.LibrarySettingsInfo>>> either = ar as Base.Either<Async<Base.Result<Zalsabex.Broker.Api.LibrarySettingsInfo>>>;
		if (either is Base.Either<Async<Base.Result<Zalsabex.Broker.Api.LibrarySettingsInfo>>>.LeftInstance)
		{
			Base.Either<Async<Base.Result<Zalsabex.Broker.Api.LibrarySettingsInfo>>>.LeftInstance instance = (Base.Either<Async<Base.Result<Zalsabex.Broker.Api.LibrarySettingsInfo>>>.LeftInstance) either;
			instance.value.Wait(true, -1);
			return instance.value.Value.GetValueOrRaiseException();
		}
		throw new System.Exception("Unknown Type");
	}
	
	/// <summary>
	/// The request has no arguments, yet the reply is a list, so the outer length is still skipped;
	/// request framing and reply framing are chosen per operation and do not depend on each other.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetSkippedFilesList(
		Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.SkippedFile>> cb_result
		) 
	{
		Post((clientcx) =>
		{
			using (MemoryStream ms = new MemoryStream())
			{_cx.CallMethod(_oid, (uint)654, ms.ToArray(), (result) =>
			{
				if (result.IsSuccess)
				{
					int pos = 0;
					byte[] buffer = ((Base.Result<byte[]>)result).Value;
					RemotingUtils.ReadInteger(buffer, ref pos); // length
					IList<Zalsabex.Broker.Api.SkippedFile> ret;
					int ret___6121069 = RemotingUtils.ReadInteger(buffer, ref pos);
					// The skipped-file count sets the initial capacity, and the loop below reads
					// exactly that many SkippedFile objects from the shared cursor.
					ret = new List<Zalsabex.Broker.Api.SkippedFile>(ret___6121069);
					for (int i___6121069 = 0; i___6121069 < ret___6121069; i___6121069++)
					{
						Zalsabex.Broker.Api.SkippedFile item___6121069;
						item___6121069 = (Zalsabex.Broker.Api.SkippedFile)_cx.GetObject(buffer, ref pos);
						ret.Add(item___6121069);
					}
					if (cb_result != null) clientcx.Post(()=>cb_result.Invoke(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.SkippedFile>>(ret)));
					}
					else
					{
						if (cb_result != null) clientcx.Post(()=> cb_result.Invoke(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.SkippedFile>>((Base.Result)result)));
					}
				});
			}
		});
	}
	/// <summary>
	/// The empty arrays match the parameterless request, in the same way as the other no-argument
	/// Begin methods.
	/// </summary>
	Base.IApplicationAsyncResult Zalsabex.Broker.Api.Library.BeginGetSkippedFilesList(
		Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.SkippedFile>> cb_result
		)
	{
		return new Base.Either<Async<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.SkippedFile>>>>.LeftInstance(
			new Zalsabex.Broker.Api.Proxies.Async.LibraryGetSkippedFilesList(this, new System.Type[] {})
			.Start(new object[] {}, cb_result));
	}
	
	/// <summary>
	/// Returns the decoded skipped-file list, or raises the failed result's error after the
	/// unbounded wait.
	/// </summary>
	IList<Zalsabex.Broker.Api.SkippedFile> Zalsabex.Broker.Api.Library.EndGetSkippedFilesList(
		Base.IApplicationAsyncResult ar
		)
	{
		Base.Either<Async<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.SkippedFile>>>> either = ar as Base.Either<Async<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.SkippedFile>>>>;
		if (either is Base.Either<Async<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.SkippedFile>>>>.LeftInstance)
		{
			Base.Either<Async<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.SkippedFile>>>>.LeftInstance instance = (Base.Either<Async<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.SkippedFile>>>>.LeftInstance) either;
			instance.value.Wait(true, -1);
			return instance.value.Value.GetValueOrRaiseException();
		}
		throw new System.Exception("Unknown Type");
	}
	
	/// <summary>
	/// The request is the profile object followed by the mode string, and the reply is one DataList
	/// object rather than a counted list, so no length or count is read before decoding it.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetRecents(Zalsabex.Broker.Api.Profile profile, string mode,
		Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>> cb_result
		) 
	{
		Post((clientcx) =>
		{
			using (MemoryStream ms = new MemoryStream())
			{_cx.PutObject((object)profile, ms, false);
			// The profile is written before the mode string; swapping the two breaks the request
			// layout.
			RemotingUtils.WriteString(mode, ms);
			_cx.CallMethod(_oid, (uint)656, ms.ToArray(), (result) =>
			{
				if (result.IsSuccess)
				{
					int pos = 0;
					byte[] buffer = ((Base.Result<byte[]>)result).Value;
					Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem> ret;
					// DataList is decoded as a single object by GetObject, so its items come with
					// it and are not read here one by one as the IList replies are.
					ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>)_cx.GetObject(buffer, ref pos);
					if (cb_result != null) clientcx.Post(()=>cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>>(ret)));
					}
					else
					{
						if (cb_result != null) clientcx.Post(()=> cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>>((Base.Result)result)));
					}
				});
			}
		});
	}
	/// <summary>
	/// typeof(Profile) pairs with profile and typeof(string) pairs with mode, in request order.
	/// </summary>
	Base.IApplicationAsyncResult Zalsabex.Broker.Api.Library.BeginGetRecents(Zalsabex.Broker.Api.Profile profile, string mode,
		Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>> cb_result
		)
	{
		return new Base.Either<Async<Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>>>>.LeftInstance(
			new Zalsabex.Broker.Api.Proxies.Async.LibraryGetRecents(this, new System.Type[] {typeof(Zalsabex.Broker.Api.Profile),typeof(string)})
			.Start(new object[] {profile,mode}, cb_result));
	}
	
	/// <summary>
	/// End form for GetRecents, unwrapping the decoded DataList or raising the carried error.
	/// </summary>
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem> Zalsabex.Broker.Api.Library.EndGetRecents(
		Base.IApplicationAsyncResult ar
		)
	{
		Base.Either<Async<Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>>>> either = ar as Base.Either<Async<Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>>>>;
		if (either is Base.Either<Async<Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>>>>.LeftInstance)
		{
			Base.Either<Async<Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>>>>.LeftInstance instance = (Base.Either<Async<Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>>>>.LeftInstance) either;
			instance.value.Wait(true, -1);
			return instance.value.Value.GetValueOrRaiseException();
		}
		throw new System.Exception("Unknown Type");
	}
	
	/// <summary>
	/// Extends the GetRecents layout with a length-prefixed string list after the mode; the reply
	/// is decoded the same way, as one DataList. For languageSettings ["en","de"] the bytes are:
	/// profile, mode, prefix, integer 2, "en", "de", closed prefix.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetRecentsEx(Zalsabex.Broker.Api.Profile profile, string mode, IList<string> languageSettings,
		Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>> cb_result
		) 
	{
		Post((clientcx) =>
		{
			using (MemoryStream ms = new MemoryStream())
			{_cx.PutObject((object)profile, ms, false);
			RemotingUtils.WriteString(mode, ms);
			// Only the language list is length-prefixed; the profile and mode before it are
			// written without a prefix.
			int size___765864 = RemotingUtils.BeginLengthPrefix(ms);
#line 57 "Media/Api/Library.cs"
			// The cast to ICollection takes Count directly, so languageSettings must not be null
			// and its count must match the strings the foreach writes.
			RemotingUtils.WriteInteger(((System.Collections.Generic.ICollection<System.String>)languageSettings).Count, ms);
			
			// Strings are written in list order, each by WriteString with nothing between them, so
			// the reader relies on the count written just before them.
			foreach (var key in languageSettings)
			{
#line 57 "Media/Api/Library.cs"
				RemotingUtils.WriteString(key, ms);
			}
#line 57 "Media/Api/Library.cs"
			// Nothing is written after the prefix closes, so the string list ends the request
			// payload.
			RemotingUtils.EndLengthPrefix(ms, size___765864);
			
			// Method 657 expects the three-part layout above; the reply handling matches
			// GetRecents except for this number.
			_cx.CallMethod(_oid, (uint)657, ms.ToArray(), (result) =>
			{
				if (result.IsSuccess)
				{
					int pos = 0;
					byte[] buffer = ((Base.Result<byte[]>)result).Value;
					Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem> ret;
					ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>)_cx.GetObject(buffer, ref pos);
					if (cb_result != null) clientcx.Post(()=>cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>>(ret)));
					}
					else
					{
						if (cb_result != null) clientcx.Post(()=> cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>>((Base.Result)result)));
					}
				});
			}
		});
	}
	/// <summary>
	/// Three Type entries pair with profile, mode and languageSettings, with
	/// typeof(IList&lt;string&gt;) matching the declared parameter type rather than the runtime
	/// list type.
	/// </summary>
	Base.IApplicationAsyncResult Zalsabex.Broker.Api.Library.BeginGetRecentsEx(Zalsabex.Broker.Api.Profile profile, string mode, IList<string> languageSettings,
		Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>> cb_result
		)
	{
		return new Base.Either<Async<Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>>>>.LeftInstance(
			new Zalsabex.Broker.Api.Proxies.Async.LibraryGetRecentsEx(this, new System.Type[] {typeof(Zalsabex.Broker.Api.Profile),typeof(string),typeof(IList<string>)})
			.Start(new object[] {profile,mode,languageSettings}, cb_result));
	}
	
	/// <summary>
	/// End form for GetRecentsEx, with the same unbounded wait and error handling as the others.
	/// </summary>
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem> Zalsabex.Broker.Api.Library.EndGetRecentsEx(
		Base.IApplicationAsyncResult ar
		)
	{
		Base.Either<Async<Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>>>> either = ar as Base.Either<Async<Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>>>>;
		if (either is Base.Either<Async<Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>>>>.LeftInstance)
		{
			Base.Either<Async<Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>>>>.LeftInstance instance = (Base.Either<Async<Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RecentItem>>>>.LeftInstance) either;
			instance.value.Wait(true, -1);
			return instance.value.Value.GetValueOrRaiseException();
		}
		throw new System.Exception("Unknown Type");
	}
	
	/// <summary>
	/// The request is the profile object followed by nowtime written by WriteDateTime, and the
	/// reply is a single ProfileListening object.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetWNP30ListeninStats(Zalsabex.Broker.Api.Profile profile, System.DateTime nowtime,
		Base.ResultCallback<Zalsabex.Broker.Api.ProfileListening> cb_result
		) 
	{
		Post((clientcx) =>
		{
			using (MemoryStream ms = new MemoryStream())
			{_cx.PutObject((object)profile, ms, false);
			// The time comes from the caller rather than the server clock, so the stats are
			// computed against this value.
			RemotingUtils.WriteDateTime(nowtime, ms);
			// Method 658 reads a profile and then a date and time, so both must be written in that
			// order.
			_cx.CallMethod(_oid, (uint)658, ms.ToArray(), (result) =>
			{
				if (result.IsSuccess)
				{
					int pos = 0;
					byte[] buffer = ((Base.Result<byte[]>)result).Value;
					Zalsabex.Broker.Api.ProfileListening ret;
					// A single object is decoded from position zero, with no length prefix and no
					// count.
					ret = (Zalsabex.Broker.Api.ProfileListening)_cx.GetObject(buffer, ref pos);
					if (cb_result != null) clientcx.Post(()=>cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.ProfileListening>(ret)));
					}
					else
					{
						if (cb_result != null) clientcx.Post(()=> cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.ProfileListening>((Base.Result)result)));
					}
				});
			}
		});
	}
	/// <summary>
	/// typeof(System.DateTime) pairs with nowtime, which is boxed into the argument array.
	/// </summary>
	Base.IApplicationAsyncResult Zalsabex.Broker.Api.Library.BeginGetWNP30ListeninStats(Zalsabex.Broker.Api.Profile profile, System.DateTime nowtime,
		Base.ResultCallback<Zalsabex.Broker.Api.ProfileListening> cb_result
		)
	{
		return new Base.Either<Async<Base.Result<Zalsabex.Broker.Api.ProfileListening>>>.LeftInstance(
			new Zalsabex.Broker.Api.Proxies.Async.LibraryGetWNP30ListeninStats(this, new System.Type[] {typeof(Zalsabex.Broker.Api.Profile),typeof(System.DateTime)})
			.Start(new object[] {profile,nowtime}, cb_result));
	}
	
	/// <summary>
	/// End form for GetWNP30ListeninStats, returning the decoded ProfileListening.
	/// </summary>
	Zalsabex.Broker.Api.ProfileListening Zalsabex.Broker.Api.Library.EndGetWNP30ListeninStats(
		Base.IApplicationAsyncResult ar
		)
	{
		Base.Either<Async<Base.Result<Zalsabex.Broker.Api.ProfileListening>>> either = ar as Base.Either<Async<Base.Result<Zalsabex.Broker.Api.ProfileListening>>>;
		if (either is Base.Either<Async<Base.Result<Zalsabex.Broker.Api.ProfileListening>>>.LeftInstance)
		{
			Base.Either<Async<Base.Result<Zalsabex.Broker.Api.ProfileListening>>>.LeftInstance instance = (Base.Either<Async<Base.Result<Zalsabex.Broker.Api.ProfileListening>>>.LeftInstance) either;
			instance.value.Wait(true, -1);
			return instance.value.Value.GetValueOrRaiseException();
		}
		throw new System.Exception("Unknown Type");
	}
	
	/// <summary>
	/// The request is the profile followed by period as a string that is passed through unchecked;
	/// the reply is one ProfileStats object.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetWNP30ProfileStats(Zalsabex.Broker.Api.Profile profile, string period,
		Base.ResultCallback<Zalsabex.Broker.Api.ProfileStats> cb_result
		) 
	{
		Post((clientcx) =>
		{
			using (MemoryStream ms = new MemoryStream())
			{_cx.PutObject((object)profile, ms, false);
			RemotingUtils.WriteString(period, ms);
			// Method 659 uses the same two-part layout as GetRecents; only the number and the
			// decoded type differ.
			_cx.CallMethod(_oid, (uint)659, ms.ToArray(), (result) =>
			{
				if (result.IsSuccess)
				{
					int pos = 0;
					byte[] buffer = ((Base.Result<byte[]>)result).Value;
					Zalsabex.Broker.Api.ProfileStats ret;
					ret = (Zalsabex.Broker.Api.ProfileStats)_cx.GetObject(buffer, ref pos);
					if (cb_result != null) clientcx.Post(()=>cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.ProfileStats>(ret)));
					}
					else
					{
						if (cb_result != null) clientcx.Post(()=> cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.ProfileStats>((Base.Result)result)));
					}
				});
			}
		});
	}
	/// <summary>
	/// typeof(Profile) pairs with profile and typeof(string) pairs with period.
	/// </summary>
	Base.IApplicationAsyncResult Zalsabex.Broker.Api.Library.BeginGetWNP30ProfileStats(Zalsabex.Broker.Api.Profile profile, string period,
		Base.ResultCallback<Zalsabex.Broker.Api.ProfileStats> cb_result
		)
	{
		return new Base.Either<Async<Base.Result<Zalsabex.Broker.Api.ProfileStats>>>.LeftInstance(
			new Zalsabex.Broker.Api.Proxies.Async.LibraryGetWNP30ProfileStats(this, new System.Type[] {typeof(Zalsabex.Broker.Api.Profile),typeof(string)})
			.Start(new object[] {profile,period}, cb_result));
	}
	
	/// <summary>
	/// End form for GetWNP30ProfileStats, unwrapping the decoded ProfileStats.
	/// </summary>
	Zalsabex.Broker.Api.ProfileStats Zalsabex.Broker.Api.Library.EndGetWNP30ProfileStats(
		Base.IApplicationAsyncResult ar
		)
	{
		Base.Either<Async<Base.Result<Zalsabex.Broker.Api.ProfileStats>>> either = ar as Base.Either<Async<Base.Result<Zalsabex.Broker.Api.ProfileStats>>>;
		if (either is Base.Either<Async<Base.Result<Zalsabex.Broker.Api.ProfileStats>>>.LeftInstance)
		{
			Base.Either<Async<Base.Result<Zalsabex.Broker.Api.ProfileStats>>>.LeftInstance instance = (Base.Either<Async<Base.Result<Zalsabex.Broker.Api.ProfileStats>>>.LeftInstance) either;
			instance.value.Wait(true, -1);
			return instance.value.Value.GetValueOrRaiseException();
		}
		throw new System.Exception("Unknown Type");
	}
	
	/// <summary>
	/// Unlike the calls above, this request carries no profile: the location Guid is written first
	/// by WriteGuid, then the relative path string, and the reply is a single Folder object.
	/// </summary>
	void Zalsabex.Broker.Api.Library.GetFolder(System.Guid locationid, string relativepath,
		Base.ResultCallback<Zalsabex.Broker.Api.Folder> cb_result
		) 
	{
		Post((clientcx) =>
		{
			using (MemoryStream ms = new MemoryStream())
			{RemotingUtils.WriteGuid(locationid, ms);
			RemotingUtils.WriteString(relativepath, ms);
			_cx.CallMethod(_oid, (uint)673, ms.ToArray(), (result) =>
			{
				if (result.IsSuccess)
				{
					int pos = 0;
					byte[] buffer = ((Base.Result<byte[]>)result).Value;
					Zalsabex.Broker.Api.Folder ret;
					// The decoded object is cast to Folder, and the cast throws on the reply path
					// if the server returns any other type.
					ret = (Zalsabex.Broker.Api.Folder)_cx.GetObject(buffer, ref pos);
					if (cb_result != null) clientcx.Post(()=>cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Folder>(ret)));
					}
					else
					{
						if (cb_result != null) clientcx.Post(()=> cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Folder>((Base.Result)result)));
					}
				});
			}
		});
	}
	/// <summary>
	/// typeof(System.Guid) pairs with locationid and typeof(string) pairs with relativepath, both
	/// in request order.
	/// </summary>
	Base.IApplicationAsyncResult Zalsabex.Broker.Api.Library.BeginGetFolder(System.Guid locationid, string relativepath,
		Base.ResultCallback<Zalsabex.Broker.Api.Folder> cb_result
		)
	{
		return new Base.Either<Async<Base.Result<Zalsabex.Broker.Api.Folder>>>.LeftInstance(
			new Zalsabex.Broker.Api.Proxies.Async.LibraryGetFolder(this, new System.Type[] {typeof(System.Guid),typeof(string)})
			.Start(new object[] {locationid,relativepath}, cb_result));
	}
	
	Zalsabex.Broker.Api.Folder Zalsabex.Broker.Api.Library.EndGetFolder(
		Base.IApplicationAsyncResult ar
		)
	{
		Base.Either<Async<Base.Result<Zalsabex.Broker.Api.Folder>>> either = ar as Base.Either<Async<Base.Result<Zalsabex.Broker.Api.Folder>>>;
		if (either is Base.Either<Async<Base.Result<Zalsabex.Broker.Api.Folder>>>.LeftInstance)
		{
			Base.Either<Async<Base.Result<Zalsabex.Broker.Api.Folder>>>.LeftInstance instance = (Base.Either<Async<Base.Result<Zalsabex.Broker.Api.Folder>>>.LeftInstance) either;
			// Blocks like the other End methods until the Folder reply or its error arrives.
			instance.value.Wait(true, -1);
			return instance.value.Value.GetValueOrRaiseException();
		}
		throw new System.Exception("Unknown Type");
	}
}
