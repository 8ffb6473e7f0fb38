/*
 * Exposes a set of asynchronous query methods that run on a remote object and deliver the answer
 * through a callback. Each method captures the caller's ClientContext, writes its arguments in a
 * fixed order into a memory stream, and passes the bytes with _oid and a numeric method id to
 * _cx.CallMethod. When the call completes, a successful reply is decoded with _cx.GetObject into a
 * typed DataList, while a failed one is wrapped as a failure. Either way, the result is posted
 * back through the captured context to cb_result. None of the methods return anything or block;
 * every outcome arrives through the callback.
 */
using Base;
using Zalsabex.Concurrency;

public partial class Zalsabex_Broker_Api_Library_Proxy : Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Library {

	/// <summary>
	/// Writes genre then profileid and sends them as call 696, with the reply read as a DataList of
	/// PerformerWithExtras. The other methods in this class follow the same steps and differ only
	/// in their arguments, their id and their result type.
	/// </summary>
	public void GetPerformersByGenreAsync(ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result, string genre, Sooid profileid)
	{
		// The context is captured here, on the calling thread, before the request goes out,
		// because the completion delegate may run elsewhere; posting through clientcx brings the
		// callback back to where the call began.
		ClientContext clientcx = ClientContext.Capture();
		// Arguments go into the stream in the order the remote side must read them, so swapping
		// two write calls or inserting a new one changes the wire layout of this call.
		using (var s = new System.IO.MemoryStream()) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString (genre, s);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid (profileid, s);
			// ToArray copies the bytes out before CallMethod is called, so disposing the stream
			// when the using block ends does not touch the request. If cb_result is null the
			// request is still sent and its reply is decoded and then dropped.
			_cx.CallMethod (_oid, 696, s.ToArray(), delegate(Result<byte[]> result) {
				if (result.IsSuccess) {
					// The read offset starts at 0 and is passed by ref, so GetObject decodes the
					// reply from its first byte.
					var i = 0;
					var b = result.Value;
					// If the decoded object is not this DataList type, the cast throws inside the
					// completion delegate and cb_result is never called.
					var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>)_cx.GetObject(b, ref i);
					// Success is handed over with Post rather than by a direct call, so cb_result
					// runs in the captured client context.
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> (ret));
					});
				} else {
					// The failure result is built from the failed byte result itself, so whatever
					// it carries reaches the caller in place of a value.
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> (result));
					});
				}
			});
		}
	}

	/// <summary>
	/// Same argument layout as call 696, but sent as call 697 and decoded as a DataList of
	/// AlbumWithExtras.
	/// </summary>
	public void GetAlbumsByGenreAsync(ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>> cb_result, string genre, Sooid profileid)
	{
		ClientContext clientcx = ClientContext.Capture();
		using (var s = new System.IO.MemoryStream()) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString (genre, s);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid (profileid, s);
			_cx.CallMethod (_oid, 697, s.ToArray(), delegate(Result<byte[]> result) {
				if (result.IsSuccess) {
					var i = 0;
					var b = result.Value;
					var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>)_cx.GetObject(b, ref i);
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>> (ret));
					});
				} else {
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>> (result));
					});
				}
			});
		}
	}

	/// <summary>
	/// Call 698 takes three arguments: genre, profileid and textsources, in that order.
	/// </summary>
	public void GetRecentlyPlayedByGenreAsync(ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>> cb_result, string genre, Sooid profileid, string textsources)
	{
		ClientContext clientcx = ClientContext.Capture();
		using (var s = new System.IO.MemoryStream()) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString (genre, s);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid (profileid, s);
			// textsources is written last, after profileid, so it is the third field the remote
			// side reads.
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString (textsources, s);
			_cx.CallMethod (_oid, 698, s.ToArray(), delegate(Result<byte[]> result) {
				if (result.IsSuccess) {
					var i = 0;
					var b = result.Value;
					var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>)_cx.GetObject(b, ref i);
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>> (ret));
					});
				} else {
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>> (result));
					});
				}
			});
		}
	}

	/// <summary>
	/// Call 699 writes the same genre and profileid pair as call 697 and also returns
	/// AlbumWithExtras; only the id tells the two apart.
	/// </summary>
	public void GetAlbumsAsync(ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>> cb_result, string genre, Sooid profileid)
	{
		ClientContext clientcx = ClientContext.Capture();
		using (var s = new System.IO.MemoryStream()) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString (genre, s);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid (profileid, s);
			_cx.CallMethod (_oid, 699, s.ToArray(), delegate(Result<byte[]> result) {
				if (result.IsSuccess) {
					var i = 0;
					var b = result.Value;
					var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>)_cx.GetObject(b, ref i);
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>> (ret));
					});
				} else {
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>> (result));
					});
				}
			});
		}
	}

	/// <summary>
	/// Call 700 takes genre and profileid; the overload below adds language preferences and uses a
	/// separate id.
	/// </summary>
	public void GetPerformersAsync(ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result, string genre, Sooid profileid)
	{
		ClientContext clientcx = ClientContext.Capture();
		using (var s = new System.IO.MemoryStream()) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString (genre, s);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid (profileid, s);
			_cx.CallMethod (_oid, 700, s.ToArray(), delegate(Result<byte[]> result) {
				if (result.IsSuccess) {
					var i = 0;
					var b = result.Value;
					var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>)_cx.GetObject(b, ref i);
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> (ret));
					});
				} else {
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> (result));
					});
				}
			});
		}
	}

	/// <summary>
	/// Call 701 is the GetPerformersAsync overload that also sends languagePreferences. A null list
	/// throws at the Count read, before any request is sent.
	/// </summary>
	public void GetPerformersAsync(ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result, string genre, Sooid profileid, System.Collections.Generic.IList<string> languagePreferences)
	{
		ClientContext clientcx = ClientContext.Capture();
		using (var s = new System.IO.MemoryStream()) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString (genre, s);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid (profileid, s);
			// The list goes between BeginLengthPrefix and EndLengthPrefix, and the marker returned
			// here must be passed to EndLengthPrefix to close the same block.
			var slen = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(s);
			// The count is written before the items, so a list with two entries becomes the
			// integer 2 followed by two strings; an empty list is just the integer 0.
			Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger (languagePreferences.Count, s);
			foreach (var tmp50 in languagePreferences) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteString (tmp50, s);
			}
			// Closing the prefix must come after the last item and before ToArray, or the block is
			// not finished when the bytes are copied.
			Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(s, slen);
			_cx.CallMethod (_oid, 701, s.ToArray(), delegate(Result<byte[]> result) {
				if (result.IsSuccess) {
					var i = 0;
					var b = result.Value;
					var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>)_cx.GetObject(b, ref i);
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> (ret));
					});
				} else {
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> (result));
					});
				}
			});
		}
	}

	/// <summary>
	/// Call 702 uses the genre and profileid layout and decodes a DataList of OneBox_WorksByForm.
	/// </summary>
	public void GetOneboxWorksByFormAsync(ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_WorksByForm>> cb_result, string genre, Sooid profileid)
	{
		ClientContext clientcx = ClientContext.Capture();
		using (var s = new System.IO.MemoryStream()) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString (genre, s);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid (profileid, s);
			_cx.CallMethod (_oid, 702, s.ToArray(), delegate(Result<byte[]> result) {
				if (result.IsSuccess) {
					var i = 0;
					var b = result.Value;
					var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_WorksByForm>)_cx.GetObject(b, ref i);
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_WorksByForm>> (ret));
					});
				} else {
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_WorksByForm>> (result));
					});
				}
			});
		}
	}

	/// <summary>
	/// Call 703 has no genre argument; profileid comes first, then localtime as a DateTime.
	/// </summary>
	public void GetMixedContentAsync(ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>> cb_result, Sooid profileid, System.DateTime localtime)
	{
		ClientContext clientcx = ClientContext.Capture();
		using (var s = new System.IO.MemoryStream()) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid (profileid, s);
			// localtime is written with WriteDateTime; the string overload below writes it with
			// WriteString and uses another id, so the two forms never share a call number.
			Zalsabex.Broker.Remoting.RemotingUtils.WriteDateTime (localtime, s);
			_cx.CallMethod (_oid, 703, s.ToArray(), delegate(Result<byte[]> result) {
				if (result.IsSuccess) {
					var i = 0;
					var b = result.Value;
					var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>)_cx.GetObject(b, ref i);
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>> (ret));
					});
				} else {
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>> (result));
					});
				}
			});
		}
	}

	/// <summary>
	/// Call 704 extends the DateTime form of GetMixedContentAsync with a list of language
	/// preferences. The list is framed the same way as in call 701.
	/// </summary>
	public void GetMixedContentAsync(ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>> cb_result, Sooid profileid, System.DateTime localtime, System.Collections.Generic.IList<string> languagePreferences)
	{
		ClientContext clientcx = ClientContext.Capture();
		using (var s = new System.IO.MemoryStream()) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid (profileid, s);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteDateTime (localtime, s);
			// The list block comes after profileid and localtime, so those two fields keep the
			// same positions as in call 703.
			var slen = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(s);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger (languagePreferences.Count, s);
			foreach (var tmp51 in languagePreferences) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteString (tmp51, s);
			}
			Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(s, slen);
			_cx.CallMethod (_oid, 704, s.ToArray(), delegate(Result<byte[]> result) {
				if (result.IsSuccess) {
					var i = 0;
					var b = result.Value;
					var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>)_cx.GetObject(b, ref i);
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>> (ret));
					});
				} else {
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>> (result));
					});
				}
			});
		}
	}

	/// <summary>
	/// Call 705 takes localtime as a string, and C# overload resolution chooses it when the caller
	/// passes a string rather than a DateTime.
	/// </summary>
	public void GetMixedContentAsync(ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>> cb_result, Sooid profileid, string localtime)
	{
		ClientContext clientcx = ClientContext.Capture();
		using (var s = new System.IO.MemoryStream()) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid (profileid, s);
			// The string is sent as given; this method does not parse or check it.
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString (localtime, s);
			// The reply is decoded into the same DataList of Mix as the other two
			// GetMixedContentAsync overloads, so callers handle all three the same way.
			_cx.CallMethod (_oid, 705, s.ToArray(), delegate(Result<byte[]> result) {
				if (result.IsSuccess) {
					var i = 0;
					var b = result.Value;
					var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>)_cx.GetObject(b, ref i);
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>> (ret));
					});
				} else {
					if(cb_result != null) clientcx.Post (delegate() {
							cb_result (new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Mix>> (result));
					});
				}
			});
		}
	}
} //class
