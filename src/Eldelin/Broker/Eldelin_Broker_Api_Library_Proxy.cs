/*
 * Implements the library interface by forwarding every call through _cx. Each method queues one
 * unit of work with _cx.PostCalls; that work writes the method's arguments into a memory stream in
 * a fixed order and sends the bytes with _cx.CallMethod under the object id _oid and a number
 * unique to that method. When the reply arrives, a successful one is decoded from offset 0 of
 * result.Value, either with _cx.GetObject and a cast or with RemotingUtils.ReadByteArray, and
 * wrapped in a Base.Result; a failed one is wrapped as it stands. Either outcome reaches the
 * caller's callback only through cx.Post, never by a direct call from the reply handler.
 */
using System.IO;

using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker
{
    public partial class Eldelin_Broker_Api_Library_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread> , Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Library
    {
      #region Zalsabex.Broker.Api.Library
        /// <summary>
        /// Sends profileid, criteria and queryparams under number 476 and hands back the decoded
        /// VirtualPerformerLiteQuery; the method itself returns nothing, so the caller learns the
        /// outcome only through cb_result.
        /// </summary>
        void Zalsabex.Broker.Api.Library.GetVirtualPerformerLiteQuery(System.Sooid profileid, Zalsabex.Broker.Api.PerformerQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams, Base.ResultCallback<Zalsabex.Broker.Api.VirtualPerformerLiteQuery > cb_result)
        {
            // The whole exchange, argument encoding included, is handed to PostCalls as one unit
            // of work; the cx it supplies is used below only to deliver the callback, while _cx
            // does the encoding, sending and decoding.
            _cx.PostCalls( cx =>
            {
              // The stream only collects the request bytes; ToArray copies them out before the
              // using block disposes it, so the reply handler never touches the stream.
              using (var memstream = new System.IO.MemoryStream())
              {
                // Arguments are written back to back, so the order profileid, criteria,
                // queryparams is part of the request; reordering these writes or changing an
                // argument's encoder changes the bytes sent under 476.
                RemotingUtils.WriteSooid(profileid, memstream);
        		_cx.PutObject(criteria, memstream);
        		_cx.PutObject(queryparams, memstream);
                // 476 selects the operation on the object _oid. Each method here uses its own
                // number, running from 476 to 486 in declaration order, so a method copied without
                // changing its number would be sent as the other operation.
                _cx.CallMethod(_oid, 476, memstream.ToArray(), (result) =>
                                {
                                    // result.Value is read only on success; on failure the result
                                    // object itself is forwarded below.
                                    if (result.IsSuccess)
                                    {
                                        // The reply holds a single value, so decoding starts at 0
                                        // and the offset that GetObject advances is not read
                                        // again.
                                        int offset = 0;
            var opcopy = result.Value;
            // The cast throws InvalidCastException if the decoded object is of another type, and
            // that exception is raised inside the reply handler instead of reaching cb_result; a
            // null decoded value passes the cast and is delivered as it is.
            var ret = (Zalsabex.Broker.Api.VirtualPerformerLiteQuery )_cx.GetObject(opcopy, ref offset);
            
                                        // A null callback is allowed: the call is still made and
                                        // the reply decoded, but nothing is posted. Posting
                                        // through cx means cb_result runs wherever cx runs posted
                                        // work, not inside the reply handler.
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< Zalsabex.Broker.Api.VirtualPerformerLiteQuery >(ret)));
                                    }
                                    else
                                    {
                                        // On failure nothing is decoded; the typed Result is built
                                        // from the untyped failed result, which is the caller's
                                        // only view of the error.
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< Zalsabex.Broker.Api.VirtualPerformerLiteQuery >(result)));
                                    }
                                });

            }
            
            });

        }

        /// <summary>
        /// Same request shape as the performer query above, with a TrackQueryCriteria in place of
        /// the performer criteria, sent as number 477 and decoded as VirtualTrackLiteQuery.
        /// </summary>
        void Zalsabex.Broker.Api.Library.GetVirtualTrackLiteQuery(System.Sooid profileid, Zalsabex.Broker.Api.TrackQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams, Base.ResultCallback<Zalsabex.Broker.Api.VirtualTrackLiteQuery > cb_result)
        {
            _cx.PostCalls( cx =>
            {
              using (var memstream = new System.IO.MemoryStream())
              {
                // The write order profileid, criteria, queryparams matches the other virtual
                // queries, although the criteria type differs per method.
                RemotingUtils.WriteSooid(profileid, memstream);
        		_cx.PutObject(criteria, memstream);
        		_cx.PutObject(queryparams, memstream);
                _cx.CallMethod(_oid, 477, memstream.ToArray(), (result) =>
                                {
                                    if (result.IsSuccess)
                                    {
                                        int offset = 0;
            var opcopy = result.Value;
            // Decoding and delivery follow the same rules as above: a wrong decoded type throws in
            // the reply handler, and a null callback discards the value.
            var ret = (Zalsabex.Broker.Api.VirtualTrackLiteQuery )_cx.GetObject(opcopy, ref offset);
            
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< Zalsabex.Broker.Api.VirtualTrackLiteQuery >(ret)));
                                    }
                                    else
                                    {
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< Zalsabex.Broker.Api.VirtualTrackLiteQuery >(result)));
                                    }
                                });

            }
            
            });

        }

        /// <summary>
        /// Number 478; the request differs from the two above only in the HistoryQueryCriteria it
        /// serializes, and the reply is cast to VirtualHistoryPlayQuery.
        /// </summary>
        void Zalsabex.Broker.Api.Library.GetVirtualHistoryPlayQuery(System.Sooid profileid, Zalsabex.Broker.Api.HistoryQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams, Base.ResultCallback<Zalsabex.Broker.Api.VirtualHistoryPlayQuery > cb_result)
        {
            _cx.PostCalls( cx =>
            {
              using (var memstream = new System.IO.MemoryStream())
              {
                RemotingUtils.WriteSooid(profileid, memstream);
        		_cx.PutObject(criteria, memstream);
        		_cx.PutObject(queryparams, memstream);
                _cx.CallMethod(_oid, 478, memstream.ToArray(), (result) =>
                                {
                                    if (result.IsSuccess)
                                    {
                                        int offset = 0;
            var opcopy = result.Value;
            var ret = (Zalsabex.Broker.Api.VirtualHistoryPlayQuery )_cx.GetObject(opcopy, ref offset);
            
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< Zalsabex.Broker.Api.VirtualHistoryPlayQuery >(ret)));
                                    }
                                    else
                                    {
                                        // The failure branch builds no value and never reads
                                        // result.Value.
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< Zalsabex.Broker.Api.VirtualHistoryPlayQuery >(result)));
                                    }
                                });

            }
            
            });

        }

        /// <summary>
        /// Unlike the virtual queries, this one takes a Folder and sends no query parameters, so
        /// its request is profileid, folder, criteria under number 479, and the reply is cast to
        /// the generic Query&lt;FolderItem&gt;.
        /// </summary>
        void Zalsabex.Broker.Api.Library.Query(System.Sooid profileid, Zalsabex.Broker.Api.Folder folder, Zalsabex.Broker.Api.FolderItemQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.FolderItem> > cb_result)
        {
            _cx.PostCalls( cx =>
            {
              using (var memstream = new System.IO.MemoryStream())
              {
                RemotingUtils.WriteSooid(profileid, memstream);
        		// folder is written before criteria; swapping the two writes would change the
        		// request even though both go through PutObject.
        		_cx.PutObject(folder, memstream);
        		_cx.PutObject(criteria, memstream);
                _cx.CallMethod(_oid, 479, memstream.ToArray(), (result) =>
                                {
                                    if (result.IsSuccess)
                                    {
                                        int offset = 0;
            var opcopy = result.Value;
            // The cast names the closed generic type, so a decoded Query of another item type
            // fails the cast instead of being converted.
            var ret = (Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.FolderItem> )_cx.GetObject(opcopy, ref offset);
            
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.FolderItem> >(ret)));
                                    }
                                    else
                                    {
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.FolderItem> >(result)));
                                    }
                                });

            }
            
            });

        }

        /// <summary>
        /// Combines the two shapes above: the folder and criteria of Query followed by the
        /// queryparams of the virtual queries, four values in all under number 480, decoded as
        /// VirtualFolderItemQuery.
        /// </summary>
        void Zalsabex.Broker.Api.Library.GetVirtualFolderItemQuery(System.Sooid profileid, Zalsabex.Broker.Api.Folder folder, Zalsabex.Broker.Api.FolderItemQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams, Base.ResultCallback<Zalsabex.Broker.Api.VirtualFolderItemQuery > cb_result)
        {
            _cx.PostCalls( cx =>
            {
              using (var memstream = new System.IO.MemoryStream())
              {
                RemotingUtils.WriteSooid(profileid, memstream);
        		_cx.PutObject(folder, memstream);
        		_cx.PutObject(criteria, memstream);
        		// queryparams goes last, after the three values that Query also sends in the same
        		// order.
        		_cx.PutObject(queryparams, memstream);
                _cx.CallMethod(_oid, 480, memstream.ToArray(), (result) =>
                                {
                                    if (result.IsSuccess)
                                    {
                                        int offset = 0;
            var opcopy = result.Value;
            var ret = (Zalsabex.Broker.Api.VirtualFolderItemQuery )_cx.GetObject(opcopy, ref offset);
            
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< Zalsabex.Broker.Api.VirtualFolderItemQuery >(ret)));
                                    }
                                    else
                                    {
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< Zalsabex.Broker.Api.VirtualFolderItemQuery >(result)));
                                    }
                                });

            }
            
            });

        }

        /// <summary>
        /// First of the methods that take no profileid: the request is just the TagQueryCriteria
        /// under number 481, and the reply is read as a raw byte array instead of an object.
        /// </summary>
        void Zalsabex.Broker.Api.Library.ResolveTagQuery(Zalsabex.Broker.Api.TagQueryCriteria criteria, Base.ResultCallback< byte[] > cb_result)
        {
            _cx.PostCalls( cx =>
            {
              using (var memstream = new System.IO.MemoryStream())
              {
        		// With a single argument, the request body is exactly the bytes PutObject writes
        		// for criteria.
        		_cx.PutObject(criteria, memstream);
                _cx.CallMethod(_oid, 481, memstream.ToArray(), (result) =>
                                {
                                    if (result.IsSuccess)
                                    {
                                        int offset = 0;
            var opcopy = result.Value;
            // ReadByteArray replaces GetObject here, so no cast can fail; the array it returns is
            // what cb_result receives, with no further copy made in this method.
            var ret = RemotingUtils.ReadByteArray(opcopy, ref offset);
            
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< byte[] >(ret)));
                                    }
                                    else
                                    {
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< byte[] >(result)));
                                    }
                                });

            }
            
            });

        }

        /// <summary>
        /// Reverses the types of ResolveTagQuery: a byte array goes out under number 482 and a
        /// TagQueryCriteria object comes back.
        /// </summary>
        void Zalsabex.Broker.Api.Library.DeserializeTagQueryCriteria(byte[] bytes, Base.ResultCallback< Zalsabex.Broker.Api.TagQueryCriteria > cb_result)
        {
            _cx.PostCalls( cx =>
            {
              using (var memstream = new System.IO.MemoryStream())
              {
        		// The array is written with RemotingUtils.WriteByteArray rather than PutObject,
        		// from the same helper class whose ReadByteArray decodes the byte replies above.
        		RemotingUtils.WriteByteArray(bytes, memstream);
                _cx.CallMethod(_oid, 482, memstream.ToArray(), (result) =>
                                {
                                    if (result.IsSuccess)
                                    {
                                        int offset = 0;
            var opcopy = result.Value;
            // A reply whose object is not a TagQueryCriteria makes this cast throw inside the
            // reply handler.
            var ret = (Zalsabex.Broker.Api.TagQueryCriteria )_cx.GetObject(opcopy, ref offset);
            
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< Zalsabex.Broker.Api.TagQueryCriteria >(ret)));
                                    }
                                    else
                                    {
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< Zalsabex.Broker.Api.TagQueryCriteria >(result)));
                                    }
                                });

            }
            
            });

        }

        /// <summary>
        /// Same pattern as ResolveTagQuery for TagItemQueryCriteria under number 483: one object
        /// out, one byte array back.
        /// </summary>
        void Zalsabex.Broker.Api.Library.ResolveTagItemQuery(Zalsabex.Broker.Api.TagItemQueryCriteria criteria, Base.ResultCallback< byte[] > cb_result)
        {
            _cx.PostCalls( cx =>
            {
              using (var memstream = new System.IO.MemoryStream())
              {
        		_cx.PutObject(criteria, memstream);
                _cx.CallMethod(_oid, 483, memstream.ToArray(), (result) =>
                                {
                                    if (result.IsSuccess)
                                    {
                                        int offset = 0;
            var opcopy = result.Value;
            var ret = RemotingUtils.ReadByteArray(opcopy, ref offset);
            
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< byte[] >(ret)));
                                    }
                                    else
                                    {
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< byte[] >(result)));
                                    }
                                });

            }
            
            });

        }

        /// <summary>
        /// Number 484; takes bytes and returns a TagItemQueryCriteria, pairing by type with
        /// ResolveTagItemQuery the way 482 pairs with 481.
        /// </summary>
        void Zalsabex.Broker.Api.Library.DeserializeTagItemQueryCriteria(byte[] bytes, Base.ResultCallback< Zalsabex.Broker.Api.TagItemQueryCriteria > cb_result)
        {
            _cx.PostCalls( cx =>
            {
              using (var memstream = new System.IO.MemoryStream())
              {
        		RemotingUtils.WriteByteArray(bytes, memstream);
                _cx.CallMethod(_oid, 484, memstream.ToArray(), (result) =>
                                {
                                    if (result.IsSuccess)
                                    {
                                        int offset = 0;
            var opcopy = result.Value;
            var ret = (Zalsabex.Broker.Api.TagItemQueryCriteria )_cx.GetObject(opcopy, ref offset);
            
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< Zalsabex.Broker.Api.TagItemQueryCriteria >(ret)));
                                    }
                                    else
                                    {
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< Zalsabex.Broker.Api.TagItemQueryCriteria >(result)));
                                    }
                                });

            }
            
            });

        }

        /// <summary>
        /// Number 485; one PlaylistItemQueryCriteria goes out and a byte array comes back, with the
        /// same null-callback and failure handling as every other method here.
        /// </summary>
        void Zalsabex.Broker.Api.Library.ResolvePlaylistItemQuery(Zalsabex.Broker.Api.PlaylistItemQueryCriteria criteria, Base.ResultCallback< byte[] > cb_result)
        {
            _cx.PostCalls( cx =>
            {
              using (var memstream = new System.IO.MemoryStream())
              {
        		_cx.PutObject(criteria, memstream);
                _cx.CallMethod(_oid, 485, memstream.ToArray(), (result) =>
                                {
                                    if (result.IsSuccess)
                                    {
                                        int offset = 0;
            var opcopy = result.Value;
            var ret = RemotingUtils.ReadByteArray(opcopy, ref offset);
            
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< byte[] >(ret)));
                                    }
                                    else
                                    {
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< byte[] >(result)));
                                    }
                                });

            }
            
            });

        }

        /// <summary>
        /// Number 486, the highest here; bytes go out and a PlaylistItemQueryCriteria comes back,
        /// decoded from offset 0 like every reply in this class.
        /// </summary>
        void Zalsabex.Broker.Api.Library.DeserializePlaylistItemQueryCriteria(byte[] bytes, Base.ResultCallback< Zalsabex.Broker.Api.PlaylistItemQueryCriteria > cb_result)
        {
            _cx.PostCalls( cx =>
            {
              using (var memstream = new System.IO.MemoryStream())
              {
        		RemotingUtils.WriteByteArray(bytes, memstream);
                _cx.CallMethod(_oid, 486, memstream.ToArray(), (result) =>
                                {
                                    if (result.IsSuccess)
                                    {
                                        int offset = 0;
            var opcopy = result.Value;
            // As with the other object replies, a decoded value of another type throws at this
            // cast, and cb_result is then never called.
            var ret = (Zalsabex.Broker.Api.PlaylistItemQueryCriteria )_cx.GetObject(opcopy, ref offset);
            
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< Zalsabex.Broker.Api.PlaylistItemQueryCriteria >(ret)));
                                    }
                                    else
                                    {
                                        if (cb_result != null)
                                            cx.Post( () => cb_result( new Base.Result< Zalsabex.Broker.Api.PlaylistItemQueryCriteria >(result)));
                                    }
                                });

            }
            
            });

        }
      #endregion
    }
}
