/*
 * Forwards each call on the Library interface to a remote object and hands the decoded reply to a
 * caller-supplied callback. Every method posts its work to _cx. There it serialises the arguments
 * into a MemoryStream and calls CallMethod with _oid and a fixed method number. When the reply
 * arrives, it posts the callback through the context given to the Post lambda. The Get methods
 * send a criteria object with PutObject and get back a byte array. The Revise methods send a byte
 * array and get back a criteria object through GetObject. A failed reply is passed on as a Result
 * built from the failure.
 */
using System.IO;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Api {
  public partial class Zalsabex_Broker_Api_Library_Proxy : SharedObject<Zalsabex_Broker_Api_Library_Proxy, RemotingThread>, IReferenceTypeProxy, Library {

  	/// <summary>
  	/// Sends the bytes as remote method 775 and returns the decoded TagItemQueryCriteria. If the
  	/// decoded object is of another type, the cast throws inside the reply handler and cb_result is
  	/// not called.
  	/// </summary>
  	public void ReviseTagItemCriteria (byte[] bytes, ResultCallback<TagItemQueryCriteria> cb_result) {
  		// Nothing is sent before this method returns. The caller learns the outcome only through
  		// cb_result, which may run later.
  		this._cx.Post (clientcx => {
  			using (MemoryStream k = new MemoryStream ()) {
  				// WriteByteArray encodes the argument so that ReadByteArray can decode it. It is
  				// the same encoding that GetPlaylists and the other Get methods expect on their
  				// replies.
  				RemotingUtils.WriteByteArray (bytes, k);
  				// ToArray copies the buffer before the using block disposes the stream. The reply
  				// lambda uses only result, so the disposed stream is never touched.
  				this._cx.CallMethod (this._oid, 775, k.ToArray (), (result) => {
  					if (result.IsSuccess) {
  						// r is the read offset into the reply. It starts at 0 and the reader
  						// advances it by ref. Only one value is read, so its final value is not
  						// used.
  						int r = 0;
  						byte[] v = result.Value;
  						TagItemQueryCriteria ret = (TagItemQueryCriteria)this._cx.GetObject (v, ref r);
  						// When cb_result is null the reply is still decoded but then dropped.
  						// Otherwise the callback is posted through clientcx rather than called
  						// here in the reply handler.
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<TagItemQueryCriteria>((TagItemQueryCriteria)ret)));
  					}
  					else {
  						// On failure nothing is decoded. The new Result is built from the failed
  						// result instead of from a value.
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<TagItemQueryCriteria>(result)));
  					}
  				});
  			}
  		});
  	}
  /// <summary>
  /// Sends the criteria as remote method 776 and returns the reply as a raw byte array.
  /// </summary>
  public void GetPlaylists (PlaylistItemQueryCriteria criteria, ResultCallback<byte[]> cb_result) {
  		this._cx.Post (clientcx => {
  			using (MemoryStream k = new MemoryStream ()) {
  				// The object cast makes PutObject serialise criteria as a plain object. The false
  				// argument is passed the same way by every Get method here.
  				this._cx.PutObject ((object)criteria, k, false);
  				this._cx.CallMethod (this._oid, 776, k.ToArray (), (result) => {
  					if (result.IsSuccess) {
  						int r = 0;
  						byte[] v = result.Value;
  						// Decodes the byte array from offset 0 of the reply. A failed read throws
  						// inside the reply handler, so cb_result never runs.
  						byte[] ret = RemotingUtils.ReadByteArray (v, ref r);
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<byte[]>((byte[])ret)));
  					}
  					else {
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<byte[]>(result)));
  					}
  				});
  			}
  		});
  	}
  /// <summary>
  /// Same pattern as ReviseTagItemCriteria, using method 777 and returning a
  /// PlaylistItemQueryCriteria.
  /// </summary>
  public void RevisePlaylistItemCriteria (byte[] bytes, ResultCallback<PlaylistItemQueryCriteria> cb_result) {
  		this._cx.Post (clientcx => {
  			using (MemoryStream k = new MemoryStream ()) {
  				RemotingUtils.WriteByteArray (bytes, k);
  				this._cx.CallMethod (this._oid, 777, k.ToArray (), (result) => {
  					if (result.IsSuccess) {
  						int r = 0;
  						byte[] v = result.Value;
  						PlaylistItemQueryCriteria ret = (PlaylistItemQueryCriteria)this._cx.GetObject (v, ref r);
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<PlaylistItemQueryCriteria>((PlaylistItemQueryCriteria)ret)));
  					}
  					else {
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<PlaylistItemQueryCriteria>(result)));
  					}
  				});
  			}
  		});
  	}
  /// <summary>
  /// Same pattern as GetPlaylists, using method 778 and an AlbumQueryCriteria.
  /// </summary>
  public void GetAlbums (AlbumQueryCriteria criteria, ResultCallback<byte[]> cb_result) {
  		this._cx.Post (clientcx => {
  			using (MemoryStream k = new MemoryStream ()) {
  				this._cx.PutObject ((object)criteria, k, false);
  				this._cx.CallMethod (this._oid, 778, k.ToArray (), (result) => {
  					if (result.IsSuccess) {
  						int r = 0;
  						byte[] v = result.Value;
  						byte[] ret = RemotingUtils.ReadByteArray (v, ref r);
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<byte[]>((byte[])ret)));
  					}
  					else {
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<byte[]>(result)));
  					}
  				});
  			}
  		});
  	}
  /// <summary>
  /// Sends the bytes as method 779 and decodes an AlbumQueryCriteria from the reply.
  /// </summary>
  public void ReviseAlbumCriteria (byte[] bytes, ResultCallback<AlbumQueryCriteria> cb_result) {
  		this._cx.Post (clientcx => {
  			using (MemoryStream k = new MemoryStream ()) {
  				RemotingUtils.WriteByteArray (bytes, k);
  				this._cx.CallMethod (this._oid, 779, k.ToArray (), (result) => {
  					if (result.IsSuccess) {
  						int r = 0;
  						byte[] v = result.Value;
  						AlbumQueryCriteria ret = (AlbumQueryCriteria)this._cx.GetObject (v, ref r);
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<AlbumQueryCriteria>((AlbumQueryCriteria)ret)));
  					}
  					else {
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<AlbumQueryCriteria>(result)));
  					}
  				});
  			}
  		});
  	}
  /// <summary>
  /// Sends a TrackQueryCriteria as method 780 and returns the raw bytes of the reply.
  /// </summary>
  public void GetTracks (TrackQueryCriteria criteria, ResultCallback<byte[]> cb_result) {
  		this._cx.Post (clientcx => {
  			using (MemoryStream k = new MemoryStream ()) {
  				this._cx.PutObject ((object)criteria, k, false);
  				this._cx.CallMethod (this._oid, 780, k.ToArray (), (result) => {
  					if (result.IsSuccess) {
  						int r = 0;
  						byte[] v = result.Value;
  						byte[] ret = RemotingUtils.ReadByteArray (v, ref r);
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<byte[]>((byte[])ret)));
  					}
  					else {
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<byte[]>(result)));
  					}
  				});
  			}
  		});
  	}
  /// <summary>
  /// Sends the bytes as method 781. The reply must decode to a TrackQueryCriteria or the cast
  /// fails.
  /// </summary>
  public void ReviseTrackCriteria (byte[] bytes, ResultCallback<TrackQueryCriteria> cb_result) {
  		this._cx.Post (clientcx => {
  			using (MemoryStream k = new MemoryStream ()) {
  				RemotingUtils.WriteByteArray (bytes, k);
  				this._cx.CallMethod (this._oid, 781, k.ToArray (), (result) => {
  					if (result.IsSuccess) {
  						int r = 0;
  						byte[] v = result.Value;
  						TrackQueryCriteria ret = (TrackQueryCriteria)this._cx.GetObject (v, ref r);
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<TrackQueryCriteria>((TrackQueryCriteria)ret)));
  					}
  					else {
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<TrackQueryCriteria>(result)));
  					}
  				});
  			}
  		});
  	}
  /// <summary>
  /// Sends a PerformerQueryCriteria as method 782 and returns the raw bytes.
  /// </summary>
  public void GetPerformers (PerformerQueryCriteria criteria, ResultCallback<byte[]> cb_result) {
  		this._cx.Post (clientcx => {
  			using (MemoryStream k = new MemoryStream ()) {
  				this._cx.PutObject ((object)criteria, k, false);
  				this._cx.CallMethod (this._oid, 782, k.ToArray (), (result) => {
  					if (result.IsSuccess) {
  						int r = 0;
  						byte[] v = result.Value;
  						byte[] ret = RemotingUtils.ReadByteArray (v, ref r);
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<byte[]>((byte[])ret)));
  					}
  					else {
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<byte[]>(result)));
  					}
  				});
  			}
  		});
  	}
  /// <summary>
  /// Sends the bytes as method 783 and decodes a PerformerQueryCriteria.
  /// </summary>
  public void RevisePerformerCriteria (byte[] bytes, ResultCallback<PerformerQueryCriteria> cb_result) {
  		this._cx.Post (clientcx => {
  			using (MemoryStream k = new MemoryStream ()) {
  				RemotingUtils.WriteByteArray (bytes, k);
  				this._cx.CallMethod (this._oid, 783, k.ToArray (), (result) => {
  					if (result.IsSuccess) {
  						int r = 0;
  						byte[] v = result.Value;
  						PerformerQueryCriteria ret = (PerformerQueryCriteria)this._cx.GetObject (v, ref r);
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<PerformerQueryCriteria>((PerformerQueryCriteria)ret)));
  					}
  					else {
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<PerformerQueryCriteria>(result)));
  					}
  				});
  			}
  		});
  	}
  /// <summary>
  /// Sends a WorkQueryCriteria as method 784 and returns the raw bytes.
  /// </summary>
  public void GetWorks (WorkQueryCriteria criteria, ResultCallback<byte[]> cb_result) {
  		this._cx.Post (clientcx => {
  			using (MemoryStream k = new MemoryStream ()) {
  				this._cx.PutObject ((object)criteria, k, false);
  				this._cx.CallMethod (this._oid, 784, k.ToArray (), (result) => {
  					if (result.IsSuccess) {
  						int r = 0;
  						byte[] v = result.Value;
  						byte[] ret = RemotingUtils.ReadByteArray (v, ref r);
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<byte[]>((byte[])ret)));
  					}
  					else {
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<byte[]>(result)));
  					}
  				});
  			}
  		});
  	}
  /// <summary>
  /// Sends the bytes as method 785 and decodes a WorkQueryCriteria.
  /// </summary>
  public void ReviseWorkCriteria (byte[] bytes, ResultCallback<WorkQueryCriteria> cb_result) {
  		this._cx.Post (clientcx => {
  			using (MemoryStream k = new MemoryStream ()) {
  				RemotingUtils.WriteByteArray (bytes, k);
  				this._cx.CallMethod (this._oid, 785, k.ToArray (), (result) => {
  					if (result.IsSuccess) {
  						int r = 0;
  						byte[] v = result.Value;
  						WorkQueryCriteria ret = (WorkQueryCriteria)this._cx.GetObject (v, ref r);
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<WorkQueryCriteria>((WorkQueryCriteria)ret)));
  					}
  					else {
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<WorkQueryCriteria>(result)));
  					}
  				});
  			}
  		});
  	}
  /// <summary>
  /// Sends a HistoryQueryCriteria as method 786 and returns the raw bytes. Unlike the other Get
  /// methods, it has no matching Revise method here.
  /// </summary>
  public void GetHistories (HistoryQueryCriteria criteria, ResultCallback<byte[]> cb_result) {
  		this._cx.Post (clientcx => {
  			using (MemoryStream k = new MemoryStream ()) {
  				this._cx.PutObject ((object)criteria, k, false);
  				this._cx.CallMethod (this._oid, 786, k.ToArray (), (result) => {
  					if (result.IsSuccess) {
  						int r = 0;
  						byte[] v = result.Value;
  						// Reads the single byte array the reply carries, starting at offset 0.
  						byte[] ret = RemotingUtils.ReadByteArray (v, ref r);
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<byte[]>((byte[])ret)));
  					}
  					else {
  						// A failure is forwarded as a byte-array Result with no payload decoded.
  						if (cb_result != null) clientcx.Post (() => cb_result (new Result<byte[]>(result)));
  					}
  				});
  			}
  		});
  	}
  } // Zalsabex_Broker_Api_Library_Proxy
} // Zalsabex.Broker.Api
