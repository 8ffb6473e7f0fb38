/*
 * Each method is a client-side stub for a remote call. It writes its arguments into a memory
 * stream and sends the bytes through _cx to the remote object _oid, tagged with a fixed numeric
 * method id. The reply bytes are then turned back into the result type. Every stub does its work
 * inside _cx.CallAsync, and its reply handler hands the outcome to the caller's callback through
 * the client context that CallAsync supplies. Arguments are written in a fixed order, and the
 * remote side must read them in that same order.
 */
using Zalsabex.Broker.Api;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
using Eldelin.Concurrency;

public partial class Eldelin_Broker_Api_Library_Proxy : SharedObject<Eldelin_Broker_Api_Library_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Library {


/// <summary>
/// Sends the genre string and then the profile id under method id 528, and expects a DataList of
/// PerformerWithExtras back.
/// </summary>
public void GetPerformersByFormWithExtras
(
	string genre,
	System.Sooid profileid,
	ResultCallback<DataList<PerformerWithExtras>> cb_result
)
{
	// CallAsync supplies clientcx, so the callback is posted there rather than run on the thread
	// that handles the reply.
	_cx.CallAsync((clientcx) => {
	using (var buf = new System.IO.MemoryStream()) {
		RemotingUtils.WriteString(genre, buf);
		RemotingUtils.WriteSooid(profileid, buf );
	// ToArray returns a new array, so the bytes passed to CallMethod stay valid after the using
	// block disposes the stream.
	_cx.CallMethod(_oid, 528, buf.ToArray(), (Result<byte[]> result) => {
		if (result.IsSuccess) {
			// The reply is read from offset 0, and GetObject advances i past the object it reads;
			// the reply is expected to hold exactly this one object.
			int i = 0;
			var b = result.Value;
			// A direct cast throws InvalidCastException inside the reply handler if the remote
			// side returns an object of another type.
			var ret = (DataList<PerformerWithExtras>) _cx.GetObject(b, ref i);
			// With a null callback the decoded result is simply dropped, and the call still goes
			// to the remote side.
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(ret)));
		} else {
				// On failure the failed byte-array result is passed to the constructor of the
				// callback's result type, so the caller receives the failure instead of a value.
				if (cb_result != null)
			clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(result)));
		}
	});
	}});
}

/// <summary>
/// This overload takes a WorkLite instead of a genre string, and uses method id 538 rather than
/// 543.
/// </summary>
public void GetWorksByForm
(
	WorkLite work,
	System.Sooid profileid,
	ResultCallback<OneBox_WorksByForm> cb_result
)
{
	_cx.CallAsync((clientcx) => {
	using (var buf = new System.IO.MemoryStream()) {
		// The work is written through the remoting context's object serializer rather than as a
		// string, ahead of the profile id.
		_cx.PutObject(work, buf, false);
		RemotingUtils.WriteSooid(profileid, buf );
	_cx.CallMethod(_oid, 538, buf.ToArray(), (Result<byte[]> result) => {
		if (result.IsSuccess) {
			int i = 0;
			var b = result.Value;
			var ret = (OneBox_WorksByForm) _cx.GetObject(b, ref i);
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<OneBox_WorksByForm>(ret)));
		} else {
				if (cb_result != null)
			clientcx.Post(() => cb_result(new Result<OneBox_WorksByForm>(result)));
		}
	});
	}});
}

/// <summary>
/// Uses the same arguments as the WorkLite overload of GetWorksByForm, but method id 539 returns a
/// track list instead.
/// </summary>
public void GetWorkTracksByForm
(
	WorkLite work,
	System.Sooid profileid,
	ResultCallback<DataList<TrackLite>> cb_result
)
{
	_cx.CallAsync((clientcx) => {
	using (var buf = new System.IO.MemoryStream()) {
		_cx.PutObject(work, buf, false);
		RemotingUtils.WriteSooid(profileid, buf );
	_cx.CallMethod(_oid, 539, buf.ToArray(), (Result<byte[]> result) => {
		if (result.IsSuccess) {
			int i = 0;
			var b = result.Value;
			var ret = (DataList<TrackLite>) _cx.GetObject(b, ref i);
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<TrackLite>>(ret)));
		} else {
				if (cb_result != null)
			clientcx.Post(() => cb_result(new Result<DataList<TrackLite>>(result)));
		}
	});
	}});
}

/// <summary>
/// Has the same wire arguments as id 528, but method id 540 yields PerformerLite items rather than
/// PerformerWithExtras.
/// </summary>
public void GetPerformersByForm
(
	string genre,
	System.Sooid profileid,
	ResultCallback<DataList<PerformerLite>> cb_result
)
{
	_cx.CallAsync((clientcx) => {
	using (var buf = new System.IO.MemoryStream()) {
		RemotingUtils.WriteString(genre, buf);
		RemotingUtils.WriteSooid(profileid, buf );
	_cx.CallMethod(_oid, 540, buf.ToArray(), (Result<byte[]> result) => {
		if (result.IsSuccess) {
			int i = 0;
			var b = result.Value;
			var ret = (DataList<PerformerLite>) _cx.GetObject(b, ref i);
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<PerformerLite>>(ret)));
		} else {
				if (cb_result != null)
			clientcx.Post(() => cb_result(new Result<DataList<PerformerLite>>(result)));
		}
	});
	}});
}

