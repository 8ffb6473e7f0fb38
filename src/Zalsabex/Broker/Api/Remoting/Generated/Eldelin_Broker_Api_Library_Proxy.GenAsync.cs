/*
 * Asynchronous, callback-style proxy calls on a remote library object. Each method runs its work
 * inside clientcx.CallMethod. That work serializes the method's arguments into a byte buffer and
 * sends them with the proxy's _oid and a per-method numeric code through _cx.CallMethod. It also
 * registers a byte-level reply handler that decodes the reply into the expected type. Success and
 * failure both reach the caller's ResultCallback by being posted through the ClientContext handed
 * to that outer delegate. The methods share only _cx, _oid and clientcx, and none of them depends
 * on another being called first.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Eldelin.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

using Base;

namespace Zalsabex.Broker.Api.Remoting.Generated {
    public partial class Eldelin_Broker_Api_Library_Proxy :
        Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>,
        Zalsabex.Broker.Remoting.IReferenceTypeProxy, Library
    {
    	
    	/// <summary>
    	/// Sends the profile and folder item and reports a decoded FolderItemQueryCriteria through
    	/// cb_result. The method returns before any reply exists, so the result is only ever seen
    	/// through the callback.
    	/// </summary>
    	public void GetReferenceItemCriteriaByCallback(Profile profile, FolderItem item, ResultCallback<FolderItemQueryCriteria> cb_result)
    	{
    		// The delegate's own clientcx parameter shadows the field of the same name, so every
    		// Post below goes through the context passed into this delegate.
    		clientcx.CallMethod(delegate(Eldelin.Concurrency.ClientContext clientcx) {
    		  // cb_proto is the byte-level reply handler given to _cx.CallMethod. It turns the raw
    		  // reply into the typed result the caller asked for.
    		  ResultCallback<byte[]> cb_proto = delegate(Base.Result<byte[]> result) {
    		                      if (result.IsSuccess) {
    		                        // r is the read offset for GetObject and starts at the
    		                        // beginning of the reply. It is passed by ref, but nothing
    		                        // reads it after the call.
    		                        int r = 0;
    		                        byte[] v = result.Value;
    		                        // The cast assumes the reply decodes to this exact type; a
    		                        // reply that decodes to any other object makes the cast throw
    		                        // inside the reply handler.
    		                        FolderItemQueryCriteria ret = (FolderItemQueryCriteria)_cx.GetObject(v, ref r);
    		                        // With a null cb_result the reply is still decoded and then
    		                        // dropped. Otherwise the result is posted through the client
    		                        // context rather than invoked directly from the reply handler.
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() { cb_result(new Base.Result<FolderItemQueryCriteria>(ret)); });
    		                      } else {
    		                        // A failed reply is not decoded. The byte-level result is
    		                        // wrapped into a result of the target type and posted, so
    		                        // failures arrive through the same callback as successes.
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() {cb_result(new Base.Result<FolderItemQueryCriteria>(result));});
    		                      }
    		                   };

    		  // All arguments go into one in-memory buffer, which the using block disposes after
    		  // the send.
    		  using(MemoryStream workbuf = new MemoryStream())
    		  {
    		   		// marshal in the arguments 
    		   		_cx.PutObject((object)profile, workbuf);
    		   		// Arguments are appended in parameter order, profile first, so reordering
    		   		// these calls changes the bytes that are sent.
    		   		_cx.PutObject((object)item, workbuf);
    		   		// ToArray copies the buffer contents into a new array, so the payload does not
    		   		// depend on the stream disposed right after. Code 498 travels with _oid, and
    		   		// every method in this file passes a different code.
    		   		_cx.CallMethod(_oid, 498, workbuf.ToArray(), cb_proto);
    		  }
    		});
    	}

    	/// <summary>
    	/// Same flow as the method above, but with three arguments, and the reply must decode to a
    	/// PerformerAlbumsBrowser.
    	/// </summary>
    	public void GetPerformerAlbumsBrowserByCallback(Profile profile, PerformerLite performer, AlbumBrowserSpec spec, ResultCallback<PerformerAlbumsBrowser> cb_result)
    	{
    		clientcx.CallMethod(delegate(Eldelin.Concurrency.ClientContext clientcx) {
    		  ResultCallback<byte[]> cb_proto = delegate(Base.Result<byte[]> result) {
    		                      if (result.IsSuccess) {
    		                        int r = 0;
    		                        byte[] v = result.Value;
    		                        PerformerAlbumsBrowser ret = (PerformerAlbumsBrowser)_cx.GetObject(v, ref r);
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() { cb_result(new Base.Result<PerformerAlbumsBrowser>(ret)); });
    		                      } else {
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() {cb_result(new Base.Result<PerformerAlbumsBrowser>(result));});
    		                      }
    		                   };

    		  using(MemoryStream workbuf = new MemoryStream())
    		  {
    		   		// marshal in the arguments 
    		   		_cx.PutObject((object)profile, workbuf);
    		   		_cx.PutObject((object)performer, workbuf);
    		   		_cx.PutObject((object)spec, workbuf);
    		   		// Writes profile, performer, then spec, and sends them with code 499.
    		   		_cx.CallMethod(_oid, 499, workbuf.ToArray(), cb_proto);
    		  }
    		});
    	}

    	/// <summary>
    	/// Same pattern with a WorkBrowserSpec; the reply must decode to a PerformerWorksBrowser.
    	/// </summary>
    	public void GetPerformerWorksBrowserByCallback(Profile profile, PerformerLite performer, WorkBrowserSpec spec, ResultCallback<PerformerWorksBrowser> cb_result)
    	{
    		clientcx.CallMethod(delegate(Eldelin.Concurrency.ClientContext clientcx) {
    		  ResultCallback<byte[]> cb_proto = delegate(Base.Result<byte[]> result) {
    		                      if (result.IsSuccess) {
    		                        int r = 0;
    		                        byte[] v = result.Value;
    		                        PerformerWorksBrowser ret = (PerformerWorksBrowser)_cx.GetObject(v, ref r);
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() { cb_result(new Base.Result<PerformerWorksBrowser>(ret)); });
    		                      } else {
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() {cb_result(new Base.Result<PerformerWorksBrowser>(result));});
    		                      }
    		                   };

    		  using(MemoryStream workbuf = new MemoryStream())
    		  {
    		   		// marshal in the arguments 
    		   		_cx.PutObject((object)profile, workbuf);
    		   		_cx.PutObject((object)performer, workbuf);
    		   		_cx.PutObject((object)spec, workbuf);
    		   		// This sends 501, while GetWorkAlbumsBrowserByCallback below sends 500, so the
    		   		// codes do not follow the order of the methods in this file.
    		   		_cx.CallMethod(_oid, 501, workbuf.ToArray(), cb_proto);
    		  }
    		});
    	}

    	/// <summary>
    	/// Takes a WorkLite instead of a PerformerLite, but otherwise marshals like the performer
    	/// album browser call, including its AlbumBrowserSpec argument type.
    	/// </summary>
    	public void GetWorkAlbumsBrowserByCallback(Profile profile, WorkLite work, AlbumBrowserSpec spec, ResultCallback<WorkAlbumsBrowser> cb_result)
    	{
    		clientcx.CallMethod(delegate(Eldelin.Concurrency.ClientContext clientcx) {
    		  ResultCallback<byte[]> cb_proto = delegate(Base.Result<byte[]> result) {
    		                      if (result.IsSuccess) {
    		                        int r = 0;
    		                        byte[] v = result.Value;
    		                        WorkAlbumsBrowser ret = (WorkAlbumsBrowser)_cx.GetObject(v, ref r);
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() { cb_result(new Base.Result<WorkAlbumsBrowser>(ret)); });
    		                      } else {
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() {cb_result(new Base.Result<WorkAlbumsBrowser>(result));});
    		                      }
    		                   };

    		  using(MemoryStream workbuf = new MemoryStream())
    		  {
    		   		// marshal in the arguments 
    		   		_cx.PutObject((object)profile, workbuf);
    		   		_cx.PutObject((object)work, workbuf);
    		   		_cx.PutObject((object)spec, workbuf);
    		   		// Code 500 sits between the two performer browser methods above.
    		   		_cx.CallMethod(_oid, 500, workbuf.ToArray(), cb_proto);
    		  }
    		});
    	}

    	/// <summary>
    	/// Same three-argument shape with a TrackBrowserSpec; the reply must decode to a
    	/// WorkTracksBrowser.
    	/// </summary>
    	public void GetWorkTracksBrowserByCallback(Profile profile, WorkLite work, TrackBrowserSpec spec, ResultCallback<WorkTracksBrowser> cb_result)
    	{
    		clientcx.CallMethod(delegate(Eldelin.Concurrency.ClientContext clientcx) {
    		  ResultCallback<byte[]> cb_proto = delegate(Base.Result<byte[]> result) {
    		                      if (result.IsSuccess) {
    		                        int r = 0;
    		                        byte[] v = result.Value;
    		                        WorkTracksBrowser ret = (WorkTracksBrowser)_cx.GetObject(v, ref r);
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() { cb_result(new Base.Result<WorkTracksBrowser>(ret)); });
    		                      } else {
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() {cb_result(new Base.Result<WorkTracksBrowser>(result));});
    		                      }
    		                   };

    		  using(MemoryStream workbuf = new MemoryStream())
    		  {
    		   		// marshal in the arguments 
    		   		_cx.PutObject((object)profile, workbuf);
    		   		_cx.PutObject((object)work, workbuf);
    		   		_cx.PutObject((object)spec, workbuf);
    		   		// Uses code 502 with the work, not a performer, as the second argument.
    		   		_cx.CallMethod(_oid, 502, workbuf.ToArray(), cb_proto);
    		  }
    		});
    	}

    	/// <summary>
    	/// Shares its spec type with the work tracks call above, but passes a PerformerLite, and
    	/// the reply must decode to a PerformerTracksBrowser.
    	/// </summary>
    	public void GetPerformerTracksBrowserByCallback(Profile profile, PerformerLite performer, TrackBrowserSpec spec, ResultCallback<PerformerTracksBrowser> cb_result)
    	{
    		clientcx.CallMethod(delegate(Eldelin.Concurrency.ClientContext clientcx) {
    		  ResultCallback<byte[]> cb_proto = delegate(Base.Result<byte[]> result) {
    		                      if (result.IsSuccess) {
    		                        int r = 0;
    		                        byte[] v = result.Value;
    		                        PerformerTracksBrowser ret = (PerformerTracksBrowser)_cx.GetObject(v, ref r);
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() { cb_result(new Base.Result<PerformerTracksBrowser>(ret)); });
    		                      } else {
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() {cb_result(new Base.Result<PerformerTracksBrowser>(result));});
    		                      }
    		                   };

    		  using(MemoryStream workbuf = new MemoryStream())
    		  {
    		   		// marshal in the arguments 
    		   		_cx.PutObject((object)profile, workbuf);
    		   		_cx.PutObject((object)performer, workbuf);
    		   		_cx.PutObject((object)spec, workbuf);
    		   		// Uses code 503; apart from the argument type, the payload layout matches the
    		   		// work tracks call.
    		   		_cx.CallMethod(_oid, 503, workbuf.ToArray(), cb_proto);
    		  }
    		});
    	}

    	/// <summary>
    	/// Takes no spec argument, so only two objects are serialized before the send.
    	/// </summary>
    	public void GetPerformerShowsBrowserByCallback(Profile profile, PerformerLite performer, ResultCallback<PerformerShowsBrowser> cb_result)
    	{
    		clientcx.CallMethod(delegate(Eldelin.Concurrency.ClientContext clientcx) {
    		  ResultCallback<byte[]> cb_proto = delegate(Base.Result<byte[]> result) {
    		                      if (result.IsSuccess) {
    		                        int r = 0;
    		                        byte[] v = result.Value;
    		                        PerformerShowsBrowser ret = (PerformerShowsBrowser)_cx.GetObject(v, ref r);
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() { cb_result(new Base.Result<PerformerShowsBrowser>(ret)); });
    		                      } else {
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() {cb_result(new Base.Result<PerformerShowsBrowser>(result));});
    		                      }
    		                   };

    		  using(MemoryStream workbuf = new MemoryStream())
    		  {
    		   		// marshal in the arguments 
    		   		_cx.PutObject((object)profile, workbuf);
    		   		_cx.PutObject((object)performer, workbuf);
    		   		// Uses code 504; the payload holds only the profile and the performer.
    		   		_cx.CallMethod(_oid, 504, workbuf.ToArray(), cb_proto);
    		  }
    		});
    	}

    	/// <summary>
    	/// The reply is a DataList&lt;PerformerWithExtras&gt; rather than a browser object, and the
    	/// profile is passed as a Sooid instead of a Profile object.
    	/// </summary>
    	public void GetRelatedPerformersByCallback(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
    	{
    		clientcx.CallMethod(delegate(Eldelin.Concurrency.ClientContext clientcx) {
    		  ResultCallback<byte[]> cb_proto = delegate(Base.Result<byte[]> result) {
    		                      if (result.IsSuccess) {
    		                        int r = 0;
    		                        byte[] v = result.Value;
    		                        // The whole list comes back as one decoded object, so a reply
    		                        // of any other type fails at this cast.
    		                        DataList<PerformerWithExtras> ret = (DataList<PerformerWithExtras>)_cx.GetObject(v, ref r);
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() { cb_result(new Base.Result<DataList<PerformerWithExtras>>(ret)); });
    		                      } else {
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() {cb_result(new Base.Result<DataList<PerformerWithExtras>>(result));});
    		                      }
    		                   };

    		  using(MemoryStream workbuf = new MemoryStream())
    		  {
    		   		// marshal in the arguments 
    		   		_cx.PutObject((object)performer, workbuf);
    		   		// The Sooid goes through RemotingUtils.WriteSooid rather than _cx.PutObject,
    		   		// after the performer object.
    		   		RemotingUtils.WriteSooid(profileid, workbuf);
    		   		_cx.CallMethod(_oid, 505, workbuf.ToArray(), cb_proto);
    		  }
    		});
    	}

    	/// <summary>
    	/// Extends GetRelatedPerformersByCallback with a list of language strings written after the
    	/// Sooid.
    	/// </summary>
    	public void GetRelatedPerformers2ByCallback(PerformerLite performer, Sooid profileid, System.Collections.Generic.IList<string> languagePreferences, ResultCallback<DataList<PerformerWithExtras>> cb_result)
    	{
    		clientcx.CallMethod(delegate(Eldelin.Concurrency.ClientContext clientcx) {
    		  ResultCallback<byte[]> cb_proto = delegate(Base.Result<byte[]> result) {
    		                      if (result.IsSuccess) {
    		                        int r = 0;
    		                        byte[] v = result.Value;
    		                        DataList<PerformerWithExtras> ret = (DataList<PerformerWithExtras>)_cx.GetObject(v, ref r);
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() { cb_result(new Base.Result<DataList<PerformerWithExtras>>(ret)); });
    		                      } else {
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() {cb_result(new Base.Result<DataList<PerformerWithExtras>>(result));});
    		                      }
    		                   };

    		  using(MemoryStream workbuf = new MemoryStream())
    		  {
    		   		// marshal in the arguments 
    		   		_cx.PutObject((object)performer, workbuf);
    		   		RemotingUtils.WriteSooid(profileid, workbuf);
    		   		// workbufLengthpos holds the position that BeginLengthPrefix returns, which
    		   		// EndLengthPrefix later takes back.
    		   		int workbufLengthpos;
    		   		// BeginLengthPrefix and EndLengthPrefix must stay paired around the list body,
    		   		// because the end call takes the position the begin call returned.
    		   		workbufLengthpos = RemotingUtils.BeginLengthPrefix(workbuf);
    		   			// Reading Count requires languagePreferences to be non-null. An empty list
    		   			// writes a count of 0 and no strings; a list of "en" and "fr" writes a
    		   			// count of 2, then those two strings.
    		   			RemotingUtils.WriteInteger(languagePreferences.Count, workbuf);
    		   			foreach (var m in languagePreferences )
    		   			{	
    		   				// Strings are written in the list's enumeration order, each through
    		   				// RemotingUtils.WriteString.
    		   				RemotingUtils.WriteString(m, workbuf);
    		   			}
    		   		// Closes the prefixed block opened at workbufLengthpos, after the count and
    		   		// every string have been written.
    		   		RemotingUtils.EndLengthPrefix(workbuf, workbufLengthpos);
    		   		// Uses code 506; everything before the language block matches the payload for
    		   		// code 505.
    		   		_cx.CallMethod(_oid, 506, workbuf.ToArray(), cb_proto);
    		  }
    		});
    	}

    	/// <summary>
    	/// Takes the same arguments and marshals them the same way as
    	/// GetRelatedPerformersByCallback; only the code differs.
    	/// </summary>
    	public void GetRelatedPerformersForAlbumByCallback(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
    	{
    		clientcx.CallMethod(delegate(Eldelin.Concurrency.ClientContext clientcx) {
    		  ResultCallback<byte[]> cb_proto = delegate(Base.Result<byte[]> result) {
    		                      if (result.IsSuccess) {
    		                        int r = 0;
    		                        byte[] v = result.Value;
    		                        DataList<PerformerWithExtras> ret = (DataList<PerformerWithExtras>)_cx.GetObject(v, ref r);
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() { cb_result(new Base.Result<DataList<PerformerWithExtras>>(ret)); });
    		                      } else {
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() {cb_result(new Base.Result<DataList<PerformerWithExtras>>(result));});
    		                      }
    		                   };

    		  using(MemoryStream workbuf = new MemoryStream())
    		  {
    		   		// marshal in the arguments 
    		   		_cx.PutObject((object)performer, workbuf);
    		   		RemotingUtils.WriteSooid(profileid, workbuf);
    		   		// Code 507 is the only difference from the 505 payload.
    		   		_cx.CallMethod(_oid, 507, workbuf.ToArray(), cb_proto);
    		  }
    		});
    	}

    	/// <summary>
    	/// Takes an AlbumLite in place of a PerformerLite, but keeps the Sooid profile id and the
    	/// DataList reply type.
    	/// </summary>
    	public void GetRelatedPerformersForAlbum2ByCallback(AlbumLite album, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
    	{
    		clientcx.CallMethod(delegate(Eldelin.Concurrency.ClientContext clientcx) {
    		  ResultCallback<byte[]> cb_proto = delegate(Base.Result<byte[]> result) {
    		                      if (result.IsSuccess) {
    		                        int r = 0;
    		                        byte[] v = result.Value;
    		                        DataList<PerformerWithExtras> ret = (DataList<PerformerWithExtras>)_cx.GetObject(v, ref r);
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() { cb_result(new Base.Result<DataList<PerformerWithExtras>>(ret)); });
    		                      } else {
    		                        if (cb_result != null)
    		                            clientcx.Post(delegate() {cb_result(new Base.Result<DataList<PerformerWithExtras>>(result));});
    		                      }
    		                   };

    		  using(MemoryStream workbuf = new MemoryStream())
    		  {
    		   		// marshal in the arguments 
    		   		_cx.PutObject((object)album, workbuf);
    		   		// As in the other related-performer calls, the Sooid follows the serialized
    		   		// object.
    		   		RemotingUtils.WriteSooid(profileid, workbuf);
    		   		// Sends code 508, the highest code used by the methods in this file.
    		   		_cx.CallMethod(_oid, 508, workbuf.ToArray(), cb_proto);
    		  }
    		});
    	}

    }
}
