/*
 * Forwards get and set requests for six kinds of query criteria (album, track, performer, work,
 * history and folder item) to a remote object through _cx, addressed by _oid plus a per-method
 * number. Each Get method serializes a criteria object with _cx.PutObject and expects a byte array
 * back. Each Set method sends a byte array and rebuilds a criteria object with _cx.GetObject.
 * Replies arrive in the lambda passed to CallMethod, and every outcome, success or failure,
 * reaches the caller by posting cb_result through the caller's ClientContext.
 */
namespace Eldelin.Broker.Api {
	using System.IO;
	using Zalsabex.Broker;
	using Zalsabex.Broker.Remoting;
	using Eldelin.Concurrency;
	using Base = global::Base;

	public partial class Eldelin_Broker_Api_Library_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy,RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Library {
		/// <summary>
		/// Sends the criteria object and hands back the byte array the remote side returns. Number
		/// 487 pairs with 488 in CallSetAlbumCriteria, and the later pairs keep the same odd-get,
		/// even-set numbering up to 497 and 498.
		/// </summary>
		void CallGetAlbumCriteria(ClientContext clientcx, AlbumQueryCriteria criteria, Base::ResultCallback<byte[]> cb_result) {
			using (MemoryStream w = new MemoryStream()) {
				// PutObject fills w before the call, and w.ToArray() takes a copy of its bytes.
				// Disposing w at the end of the using block therefore does not affect the request,
				// even if the reply comes later.
				_cx.PutObject(criteria, w, false);
				_cx.CallMethod(_oid,487, w.ToArray(), (result => {
					if (result.IsSuccess) {
						// The reply payload is read from its first byte. ReadByteArray moves
						// offset past the array, and nothing after it is examined.
						int offset= 0;
						byte[] data = result.Value;
						byte[] ret = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(data, ref offset);
						// Posting through clientcx runs cb_result via the caller's context instead
						// of directly inside the reply handler. If cb_result is null, the remote
						// call is still made and the reply is dropped.
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<byte[]>(ret)));
					}
					else {
						// A failed reply is wrapped in a result of the callback's type, so the
						// caller gets the failure in place of a value.
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<byte[]>(result)));
					}
				}));
			}
		}

		/// <summary>
		/// Set methods send the caller's byte array, written with WriteByteArray, rather than an
		/// object, and expect a criteria object back under number 488.
		/// </summary>
		void CallSetAlbumCriteria(ClientContext clientcx, byte[] bytes, Base::ResultCallback<AlbumQueryCriteria> cb_result) {
			using (MemoryStream w = new MemoryStream()) {
				global::Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(bytes, w);
				_cx.CallMethod(_oid,488, w.ToArray(), (result => {
					if (result.IsSuccess) {
						int offset= 0;
						byte[] data = result.Value;
						// The cast is checked at run time. A null object passes through as null.
						// An object of another type throws InvalidCastException inside the reply
						// handler, so cb_result is never posted.
						AlbumQueryCriteria ret = (AlbumQueryCriteria)_cx.GetObject(data, ref offset);
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<AlbumQueryCriteria>(ret)));
					}
					else {
						// Failure handling matches the Get side, but the failure is wrapped as a
						// result of AlbumQueryCriteria.
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<AlbumQueryCriteria>(result)));
					}
				}));
			}
		}

		/// <summary>
		/// Same flow as CallGetAlbumCriteria, with a TrackQueryCriteria argument and method number
		/// 489.
		/// </summary>
		void CallGetMusicCriteria(ClientContext clientcx, TrackQueryCriteria criteria, Base::ResultCallback<byte[]> cb_result) {
			using (MemoryStream w = new MemoryStream()) {
				_cx.PutObject(criteria, w, false);
				_cx.CallMethod(_oid,489, w.ToArray(), (result => {
					if (result.IsSuccess) {
						int offset= 0;
						byte[] data = result.Value;
						byte[] ret = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(data, ref offset);
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<byte[]>(ret)));
					}
					else {
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<byte[]>(result)));
					}
				}));
			}
		}

		/// <summary>
		/// Counterpart of CallGetMusicCriteria under number 490. The decoded object is cast to
		/// TrackQueryCriteria, so the reply must hold that type.
		/// </summary>
		void CallSetMusicCriteria(ClientContext clientcx, byte[] bytes, Base::ResultCallback<TrackQueryCriteria> cb_result) {
			using (MemoryStream w = new MemoryStream()) {
				global::Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(bytes, w);
				_cx.CallMethod(_oid,490, w.ToArray(), (result => {
					if (result.IsSuccess) {
						int offset= 0;
						byte[] data = result.Value;
						TrackQueryCriteria ret = (TrackQueryCriteria)_cx.GetObject(data, ref offset);
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<TrackQueryCriteria>(ret)));
					}
					else {
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<TrackQueryCriteria>(result)));
					}
				}));
			}
		}

		/// <summary>
		/// Performer criteria use 491 for the get call and 492 for the set call.
		/// </summary>
		void CallGetPerformerCriteria(ClientContext clientcx, PerformerQueryCriteria criteria, Base::ResultCallback<byte[]> cb_result) {
			using (MemoryStream w = new MemoryStream()) {
				_cx.PutObject(criteria, w, false);
				_cx.CallMethod(_oid,491, w.ToArray(), (result => {
					if (result.IsSuccess) {
						int offset= 0;
						byte[] data = result.Value;
						byte[] ret = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(data, ref offset);
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<byte[]>(ret)));
					}
					else {
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<byte[]>(result)));
					}
				}));
			}
		}

		void CallSetPerformerCriteria(ClientContext clientcx, byte[] bytes, Base::ResultCallback<PerformerQueryCriteria> cb_result) {
			using (MemoryStream w = new MemoryStream()) {
				global::Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(bytes, w);
				// The request carries only the written byte array; no object is serialized with
				// PutObject here.
				_cx.CallMethod(_oid,492, w.ToArray(), (result => {
					if (result.IsSuccess) {
						int offset= 0;
						byte[] data = result.Value;
						// A reply object that is not a PerformerQueryCriteria throws at this cast,
						// and the caller is not notified.
						PerformerQueryCriteria ret = (PerformerQueryCriteria)_cx.GetObject(data, ref offset);
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<PerformerQueryCriteria>(ret)));
					}
					else {
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<PerformerQueryCriteria>(result)));
					}
				}));
			}
		}

		/// <summary>
		/// Work criteria use 493 for the get call and 494 for the set call.
		/// </summary>
		void CallGetWorkCriteria(ClientContext clientcx, WorkQueryCriteria criteria, Base::ResultCallback<byte[]> cb_result) {
			using (MemoryStream w = new MemoryStream()) {
				_cx.PutObject(criteria, w, false);
				_cx.CallMethod(_oid,493, w.ToArray(), (result => {
					if (result.IsSuccess) {
						int offset= 0;
						byte[] data = result.Value;
						byte[] ret = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(data, ref offset);
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<byte[]>(ret)));
					}
					else {
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<byte[]>(result)));
					}
				}));
			}
		}

		void CallSetWorkCriteria(ClientContext clientcx, byte[] bytes, Base::ResultCallback<WorkQueryCriteria> cb_result) {
			using (MemoryStream w = new MemoryStream()) {
				global::Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(bytes, w);
				_cx.CallMethod(_oid,494, w.ToArray(), (result => {
					if (result.IsSuccess) {
						int offset= 0;
						byte[] data = result.Value;
						// The same run-time cast rule applies here: null passes through, and any
						// other type throws before the post.
						WorkQueryCriteria ret = (WorkQueryCriteria)_cx.GetObject(data, ref offset);
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<WorkQueryCriteria>(ret)));
					}
					else {
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<WorkQueryCriteria>(result)));
					}
				}));
			}
		}

		/// <summary>
		/// History criteria use 495 for the get call and 496 for the set call.
		/// </summary>
		void CallGetHistoryCriteria(ClientContext clientcx, HistoryQueryCriteria criteria, Base::ResultCallback<byte[]> cb_result) {
			using (MemoryStream w = new MemoryStream()) {
				_cx.PutObject(criteria, w, false);
				_cx.CallMethod(_oid,495, w.ToArray(), (result => {
					if (result.IsSuccess) {
						int offset= 0;
						byte[] data = result.Value;
						// As in the other Get methods, offset starts at zero and only the leading
						// byte array of the reply is used.
						byte[] ret = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(data, ref offset);
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<byte[]>(ret)));
					}
					else {
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<byte[]>(result)));
					}
				}));
			}
		}

		void CallSetHistoryCriteria(ClientContext clientcx, byte[] bytes, Base::ResultCallback<HistoryQueryCriteria> cb_result) {
			using (MemoryStream w = new MemoryStream()) {
				global::Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(bytes, w);
				_cx.CallMethod(_oid,496, w.ToArray(), (result => {
					if (result.IsSuccess) {
						int offset= 0;
						byte[] data = result.Value;
						HistoryQueryCriteria ret = (HistoryQueryCriteria)_cx.GetObject(data, ref offset);
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<HistoryQueryCriteria>(ret)));
					}
					else {
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<HistoryQueryCriteria>(result)));
					}
				}));
			}
		}

		/// <summary>
		/// Folder criteria use FolderItemQueryCriteria under 497 and 498, the highest numbers among
		/// these methods.
		/// </summary>
		void CallGetFolderCriteria(ClientContext clientcx, FolderItemQueryCriteria criteria, Base::ResultCallback<byte[]> cb_result) {
			using (MemoryStream w = new MemoryStream()) {
				_cx.PutObject(criteria, w, false);
				_cx.CallMethod(_oid,497, w.ToArray(), (result => {
					if (result.IsSuccess) {
						int offset= 0;
						byte[] data = result.Value;
						byte[] ret = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(data, ref offset);
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<byte[]>(ret)));
					}
					else {
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<byte[]>(result)));
					}
				}));
			}
		}

		void CallSetFolderCriteria(ClientContext clientcx, byte[] bytes, Base::ResultCallback<FolderItemQueryCriteria> cb_result) {
			using (MemoryStream w = new MemoryStream()) {
				global::Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(bytes, w);
				_cx.CallMethod(_oid,498, w.ToArray(), (result => {
					if (result.IsSuccess) {
						int offset= 0;
						byte[] data = result.Value;
						// The folder reply must decode to a FolderItemQueryCriteria, or the cast
						// throws inside the reply handler.
						FolderItemQueryCriteria ret = (FolderItemQueryCriteria)_cx.GetObject(data, ref offset);
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<FolderItemQueryCriteria>(ret)));
					}
					else {
						// Every branch posts the result only when cb_result is set, so a call
						// without a callback completes with no notification.
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<FolderItemQueryCriteria>(result)));
					}
				}));
			}
		}
	}
}
