/*
 * Forwards calls on the broker library interface to a remote object, with every method following
 * one asynchronous round trip. The method queues work through _cx.PostRequest, serializes its
 * arguments into a MemoryStream and sends them with _cx.CallMethod, addressed by _oid and a method
 * number distinct to each method. When the reply arrives, a successful payload is decoded from
 * offset zero into the declared result type, and a failure is rewrapped unchanged. In either case
 * the outcome goes back to the caller only by posting cb_result onto the ClientContext that
 * PostRequest supplied.
 */
using System.IO;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

public partial class Eldelin_Broker_Api_Library_Proxy : SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Library {
    
    /// <summary>
    /// Sends the criteria object and expects a byte array back. Its result type matches the
    /// argument type of FetchTrackQueryCriteria, so, going by types alone, one method's output can
    /// be passed to the other.
    /// </summary>
    public void UpdateTrackQueryCriteria (Zalsabex.Broker.Api.TrackQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) {
        // The work is queued rather than done on the calling thread, so the method returns before
        // any serialization or sending takes place. clientcx is captured here so the reply can
        // later be routed back through it.
        _cx.PostRequest(delegate(ClientContext clientcx) {
            using (MemoryStream stream = new System.IO.MemoryStream()) {
                // Writes the criteria object into the stream. The meaning of the false flag is not
                // visible here and it is passed the same way by every caller in this class.
                _cx.PutObject(criteria, stream, false);
                // ToArray copies the stream contents, so the payload handed to CallMethod stays
                // valid after the using block disposes the stream. The completion delegate runs
                // later, when the reply arrives.
                _cx.CallMethod(_oid, 758, stream.ToArray(), delegate(Base.Result<byte[]> result) {
                                    if (result.IsSuccess) {
                                        // Decoding starts at the first byte of the reply, and the
                                        // reader advances pos by reference. Only one value is
                                        // read, so nothing after it is examined.
                                        int pos = 0;
                                        byte[] bytes = result.Value;
                                        byte[] ret = Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(bytes, ref pos);
                                        // A null cb_result still lets the reply be decoded but
                                        // discards it. Posting to clientcx delivers the callback
                                        // through that context instead of inside CallMethod's
                                        // completion delegate.
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<byte[]>(ret)); });
                                    } else  {
                                        // On failure nothing is decoded. The failed Result<byte[]>
                                        // is wrapped in a new Result of the declared type so the
                                        // caller receives its own result type carrying the
                                        // original outcome.
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<byte[]>(result)); });
                                    }
                });
            }
        });
  	}
    
    /// <summary>
    /// Mirror of UpdateTrackQueryCriteria: it sends raw bytes and decodes a TrackQueryCriteria
    /// object from the reply.
    /// </summary>
    public void FetchTrackQueryCriteria (byte[] bytes, Base.ResultCallback<Zalsabex.Broker.Api.TrackQueryCriteria> cb_result) {
        _cx.PostRequest(delegate(Eldelin.Concurrency.ClientContext clientcx) {
            using (MemoryStream stream = new System.IO.MemoryStream()) {
                // The byte array goes through WriteByteArray, the counterpart of the ReadByteArray
                // used by the Update methods, rather than through PutObject.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(bytes, stream);
                _cx.CallMethod(_oid, 759, stream.ToArray(), delegate(Base.Result<byte[]> result) {
                                    if (result.IsSuccess) {
                                        int pos = 0;
                                        byte[] bytes0 = result.Value;
                                        // GetObject returns a general object that is cast to the
                                        // expected type. If the decoded object has another type,
                                        // the cast throws InvalidCastException inside the
                                        // completion delegate, before any callback is posted.
                                        Zalsabex.Broker.Api.TrackQueryCriteria ret = (Zalsabex.Broker.Api.TrackQueryCriteria)_cx.GetObject(bytes0, ref pos);
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<Zalsabex.Broker.Api.TrackQueryCriteria>(ret)); });
                                    } else  {
                                        // Same failure path as the Update methods. Only the
                                        // wrapped result type differs.
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<Zalsabex.Broker.Api.TrackQueryCriteria>(result)); });
                                    }
                });
            }
        });
  	}
    
    /// <summary>
    /// Same shape as UpdateTrackQueryCriteria, applied to performer criteria, using its own method
    /// number.
    /// </summary>
    public void UpdatePerformerQueryCriteria (Zalsabex.Broker.Api.PerformerQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) {
        _cx.PostRequest(delegate(ClientContext clientcx) {
            using (MemoryStream stream = new System.IO.MemoryStream()) {
                _cx.PutObject(criteria, stream, false);
                _cx.CallMethod(_oid, 760, stream.ToArray(), delegate(Base.Result<byte[]> result) {
                                    if (result.IsSuccess) {
                                        int pos = 0;
                                        byte[] bytes = result.Value;
                                        byte[] ret = Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(bytes, ref pos);
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<byte[]>(ret)); });
                                    } else  {
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<byte[]>(result)); });
                                    }
                });
            }
        });
  	}
    
    /// <summary>
    /// Counterpart of UpdatePerformerQueryCriteria. Bytes go out and a PerformerQueryCriteria comes
    /// back, decoded with GetObject and cast.
    /// </summary>
    public void FetchPerformerQueryCriteria (byte[] bytes, Base.ResultCallback<Zalsabex.Broker.Api.PerformerQueryCriteria> cb_result) {
        _cx.PostRequest(delegate(Eldelin.Concurrency.ClientContext clientcx) {
            using (MemoryStream stream = new System.IO.MemoryStream()) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(bytes, stream);
                _cx.CallMethod(_oid, 761, stream.ToArray(), delegate(Base.Result<byte[]> result) {
                                    if (result.IsSuccess) {
                                        int pos = 0;
                                        byte[] bytes0 = result.Value;
                                        // A reply that decodes to another type makes this cast
                                        // throw, and in that case no callback is posted.
                                        Zalsabex.Broker.Api.PerformerQueryCriteria ret = (Zalsabex.Broker.Api.PerformerQueryCriteria)_cx.GetObject(bytes0, ref pos);
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<Zalsabex.Broker.Api.PerformerQueryCriteria>(ret)); });
                                    } else  {
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<Zalsabex.Broker.Api.PerformerQueryCriteria>(result)); });
                                    }
                });
            }
        });
  	}
    
    /// <summary>
    /// Same round trip as the other Update methods, for work criteria. Only the argument type and
    /// method number change.
    /// </summary>
    public void UpdateWorkQueryCriteria (Zalsabex.Broker.Api.WorkQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) {
        _cx.PostRequest(delegate(ClientContext clientcx) {
            using (MemoryStream stream = new System.IO.MemoryStream()) {
                _cx.PutObject(criteria, stream, false);
                _cx.CallMethod(_oid, 762, stream.ToArray(), delegate(Base.Result<byte[]> result) {
                                    if (result.IsSuccess) {
                                        int pos = 0;
                                        byte[] bytes = result.Value;
                                        byte[] ret = Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(bytes, ref pos);
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<byte[]>(ret)); });
                                    } else  {
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<byte[]>(result)); });
                                    }
                });
            }
        });
  	}
    
    /// <summary>
    /// Decodes a WorkQueryCriteria from the reply. The local is named bytes0 so it stays apart from
    /// the bytes parameter that was sent.
    /// </summary>
    public void FetchWorkQueryCriteria (byte[] bytes, Base.ResultCallback<Zalsabex.Broker.Api.WorkQueryCriteria> cb_result) {
        _cx.PostRequest(delegate(Eldelin.Concurrency.ClientContext clientcx) {
            using (MemoryStream stream = new System.IO.MemoryStream()) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(bytes, stream);
                _cx.CallMethod(_oid, 763, stream.ToArray(), delegate(Base.Result<byte[]> result) {
                                    if (result.IsSuccess) {
                                        int pos = 0;
                                        byte[] bytes0 = result.Value;
                                        Zalsabex.Broker.Api.WorkQueryCriteria ret = (Zalsabex.Broker.Api.WorkQueryCriteria)_cx.GetObject(bytes0, ref pos);
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<Zalsabex.Broker.Api.WorkQueryCriteria>(ret)); });
                                    } else  {
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<Zalsabex.Broker.Api.WorkQueryCriteria>(result)); });
                                    }
                });
            }
        });
  	}
    
    /// <summary>
    /// Update variant for history criteria. The reply is read as a single byte array from position
    /// zero.
    /// </summary>
    public void UpdateHistoryQueryCriteria (Zalsabex.Broker.Api.HistoryQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) {
        _cx.PostRequest(delegate(ClientContext clientcx) {
            using (MemoryStream stream = new System.IO.MemoryStream()) {
                _cx.PutObject(criteria, stream, false);
                _cx.CallMethod(_oid, 764, stream.ToArray(), delegate(Base.Result<byte[]> result) {
                                    if (result.IsSuccess) {
                                        int pos = 0;
                                        byte[] bytes = result.Value;
                                        byte[] ret = Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(bytes, ref pos);
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<byte[]>(ret)); });
                                    } else  {
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<byte[]>(result)); });
                                    }
                });
            }
        });
  	}
    
    /// <summary>
    /// Fetch variant for history criteria. The caller's bytes are written with WriteByteArray and
    /// the reply is decoded with GetObject.
    /// </summary>
    public void FetchHistoryQueryCriteria (byte[] bytes, Base.ResultCallback<Zalsabex.Broker.Api.HistoryQueryCriteria> cb_result) {
        _cx.PostRequest(delegate(Eldelin.Concurrency.ClientContext clientcx) {
            using (MemoryStream stream = new System.IO.MemoryStream()) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(bytes, stream);
                _cx.CallMethod(_oid, 765, stream.ToArray(), delegate(Base.Result<byte[]> result) {
                                    if (result.IsSuccess) {
                                        int pos = 0;
                                        byte[] bytes0 = result.Value;
                                        Zalsabex.Broker.Api.HistoryQueryCriteria ret = (Zalsabex.Broker.Api.HistoryQueryCriteria)_cx.GetObject(bytes0, ref pos);
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<Zalsabex.Broker.Api.HistoryQueryCriteria>(ret)); });
                                    } else  {
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<Zalsabex.Broker.Api.HistoryQueryCriteria>(result)); });
                                    }
                });
            }
        });
  	}
    
    /// <summary>
    /// Update variant for folder item criteria. Every step matches the other Update methods apart
    /// from the method number.
    /// </summary>
    public void UpdateFolderItemQueryCriteria (Zalsabex.Broker.Api.FolderItemQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) {
        _cx.PostRequest(delegate(ClientContext clientcx) {
            using (MemoryStream stream = new System.IO.MemoryStream()) {
                _cx.PutObject(criteria, stream, false);
                _cx.CallMethod(_oid, 766, stream.ToArray(), delegate(Base.Result<byte[]> result) {
                                    if (result.IsSuccess) {
                                        int pos = 0;
                                        byte[] bytes = result.Value;
                                        byte[] ret = Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(bytes, ref pos);
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<byte[]>(ret)); });
                                    } else  {
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<byte[]>(result)); });
                                    }
                });
            }
        });
  	}
    
    /// <summary>
    /// Fetch variant for folder item criteria, and the last of the paired Update and Fetch methods
    /// in this class.
    /// </summary>
    public void FetchFolderItemQueryCriteria (byte[] bytes, Base.ResultCallback<Zalsabex.Broker.Api.FolderItemQueryCriteria> cb_result) {
        _cx.PostRequest(delegate(Eldelin.Concurrency.ClientContext clientcx) {
            using (MemoryStream stream = new System.IO.MemoryStream()) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(bytes, stream);
                _cx.CallMethod(_oid, 767, stream.ToArray(), delegate(Base.Result<byte[]> result) {
                                    if (result.IsSuccess) {
                                        int pos = 0;
                                        byte[] bytes0 = result.Value;
                                        // The cast ties this method to the FolderItemQueryCriteria
                                        // type. If the reply holds another type, it throws before
                                        // the callback is posted.
                                        Zalsabex.Broker.Api.FolderItemQueryCriteria ret = (Zalsabex.Broker.Api.FolderItemQueryCriteria)_cx.GetObject(bytes0, ref pos);
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<Zalsabex.Broker.Api.FolderItemQueryCriteria>(ret)); });
                                    } else  {
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<Zalsabex.Broker.Api.FolderItemQueryCriteria>(result)); });
                                    }
                });
            }
        });
  	}
    
    /// <summary>
    /// Unlike the criteria methods, this sends three objects in one payload and decodes a
    /// PerformerAlbumsBrowser from the reply.
    /// </summary>
    public void PerformerAlbumsBrowser_Fetch (Zalsabex.Broker.Api.Profile profile, Zalsabex.Broker.Api.PerformerLite performer, Zalsabex.Broker.Api.AlbumBrowserSpec spec, Base.ResultCallback<Zalsabex.Broker.Api.PerformerAlbumsBrowser> cb_result) {
        _cx.PostRequest(delegate(ClientContext clientcx) {
            using (MemoryStream stream = new System.IO.MemoryStream()) {
                // All three arguments are appended to the same stream one after another. The order
                // profile, performer, spec therefore fixes their positions in the payload, and
                // swapping these calls would change what the receiving side reads in each
                // position.
                _cx.PutObject(profile, stream, false);
                _cx.PutObject(performer, stream, false);
                _cx.PutObject(spec, stream, false);
                _cx.CallMethod(_oid, 768, stream.ToArray(), delegate(Base.Result<byte[]> result) {
                                    if (result.IsSuccess) {
                                        int pos = 0;
                                        byte[] bytes = result.Value;
                                        // Only one object is decoded from the reply, starting at
                                        // offset zero.
                                        Zalsabex.Broker.Api.PerformerAlbumsBrowser ret = (Zalsabex.Broker.Api.PerformerAlbumsBrowser)_cx.GetObject(bytes, ref pos);
                                        // Skipped entirely when cb_result is null. The decoded
                                        // browser is then simply dropped.
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<Zalsabex.Broker.Api.PerformerAlbumsBrowser>(ret)); });
                                    } else  {
                                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<Zalsabex.Broker.Api.PerformerAlbumsBrowser>(result)); });
                                    }
                });
            }
        });
  	}

	/// <summary>
	/// Same structure as PerformerAlbumsBrowser_Fetch, but the middle argument is a WorkLite and
	/// the result is a WorkAlbumsBrowser.
	/// </summary>
	public void WorkAlbumsBrowser_Fetch (Zalsabex.Broker.Api.Profile profile, Zalsabex.Broker.Api.WorkLite work, Zalsabex.Broker.Api.AlbumBrowserSpec spec, Base.ResultCallback<Zalsabex.Broker.Api.WorkAlbumsBrowser> cb_result) {
		_cx.PostRequest(delegate(ClientContext clientcx) {
			using (MemoryStream stream = new System.IO.MemoryStream()) {
				// The same write order (profile, the work, spec) places the three values in the
				// payload, and changing it changes what each position carries.
				_cx.PutObject(profile, stream, false);
				_cx.PutObject(work, stream, false);
				_cx.PutObject(spec, stream, false);
				// The reply is handled in this delegate after the stream has already been copied
				// by ToArray, so disposing the stream at the end of the using block does not
				// affect it.
				_cx.CallMethod(_oid, 769, stream.ToArray(), delegate(Base.Result<byte[]> result) {
					if (result.IsSuccess) {
						int pos = 0;
						byte[] bytes = result.Value;
						Zalsabex.Broker.Api.WorkAlbumsBrowser ret = (Zalsabex.Broker.Api.WorkAlbumsBrowser)_cx.GetObject(bytes, ref pos);
						if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<Zalsabex.Broker.Api.WorkAlbumsBrowser>(ret)); });
					} else  {
						// On failure the original result is carried over into the
						// WorkAlbumsBrowser result type without any decoding, just as in every
						// other method here.
						if (cb_result != null) clientcx.Post(delegate() { cb_result(new Base.Result<Zalsabex.Broker.Api.WorkAlbumsBrowser>(result)); });
					}
				});
			}
		});
	}
}