/// <summary>
/// Method id 541 returns AlbumLite items, and the overload at id 545 returns AlbumWithExtras.
/// </summary>
public void GetAlbumsByForm
(
	string genre,
	System.Sooid profileid,
	ResultCallback<DataList<AlbumLite>> cb_result
)
{
	_cx.CallAsync((clientcx) => {
	using (var buf = new System.IO.MemoryStream()) {
		RemotingUtils.WriteString(genre, buf);
		RemotingUtils.WriteSooid(profileid, buf );
	_cx.CallMethod(_oid, 541, buf.ToArray(), (Result<byte[]> result) => {
		if (result.IsSuccess) {
			int i = 0;
			var b = result.Value;
			var ret = (DataList<AlbumLite>) _cx.GetObject(b, ref i);
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<AlbumLite>>(ret)));
		} else {
				if (cb_result != null)
			clientcx.Post(() => cb_result(new Result<DataList<AlbumLite>>(result)));
		}
	});
	}});
}

/// <summary>
/// Genre and profile id under method id 542, returning TrackLite items.
/// </summary>
public void GetTracksByForm
(
	string genre,
	System.Sooid profileid,
	ResultCallback<DataList<TrackLite>> cb_result
)
{
	_cx.CallAsync((clientcx) => {
	using (var buf = new System.IO.MemoryStream()) {
		RemotingUtils.WriteString(genre, buf);
		RemotingUtils.WriteSooid(profileid, buf );
	_cx.CallMethod(_oid, 542, buf.ToArray(), (Result<byte[]> result) => {
		if (result.IsSuccess) {
			int i = 0;
			var b = result.Value;
			var ret = (DataList<TrackLite>) _cx.GetObject(b, ref i);
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<TrackLite>>(ret)));
		} else {
				if (cb_result != null)
			clientcx.Post(() => cb_result(new Result<DataList<TrackLite>>(result)));
		}
	});
	}});
}

/// <summary>
/// The genre-string overload uses method id 543 and returns a plain DataList of WorkLite.
/// </summary>
public void GetWorksByForm
(
	string genre,
	System.Sooid profileid,
	ResultCallback<DataList<WorkLite>> cb_result
)
{
	_cx.CallAsync((clientcx) => {
	using (var buf = new System.IO.MemoryStream()) {
		RemotingUtils.WriteString(genre, buf);
		RemotingUtils.WriteSooid(profileid, buf );
	_cx.CallMethod(_oid, 543, buf.ToArray(), (Result<byte[]> result) => {
		if (result.IsSuccess) {
			int i = 0;
			var b = result.Value;
			var ret = (DataList<WorkLite>) _cx.GetObject(b, ref i);
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<WorkLite>>(ret)));
		} else {
				if (cb_result != null)
			clientcx.Post(() => cb_result(new Result<DataList<WorkLite>>(result)));
		}
	});
	}});
}

/// <summary>
/// Method id 544 takes the same arguments and returns the same list type as id 528; the two differ
/// only in their id.
/// </summary>
public void GetPerformerLites
(
	string genre,
	System.Sooid profileid,
	ResultCallback<DataList<PerformerWithExtras>> cb_result
)
{
	_cx.CallAsync((clientcx) => {
	using (var buf = new System.IO.MemoryStream()) {
		RemotingUtils.WriteString(genre, buf);
		RemotingUtils.WriteSooid(profileid, buf );
	_cx.CallMethod(_oid, 544, buf.ToArray(), (Result<byte[]> result) => {
		if (result.IsSuccess) {
			int i = 0;
			var b = result.Value;
			var ret = (DataList<PerformerWithExtras>) _cx.GetObject(b, ref i);
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(ret)));
		} else {
				if (cb_result != null)
			clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(result)));
		}
	});
	}});
}

/// <summary>
/// This overload has the same parameters as the id 541 version except for the callback's element
/// type, so the compiler picks between them by the callback passed.
/// </summary>
public void GetAlbumsByForm
(
	string genre,
	System.Sooid profileid,
	ResultCallback<DataList<AlbumWithExtras>> cb_result
)
{
	_cx.CallAsync((clientcx) => {
	using (var buf = new System.IO.MemoryStream()) {
		RemotingUtils.WriteString(genre, buf);
		RemotingUtils.WriteSooid(profileid, buf );
	_cx.CallMethod(_oid, 545, buf.ToArray(), (Result<byte[]> result) => {
		if (result.IsSuccess) {
			int i = 0;
			var b = result.Value;
			var ret = (DataList<AlbumWithExtras>) _cx.GetObject(b, ref i);
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<AlbumWithExtras>>(ret)));
		} else {
				if (cb_result != null)
			clientcx.Post(() => cb_result(new Result<DataList<AlbumWithExtras>>(result)));
		}
	});
	}});
}

/// <summary>
/// Method id 546 adds a third argument, textsources, to the usual genre and profile id.
/// </summary>
public void GetAlbumsByTerms
(
	string genre,
	System.Sooid profileid,
	string textsources,
	ResultCallback<DataList<AlbumWithExtras>> cb_result
)
{
	_cx.CallAsync((clientcx) => {
	using (var buf = new System.IO.MemoryStream()) {
		RemotingUtils.WriteString(genre, buf);
		RemotingUtils.WriteSooid(profileid, buf );
		// The extra string goes last, after the profile id, matching the order in which the
		// parameters are declared.
		RemotingUtils.WriteString(textsources, buf);
	_cx.CallMethod(_oid, 546, buf.ToArray(), (Result<byte[]> result) => {
		if (result.IsSuccess) {
			int i = 0;
			var b = result.Value;
			var ret = (DataList<AlbumWithExtras>) _cx.GetObject(b, ref i);
			if (cb_result != null)
				clientcx.Post(() => cb_result(new Result<DataList<AlbumWithExtras>>(ret)));
		} else {
				if (cb_result != null)
			clientcx.Post(() => cb_result(new Result<DataList<AlbumWithExtras>>(result)));
		}
	});
	}});
}

}
