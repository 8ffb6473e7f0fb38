public partial class Eldelin_Broker_Api_Library_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Library
{
    public void VirtualHistoryPlay(System.Sooid profileid, Zalsabex.Broker.Api.HistoryQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams, Base.ResultCallback<Zalsabex.Broker.Api.VirtualHistoryPlayQuery> cb_result)
    {
        // The work is queued through _cx.Post instead of running inline, so writing the arguments
        // and starting the remote call happen inside that context. The clientcx handed to the
        // lambda is kept so the result can be posted back to it later.
        _cx.Post(((Eldelin.Concurrency.ClientContext clientcx) => {
            // The stream lives only while the arguments are written. Because k.ToArray() copies
            // its contents before CallMethod runs, disposing the stream at the end of the using
            // block does not touch the buffer, and the reply callback can run after disposal.
            using (System.IO.MemoryStream k = new System.IO.MemoryStream())
            {
                // Write order is part of the payload's layout: profile id, then criteria, then
                // queryparams. Reordering these lines without the receiving side reading in the
                // same order would put values into the wrong parameters.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(((System.Sooid)(profileid)), k);
                _cx.PutObject(criteria, k, false);
                _cx.PutObject(queryparams, k, false);
                // Across the file the literal runs from 747 to 757 in method order. Besides the
                // written arguments and the decoded result type, it is the only thing that differs
                // between the calls. The lambda runs once CallMethod reports a reply or a failure.
                _cx.CallMethod(_oid, 747, k.ToArray(), ((Base.Result<byte[]> result) => {
                    if (((Base.Result)(result)).IsSuccess)
                    {
                        // r is the read offset into the reply. Starting at 0 takes the result from
                        // the first bytes, and GetObject advances r by what it consumed.
                        int r = 0;
                        byte[] v = result.Value;
                        // This is an explicit cast, so a reply that decodes to some other type
                        // throws InvalidCastException here, inside the reply callback, and
                        // cb_result is never called. A null decode passes through as null.
                        Zalsabex.Broker.Api.VirtualHistoryPlayQuery ret = ((Zalsabex.Broker.Api.VirtualHistoryPlayQuery)(_cx.GetObject(v, ref r)));
                        // A null callback is allowed: the remote call is still made and the reply
                        // decoded, and the result is then dropped.
                        if (((object)(cb_result) != null))
                        {
                            // The callback is posted to clientcx rather than invoked directly, so
                            // the caller's code runs in its own context and not on whatever thread
                            // delivered the reply. ret is captured by the closure and stays fixed
                            // once decoded.
                            clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.VirtualHistoryPlayQuery>(ret)));
                        }
                    }
                    else
                    {
                        // On failure nothing is decoded. The untyped Result is wrapped in a Result
                        // of the callback's type, so the caller receives the failure instead of a
                        // value.
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.VirtualHistoryPlayQuery>(((Base.Result)(result)))));
                        }
                    }
                }));
            }
        }));
    }
    /// <summary>
    /// Makes the same round trip as VirtualHistoryPlay, but sends a folder with its item criteria
    /// and no query parameters, and expects a Query of FolderItem in return. It returns before the
    /// reply arrives, and the outcome comes only through cb_result.
    /// </summary>
    public void VirtualPlay(System.Sooid profileid, Zalsabex.Broker.Api.Folder folder, Zalsabex.Broker.Api.FolderItemQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.FolderItem>> cb_result)
    {
        _cx.Post(((Eldelin.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream k = new System.IO.MemoryStream())
            {
                // The arguments go out in this order: profile id, folder, criteria.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(((System.Sooid)(profileid)), k);
                _cx.PutObject(folder, k, false);
                _cx.PutObject(criteria, k, false);
                _cx.CallMethod(_oid, 748, k.ToArray(), ((Base.Result<byte[]> result) => {
                    if (((Base.Result)(result)).IsSuccess)
                    {
                        int r = 0;
                        byte[] v = result.Value;
                        // The decoded object must be a Query of FolderItem; anything else fails
                        // the cast inside the reply callback, and the caller hears nothing.
                        Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.FolderItem> ret = ((Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.FolderItem>)(_cx.GetObject(v, ref r)));
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.FolderItem>>(ret)));
                        }
                    }
                    else
                    {
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.FolderItem>>(((Base.Result)(result)))));
                        }
                    }
                }));
            }
        }));
    }
    /// <summary>
    /// Combines the two calls above: it sends folder and criteria as VirtualPlay does, plus the
    /// VirtualQueryParameters that VirtualHistoryPlay also sends. The answer is a
    /// VirtualFolderItemQuery.
    /// </summary>
    public void VirtualFolderItemPlay(System.Sooid profileid, Zalsabex.Broker.Api.Folder folder, Zalsabex.Broker.Api.FolderItemQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams, Base.ResultCallback<Zalsabex.Broker.Api.VirtualFolderItemQuery> cb_result)
    {
        _cx.Post(((Eldelin.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream k = new System.IO.MemoryStream())
            {
                // Four values are written in this order: profile id, folder, criteria,
                // queryparams. queryparams comes last, as it does in VirtualHistoryPlay.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(((System.Sooid)(profileid)), k);
                _cx.PutObject(folder, k, false);
                _cx.PutObject(criteria, k, false);
                _cx.PutObject(queryparams, k, false);
                _cx.CallMethod(_oid, 749, k.ToArray(), ((Base.Result<byte[]> result) => {
                    if (((Base.Result)(result)).IsSuccess)
                    {
                        int r = 0;
                        byte[] v = result.Value;
                        // This decodes and casts the same way as the two play methods above, with
                        // the same failure when the type does not match.
                        Zalsabex.Broker.Api.VirtualFolderItemQuery ret = ((Zalsabex.Broker.Api.VirtualFolderItemQuery)(_cx.GetObject(v, ref r)));
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.VirtualFolderItemQuery>(ret)));
                        }
                    }
                    else
                    {
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.VirtualFolderItemQuery>(((Base.Result)(result)))));
                        }
                    }
                }));
            }
        }));
    }
    /// <summary>
    /// Going by the code, this turns an object into bytes. The TagQueryCriteria is written with
    /// PutObject, and the reply is read with ReadByteArray, so the callback receives a byte array.
    /// SerializeTagQueryCriteria below does the reverse.
    /// </summary>
    public void DeserializeTagQueryCriteria(Zalsabex.Broker.Api.TagQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result)
    {
        _cx.Post(((Eldelin.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream k = new System.IO.MemoryStream())
            {
                // The criteria object is the whole payload. Unlike the play methods, no profile id
                // is written.
                _cx.PutObject(criteria, k, false);
                _cx.CallMethod(_oid, 750, k.ToArray(), ((Base.Result<byte[]> result) => {
                    if (((Base.Result)(result)).IsSuccess)
                    {
                        int r = 0;
                        byte[] v = result.Value;
                        // ret is the array ReadByteArray decodes starting at offset 0 of the
                        // reply, not the raw reply v itself.
                        byte[] ret = Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(v, ref r);
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<byte[]>(ret)));
                        }
                    }
                    else
                    {
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<byte[]>(((Base.Result)(result)))));
                        }
                    }
                }));
            }
        }));
    }
    /// <summary>
    /// Reverses DeserializeTagQueryCriteria: it takes bytes, sends them with WriteByteArray, and
    /// decodes the reply with GetObject into a TagQueryCriteria. Whether feeding in bytes from the
    /// other method gives back an equal object depends on the remote side.
    /// </summary>
    public void SerializeTagQueryCriteria(byte[] bytes, Base.ResultCallback<Zalsabex.Broker.Api.TagQueryCriteria> cb_result)
    {
        _cx.Post(((Eldelin.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream k = new System.IO.MemoryStream())
            {
                // The byte array is the only argument written.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(bytes, k);
                _cx.CallMethod(_oid, 751, k.ToArray(), ((Base.Result<byte[]> result) => {
                    if (((Base.Result)(result)).IsSuccess)
                    {
                        int r = 0;
                        byte[] v = result.Value;
                        // A reply that does not decode to a TagQueryCriteria throws at this cast,
                        // and cb_result is not called.
                        Zalsabex.Broker.Api.TagQueryCriteria ret = ((Zalsabex.Broker.Api.TagQueryCriteria)(_cx.GetObject(v, ref r)));
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.TagQueryCriteria>(ret)));
                        }
                    }
                    else
                    {
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.TagQueryCriteria>(((Base.Result)(result)))));
                        }
                    }
                }));
            }
        }));
    }
    /// <summary>
    /// Turns a TagItemQueryCriteria into bytes, with the same shape as the tag method above. It is
    /// paired with SerializeTagItemQueryCriteria, which decodes bytes back into this type.
    /// </summary>
    public void DeserializeTagItemQueryCriteria(Zalsabex.Broker.Api.TagItemQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result)
    {
        _cx.Post(((Eldelin.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream k = new System.IO.MemoryStream())
            {
                // Only the criteria object is sent; there is no id or folder.
                _cx.PutObject(criteria, k, false);
                _cx.CallMethod(_oid, 752, k.ToArray(), ((Base.Result<byte[]> result) => {
                    if (((Base.Result)(result)).IsSuccess)
                    {
                        int r = 0;
                        byte[] v = result.Value;
                        // The reply is read as a byte array from offset 0, and that array is what
                        // the callback receives.
                        byte[] ret = Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(v, ref r);
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<byte[]>(ret)));
                        }
                    }
                    else
                    {
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<byte[]>(((Base.Result)(result)))));
                        }
                    }
                }));
            }
        }));
    }
    /// <summary>
    /// Takes bytes and returns a TagItemQueryCriteria decoded from the reply. It is the counterpart
    /// of DeserializeTagItemQueryCriteria.
    /// </summary>
    public void SerializeTagItemQueryCriteria(byte[] bytes, Base.ResultCallback<Zalsabex.Broker.Api.TagItemQueryCriteria> cb_result)
    {
        _cx.Post(((Eldelin.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream k = new System.IO.MemoryStream())
            {
                // The bytes are passed through WriteByteArray unchanged; nothing here checks their
                // contents before sending.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(bytes, k);
                _cx.CallMethod(_oid, 753, k.ToArray(), ((Base.Result<byte[]> result) => {
                    if (((Base.Result)(result)).IsSuccess)
                    {
                        int r = 0;
                        byte[] v = result.Value;
                        // The cast must match TagItemQueryCriteria, or the reply callback throws
                        // and the caller's callback never runs.
                        Zalsabex.Broker.Api.TagItemQueryCriteria ret = ((Zalsabex.Broker.Api.TagItemQueryCriteria)(_cx.GetObject(v, ref r)));
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.TagItemQueryCriteria>(ret)));
                        }
                    }
                    else
                    {
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.TagItemQueryCriteria>(((Base.Result)(result)))));
                        }
                    }
                }));
            }
        }));
    }
    /// <summary>
    /// Turns a PlaylistItemQueryCriteria into bytes. The criteria object is the whole payload, and
    /// the reply's byte array goes to the callback.
    /// </summary>
    public void DeserializePlaylistItemQueryCriteria(Zalsabex.Broker.Api.PlaylistItemQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result)
    {
        _cx.Post(((Eldelin.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream k = new System.IO.MemoryStream())
            {
                _cx.PutObject(criteria, k, false);
                _cx.CallMethod(_oid, 754, k.ToArray(), ((Base.Result<byte[]> result) => {
                    if (((Base.Result)(result)).IsSuccess)
                    {
                        int r = 0;
                        byte[] v = result.Value;
                        // Only the leading array at offset 0 is read; r is not checked afterward,
                        // so any bytes after it in the reply are ignored.
                        byte[] ret = Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(v, ref r);
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<byte[]>(ret)));
                        }
                    }
                    else
                    {
                        if (((object)(cb_result) != null))
                        {
                            // The failure is passed on in a Result of byte array without decoding
                            // anything.
                            clientcx.Post(() => cb_result(new Base.Result<byte[]>(((Base.Result)(result)))));
                        }
                    }
                }));
            }
        }));
    }
    /// <summary>
    /// Takes bytes and returns a PlaylistItemQueryCriteria decoded from the reply. It is the
    /// counterpart of DeserializePlaylistItemQueryCriteria.
    /// </summary>
    public void SerializePlaylistItemQueryCriteria(byte[] bytes, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistItemQueryCriteria> cb_result)
    {
        _cx.Post(((Eldelin.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream k = new System.IO.MemoryStream())
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(bytes, k);
                _cx.CallMethod(_oid, 755, k.ToArray(), ((Base.Result<byte[]> result) => {
                    if (((Base.Result)(result)).IsSuccess)
                    {
                        int r = 0;
                        byte[] v = result.Value;
                        // This decodes from offset 0 with GetObject; a mismatched type throws here
                        // inside the reply callback.
                        Zalsabex.Broker.Api.PlaylistItemQueryCriteria ret = ((Zalsabex.Broker.Api.PlaylistItemQueryCriteria)(_cx.GetObject(v, ref r)));
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PlaylistItemQueryCriteria>(ret)));
                        }
                    }
                    else
                    {
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PlaylistItemQueryCriteria>(((Base.Result)(result)))));
                        }
                    }
                }));
            }
        }));
    }
    /// <summary>
    /// Turns an AlbumQueryCriteria into bytes, the same way as the tag and playlist variants. Its
    /// partner, SerializeAlbumQueryCriteria, uses the next number.
    /// </summary>
    public void DeserializeAlbumQueryCriteria(Zalsabex.Broker.Api.AlbumQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result)
    {
        _cx.Post(((Eldelin.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream k = new System.IO.MemoryStream())
            {
                _cx.PutObject(criteria, k, false);
                _cx.CallMethod(_oid, 756, k.ToArray(), ((Base.Result<byte[]> result) => {
                    if (((Base.Result)(result)).IsSuccess)
                    {
                        int r = 0;
                        byte[] v = result.Value;
                        // ReadByteArray decodes the returned array starting at r, which is 0.
                        byte[] ret = Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(v, ref r);
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<byte[]>(ret)));
                        }
                    }
                    else
                    {
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<byte[]>(((Base.Result)(result)))));
                        }
                    }
                }));
            }
        }));
    }
    /// <summary>
    /// Takes bytes and returns an AlbumQueryCriteria. It is the last of the byte-and-object pairs
    /// and uses the highest number in the file.
    /// </summary>
    public void SerializeAlbumQueryCriteria(byte[] bytes, Base.ResultCallback<Zalsabex.Broker.Api.AlbumQueryCriteria> cb_result)
    {
        _cx.Post(((Eldelin.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream k = new System.IO.MemoryStream())
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(bytes, k);
                _cx.CallMethod(_oid, 757, k.ToArray(), ((Base.Result<byte[]> result) => {
                    if (((Base.Result)(result)).IsSuccess)
                    {
                        int r = 0;
                        byte[] v = result.Value;
                        // The decoded object must be an AlbumQueryCriteria; a null decode reaches
                        // the caller as a successful Result holding null.
                        Zalsabex.Broker.Api.AlbumQueryCriteria ret = ((Zalsabex.Broker.Api.AlbumQueryCriteria)(_cx.GetObject(v, ref r)));
                        if (((object)(cb_result) != null))
                        {
                            clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.AlbumQueryCriteria>(ret)));
                        }
                    }
                    else
                    {
                        if (((object)(cb_result) != null))
                        {
                            // As in every method here, the failure result is posted to clientcx,
                            // so the caller sees success and failure in the same context.
                            clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.AlbumQueryCriteria>(((Base.Result)(result)))));
                        }
                    }
                }));
            }
        }));
    }
}
