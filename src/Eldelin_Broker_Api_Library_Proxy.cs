using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using Base;
using Eldelin;
using Zalsabex.Broker.Api;
using Eldelin.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public partial class Eldelin_Broker_Api_Library_Proxy
  : SharedObject<Eldelin_Broker_Api_Library_Proxy,RemotingThread>
  , IReferenceTypeProxy
  , Zalsabex.Broker.Api.Library
{
  /// <summary>
  /// No stream or method id is built here. The track goes straight to _cx.PutObject, whose callback
  /// forwards its result unchanged to cb_result.
  /// </summary>
  void Library.GetLyrics(TrackBase track, ResultCallback<Lyrics> cb_result)
  {
    Post(clientcx=>
         _cx.PutObject(track,result=>cb_result(result)));
  }
  /// <summary>
  /// Looks up lyrics by name: the three strings are written in the order artist, album, track under
  /// method id 16. The receiver depends on that order, so swapping two writes would silently
  /// exchange the fields rather than fail.
  /// </summary>
  void Library.GetLyrics(string artist, string album, string track, ResultCallback<Lyrics> cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteString(artist,stream);  
             RemotingUtils.WriteString(album,stream);  
             RemotingUtils.WriteString(track,stream);  
             // This callback runs when the reply bytes arrive. The work is posted to clientcx so
             // that cb_result runs in the client's context. When cb_result is null, the request is
             // still sent but the reply is ignored. If decoding or the cast to Lyrics throws,
             // cb_result gets a Result built from the raw reply instead of an exception.
             _cx.CallMethod(_oid,16,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>{Result<Lyrics> r; try{r=new Result<Lyrics>((Lyrics)_cx.GetObject(result.ToStream()));}catch(Exception){r=new Result<Lyrics>(result);} cb_result(r);});})); 
           }
         });
  }
  /// <summary>
  /// Sends the profile id, the album object and the rating under method id 543. Because the rating
  /// goes through WriteOptionalInteger, a null rating is encodable as well as a number.
  /// </summary>
  void Library.SetProfileRating(Sooid profileid, AlbumBase album, int? rating, ResultCallback cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             _cx.PutObject(album,stream);  
             RemotingUtils.WriteOptionalInteger(rating,stream);  
             // The call returns no data, so the reply bytes are only wrapped in a Result for
             // cb_result. No decoding step can fail here.
             _cx.CallMethod(_oid,543,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>cb_result(new Result(result)));})); 
           }
         });
  }
  /// <summary>
  /// This and the next three single-item overloads share one layout: profile id, then the item
  /// object, then the state enum written as its int value. They differ only in the item type and
  /// the method id: 544 for a track, 545 for an album, 546 for a performer and 547 for a work.
  /// </summary>
  void Library.FavoriteOrBan(Sooid profileid, TrackBase track, FavoriteBanState state, ResultCallback cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             _cx.PutObject(track,stream);  
             // The enum is cast to int, so the receiver sees only the numeric value. Renumbering
             // FavoriteBanState members would change what is sent.
             RemotingUtils.WriteInteger((int)state,stream);  
             _cx.CallMethod(_oid,544,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>cb_result(new Result(result)));})); 
           }
         });
  }
  void Library.FavoriteOrBan(Sooid profileid, AlbumBase album, FavoriteBanState state, ResultCallback cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             _cx.PutObject(album,stream);  
             RemotingUtils.WriteInteger((int)state,stream);  
             _cx.CallMethod(_oid,545,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>cb_result(new Result(result)));})); 
           }
         });
  }
  void Library.FavoriteOrBan(Sooid profileid, PerformerBase performer, FavoriteBanState state, ResultCallback cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             _cx.PutObject(performer,stream);  
             RemotingUtils.WriteInteger((int)state,stream);  
             _cx.CallMethod(_oid,546,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>cb_result(new Result(result)));})); 
           }
         });
  }
  void Library.FavoriteOrBan(Sooid profileid, WorkBase work, FavoriteBanState state, ResultCallback cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             _cx.PutObject(work,stream);  
             RemotingUtils.WriteInteger((int)state,stream);  
             _cx.CallMethod(_oid,547,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>cb_result(new Result(result)));})); 
           }
         });
  }
  /// <summary>
  /// The collection overloads (548 to 551) write the profile id, then a bracketed list holding a
  /// count followed by each item, then the state.
  /// </summary>
  void Library.FavoriteOrBan(Sooid profileid, IEnumerable<TrackBase> track, FavoriteBanState state, ResultCallback cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             // The position returned here is handed back to EndLengthPrefix after the last item,
             // so the count and every item sit between that pair of calls.
             var lenpos = RemotingUtils.BeginLengthPrefix(stream);
             // Count() walks the sequence once and the foreach walks it again. The sequence must
             // yield the same items both times, or the written count will not match the items that
             // follow. An empty sequence writes a count of 0 and no items. A null sequence makes
             // Count throw inside the posted work.
             RemotingUtils.WriteInteger(track.Count(),stream);  
             foreach (var item in track)
             { 
               _cx.PutObject(item,stream);  
             }
             RemotingUtils.EndLengthPrefix(stream,lenpos);
             // The state comes after the closed list, so it is read only once the whole list has
             // been consumed.
             RemotingUtils.WriteInteger((int)state,stream);  
             _cx.CallMethod(_oid,548,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>cb_result(new Result(result)));})); 
           }
         });
  }
  /// <summary>
  /// Same layout as the track list, with albums and method id 549.
  /// </summary>
  void Library.FavoriteOrBan(Sooid profileid, IEnumerable<AlbumBase> album, FavoriteBanState state, ResultCallback cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             var lenpos = RemotingUtils.BeginLengthPrefix(stream);
             RemotingUtils.WriteInteger(album.Count(),stream);  
             foreach (var item in album)
             { 
               _cx.PutObject(item,stream);  
             }
             RemotingUtils.EndLengthPrefix(stream,lenpos);
             RemotingUtils.WriteInteger((int)state,stream);  
             _cx.CallMethod(_oid,549,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>cb_result(new Result(result)));})); 
           }
         });
  }
  /// <summary>
  /// Same layout with performers and method id 550.
  /// </summary>
  void Library.FavoriteOrBan(Sooid profileid, IEnumerable<PerformerBase> performer, FavoriteBanState state, ResultCallback cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             var lenpos = RemotingUtils.BeginLengthPrefix(stream);
             RemotingUtils.WriteInteger(performer.Count(),stream);  
             foreach (var item in performer)
             { 
               _cx.PutObject(item,stream);  
             }
             RemotingUtils.EndLengthPrefix(stream,lenpos);
             RemotingUtils.WriteInteger((int)state,stream);  
             _cx.CallMethod(_oid,550,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>cb_result(new Result(result)));})); 
           }
         });
  }
  /// <summary>
  /// Same layout with works and method id 551.
  /// </summary>
  void Library.FavoriteOrBan(Sooid profileid, IEnumerable<WorkBase> work, FavoriteBanState state, ResultCallback cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             var lenpos = RemotingUtils.BeginLengthPrefix(stream);
             RemotingUtils.WriteInteger(work.Count(),stream);  
             foreach (var item in work)
             { 
               _cx.PutObject(item,stream);  
             }
             RemotingUtils.EndLengthPrefix(stream,lenpos);
             RemotingUtils.WriteInteger((int)state,stream);  
             _cx.CallMethod(_oid,551,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>cb_result(new Result(result)));})); 
           }
         });
  }
  /// <summary>
  /// The listen-later single-item overloads mirror FavoriteOrBan: profile id, item, then state as
  /// an int. Ids are 552 for a track, 553 for an album and 554 for a performer. No overload takes a
  /// work.
  /// </summary>
  void Library.SetListenLaterState(Sooid profileid, TrackBase track, ListenLaterState state, ResultCallback cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             _cx.PutObject(track,stream);  
             RemotingUtils.WriteInteger((int)state,stream);  
             _cx.CallMethod(_oid,552,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>cb_result(new Result(result)));})); 
           }
         });
  }
  void Library.SetListenLaterState(Sooid profileid, AlbumBase album, ListenLaterState state, ResultCallback cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             _cx.PutObject(album,stream);  
             RemotingUtils.WriteInteger((int)state,stream);  
             _cx.CallMethod(_oid,553,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>cb_result(new Result(result)));})); 
           }
         });
  }
  void Library.SetListenLaterState(Sooid profileid, PerformerBase performer, ListenLaterState state, ResultCallback cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             _cx.PutObject(performer,stream);  
             RemotingUtils.WriteInteger((int)state,stream);  
             _cx.CallMethod(_oid,554,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>cb_result(new Result(result)));})); 
           }
         });
  }
  /// <summary>
  /// The listen-later list overloads use the same bracketed list as FavoriteOrBan, with ids 555 to
  /// 557 for tracks, albums and performers.
  /// </summary>
  void Library.SetListenLaterState(Sooid profileid, IEnumerable<TrackBase> track, ListenLaterState state, ResultCallback cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             var lenpos = RemotingUtils.BeginLengthPrefix(stream);
             RemotingUtils.WriteInteger(track.Count(),stream);  
             foreach (var item in track)
             { 
               _cx.PutObject(item,stream);  
             }
             RemotingUtils.EndLengthPrefix(stream,lenpos);
             RemotingUtils.WriteInteger((int)state,stream);  
             _cx.CallMethod(_oid,555,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>cb_result(new Result(result)));})); 
           }
         });
  }
  void Library.SetListenLaterState(Sooid profileid, IEnumerable<AlbumBase> album, ListenLaterState state, ResultCallback cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             var lenpos = RemotingUtils.BeginLengthPrefix(stream);
             RemotingUtils.WriteInteger(album.Count(),stream);  
             foreach (var item in album)
             { 
               _cx.PutObject(item,stream);  
             }
             RemotingUtils.EndLengthPrefix(stream,lenpos);
             RemotingUtils.WriteInteger((int)state,stream);  
             _cx.CallMethod(_oid,556,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>cb_result(new Result(result)));})); 
           }
         });
  }
  void Library.SetListenLaterState(Sooid profileid, IEnumerable<PerformerBase> performer, ListenLaterState state, ResultCallback cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             var lenpos = RemotingUtils.BeginLengthPrefix(stream);
             RemotingUtils.WriteInteger(performer.Count(),stream);  
             foreach (var item in performer)
             { 
               _cx.PutObject(item,stream);  
             }
             RemotingUtils.EndLengthPrefix(stream,lenpos);
             RemotingUtils.WriteInteger((int)state,stream);  
             _cx.CallMethod(_oid,557,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>cb_result(new Result(result)));})); 
           }
         });
  }
  /// <summary>
  /// Takes ListenLaterItem values rather than library objects. Each one is still written with
  /// _cx.PutObject, under method id 558.
  /// </summary>
  void Library.SetListenLaterState(Sooid profileid, IEnumerable<ListenLaterItem> items, ListenLaterState state, ResultCallback cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             var lenpos = RemotingUtils.BeginLengthPrefix(stream);
             RemotingUtils.WriteInteger(items.Count(),stream);  
             foreach (var item in items)
             { 
               _cx.PutObject(item,stream);  
             }
             RemotingUtils.EndLengthPrefix(stream,lenpos);
             RemotingUtils.WriteInteger((int)state,stream);  
             _cx.CallMethod(_oid,558,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>cb_result(new Result(result)));})); 
           }
         });
  }
  /// <summary>
  /// Sends the profile as an object, followed by the language strings, under method id 561. The
  /// reply is the user's listen-later list.
  /// </summary>
  void Library.GetListenLater(Profile profile, IList<string> languageSettings, ResultCallback<DataList<ListenLaterItem>> cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             _cx.PutObject(profile,stream);
             RemotingUtils.WriteStrings(languageSettings,stream);  
             // The outer try around clientcx.Post discards any exception raised while posting. In
             // that case cb_result is never called for this reply.
             _cx.CallMethod(_oid,561,stream.ToArray(),new ResultCallback<byte[]>(result=>{
               // The reply bytes are decoded as one object and cast to DataList<ListenLaterItem>.
               // If the decoding or the cast throws, cb_result receives a result built from the
               // reply instead.
               try{if (cb_result!=null) clientcx.Post(()=>{Result<DataList<ListenLaterItem>> r; try{r=new Result<DataList<ListenLaterItem>>((DataList<ListenLaterItem>)_cx.GetObject(result.ToStream()));}catch(Exception){r=new Result<DataList<ListenLaterItem>>(result);} cb_result(r);});}
                catch(Exception){}}));
           }
         });
  }
  /// <summary>
  /// Sends only the profile id, under method id 530. Example: a reply holding the integer 600
  /// reaches cb_result as a Result&lt;int&gt; carrying 600.
  /// </summary>
  void Library.GetListenLaterDurationPreference(Sooid profileid, ResultCallback<int> cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             _cx.CallMethod(_oid,530,stream.ToArray(),new ResultCallback<byte[]>(result=>{
               // The reply holds a single integer. A read failure is caught, and cb_result then
               // receives a result built from the reply.
               try{if (cb_result!=null) clientcx.Post(()=>{Result<int> r; try{r=new Result<int>(RemotingUtils.ReadInteger(result.ToStream()));}catch(Exception){r=new Result<int>(result);} cb_result(r);});}
                catch(Exception){}}));
           }
         });
  }
  /// <summary>
  /// Same shape as the duration query, under method id 531. Here the reply is read as a double
  /// instead of an int.
  /// </summary>
  void Library.GetListenLaterPercentPreference(Sooid profileid, ResultCallback<double> cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             _cx.CallMethod(_oid,531,stream.ToArray(),new ResultCallback<byte[]>(result=>{
               // The reply holds a single double. A read failure is caught, and cb_result then
               // receives a result built from the reply.
               try{if (cb_result!=null) clientcx.Post(()=>{Result<double> r; try{r=new Result<double>(RemotingUtils.ReadDouble(result.ToStream()));}catch(Exception){r=new Result<double>(result);} cb_result(r);});}
                catch(Exception){}}));
           }
         });
  }
  /// <summary>
  /// Writes the profile id, then the seconds as an integer, under method id 562. No value is
  /// checked here; whatever int is passed, such as 0 or a negative number, is sent as given.
  /// </summary>
  void Library.SetListenLaterDurationPreference(Sooid profileid, int seconds, ResultCallback cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             RemotingUtils.WriteInteger(seconds,stream);  
             _cx.CallMethod(_oid,562,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>cb_result(new Result(result)));})); 
           }
         });
  }
  /// <summary>
  /// Writes the profile id, then the percent as a double, under method id 563. As with the
  /// duration, the value is not range-checked before sending.
  /// </summary>
  void Library.SetListenLaterPercentPreference(Sooid profileid, double percent, ResultCallback cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             RemotingUtils.WriteSooid(profileid,stream);  
             RemotingUtils.WriteDouble(percent,stream);  
             _cx.CallMethod(_oid,563,stream.ToArray(),new ResultCallback<byte[]>(result=>{
                if (cb_result!=null) clientcx.Post(()=>cb_result(new Result(result)));})); 
           }
         });
  }
  /// <summary>
  /// Like the track-based lyrics lookup, this passes the album to _cx.PutObject with a callback
  /// that forwards its result to cb_result. No method id is sent.
  /// </summary>
  void Library.GetPersistentAlbumId(AlbumBase album, ResultCallback<PersistentAlbumId> cb_result)
  {
    Post(clientcx=>
         { 
               _cx.PutObject(album,result=>cb_result(result)); 
         });
  }
  /// <summary>
  /// Unlike the FavoriteOrBan lists, no profile id comes first; the payload is only the bracketed
  /// album list, sent under method id 300. For example, with three albums the stream holds a count
  /// of 3 followed by the three album objects.
  /// </summary>
  void Library.GetPersistentAlbumIds(IEnumerable<AlbumBase> albums, ResultCallback<IList<PersistentAlbumId>> cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             var lenpos = RemotingUtils.BeginLengthPrefix(stream);
             RemotingUtils.WriteInteger(albums.Count(),stream);  
             foreach (var item in albums)
             { 
               _cx.PutObject(item,stream);  
             }
             RemotingUtils.EndLengthPrefix(stream,lenpos); 
             // The reply is expected to be a sequence of PersistentAlbumId values. Decoding
             // depends on the registry held in _cx._typeRegistry.
             _cx.CallMethod(_oid,300,stream.ToArray(),new ResultCallback<byte[]>(result=>{
               // ReadMany decodes each element through _cx._typeRegistry, so PersistentAlbumId has
               // to be known there for decoding to succeed. Any exception is caught, and cb_result
               // then receives a result built from the reply.
               try{if (cb_result!=null) clientcx.Post(()=>{Result<IList<PersistentAlbumId>> r; try{r=new Result<IList<PersistentAlbumId>>(RemotingUtils.ReadMany<PersistentAlbumId>(result.ToStream(),_cx._typeRegistry));}catch(Exception){r=new Result<IList<PersistentAlbumId>>(result);} cb_result(r);});}
                catch(Exception){}}));
           }
         });
  }
  /// <summary>
  /// Forwards the track to _cx.PutObject, whose callback result goes straight to cb_result,
  /// matching the album id lookup above.
  /// </summary>
  void Library.GetPersistentTrackId(TrackBase track, ResultCallback<PersistentTrackId> cb_result)
  {
    Post(clientcx=>
         { 
               _cx.PutObject(track,result=>cb_result(result)); 
         });
  }
  /// <summary>
  /// The payload is only the bracketed track list, under method id 301. An empty list writes a
  /// count of 0 and is still sent.
  /// </summary>
  void Library.GetPersistentTrackIds(IEnumerable<TrackBase> tracks, ResultCallback<IList<PersistentTrackId>> cb_result)
  {
    Post(clientcx=>
         {
           using (var stream = new MemoryStream())
           {
             var lenpos = RemotingUtils.BeginLengthPrefix(stream);
             RemotingUtils.WriteInteger(tracks.Count(),stream);  
             foreach (var item in tracks)
             { 
               _cx.PutObject(item,stream);  
             }
             RemotingUtils.EndLengthPrefix(stream,lenpos); 
             _cx.CallMethod(_oid,301,stream.ToArray(),new ResultCallback<byte[]>(result=>{
               // Decoded the same way as the album ids, through the type registry, and a failure
               // likewise hands cb_result a result built from the reply.
               try{if (cb_result!=null) clientcx.Post(()=>{Result<IList<PersistentTrackId>> r; try{r=new Result<IList<PersistentTrackId>>(RemotingUtils.ReadMany<PersistentTrackId>(result.ToStream(),_cx._typeRegistry));}catch(Exception){r=new Result<IList<PersistentTrackId>>(result);} cb_result(r);});}
                catch(Exception){}}));
           }
         });
  }
}
