/*
 * A client-side proxy for a remote library object. Each method posts work onto _cx, writes its
 * arguments into a MemoryStream and sends the bytes with CallMethod, tagged with the object id
 * _oid and a fixed method number (735 to 743). It then decodes the reply bytes and posts either
 * the decoded value or the failed result back through clientcx to the caller's callback. All
 * methods share the same _cx and _oid, and every one returns at once; results arrive only through
 * the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Eldelin.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api.Remote {
  #pragma warning disable 1591
  
  public partial class Eldelin_Broker_Api_Library_Proxy : SharedObject<Eldelin_Broker_Api_Library_Proxy, RemotingThread>, IReferenceTypeProxy, Library {
  
    /// <summary>
    /// Sends the album as one serialized object under method number 735 and expects a list of
    /// TrackLite back.
    /// </summary>
    public void GetExtendedTokenRadio(global::Zalsabex.Broker.Api.AlbumBase album, global::Base.ResultCallback<System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackLite>> cb_result) {
      // The serialize, call and decode steps run inside the work posted to _cx. clientcx is the
      // context that Post passes in, and it is kept so the callback can be posted back through it
      // later.
      _cx.Post(clientcx => {  // 735
        using (MemoryStream os = new MemoryStream()) {
          _cx.PutObject(album, os, false);
          // The whole stream is copied into an array before the call, so the MemoryStream can be
          // disposed when the using block ends while the reply is still pending.
          _cx.CallMethod(_oid, 735, ((MemoryStream)os).ToArray(), result => {
            if (result.IsSuccess) {
              // ro is the read offset into the reply. Every ReadInteger and GetObject call
              // advances it by ref, so the reads must happen in the same order the values were
              // written.
              Int32 ro = 0;
              var bytes = result.Value;
              // This first integer is read only to move ro past it. It sits where the bulk methods
              // below put their BeginLengthPrefix marker, and the element count follows it.
              RemotingUtils.ReadInteger(bytes, ref ro);
              Int32 count = RemotingUtils.ReadInteger(bytes, ref ro);
              // A count of 0 still produces a successful result with an empty list.
              System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackLite> ret = new List<global::Zalsabex.Broker.Api.TrackLite>(count);
              for (int i=0; i<count; i++) {
                // Each element is decoded in turn and cast to TrackLite. For a count of 3,
                // GetObject runs three times, and each call starts where the previous one left ro.
                var e = (global::Zalsabex.Broker.Api.TrackLite)_cx.GetObject(bytes, ref ro);
                ((ICollection<global::Zalsabex.Broker.Api.TrackLite>)ret).Add(e);
              }
              // The callback is posted to clientcx rather than invoked here, so it runs in the
              // caller's context. If cb_result is null, the reply is still decoded but then
              // dropped.
              if (cb_result != null) clientcx.Post(() => cb_result(new global::Base.Result<System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackLite>>(ret)));
            } else {
              // On failure no bytes are read, and the failed result itself is wrapped and passed
              // on.
              if (cb_result != null) clientcx.Post(() => cb_result(new global::Base.Result<System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackLite>>(result)));
            }
          });
        }
      });
    }
  
    /// <summary>
    /// Sends the search parameters under method 736. The reply is a single object that starts at
    /// offset 0, with no count in front of it.
    /// </summary>
    public void UnifiedSearch(global::Zalsabex.Broker.Api.SearchParameters p, global::Base.ResultCallback<global::Zalsabex.Broker.Api.UnifiedSearchResults> cb_result) {
      _cx.Post(clientcx => {  // 736
        using (MemoryStream os = new MemoryStream()) {
          _cx.PutObject(p, os, false);
          _cx.CallMethod(_oid, 736, ((MemoryStream)os).ToArray(), result => {
            if (result.IsSuccess) {
              Int32 ro = 0;
              var bytes = result.Value;
              global::Zalsabex.Broker.Api.UnifiedSearchResults ret = (global::Zalsabex.Broker.Api.UnifiedSearchResults)_cx.GetObject(bytes, ref ro);
              if (cb_result != null) clientcx.Post(() => cb_result(new global::Base.Result<global::Zalsabex.Broker.Api.UnifiedSearchResults>(ret)));
            } else {
              if (cb_result != null) clientcx.Post(() => cb_result(new global::Base.Result<global::Zalsabex.Broker.Api.UnifiedSearchResults>(result)));
            }
          });
        }
      });
    }
  
    /// <summary>
    /// Same request and reply shape as UnifiedSearch, but with method 737 and the autocomplete
    /// result type.
    /// </summary>
    public void UnifiedAutocompleteSearch(global::Zalsabex.Broker.Api.AutocompleteParameters p, global::Base.ResultCallback<global::Zalsabex.Broker.Api.UnifiedAutocompleteSearchResults> callbackResult) {
      _cx.Post(clientcx => {  // 737
        using (MemoryStream os = new MemoryStream()) {
          _cx.PutObject(p, os, false);
          _cx.CallMethod(_oid, 737, ((MemoryStream)os).ToArray(), result => {
            if (result.IsSuccess) {
              Int32 ro = 0;
              var bytes = result.Value;
              global::Zalsabex.Broker.Api.UnifiedAutocompleteSearchResults ret = (global::Zalsabex.Broker.Api.UnifiedAutocompleteSearchResults)_cx.GetObject(bytes, ref ro);
              if (callbackResult != null) clientcx.Post(() => callbackResult(new global::Base.Result<global::Zalsabex.Broker.Api.UnifiedAutocompleteSearchResults>(ret)));
            } else {
              if (callbackResult != null) clientcx.Post(() => callbackResult(new global::Base.Result<global::Zalsabex.Broker.Api.UnifiedAutocompleteSearchResults>(result)));
            }
          });
        }
      });
    }
  
    /// <summary>
    /// Same single-object round trip, using method 738 for voice search.
    /// </summary>
    public void VoiceSearch(global::Zalsabex.Broker.Api.VoiceSearchParameters p, global::Base.ResultCallback<global::Zalsabex.Broker.Api.VoiceSearchResults> callbackResult) {
      _cx.Post(clientcx => {  // 738
        using (MemoryStream os = new MemoryStream()) {
          _cx.PutObject(p, os, false);
          _cx.CallMethod(_oid, 738, ((MemoryStream)os).ToArray(), result => {
            if (result.IsSuccess) {
              Int32 ro = 0;
              var bytes = result.Value;
              global::Zalsabex.Broker.Api.VoiceSearchResults ret = (global::Zalsabex.Broker.Api.VoiceSearchResults)_cx.GetObject(bytes, ref ro);
              if (callbackResult != null) clientcx.Post(() => callbackResult(new global::Base.Result<global::Zalsabex.Broker.Api.VoiceSearchResults>(ret)));
            } else {
              if (callbackResult != null) clientcx.Post(() => callbackResult(new global::Base.Result<global::Zalsabex.Broker.Api.VoiceSearchResults>(result)));
            }
          });
        }
      });
    }
  
    /// <summary>
    /// Sends a track object under method 739. The overload below uses a separate number, 740, so
    /// the receiver can tell the two apart.
    /// </summary>
    public void GetExtendedTrackInfo(global::Zalsabex.Broker.Api.TrackBase track, global::Base.ResultCallback<global::Zalsabex.Broker.Api.ExtendedTrackInfo> cb_result) {
      _cx.Post(clientcx => {  // 739
        using (MemoryStream os = new MemoryStream()) {
          _cx.PutObject(track, os, false);
          _cx.CallMethod(_oid, 739, ((MemoryStream)os).ToArray(), result => {
            if (result.IsSuccess) {
              Int32 ro = 0;
              var bytes = result.Value;
              global::Zalsabex.Broker.Api.ExtendedTrackInfo ret = (global::Zalsabex.Broker.Api.ExtendedTrackInfo)_cx.GetObject(bytes, ref ro);
              if (cb_result != null) clientcx.Post(() => cb_result(new global::Base.Result<global::Zalsabex.Broker.Api.ExtendedTrackInfo>(ret)));
            } else {
              if (cb_result != null) clientcx.Post(() => cb_result(new global::Base.Result<global::Zalsabex.Broker.Api.ExtendedTrackInfo>(result)));
            }
          });
        }
      });
    }
  
    /// <summary>
    /// Takes a raw id instead of a track object.
    /// </summary>
    public void GetExtendedTrackInfo(Int64 trackid, global::Base.ResultCallback<global::Zalsabex.Broker.Api.ExtendedTrackInfo> cb_result) {
      _cx.Post(clientcx => {  // 740
        using (MemoryStream os = new MemoryStream()) {
          // The id is written as a plain long with WriteLong, not through PutObject, so the
          // payload is just that one value.
          RemotingUtils.WriteLong(trackid, (Stream)os);
          _cx.CallMethod(_oid, 740, ((MemoryStream)os).ToArray(), result => {
            if (result.IsSuccess) {
              Int32 ro = 0;
              var bytes = result.Value;
              global::Zalsabex.Broker.Api.ExtendedTrackInfo ret = (global::Zalsabex.Broker.Api.ExtendedTrackInfo)_cx.GetObject(bytes, ref ro);
              if (cb_result != null) clientcx.Post(() => cb_result(new global::Base.Result<global::Zalsabex.Broker.Api.ExtendedTrackInfo>(ret)));
            } else {
              if (cb_result != null) clientcx.Post(() => cb_result(new global::Base.Result<global::Zalsabex.Broker.Api.ExtendedTrackInfo>(result)));
            }
          });
        }
      });
    }
  
    /// <summary>
    /// Sends many tracks in one call under method 741 and gets back a list in the same layout that
    /// GetExtendedTokenRadio reads.
    /// </summary>
    public void BulkGetExtendedTrackInfo(System.Collections.Generic.IEnumerable<global::Zalsabex.Broker.Api.TrackBase> tracks, global::Base.ResultCallback<System.Collections.Generic.IList<global::Zalsabex.Broker.Api.ExtendedTrackInfo>> cb_result) {
      _cx.Post(clientcx => {  // 741
        using (MemoryStream os = new MemoryStream()) {
          // p2 marks where the length prefix begins. EndLengthPrefix completes it only after the
          // count and every element have been written, so the two calls must bracket all the list
          // writes.
          var p2 = RemotingUtils.BeginLengthPrefix(os);
          // Count() walks the sequence once and the foreach below walks it again. The sequence
          // must therefore yield the same items both times, or the written count will not match
          // the number of elements.
          RemotingUtils.WriteInteger(tracks.Count(), (Stream)os);
          foreach (var e in tracks) {
            _cx.PutObject(e, os, false);
          }
          RemotingUtils.EndLengthPrefix((Stream)os, p2);
          _cx.CallMethod(_oid, 741, ((MemoryStream)os).ToArray(), result => {
            if (result.IsSuccess) {
              Int32 ro = 0;
              var bytes = result.Value;
              // The leading integer, the count and then the elements are read in the same order
              // the request side writes them.
              RemotingUtils.ReadInteger(bytes, ref ro);
              Int32 count = RemotingUtils.ReadInteger(bytes, ref ro);
              System.Collections.Generic.IList<global::Zalsabex.Broker.Api.ExtendedTrackInfo> ret = new List<global::Zalsabex.Broker.Api.ExtendedTrackInfo>(count);
              for (int i=0; i<count; i++) {
                var e = (global::Zalsabex.Broker.Api.ExtendedTrackInfo)_cx.GetObject(bytes, ref ro);
                ((ICollection<global::Zalsabex.Broker.Api.ExtendedTrackInfo>)ret).Add(e);
              }
              if (cb_result != null) clientcx.Post(() => cb_result(new global::Base.Result<System.Collections.Generic.IList<global::Zalsabex.Broker.Api.ExtendedTrackInfo>>(ret)));
            } else {
              if (cb_result != null) clientcx.Post(() => cb_result(new global::Base.Result<System.Collections.Generic.IList<global::Zalsabex.Broker.Api.ExtendedTrackInfo>>(result)));
            }
          });
        }
      });
    }
  
    /// <summary>
    /// The id-based form of the bulk request, using method 742. Each id is written as a bare long
    /// after the count, inside the same length prefix.
    /// </summary>
    public void BulkGetExtendedTrackInfoById(System.Collections.Generic.IEnumerable<Int64> trackids, global::Base.ResultCallback<System.Collections.Generic.IList<global::Zalsabex.Broker.Api.ExtendedTrackInfo>> cb_result) {
      _cx.Post(clientcx => {  // 742
        using (MemoryStream os = new MemoryStream()) {
          var p2 = RemotingUtils.BeginLengthPrefix(os);
          // The count is written before any id, so the receiver knows how many longs follow. For
          // ids {5, 9}, the body is the count 2 followed by the longs 5 and 9.
          RemotingUtils.WriteInteger(trackids.Count(), (Stream)os);
          foreach (var e in trackids) {
            RemotingUtils.WriteLong(e, (Stream)os);
          }
          RemotingUtils.EndLengthPrefix((Stream)os, p2);
          _cx.CallMethod(_oid, 742, ((MemoryStream)os).ToArray(), result => {
            if (result.IsSuccess) {
              Int32 ro = 0;
              var bytes = result.Value;
              // This reply is decoded exactly like the one in BulkGetExtendedTrackInfo, into a
              // list of ExtendedTrackInfo.
              RemotingUtils.ReadInteger(bytes, ref ro);
              Int32 count = RemotingUtils.ReadInteger(bytes, ref ro);
              System.Collections.Generic.IList<global::Zalsabex.Broker.Api.ExtendedTrackInfo> ret = new List<global::Zalsabex.Broker.Api.ExtendedTrackInfo>(count);
              for (int i=0; i<count; i++) {
                var e = (global::Zalsabex.Broker.Api.ExtendedTrackInfo)_cx.GetObject(bytes, ref ro);
                ((ICollection<global::Zalsabex.Broker.Api.ExtendedTrackInfo>)ret).Add(e);
              }
              if (cb_result != null) clientcx.Post(() => cb_result(new global::Base.Result<System.Collections.Generic.IList<global::Zalsabex.Broker.Api.ExtendedTrackInfo>>(ret)));
            } else {
              if (cb_result != null) clientcx.Post(() => cb_result(new global::Base.Result<System.Collections.Generic.IList<global::Zalsabex.Broker.Api.ExtendedTrackInfo>>(result)));
            }
          });
        }
      });
    }
  
    /// <summary>
    /// Sends a track and an intent under method 743. The track is written first and the intent
    /// second, and the reply is read in that same fixed order.
    /// </summary>
    public void GetExtendedTrackInfoForMediaSession(global::Zalsabex.Broker.Api.TrackBase track, global::Zalsabex.Broker.Api.ExtendedTrackInfoIntent intent, global::Base.ResultCallback<global::Zalsabex.Broker.Api.ExtendedTrackInfo> cb_result) {
      _cx.Post(clientcx => {  // 743
        using (MemoryStream os = new MemoryStream()) {
          _cx.PutObject(track, os, false);
          // The enum travels as its Int32 value, so the receiver sees the underlying number, not
          // the member name.
          RemotingUtils.WriteInteger((Int32)intent, (Stream)os);
          _cx.CallMethod(_oid, 743, ((MemoryStream)os).ToArray(), result => {
            if (result.IsSuccess) {
              Int32 ro = 0;
              var bytes = result.Value;
              // A single ExtendedTrackInfo is decoded from offset 0, just as in the other
              // single-object methods.
              global::Zalsabex.Broker.Api.ExtendedTrackInfo ret = (global::Zalsabex.Broker.Api.ExtendedTrackInfo)_cx.GetObject(bytes, ref ro);
              if (cb_result != null) clientcx.Post(() => cb_result(new global::Base.Result<global::Zalsabex.Broker.Api.ExtendedTrackInfo>(ret)));
            } else {
              if (cb_result != null) clientcx.Post(() => cb_result(new global::Base.Result<global::Zalsabex.Broker.Api.ExtendedTrackInfo>(result)));
            }
          });
        }
      });
    }
  }
  
  #pragma warning restore 1591
} // namespace Zalsabex.Broker.Api.Remote
