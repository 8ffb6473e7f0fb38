/*
 * Builds asynchronous remote calls for library queries such as folder lookups, album lists,
 * performer lists and featured items, using pairs of nested classes. A Call object holds the
 * arguments, the owning proxy and an optional typed callback. Its Send method serializes the
 * arguments, asks the proxy's connection `_cx` to run a numbered method on the remote object
 * `_oid`, and hands the raw reply to a matching Reply object. OnResult decodes the reply bytes
 * into the expected API type, or passes a failure on, and posts the callback through the
 * ClientContext captured in Send. Callers must set proxy and the argument fields before calling
 * Send.
 */
using System.Linq;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using System.IO;

public partial class Eldelin_Broker_Api_Library_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>
, Zalsabex.Broker.Remoting.IReferenceTypeProxy
, Zalsabex.Broker.Api.Library
{
    /// <summary>
    /// Request state for the call that returns a FolderBrowserToplevel for one profile. The caller
    /// fills profileid, proxy and optionally cb_result, then calls Send once.
    /// </summary>
    private sealed class FolderBrowserToplevelCall
    {
        public System.Sooid profileid;
        public Eldelin_Broker_Api_Library_Proxy proxy;
        /// <summary>
        /// May be null. The reply is then still decoded, but nothing is posted and the result is
        /// dropped.
        /// </summary>
        public Base.ResultCallback<Zalsabex.Broker.Api.FolderBrowserToplevel> cb_result;
        public FolderBrowserToplevelCall()
        {
        }
        /// <summary>
        /// Returns as soon as CallMethod returns; the result arrives later through the Reply's
        /// OnResult. Because the Reply holds a reference to this Call, the Call stays reachable
        /// until the connection releases the callback.
        /// </summary>
        internal void Send(Eldelin.Concurrency.ClientContext clientcx)
        {
            // A new Reply per Send, so several sends of the same Call each get their own context
            // and result path.
            Eldelin_Broker_Api_Library_Proxy.FolderBrowserToplevelReply h = new Eldelin_Broker_Api_Library_Proxy.FolderBrowserToplevelReply();
            h.call = this;
            // The context is kept so that OnResult delivers the result through clientcx.Post
            // rather than invoking the callback directly on the path that delivers the reply.
            h.clientcx = clientcx;
            // The stream only assembles the payload. ToArray returns a new array, so disposing the
            // stream when the block ends does not affect the bytes passed to CallMethod.
            using (var k = new MemoryStream())
            {
                // The payload is just the serialized profile id.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(this.profileid, k);
                // 674 selects the remote operation on the object `_oid`. OnResult expects the
                // bytes that operation returns to decode into a FolderBrowserToplevel.
                proxy._cx.CallMethod(proxy._oid, 674, k.ToArray(), new Base.ResultCallback<byte[]>(h.OnResult));
            }
        }
    }
    /// <summary>
    /// Receives the raw reply for one FolderBrowserToplevelCall. Send must set both fields before
    /// the reply can arrive, because OnResult reads them.
    /// </summary>
    private sealed class FolderBrowserToplevelReply
    {
        public Eldelin.Concurrency.ClientContext clientcx;
        public Eldelin_Broker_Api_Library_Proxy.FolderBrowserToplevelCall call;
        public FolderBrowserToplevelReply()
        {
        }
        /// <summary>
        /// On success, decodes the reply bytes from offset 0 into the expected type. On failure, it
        /// reuses the failure result. Either way, the typed result is posted only when a callback
        /// was given.
        /// </summary>
        internal void OnResult(Base.Result<byte[]> result)
        {
            // The generic result is cast to its non-generic base to read the success flag.
            if (((Base.Result)result).IsSuccess)
            {
                // r is the read position in the reply buffer, starting at the first byte. It is
                // passed by ref, so GetObject can move it past what it reads.
                var r = 0;
                var v = result.Value ;
                // An explicit cast throws InvalidCastException if the decoded object has another
                // type, and that exception escapes OnResult instead of reaching the callback. A
                // null decoded value passes through the cast unchanged.
                var ret = (Zalsabex.Broker.Api.FolderBrowserToplevel)this.call.proxy._cx.GetObject(v, ref r);
                // The check runs when the reply arrives; the lambda reads this.call.cb_result
                // again only when the posted work runs.
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.FolderBrowserToplevel>(ret)));
            }
            else
            {
                // The typed result is built from the non-generic failure, so the caller sees the
                // same failure without any value. The reply bytes are not read on this path.
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.FolderBrowserToplevel>((Base.Result)result)));
            }
        }
    }
    /// <summary>
    /// Request state for looking up the Folder that contains a track. Unlike the profile calls, its
    /// argument is an API object rather than a Sooid.
    /// </summary>
    private sealed class TrackFolderCall
    {
        public Eldelin_Broker_Api_Library_Proxy proxy;
        public Zalsabex.Broker.Api.TrackBase track;
        public Base.ResultCallback<Zalsabex.Broker.Api.Folder> cb_result;
        public TrackFolderCall()
        {
        }
        internal void Send(Eldelin.Concurrency.ClientContext clientcx)
        {
            Eldelin_Broker_Api_Library_Proxy.TrackFolderReply h = new Eldelin_Broker_Api_Library_Proxy.TrackFolderReply();
            h.call = this;
            h.clientcx = clientcx;
            using (var k = new MemoryStream())
            {
                // The track goes through the connection's object serializer rather than
                // RemotingUtils, because it is an object reference and not a plain value.
                proxy._cx.PutObject(this.track, k, false);
                // 677 selects the track-folder operation. The reply is decoded as a Folder by
                // TrackFolderReply.
                proxy._cx.CallMethod(proxy._oid, 677, k.ToArray(), new Base.ResultCallback<byte[]>(h.OnResult));
            }
        }
    }
    /// <summary>
    /// Same decode-and-post flow as the other replies, with Folder as the result type.
    /// </summary>
    private sealed class TrackFolderReply
    {
        public Eldelin.Concurrency.ClientContext clientcx;
        public Eldelin_Broker_Api_Library_Proxy.TrackFolderCall call;
        public TrackFolderReply()
        {
        }
        internal void OnResult(Base.Result<byte[]> result)
        {
            if (((Base.Result)result).IsSuccess)
            {
                var r = 0;
                var v = result.Value ;
                // The decoded object must be a Folder, or the cast throws before any callback is
                // posted.
                var ret = (Zalsabex.Broker.Api.Folder)this.call.proxy._cx.GetObject(v, ref r);
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Folder>(ret)));
            }
            else
            {
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Folder>((Base.Result)result)));
            }
        }
    }
    /// <summary>
    /// Mirrors TrackFolderCall but sends an album object. Both operations produce a Folder, so
    /// callers can share one callback type.
    /// </summary>
    private sealed class AlbumFolderCall
    {
        public Eldelin_Broker_Api_Library_Proxy proxy;
        public Zalsabex.Broker.Api.AlbumBase album;
        public Base.ResultCallback<Zalsabex.Broker.Api.Folder> cb_result;
        public AlbumFolderCall()
        {
        }
        internal void Send(Eldelin.Concurrency.ClientContext clientcx)
        {
            Eldelin_Broker_Api_Library_Proxy.AlbumFolderReply h = new Eldelin_Broker_Api_Library_Proxy.AlbumFolderReply();
            h.call = this;
            h.clientcx = clientcx;
            using (var k = new MemoryStream())
            {
                // The album is written with the same PutObject call and flag as the track in
                // TrackFolderCall.
                proxy._cx.PutObject(this.album, k, false);
                // 678 selects the album-folder operation.
                proxy._cx.CallMethod(proxy._oid, 678, k.ToArray(), new Base.ResultCallback<byte[]>(h.OnResult));
            }
        }
    }
    /// <summary>
    /// Decodes the album-folder reply into a Folder and posts it, or forwards the failure.
    /// </summary>
    private sealed class AlbumFolderReply
    {
        public Eldelin.Concurrency.ClientContext clientcx;
        public Eldelin_Broker_Api_Library_Proxy.AlbumFolderCall call;
        public AlbumFolderReply()
        {
        }
        internal void OnResult(Base.Result<byte[]> result)
        {
            if (((Base.Result)result).IsSuccess)
            {
                var r = 0;
                var v = result.Value ;
                var ret = (Zalsabex.Broker.Api.Folder)this.call.proxy._cx.GetObject(v, ref r);
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Folder>(ret)));
            }
            else
            {
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.Folder>((Base.Result)result)));
            }
        }
    }
    /// <summary>
    /// Request state for the profile's album list, which is returned as a DataList of
    /// AlbumWithExtras.
    /// </summary>
    private sealed class AlbumListCall
    {
        public System.Sooid profileid;
        public Eldelin_Broker_Api_Library_Proxy proxy;
        public Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>> cb_result;
        public AlbumListCall()
        {
        }
        internal void Send(Eldelin.Concurrency.ClientContext clientcx)
        {
            Eldelin_Broker_Api_Library_Proxy.AlbumListReply h = new Eldelin_Broker_Api_Library_Proxy.AlbumListReply();
            h.call = this;
            h.clientcx = clientcx;
            using (var k = new MemoryStream())
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(this.profileid, k);
                // 679 selects the plain album-list operation; its payload carries only the profile
                // id.
                proxy._cx.CallMethod(proxy._oid, 679, k.ToArray(), new Base.ResultCallback<byte[]>(h.OnResult));
            }
        }
    }
    /// <summary>
    /// Decodes the album-list reply and posts it, or forwards the failure.
    /// </summary>
    private sealed class AlbumListReply
    {
        public Eldelin.Concurrency.ClientContext clientcx;
        public Eldelin_Broker_Api_Library_Proxy.AlbumListCall call;
        public AlbumListReply()
        {
        }
        internal void OnResult(Base.Result<byte[]> result)
        {
            if (((Base.Result)result).IsSuccess)
            {
                var r = 0;
                var v = result.Value ;
                // The whole list comes back as one object decoded at offset 0, not as items read
                // one by one.
                var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>)this.call.proxy._cx.GetObject(v, ref r);
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>>(ret)));
            }
            else
            {
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>>((Base.Result)result)));
            }
        }
    }
    /// <summary>
    /// Same result type as AlbumListCall, but it sends an extra text-sources string after the
    /// profile id.
    /// </summary>
    private sealed class AlbumListWithTextSourcesCall
    {
        public System.Sooid profileid;
        /// <summary>
        /// Serialized as the second field of the payload. Its meaning is not interpreted on this
        /// side.
        /// </summary>
        public string textsources;
        public Eldelin_Broker_Api_Library_Proxy proxy;
        public Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>> cb_result;
        public AlbumListWithTextSourcesCall()
        {
        }
        internal void Send(Eldelin.Concurrency.ClientContext clientcx)
        {
            Eldelin_Broker_Api_Library_Proxy.AlbumListWithTextSourcesReply h = new Eldelin_Broker_Api_Library_Proxy.AlbumListWithTextSourcesReply();
            h.call = this;
            h.clientcx = clientcx;
            using (var k = new MemoryStream())
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(this.profileid, k);
                // The payload layout follows write order: the Sooid bytes first, then the string
                // bytes. Swapping these two writes changes the layout the remote method receives.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString(this.textsources, k);
                // 680 distinguishes this operation from the plain album list (679), even though
                // both return the same type.
                proxy._cx.CallMethod(proxy._oid, 680, k.ToArray(), new Base.ResultCallback<byte[]>(h.OnResult));
            }
        }
    }
    /// <summary>
    /// Decodes the reply into a DataList of AlbumWithExtras, the same type that AlbumListReply
    /// produces.
    /// </summary>
    private sealed class AlbumListWithTextSourcesReply
    {
        public Eldelin.Concurrency.ClientContext clientcx;
        public Eldelin_Broker_Api_Library_Proxy.AlbumListWithTextSourcesCall call;
        public AlbumListWithTextSourcesReply()
        {
        }
        internal void OnResult(Base.Result<byte[]> result)
        {
            if (((Base.Result)result).IsSuccess)
            {
                var r = 0;
                var v = result.Value ;
                var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>)this.call.proxy._cx.GetObject(v, ref r);
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>>(ret)));
            }
            else
            {
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>>((Base.Result)result)));
            }
        }
    }
    /// <summary>
    /// Request state for the profile's featured covered-performer item, returned as a single
    /// OneBox_FeaturedCoveredPerformer rather than a list.
    /// </summary>
    private sealed class FeaturedCoveredPerformerCall
    {
        public System.Sooid profileid;
        public Eldelin_Broker_Api_Library_Proxy proxy;
        public Base.ResultCallback<Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer> cb_result;
        public FeaturedCoveredPerformerCall()
        {
        }
        internal void Send(Eldelin.Concurrency.ClientContext clientcx)
        {
            Eldelin_Broker_Api_Library_Proxy.FeaturedCoveredPerformerReply h = new Eldelin_Broker_Api_Library_Proxy.FeaturedCoveredPerformerReply();
            h.call = this;
            h.clientcx = clientcx;
            using (var k = new MemoryStream())
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(this.profileid, k);
                // 681 selects this operation; the payload is only the profile id.
                proxy._cx.CallMethod(proxy._oid, 681, k.ToArray(), new Base.ResultCallback<byte[]>(h.OnResult));
            }
        }
    }
    /// <summary>
    /// Decodes a single OneBox_FeaturedCoveredPerformer, or forwards the failure.
    /// </summary>
    private sealed class FeaturedCoveredPerformerReply
    {
        public Eldelin.Concurrency.ClientContext clientcx;
        public Eldelin_Broker_Api_Library_Proxy.FeaturedCoveredPerformerCall call;
        public FeaturedCoveredPerformerReply()
        {
        }
        internal void OnResult(Base.Result<byte[]> result)
        {
            if (((Base.Result)result).IsSuccess)
            {
                var r = 0;
                var v = result.Value ;
                var ret = (Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer)this.call.proxy._cx.GetObject(v, ref r);
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer>(ret)));
            }
            else
            {
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer>((Base.Result)result)));
            }
        }
    }
    /// <summary>
    /// Request state for the featured collaboration item of a profile. It is built the same way as
    /// FeaturedCoveredPerformerCall but uses a different operation and result type.
    /// </summary>
    private sealed class FeaturedCollaborationCall
    {
        public System.Sooid profileid;
        public Eldelin_Broker_Api_Library_Proxy proxy;
        public Base.ResultCallback<Zalsabex.Broker.Api.OneBox_FeaturedCollaboration> cb_result;
        public FeaturedCollaborationCall()
        {
        }
        internal void Send(Eldelin.Concurrency.ClientContext clientcx)
        {
            Eldelin_Broker_Api_Library_Proxy.FeaturedCollaborationReply h = new Eldelin_Broker_Api_Library_Proxy.FeaturedCollaborationReply();
            h.call = this;
            h.clientcx = clientcx;
            using (var k = new MemoryStream())
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(this.profileid, k);
                // 682 selects the featured-collaboration operation.
                proxy._cx.CallMethod(proxy._oid, 682, k.ToArray(), new Base.ResultCallback<byte[]>(h.OnResult));
            }
        }
    }
    /// <summary>
    /// Decodes a single OneBox_FeaturedCollaboration, or forwards the failure.
    /// </summary>
    private sealed class FeaturedCollaborationReply
    {
        public Eldelin.Concurrency.ClientContext clientcx;
        public Eldelin_Broker_Api_Library_Proxy.FeaturedCollaborationCall call;
        public FeaturedCollaborationReply()
        {
        }
        internal void OnResult(Base.Result<byte[]> result)
        {
            if (((Base.Result)result).IsSuccess)
            {
                var r = 0;
                var v = result.Value ;
                var ret = (Zalsabex.Broker.Api.OneBox_FeaturedCollaboration)this.call.proxy._cx.GetObject(v, ref r);
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.OneBox_FeaturedCollaboration>(ret)));
            }
            else
            {
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.OneBox_FeaturedCollaboration>((Base.Result)result)));
            }
        }
    }
    /// <summary>
    /// Request state for the profile's genre list, returned as a DataList of OneBox_GenreForYou.
    /// </summary>
    private sealed class GenresForYouCall
    {
        public System.Sooid profileid;
        public Eldelin_Broker_Api_Library_Proxy proxy;
        public Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_GenreForYou>> cb_result;
        public GenresForYouCall()
        {
        }
        internal void Send(Eldelin.Concurrency.ClientContext clientcx)
        {
            Eldelin_Broker_Api_Library_Proxy.GenresForYouReply h = new Eldelin_Broker_Api_Library_Proxy.GenresForYouReply();
            h.call = this;
            h.clientcx = clientcx;
            using (var k = new MemoryStream())
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(this.profileid, k);
                // 683 selects the genre operation; the payload is only the profile id.
                proxy._cx.CallMethod(proxy._oid, 683, k.ToArray(), new Base.ResultCallback<byte[]>(h.OnResult));
            }
        }
    }
    /// <summary>
    /// Decodes the genre list reply, or forwards the failure.
    /// </summary>
    private sealed class GenresForYouReply
    {
        public Eldelin.Concurrency.ClientContext clientcx;
        public Eldelin_Broker_Api_Library_Proxy.GenresForYouCall call;
        public GenresForYouReply()
        {
        }
        internal void OnResult(Base.Result<byte[]> result)
        {
            if (((Base.Result)result).IsSuccess)
            {
                var r = 0;
                var v = result.Value ;
                var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_GenreForYou>)this.call.proxy._cx.GetObject(v, ref r);
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_GenreForYou>>(ret)));
            }
            else
            {
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_GenreForYou>>((Base.Result)result)));
            }
        }
    }
    /// <summary>
    /// Request state for the profile's performer list, returned as a DataList of PerformerLite.
    /// </summary>
    private sealed class PerformerListCall
    {
        public System.Sooid profileid;
        public Eldelin_Broker_Api_Library_Proxy proxy;
        public Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>> cb_result;
        public PerformerListCall()
        {
        }
        internal void Send(Eldelin.Concurrency.ClientContext clientcx)
        {
            Eldelin_Broker_Api_Library_Proxy.PerformerListReply h = new Eldelin_Broker_Api_Library_Proxy.PerformerListReply();
            h.call = this;
            h.clientcx = clientcx;
            using (var k = new MemoryStream())
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(this.profileid, k);
                // 684 selects this operation.
                proxy._cx.CallMethod(proxy._oid, 684, k.ToArray(), new Base.ResultCallback<byte[]>(h.OnResult));
            }
        }
    }
    /// <summary>
    /// Decodes the performer list, or forwards the failure, through the same posting pattern.
    /// </summary>
    private sealed class PerformerListReply
    {
        public Eldelin.Concurrency.ClientContext clientcx;
        public Eldelin_Broker_Api_Library_Proxy.PerformerListCall call;
        public PerformerListReply()
        {
        }
        internal void OnResult(Base.Result<byte[]> result)
        {
            if (((Base.Result)result).IsSuccess)
            {
                var r = 0;
                var v = result.Value ;
                var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)this.call.proxy._cx.GetObject(v, ref r);
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>(ret)));
            }
            else
            {
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>((Base.Result)result)));
            }
        }
    }
    /// <summary>
    /// Same payload and result type as PerformerListCall. Only the operation id (685 instead of
    /// 684) differs, so mixing up the two ids would still decode successfully but return the other
    /// list.
    /// </summary>
    private sealed class OtherPerformerListCall
    {
        public System.Sooid profileid;
        public Eldelin_Broker_Api_Library_Proxy proxy;
        public Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>> cb_result;
        public OtherPerformerListCall()
        {
        }
        internal void Send(Eldelin.Concurrency.ClientContext clientcx)
        {
            Eldelin_Broker_Api_Library_Proxy.OtherPerformerListReply h = new Eldelin_Broker_Api_Library_Proxy.OtherPerformerListReply();
            h.call = this;
            h.clientcx = clientcx;
            using (var k = new MemoryStream())
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(this.profileid, k);
                // 685 selects the other-performer operation.
                proxy._cx.CallMethod(proxy._oid, 685, k.ToArray(), new Base.ResultCallback<byte[]>(h.OnResult));
            }
        }
    }
    /// <summary>
    /// Decodes a DataList of PerformerLite, the same type PerformerListReply yields, so both can
    /// share one callback.
    /// </summary>
    private sealed class OtherPerformerListReply
    {
        public Eldelin.Concurrency.ClientContext clientcx;
        public Eldelin_Broker_Api_Library_Proxy.OtherPerformerListCall call;
        public OtherPerformerListReply()
        {
        }
        internal void OnResult(Base.Result<byte[]> result)
        {
            if (((Base.Result)result).IsSuccess)
            {
                var r = 0;
                var v = result.Value ;
                var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)this.call.proxy._cx.GetObject(v, ref r);
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>(ret)));
            }
            else
            {
                if (call.cb_result != null)
                    clientcx.Post(() => this.call.cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>((Base.Result)result)));
            }
        }
    }
    private sealed partial class PerformersWithExtrasCall
    {
        /// <summary>
        /// Profile whose performers are requested. Like the other Sooid arguments, it is set by the
        /// caller before the request is sent.
        /// </summary>
        public System.Sooid profileid;
        public Eldelin_Broker_Api_Library_Proxy proxy;
        /// <summary>
        /// Optional callback for a DataList of PerformerWithExtras. As with the other calls, a null
        /// callback means no result is delivered to the caller.
        /// </summary>
        public Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result;
        public PerformersWithExtrasCall()
        {
        }
    }
}
