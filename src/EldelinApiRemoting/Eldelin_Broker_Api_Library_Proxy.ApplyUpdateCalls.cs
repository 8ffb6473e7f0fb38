/*
 * Each method sends one asynchronous remote call through the shared _cx connection and hands the
 * decoded reply to a caller-supplied callback. Every method follows the same path. It marks _cx as
 * most recent and posts work to it. Inside that work it writes the arguments into a MemoryStream
 * and calls CallMethod on _oid with a fixed number and the bytes. When the reply comes back, it
 * decodes one object and posts either that object or the failure to the ClientContext it was
 * given. Apart from their argument and result types, the overloads differ only in that number (528
 * through 537) and in how the arguments are written.
 */
using System; using System.IO; using System.Collections.Generic; using Eldelin.Broker; using Eldelin.Concurrency; using Zalsabex.Broker.Remoting; using Zalsabex.Broker.Api; using Base;
public partial class Eldelin_Broker_Api_Library_Proxy : SharedObject<Eldelin_Broker_Api_Library_Proxy, RemotingThread>, IReferenceTypeProxy, Library {
    /// <summary>
    /// Several overloads share the same parameters and differ only in the type argument of the
    /// ResultCallback. The compiler chooses among them from the callback's declared type, and that
    /// choice fixes the number sent, here 528. The caller returns at once, and the result only ever
    /// arrives through cb_result.
    /// </summary>
    void Library.CallApplyUpdate(
            AlbumLite album,
            Sooid profileid,
            ResultCallback<Zalsabex.Broker.Api.OneBox_MoreFromDateRange> cb_result)
    {
        // This runs on the caller's thread before anything is queued, so _cx is marked even if the
        // posted work never runs.
        _cx.AddToMostRecentContexts();
        
        // The serialization and the call both run later, inside this posted delegate rather than
        // on the caller's thread. The clientcx parameter is the context that later receives the
        // callback.
        _cx.Post(delegate (ClientContext clientcx) {
            // ToArray copies the written bytes into a new array before the call. The stream can
            // therefore be disposed when this block ends, even though the reply arrives later.
            using( MemoryStream ms = new MemoryStream() ) {
                // The album object is written first and the profile id is appended after it.
                // Swapping these two writes changes the byte layout of the payload.
                _cx.PutObject( album, ms, noShortCut:false );
                RemotingUtils.WriteSooid( profileid, ms );
                // The reply delegate does its own decoding. No result is returned through this
                // method's frame.
                _cx.CallMethod(_oid,528, ms.ToArray(), delegate(Result<byte[]> result) {
                    if(result.IsSuccess) {
                        // GetObject reads from the start of the reply and advances offset. Only
                        // one object is read, so the final offset is not used.
                        int offset = 0;
                        byte[] buffer = result.Value;
                        // The cast throws InvalidCastException if the decoded object is not a
                        // OneBox_MoreFromDateRange.
                        var ret = (Zalsabex.Broker.Api.OneBox_MoreFromDateRange)_cx.GetObject( buffer,ref offset );
                        // The callback is posted to clientcx rather than invoked directly, so it
                        // does not run on the thread that completed the call. When cb_result is
                        // null, the call still goes out and the decoded value is dropped.
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.OneBox_MoreFromDateRange>(ret) ));
                    } else {
                        // The failed Result<byte[]> is wrapped into a result of the callback's
                        // type. A null callback also drops the failure silently.
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.OneBox_MoreFromDateRange>(result) ));
                    }
                } );
            }
        });
    }
    /// <summary>
    /// This overload matches a callback for a DataList of AlbumWithExtras and sends 529. Its
    /// payload is written the same way as the 528 overload.
    /// </summary>
    void Library.CallApplyUpdate(
            AlbumLite album,
            Sooid profileid,
            ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>> cb_result)
    {
        _cx.AddToMostRecentContexts();
        
        _cx.Post(delegate (ClientContext clientcx) {
            using( MemoryStream ms = new MemoryStream() ) {
                _cx.PutObject( album, ms, noShortCut:false );
                RemotingUtils.WriteSooid( profileid, ms );
                _cx.CallMethod(_oid,529, ms.ToArray(), delegate(Result<byte[]> result) {
                    if(result.IsSuccess) {
                        int offset = 0;
                        byte[] buffer = result.Value;
                        var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>)_cx.GetObject( buffer,ref offset );
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>>(ret) ));
                    } else {
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>>(result) ));
                    }
                } );
            }
        });
    }
    /// <summary>
    /// This overload is chosen by a OneBox_MoreFromCollaborators callback and sends 530 with the
    /// same album-then-profile-id payload.
    /// </summary>
    void Library.CallApplyUpdate(
            AlbumLite album,
            Sooid profileid,
            ResultCallback<Zalsabex.Broker.Api.OneBox_MoreFromCollaborators> cb_result)
    {
        _cx.AddToMostRecentContexts();
        
        _cx.Post(delegate (ClientContext clientcx) {
            using( MemoryStream ms = new MemoryStream() ) {
                _cx.PutObject( album, ms, noShortCut:false );
                RemotingUtils.WriteSooid( profileid, ms );
                _cx.CallMethod(_oid,530, ms.ToArray(), delegate(Result<byte[]> result) {
                    if(result.IsSuccess) {
                        int offset = 0;
                        byte[] buffer = result.Value;
                        var ret = (Zalsabex.Broker.Api.OneBox_MoreFromCollaborators)_cx.GetObject( buffer,ref offset );
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.OneBox_MoreFromCollaborators>(ret) ));
                    } else {
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.OneBox_MoreFromCollaborators>(result) ));
                    }
                } );
            }
        });
    }
    /// <summary>
    /// This overload is chosen by a callback for a DataList of OneBox_MoreFromGenre and sends 531.
    /// </summary>
    void Library.CallApplyUpdate(
            AlbumLite album,
            Sooid profileid,
            ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_MoreFromGenre>> cb_result)
    {
        _cx.AddToMostRecentContexts();
        
        _cx.Post(delegate (ClientContext clientcx) {
            using( MemoryStream ms = new MemoryStream() ) {
                _cx.PutObject( album, ms, noShortCut:false );
                RemotingUtils.WriteSooid( profileid, ms );
                _cx.CallMethod(_oid,531, ms.ToArray(), delegate(Result<byte[]> result) {
                    if(result.IsSuccess) {
                        int offset = 0;
                        byte[] buffer = result.Value;
                        var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_MoreFromGenre>)_cx.GetObject( buffer,ref offset );
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_MoreFromGenre>>(ret) ));
                    } else {
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_MoreFromGenre>>(result) ));
                    }
                } );
            }
        });
    }
    /// <summary>
    /// This overload and the ones at 121, 176, 200 and 224 all deliver a DataList of
    /// PerformerWithExtras. Only the number sent and the written arguments separate this one (532)
    /// from those.
    /// </summary>
    void Library.CallApplyUpdate(AlbumLite album,Sooid profileid,ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result)
    {
        _cx.AddToMostRecentContexts();
        
        _cx.Post(delegate (ClientContext clientcx) {
            using( MemoryStream ms = new MemoryStream() ) {
                _cx.PutObject( album, ms, noShortCut:false );
                RemotingUtils.WriteSooid( profileid, ms );
                _cx.CallMethod(_oid,532, ms.ToArray(), delegate(Result<byte[]> result) {
                    if(result.IsSuccess) {
                        int offset = 0;
                        byte[] buffer = result.Value;
                        var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>)_cx.GetObject( buffer,ref offset );
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(ret) ));
                    } else {
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(result) ));
                    }
                } );
            }
        });
    }
    /// <summary>
    /// This overload is the only one that writes a list after the profile id. It sends 533, and its
    /// payload is longer than the 532 overload even though the result type is the same.
    /// </summary>
    void Library.CallApplyUpdate(
            AlbumLite album,
            Sooid profileid,
            IList<string> preferredLanguages,
            ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result)
    {
        _cx.AddToMostRecentContexts();
        
        _cx.Post(delegate (ClientContext clientcx) {
            using( MemoryStream ms = new MemoryStream() ) {
                _cx.PutObject( album, ms, noShortCut:false );
                RemotingUtils.WriteSooid( profileid, ms );
                // BeginLengthPrefix returns the stream position that EndLengthPrefix needs later,
                // so the list's count and strings are enclosed between the two calls.
                int prefixOffset = RemotingUtils.BeginLengthPrefix( ms );
                // A null preferredLanguages throws here, inside the posted delegate, before
                // CallMethod runs, and this code never invokes cb_result in that case. An empty
                // list writes a count of 0 and no strings.
                RemotingUtils.WriteInteger( preferredLanguages.Count, ms );
                // The strings are written in the list's enumeration order, immediately after the
                // count.
                foreach( var x in preferredLanguages ) {
                    RemotingUtils.WriteString(x, ms );
                }
                // This must come after the last string so that the prefix covers the entire list
                // block.
                RemotingUtils.EndLengthPrefix( ms, prefixOffset );
                _cx.CallMethod(_oid,533, ms.ToArray(), delegate(Result<byte[]> result) {
                    if(result.IsSuccess) {
                        int offset = 0;
                        byte[] buffer = result.Value;
                        var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>)_cx.GetObject( buffer,ref offset );
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(ret) ));
                    } else {
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(result) ));
                    }
                } );
            }
        });
    }
    /// <summary>
    /// This overload is chosen by a callback for a DataList of AlbumLite and sends 534.
    /// </summary>
    void Library.CallApplyUpdate(
            AlbumLite album,
            Sooid profileid,
            ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
    {
        _cx.AddToMostRecentContexts();
        
        _cx.Post(delegate (ClientContext clientcx) {
            using( MemoryStream ms = new MemoryStream() ) {
                _cx.PutObject( album, ms, noShortCut:false );
                RemotingUtils.WriteSooid( profileid, ms );
                _cx.CallMethod(_oid,534, ms.ToArray(), delegate(Result<byte[]> result) {
                    if(result.IsSuccess) {
                        int offset = 0;
                        byte[] buffer = result.Value;
                        var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject( buffer,ref offset );
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>>(ret) ));
                    } else {
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>>(result) ));
                    }
                } );
            }
        });
    }
    /// <summary>
    /// This overload takes a WorkLite instead of an AlbumLite but still writes it with PutObject,
    /// so the payload shape stays object then profile id. It sends 535.
    /// </summary>
    void Library.CallApplyUpdate(
            WorkLite performer,
            Sooid profileid,
            ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result)
    {
        _cx.AddToMostRecentContexts();
        
        _cx.Post(delegate (ClientContext clientcx) {
            using( MemoryStream ms = new MemoryStream() ) {
                _cx.PutObject( performer, ms, noShortCut:false );
                RemotingUtils.WriteSooid( profileid, ms );
                _cx.CallMethod(_oid,535, ms.ToArray(), delegate(Result<byte[]> result) {
                    if(result.IsSuccess) {
                        int offset = 0;
                        byte[] buffer = result.Value;
                        var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>)_cx.GetObject( buffer,ref offset );
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(ret) ));
                    } else {
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(result) ));
                    }
                } );
            }
        });
    }
    /// <summary>
    /// This method has the same parameters and result as the 535 overload but a different interface
    /// method name. It sends 536, so the two reach the other side as distinct calls.
    /// </summary>
    void Library.CallApplyUpdateForWork(
            WorkLite performer,
            Sooid profileid,
            ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result)
    {
        _cx.AddToMostRecentContexts();
        
        _cx.Post(delegate (ClientContext clientcx) {
            using( MemoryStream ms = new MemoryStream() ) {
                // The performer argument is written with noShortCut:false, the same setting every
                // overload here uses.
                _cx.PutObject( performer, ms, noShortCut:false );
                RemotingUtils.WriteSooid( profileid, ms );
                _cx.CallMethod(_oid,536, ms.ToArray(), delegate(Result<byte[]> result) {
                    if(result.IsSuccess) {
                        int offset = 0;
                        byte[] buffer = result.Value;
                        var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>)_cx.GetObject( buffer,ref offset );
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(ret) ));
                    } else {
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(result) ));
                    }
                } );
            }
        });
    }
    /// <summary>
    /// This is the third WorkLite method with an identical signature. It sends 537, and its body
    /// otherwise matches 535 and 536.
    /// </summary>
    void Library.CallApplyUpdateEffectiveProfile(WorkLite performer,Sooid profileid,ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result)
    {
        _cx.AddToMostRecentContexts();
        
        _cx.Post(delegate (ClientContext clientcx) {
            using( MemoryStream ms = new MemoryStream() ) {
                _cx.PutObject( performer, ms, noShortCut:false );
                RemotingUtils.WriteSooid( profileid, ms );
                _cx.CallMethod(_oid,537, ms.ToArray(), delegate(Result<byte[]> result) {
                    if(result.IsSuccess) {
                        int offset = 0;
                        byte[] buffer = result.Value;
                        var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>)_cx.GetObject( buffer,ref offset );
                        // As in every overload, the success callback receives the decoded list
                        // posted on clientcx.
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(ret) ));
                    } else {
                        // A failed reply is passed through as a failure Result. No decoding is
                        // attempted on that branch.
                        if (cb_result!=null) clientcx.Post(()=>cb_result( new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(result) ));
                    }
                } );
            }
        });
    }
}
