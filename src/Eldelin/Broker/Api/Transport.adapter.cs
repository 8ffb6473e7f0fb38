/*
 * Converts Transport objects to and from the broker's remoting byte format, and turns remote
 * method calls into calls on them. Serialize writes each set field as a numeric tag followed by
 * its value, in tag order 1 to 28, and ends with tag 0. Create and Populate make and fill proxies
 * for object ids. Call picks a Transport method by id, reads that method's arguments from the
 * request buffer through one shared position that it advances in place, makes the call, and turns
 * the method's result into bytes handed to the callback. One remoting context, fixed at
 * construction, serves every method for writing objects and for reading object references, so
 * proxies, serialized fields and call arguments all resolve through the same context. ListCapacity
 * keeps list preallocation within the size of the remaining buffer.
 */
using Base;
using System;
using System.Collections.Generic;
using System.IO;
using Zalsabex.Broker.Remoting;
namespace Eldelin.Broker.Api
{
   /// <summary>
   /// Adapter between the Transport type and the remoting layer: it writes Transport state to a
   /// stream, fills in proxies on the receiving side, and turns method calls from the wire into
   /// calls on a Transport instance.
   /// </summary>
   public class Eldelin_Broker_Api_Transport_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
       /// <summary>
       /// Set only in the constructor and never replaced. Every proxy made by Create, every object
       /// written by Serialize and every argument read by Call therefore goes through this one
       /// context instance.
       /// </summary>
       readonly IRemotingContext _cx;

#pragma warning disable 1591
       /// <summary>
       /// The context is kept for the object's lifetime and is used both to read object references
       /// from request buffers and to write objects into streams.
       /// </summary>
       public Eldelin_Broker_Api_Transport_Adapter( IRemotingContext cx) {
#pragma warning restore 1591
         // No null check is made here. A null context is stored as is, and Serialize and Call then
         // throw NullReferenceException at the first point where they use it.
         _cx = cx;
       }
       ///<inheritdoc/>
       public Object Create (long oid) {
         // Each object id gets a new proxy bound to this adapter's context, so later property
         // updates and calls for that id go through the same context.
         return new Eldelin_Broker_Api_Transport_Proxy( _cx, oid);

       }
       /// <summary>
       /// Property updates are handed to the proxy itself; obj must be a proxy made by Create, or
       /// the cast throws InvalidCastException.
       /// </summary>
       public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
         // The proxy advances pos as it reads, so the caller's position stays in step with
         // whatever follows in the buffer.
         Eldelin_Broker_Api_Transport_Proxy  fred = (Eldelin_Broker_Api_Transport_Proxy)obj;
         // The initial flag is passed through unchanged and the adapter keeps nothing from the
         // call, so how a first fill differs from a later update is decided by the proxy.
         fred.Populate(props, initial, r, ref pos);
       }

       ///<inheritdoc/>
       public void Serialize(object obj, Stream stream) {
         // obj must be a Transport or the cast throws InvalidCastException.
         Zalsabex.Broker.Api.Transport  obj_as = (Zalsabex.Broker.Api.Transport)obj;

         // Tag numbers identify fields in the stream, so each number must stay tied to its field.
         // Renumbering or reusing a tag changes what a reader of this stream takes each value to
         // be.
         if (obj_as.Zones != null) {
            // Object-valued fields are written through the context rather than inline, so the
            // context decides how lists and nested objects are encoded.
            RemotingUtils.WriteFlexInt(1, stream);
            // Every PutObject call in Serialize passes false as its last argument, and the null
            // test above means PutObject is never handed a null field from here. For example, a
            // Transport with only Zones set writes tag 1, the Zones value, then the closing tag 0.
            _cx.PutObject(obj_as.Zones, stream, false);
         }
         // Each field is tested on its own, so any mix of null and non-null fields is allowed. A
         // null field leaves no tag at all, not a tag with an empty value.
         if (obj_as.Endpoints != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(obj_as.Endpoints, stream, false);
         }
         // Tag 3 is tested even when Endpoints was skipped, so tags in the stream rise in order
         // but may have gaps, such as 1 followed directly by 3.
         if (obj_as.ZoneDisplays != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(obj_as.ZoneDisplays, stream, false);
         }
         // A false flag is written the same way as an absent one: nothing is emitted, so false
         // cannot be told apart from "not sent" in this stream.
         if (obj_as.SupportsZoneDisplays != default(Boolean)) {
            // Because false is skipped by the test above, the boolean written after tag 4 is
            // always true.
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(obj_as.SupportsZoneDisplays, stream);
         }
         // The timestamp is nullable; only a value that is present is written, and it uses the
         // optional date-time writer.
         if (obj_as.LastPlaybackActivity != null) {
            // Tag 5 is the only field written with the optional date-time writer. Every other
            // scalar field here uses the boolean or the string writer.
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteOptionalDateTime(obj_as.LastPlaybackActivity, stream);
         }
         // Tags 6 and 7 are two separate properties, each tested and written with its own tag, so
         // one can be sent without the other.
         if (obj_as.ExternalVolumeControls != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(obj_as.ExternalVolumeControls, stream, false);
         }
         if (obj_as.ExternalSourceControls != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(obj_as.ExternalSourceControls, stream, false);
         }
         // Tags 8 through 16 are a run of collection properties, one tag per property, each
         // written through the context in the same way as tag 1.
         if (obj_as.ValbedorAudioDevices != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(obj_as.ValbedorAudioDevices, stream, false);
         }
         if (obj_as.WelratraAudioDevices != null) {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(obj_as.WelratraAudioDevices, stream, false);
         }
         if (obj_as.GalvelinAudioDevices != null) {
            RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(obj_as.GalvelinAudioDevices, stream, false);
         }
         // RaatServers at tag 12 sits inside the run of device collections but is its own
         // property. It keeps its own tag and is tested for null like its neighbours.
         if (obj_as.RaatAudioDevices != null) {
            RemotingUtils.WriteFlexInt(11, stream);
            _cx.PutObject(obj_as.RaatAudioDevices, stream, false);
         }
         if (obj_as.RaatServers != null) {
            RemotingUtils.WriteFlexInt(12, stream);
            _cx.PutObject(obj_as.RaatServers, stream, false);
         }
         // SqueezeboxAudioDevices at tag 13 is a collection written through the context. It is
         // independent of the tag 26 sniffer flag.
         if (obj_as.SqueezeboxAudioDevices != null) {
            RemotingUtils.WriteFlexInt(13, stream);
            _cx.PutObject(obj_as.SqueezeboxAudioDevices, stream, false);
         }
         // HQPlayerAudioDevices at tag 14 is separate from the tag 24 flag
         // SupportsAddHQPlayerAudioDevice, and either can appear without the other.
         if (obj_as.HQPlayerAudioDevices != null) {
            RemotingUtils.WriteFlexInt(14, stream);
            _cx.PutObject(obj_as.HQPlayerAudioDevices, stream, false);
         }
         // Tag 15 is written like the other device collections, and its null test alone decides
         // whether it appears.
         if (obj_as.AirPlayAudioDevices != null) {
            RemotingUtils.WriteFlexInt(15, stream);
            _cx.PutObject(obj_as.AirPlayAudioDevices, stream, false);
         }
         // Tag 16 holds this collection. Tags 17, 18 and 19 carry the other Songcast-named fields,
         // and all four are independent tests.
         if (obj_as.SongcastDirectAudioDevices != null) {
            RemotingUtils.WriteFlexInt(16, stream);
            _cx.PutObject(obj_as.SongcastDirectAudioDevices, stream, false);
         }
         // This flag (tag 17) and the subnet value (tag 19) are separate fields. Either can be
         // present without the other.
         if (obj_as.SupportsSongcastDirectSubnet != default(Boolean)) {
            // As with tag 4, the value written after tag 17 is always true.
            RemotingUtils.WriteFlexInt(17, stream);
            RemotingUtils.WriteBoolean(obj_as.SupportsSongcastDirectSubnet, stream);
         }
         // Tag 18 is a collection written through the context, while tag 19 is a single string
         // written inline. The two are written by different means even though their names differ
         // only by a plural.
         if (obj_as.SongcastDirectSubnets != null) {
            RemotingUtils.WriteFlexInt(18, stream);
            _cx.PutObject(obj_as.SongcastDirectSubnets, stream, false);
         }
         // A null subnet is skipped, but an empty string is still written, because only null is
         // tested here.
         if (obj_as.SongcastDirectSubnet != null) {
            RemotingUtils.WriteFlexInt(19, stream);
            RemotingUtils.WriteString(obj_as.SongcastDirectSubnet, stream);
         }
         // Tags 20 to 22 resume the audio-device collections after the Songcast fields, so the
         // device tags are not one unbroken range.
         if (obj_as.TelnorexAudioDevices != null) {
            RemotingUtils.WriteFlexInt(20, stream);
            _cx.PutObject(obj_as.TelnorexAudioDevices, stream, false);
         }
         // Tags 21 and 22 close the device collections. After them the method turns to flags and
         // single objects.
         if (obj_as.CastAudioDevices != null) {
            RemotingUtils.WriteFlexInt(21, stream);
            _cx.PutObject(obj_as.CastAudioDevices, stream, false);
         }
         if (obj_as.JalvonoAudioDevices != null) {
            RemotingUtils.WriteFlexInt(22, stream);
            _cx.PutObject(obj_as.JalvonoAudioDevices, stream, false);
         }
         // Tags 23 and 24 are flags written like tag 4: each is present only when true.
         if (obj_as.SupportsRefresh != default(Boolean)) {
            RemotingUtils.WriteFlexInt(23, stream);
            RemotingUtils.WriteBoolean(obj_as.SupportsRefresh, stream);
         }
         if (obj_as.SupportsAddHQPlayerAudioDevice != default(Boolean)) {
            RemotingUtils.WriteFlexInt(24, stream);
            RemotingUtils.WriteBoolean(obj_as.SupportsAddHQPlayerAudioDevice, stream);
         }
         // DeviceDb at tag 25 is an object field placed between flags, so it goes through the
         // context rather than the boolean writer.
         if (obj_as.DeviceDb != null) {
            RemotingUtils.WriteFlexInt(25, stream);
            _cx.PutObject(obj_as.DeviceDb, stream, false);
         }
         // Tags 26 and 27 follow the same true-only rule as every other boolean in this method.
         if (obj_as.SupportsSqueezeboxSniffer != default(Boolean)) {
            RemotingUtils.WriteFlexInt(26, stream);
            RemotingUtils.WriteBoolean(obj_as.SupportsSqueezeboxSniffer, stream);
         }
         // When tags 26 and 27 are both false, neither is written, so the next tag that can follow
         // 25 in the stream is 28.
         if (obj_as.SupportsMLSwim != default(Boolean)) {
            RemotingUtils.WriteFlexInt(27, stream);
            RemotingUtils.WriteBoolean(obj_as.SupportsMLSwim, stream);
         }
         // Tags 1 to 28 are each used exactly once in this method, with none skipped. Tag 0 is
         // never used for a field, which keeps it free to act as the terminator.
         if (obj_as.RadianceMeasurement != null) {
            RemotingUtils.WriteFlexInt(28, stream);
            _cx.PutObject(obj_as.RadianceMeasurement, stream, false);
         }
         // Tag 0 ends the field list and is always written last, even when every field was left
         // out, so an all-default Transport serializes to this terminator alone.
         RemotingUtils.WriteFlexInt(0, stream);
      // Done!
       }

       /// <summary>
       /// Clamps a count read from the wire before it is used as a list capacity, so a bogus large
       /// count cannot preallocate a huge list. For example, count 1,000,000 with r.Length 200 and
       /// pos 150 gives a capacity of 50, and a negative count gives 0. The capacity is only a
       /// starting size: the loop that follows still runs count times and the list grows as needed,
       /// while a negative count runs the loop zero times.
       /// </summary>
       private static int ListCapacity(int count, byte[] r, int pos) {
         // Math.Min takes the smaller of the count and the bytes left after pos, and Math.Max
         // lifts any negative result to 0. When pos is at or past the end of r, r.Length - pos is
         // zero or negative and the capacity is 0. For example, r.Length 200, pos 200 and count 5
         // give a capacity of 0.
         return Math.Max(0, Math.Min(count, r.Length - pos));
       }

       ///<inheritdoc/>
       public void Bind( object obj) {

       }

       ///<inheritdoc/>
       public void Unbind( object obj) {

       }

       ///<inheritdoc/>
       public void Call(Object    obj      , Int32   methodid ,
                        byte[]    r        , ref int pos      ,
                        ResultCallback<byte[]> cb_result
      )
       {
         // obj must be a Transport or the cast throws InvalidCastException before any argument is
         // read.
         Zalsabex.Broker.Api.Transport obj_as = (Zalsabex.Broker.Api.Transport) obj;
         // Method ids run from 64 to 104 with no gaps. Each id calls exactly one Transport method,
         // though ids 101 and 102 both call PlayChannel. Every argument is read before the
         // Transport method is called, so pos already points past the last argument when that
         // method runs. There is no try block, so an exception from a read, a cast or a Transport
         // method leaves Call rather than going to cb_result.
         switch (methodid) {
           // Each case reads exactly its own parameters. Adding, removing or reordering a read
           // moves pos, and every later value in the buffer is then read from the wrong bytes.
           case 64: { // Transport.LinkEndpoints
              // A cast of null succeeds in C#, so if GetObject yields null the Zone argument is
              // null. An object of any other type throws InvalidCastException instead.
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              // This integer comes before the element count and must be read so that pos moves
              // past it. Its value plays no part in the rest of this case.
              int token177 = RemotingUtils.ReadInteger(r, ref pos);
              // For example, a count of 3 reads three objects in the loop below. A count of 0
              // reads none and passes an empty list, never null.
              int count178 = RemotingUtils.ReadInteger(r, ref pos);
              // The element count comes straight from the buffer, so the list capacity is clamped
              // and the elements are added one at a time.
              List<Zalsabex.Broker.Api.Endpoint> p1 = new List<Zalsabex.Broker.Api.Endpoint>(ListCapacity(count178, r, pos));
              // The loop bound is the raw count, not the clamped capacity, so the number of
              // objects read depends only on what the buffer says.
              for (int iter178 = 0; iter178 < count178; iter178++) {
                Zalsabex.Broker.Api.Endpoint elem178 = (Zalsabex.Broker.Api.Endpoint)_cx.GetObject(r, ref pos);
                // Elements keep buffer order in the list, so the first object read ends up at
                // index 0.
                p1.Add(elem178);
              }
              // Success carries no value back, so an empty byte array is sent. A failure is
              // wrapped as is, so the caller sees the original error.
              obj_as.LinkEndpoints(p0, p1, Result =>  {
                if (Result.IsSuccess) {
                   // cb_result is called from inside this lambda. It therefore runs whenever
                   // LinkEndpoints invokes the lambda, which can be after Call has returned, and
                   // Call does not wait for it.
                   cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                 } else {
                   cb_result(new Result<byte[]>(Result));
                 }
              });
              // break is reached as soon as LinkEndpoints returns. Any reply comes through the
              // lambda, not from Call itself.
              break;
           }
           case 65: { // Transport.UnlinkEndpoints
              // Unlike id 64, no zone is read first: the integer and the count are the first
              // values in this request.
              int token179 = RemotingUtils.ReadInteger(r, ref pos);
              int count180 = RemotingUtils.ReadInteger(r, ref pos);
              // The capacity is clamped the same way as in id 64, using pos as it stands after the
              // count has been read.
              List<Zalsabex.Broker.Api.Endpoint> p0 = new List<Zalsabex.Broker.Api.Endpoint>(ListCapacity(count180, r, pos));
              for (int iter180 = 0; iter180 < count180; iter180++) {
                Zalsabex.Broker.Api.Endpoint elem180 = (Zalsabex.Broker.Api.Endpoint)_cx.GetObject(r, ref pos);
                p0.Add(elem180);
              }
              // The reply follows the same rule as id 64: the empty byte array on success, the
              // original failure otherwise.
              obj_as.UnlinkEndpoints(p0, Result =>  {
                if (Result.IsSuccess) {
                   cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                 } else {
                   cb_result(new Result<byte[]>(Result));
                 }
              });
              break;
           }
           case 66: { // Transport.Transfer
              // The first zone is read before the second, and the call keeps that order. Swapping
              // the reads would swap the two zones' roles in Transfer.
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              // Nothing here stops both positions naming the same zone. Whatever GetObject returns
              // for each position is passed on.
              var p1 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              obj_as.Transfer(p0, p1, Result =>  {
                if (Result.IsSuccess) {
                   cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                 } else {
                   cb_result(new Result<byte[]>(Result));
                 }
              });
              break;
           }
           // This call returns nothing and takes no callback, so cb_result is never invoked for
           // this id.
           case 67: { // Transport.SuspendZones
              // No bytes are read for this id, so pos leaves Call unchanged. Any exception thrown
              // by SuspendZones leaves Call directly.
              obj_as.SuspendZones()
              ;
              break;
           }
           case 68: { // Transport.ShutdownZones
              // Same pattern as id 67: no arguments are read and no reply goes through cb_result.
              obj_as.ShutdownZones()
              ;
              break;
           }
           case 69: { // Transport.PauseZones
              // PauseZones takes no arguments, so the buffer is not touched for this id.
              obj_as.PauseZones()
              ;
              break;
           }
           case 70: { // Transport.UnpauseZones
              // UnpauseZones mirrors id 69: nothing is read and cb_result is not called here.
              obj_as.UnpauseZones()
              ;
              break;
           }
           case 71: { // Transport.SetSongcastDirectSubnet
              // The subnet string is passed through as read, with no checks here.
              var p0 = RemotingUtils.ReadString(r, ref pos);
              // A success reply for this id is the empty byte array, the same as for ids 64 to 66.
              obj_as.SetSongcastDirectSubnet(p0, Result =>  {
                if (Result.IsSuccess) {
                   cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                 } else {
                   cb_result(new Result<byte[]>(Result));
                 }
              });
              break;
           }
           case 72: { // Transport.Refresh
              // Refresh reads nothing and, like ids 67 to 70, gives no reply through cb_result.
              obj_as.Refresh()
              ;
              break;
           }
           case 73: { // Transport.AddHQPlayerAudioDevice
              // The string is read inline with ReadString, not through the context, and pos moves
              // past it before the call is made.
              var p0 = RemotingUtils.ReadString(r, ref pos);
              obj_as.AddHQPlayerAudioDevice(p0, Result =>  {
                if (Result.IsSuccess) {
                   // Success yields the empty byte array, because the lambda uses only IsSuccess
                   // from the result it receives.
                   cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                 } else {
                   cb_result(new Result<byte[]>(Result));
                 }
              });
              break;
           }
           // Two Sooid values are read, one in second place and one last, with three objects read
           // in between. Each must keep its place in the buffer.
           case 74: { // Transport.PlaySooid
              // Ids 74 to 100 all begin with the same three values in this order: a Zone, a Sooid
              // and a PlayParameters. Their remaining arguments follow.
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              // PlaySooidOptionalParameters comes right after PlayParameters and before the second
              // Sooid.
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              var p3 = (Zalsabex.Broker.Api.PlaySooidOptionalParameters)_cx.GetObject(r, ref pos);
              var p4 = RemotingUtils.ReadSooid(r, ref pos);
              // Returned values are serialized into a new MemoryStream and sent as its bytes.
              // Disposing the stream does not affect the array already handed to cb_result.
              obj_as.PlaySooid(p0, p1, p2, p3, p4, Result =>  { if (Result.IsSuccess) {
                                                                  // Unlike ids 64 to 73, success here carries a value,
                                                                  // so Result.Value is written through the context and
                                                                  // its bytes become the reply. Ids 74 to 103 all
                                                                  // reply this way.
                                                                  using(MemoryStream ms = new MemoryStream()) {
                                                                    // If PutObject throws, cb_result is not reached for
                                                                    // this success, and the using block still disposes
                                                                    // ms.
                                                                    _cx.PutObject(Result.Value, ms, false);
                                                                    // ms.ToArray copies the written bytes into a new
                                                                    // array sized to the stream's length, so the reply
                                                                    // holds exactly what PutObject wrote.
                                                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                                                  }
                                                                } else {
                                                                  // On failure no stream is made. The failed result is
                                                                  // wrapped directly.
                                                                  cb_result(new Result<byte[]>(Result));
                                                                } });
              break;
           }
           case 75: { // Transport.PlayTrack
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              // A single TrackBase follows the common prefix. Id 76 takes a list of them instead.
              var p3 = (Zalsabex.Broker.Api.TrackBase)_cx.GetObject(r, ref pos);
              obj_as.PlayTrack(p0, p1, p2, p3, Result =>  { if (Result.IsSuccess) {
                                                              using(MemoryStream ms = new MemoryStream()) {
                                                                _cx.PutObject(Result.Value, ms, false);
                                                                cb_result(new Result<byte[]>(ms.ToArray()));
                                                              }
                                                            } else {
                                                              cb_result(new Result<byte[]>(Result));
                                                            } });
              break;
           }
           case 76: { // Transport.PlayTracks
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              // Same layout as the other list arguments: an integer, then the count, then one
              // object per element.
              int token181 = RemotingUtils.ReadInteger(r, ref pos);
              // After the common prefix, the list layout is the same as in id 64: an integer, the
              // count, then the elements.
              int count182 = RemotingUtils.ReadInteger(r, ref pos);
              // The clamp uses the buffer length minus the position after the count. For example,
              // count 10, r.Length 40 and pos 36 give a capacity of 4, while the loop still reads
              // ten elements.
              List<Zalsabex.Broker.Api.TrackBase> p3 = new List<Zalsabex.Broker.Api.TrackBase>(ListCapacity(count182, r, pos));
              for (int iter182 = 0; iter182 < count182; iter182++) {
                Zalsabex.Broker.Api.TrackBase elem182 = (Zalsabex.Broker.Api.TrackBase)_cx.GetObject(r, ref pos);
                p3.Add(elem182);
              }
              obj_as.PlayTracks(p0, p1, p2, p3, Result =>  { if (Result.IsSuccess) {
                                                               using(MemoryStream ms = new MemoryStream()) {
                                                                 _cx.PutObject(Result.Value, ms, false);
                                                                 cb_result(new Result<byte[]>(ms.ToArray()));
                                                               }
                                                             } else {
                                                               cb_result(new Result<byte[]>(Result));
                                                             } });
              break;
           }
           case 77: { // Transport.PlayAlbum
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              var p3 = (Zalsabex.Broker.Api.AlbumBase)_cx.GetObject(r, ref pos);
              // The two flags follow the album in the buffer and are passed on in that order, so
              // swapping these reads swaps their meaning.
              var p4 = RemotingUtils.ReadBoolean(r, ref pos);
              var p5 = RemotingUtils.ReadBoolean(r, ref pos);
              obj_as.PlayAlbum(p0, p1, p2, p3, p4, p5, Result =>  { if (Result.IsSuccess) {
                                                                      using(MemoryStream ms = new MemoryStream()) {
                                                                        _cx.PutObject(Result.Value, ms, false);
                                                                        cb_result(new Result<byte[]>(ms.ToArray()));
                                                                      }
                                                                    } else {
                                                                      cb_result(new Result<byte[]>(Result));
                                                                    } });
              break;
           }
           case 78: { // Transport.PlayAlbums
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              // The list comes straight after the common prefix and before the two flags read
              // below it.
              int token183 = RemotingUtils.ReadInteger(r, ref pos);
              int count184 = RemotingUtils.ReadInteger(r, ref pos);
              List<Zalsabex.Broker.Api.AlbumBase> p3 = new List<Zalsabex.Broker.Api.AlbumBase>(ListCapacity(count184, r, pos));
              for (int iter184 = 0; iter184 < count184; iter184++) {
                Zalsabex.Broker.Api.AlbumBase elem184 = (Zalsabex.Broker.Api.AlbumBase)_cx.GetObject(r, ref pos);
                p3.Add(elem184);
              }
              // For the list form, the two flags come after every list element, not before the
              // list.
              var p4 = RemotingUtils.ReadBoolean(r, ref pos);
              var p5 = RemotingUtils.ReadBoolean(r, ref pos);
              obj_as.PlayAlbums(p0, p1, p2, p3, p4, p5, Result =>  { if (Result.IsSuccess) {
                                                                       using(MemoryStream ms = new MemoryStream()) {
                                                                         _cx.PutObject(Result.Value, ms, false);
                                                                         cb_result(new Result<byte[]>(ms.ToArray()));
                                                                       }
                                                                     } else {
                                                                       cb_result(new Result<byte[]>(Result));
                                                                     } });
              break;
           }
           case 79: { // Transport.PlayPlaylist
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              var p3 = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
              // The PlaylistItem is read after the Playlist and passed as the fifth argument.
              var p4 = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
              obj_as.PlayPlaylist(p0, p1, p2, p3, p4, Result =>  { if (Result.IsSuccess) {
                                                                     using(MemoryStream ms = new MemoryStream()) {
                                                                       _cx.PutObject(Result.Value, ms, false);
                                                                       cb_result(new Result<byte[]>(ms.ToArray()));
                                                                     }
                                                                   } else {
                                                                     cb_result(new Result<byte[]>(Result));
                                                                   } });
              break;
           }
           case 80: { // Transport.PlayPlaylistItems
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              int token185 = RemotingUtils.ReadInteger(r, ref pos);
              int count186 = RemotingUtils.ReadInteger(r, ref pos);
              // Each element is cast to PlaylistItem here, whereas id 81 casts each element to
              // PlaylistItemBase.
              List<Zalsabex.Broker.Api.PlaylistItem> p3 = new List<Zalsabex.Broker.Api.PlaylistItem>(ListCapacity(count186, r, pos));
              for (int iter186 = 0; iter186 < count186; iter186++) {
                Zalsabex.Broker.Api.PlaylistItem elem186 = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                p3.Add(elem186);
              }
              // The reply is built from Result.Value in the same way as in id 74.
              obj_as.PlayPlaylistItems(p0, p1, p2, p3, Result =>  { if (Result.IsSuccess) {
                                                                      using(MemoryStream ms = new MemoryStream()) {
                                                                        _cx.PutObject(Result.Value, ms, false);
                                                                        cb_result(new Result<byte[]>(ms.ToArray()));
                                                                      }
                                                                    } else {
                                                                      cb_result(new Result<byte[]>(Result));
                                                                    } });
              break;
           }
           case 81: { // Transport.PlayPlaylistItemBases
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              int token187 = RemotingUtils.ReadInteger(r, ref pos);
              int count188 = RemotingUtils.ReadInteger(r, ref pos);
              // The layout matches id 80. Only the element type in the cast and the method called
              // differ.
              List<Zalsabex.Broker.Api.PlaylistItemBase> p3 = new List<Zalsabex.Broker.Api.PlaylistItemBase>(ListCapacity(count188, r, pos));
              for (int iter188 = 0; iter188 < count188; iter188++) {
                Zalsabex.Broker.Api.PlaylistItemBase elem188 = (Zalsabex.Broker.Api.PlaylistItemBase)_cx.GetObject(r, ref pos);
                p3.Add(elem188);
              }
              obj_as.PlayPlaylistItemBases(p0, p1, p2, p3, Result =>  { if (Result.IsSuccess) {
                                                                          using(MemoryStream ms = new MemoryStream()) {
                                                                            _cx.PutObject(Result.Value, ms, false);
                                                                            cb_result(new Result<byte[]>(ms.ToArray()));
                                                                          }
                                                                        } else {
                                                                          cb_result(new Result<byte[]>(Result));
                                                                        } });
              break;
           }
           case 82: { // Transport.PlayPlaylists
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              int token189 = RemotingUtils.ReadInteger(r, ref pos);
              int count190 = RemotingUtils.ReadInteger(r, ref pos);
              // Each element must cast to Playlist. This is the list form of id 79, without a
              // PlaylistItem.
              List<Zalsabex.Broker.Api.Playlist> p3 = new List<Zalsabex.Broker.Api.Playlist>(ListCapacity(count190, r, pos));
              for (int iter190 = 0; iter190 < count190; iter190++) {
                Zalsabex.Broker.Api.Playlist elem190 = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                p3.Add(elem190);
              }
              obj_as.PlayPlaylists(p0, p1, p2, p3, Result =>  { if (Result.IsSuccess) {
                                                                  using(MemoryStream ms = new MemoryStream()) {
                                                                    _cx.PutObject(Result.Value, ms, false);
                                                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                                                  }
                                                                } else {
                                                                  cb_result(new Result<byte[]>(Result));
                                                                } });
              break;
           }
           case 83: { // Transport.PlayMix
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              var p3 = (Zalsabex.Broker.Api.Mix)_cx.GetObject(r, ref pos);
              // The final argument is a plain integer read after the mix object.
              var p4 = RemotingUtils.ReadInteger(r, ref pos);
              // The integer p4 is passed to PlayMix as read, with no range check in this case.
              obj_as.PlayMix(p0, p1, p2, p3, p4, Result =>  { if (Result.IsSuccess) {
                                                                using(MemoryStream ms = new MemoryStream()) {
                                                                  _cx.PutObject(Result.Value, ms, false);
                                                                  cb_result(new Result<byte[]>(ms.ToArray()));
                                                                }
                                                              } else {
                                                                cb_result(new Result<byte[]>(Result));
                                                              } });
              break;
           }
           case 84: { // Transport.PlayMixItems
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              int token191 = RemotingUtils.ReadInteger(r, ref pos);
              int count192 = RemotingUtils.ReadInteger(r, ref pos);
              // Each element is cast to MixItem, unlike id 85, whose elements are Mix.
              List<Zalsabex.Broker.Api.MixItem> p3 = new List<Zalsabex.Broker.Api.MixItem>(ListCapacity(count192, r, pos));
              for (int iter192 = 0; iter192 < count192; iter192++) {
                Zalsabex.Broker.Api.MixItem elem192 = (Zalsabex.Broker.Api.MixItem)_cx.GetObject(r, ref pos);
                p3.Add(elem192);
              }
              obj_as.PlayMixItems(p0, p1, p2, p3, Result =>  { if (Result.IsSuccess) {
                                                                 using(MemoryStream ms = new MemoryStream()) {
                                                                   _cx.PutObject(Result.Value, ms, false);
                                                                   cb_result(new Result<byte[]>(ms.ToArray()));
                                                                 }
                                                               } else {
                                                                 cb_result(new Result<byte[]>(Result));
                                                               } });
              break;
           }
           case 85: { // Transport.PlayMixes
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              int token193 = RemotingUtils.ReadInteger(r, ref pos);
              int count194 = RemotingUtils.ReadInteger(r, ref pos);
              // For id 85 each element is cast to Mix.
              List<Zalsabex.Broker.Api.Mix> p3 = new List<Zalsabex.Broker.Api.Mix>(ListCapacity(count194, r, pos));
              for (int iter194 = 0; iter194 < count194; iter194++) {
                Zalsabex.Broker.Api.Mix elem194 = (Zalsabex.Broker.Api.Mix)_cx.GetObject(r, ref pos);
                p3.Add(elem194);
              }
              obj_as.PlayMixes(p0, p1, p2, p3, Result =>  { if (Result.IsSuccess) {
                                                              using(MemoryStream ms = new MemoryStream()) {
                                                                _cx.PutObject(Result.Value, ms, false);
                                                                cb_result(new Result<byte[]>(ms.ToArray()));
                                                              }
                                                            } else {
                                                              cb_result(new Result<byte[]>(Result));
                                                            } });
              break;
           }
           case 86: { // Transport.PlayPerformer
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              var p3 = (Zalsabex.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos);
              // Performer calls read one flag after the performer, while composer calls (ids 92
              // and 93) read two.
              var p4 = RemotingUtils.ReadBoolean(r, ref pos);
              obj_as.PlayPerformer(p0, p1, p2, p3, p4, Result =>  { if (Result.IsSuccess) {
                                                                      using(MemoryStream ms = new MemoryStream()) {
                                                                        _cx.PutObject(Result.Value, ms, false);
                                                                        cb_result(new Result<byte[]>(ms.ToArray()));
                                                                      }
                                                                    } else {
                                                                      cb_result(new Result<byte[]>(Result));
                                                                    } });
              break;
           }
           case 87: { // Transport.PlayPerformers
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              int token195 = RemotingUtils.ReadInteger(r, ref pos);
              int count196 = RemotingUtils.ReadInteger(r, ref pos);
              List<Zalsabex.Broker.Api.PerformerBase> p3 = new List<Zalsabex.Broker.Api.PerformerBase>(ListCapacity(count196, r, pos));
              for (int iter196 = 0; iter196 < count196; iter196++) {
                Zalsabex.Broker.Api.PerformerBase elem196 = (Zalsabex.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos);
                p3.Add(elem196);
              }
              // The flag comes after the whole performer list.
              var p4 = RemotingUtils.ReadBoolean(r, ref pos);
              obj_as.PlayPerformers(p0, p1, p2, p3, p4, Result =>  { if (Result.IsSuccess) {
                                                                       using(MemoryStream ms = new MemoryStream()) {
                                                                         _cx.PutObject(Result.Value, ms, false);
                                                                         cb_result(new Result<byte[]>(ms.ToArray()));
                                                                       }
                                                                     } else {
                                                                       cb_result(new Result<byte[]>(Result));
                                                                     } });
              break;
           }
           case 88: { // Transport.PlayWork
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              // A WorkBase follows the prefix and is itself followed by two flags, the same shape
              // as id 77 for albums.
              var p3 = (Zalsabex.Broker.Api.WorkBase)_cx.GetObject(r, ref pos);
              var p4 = RemotingUtils.ReadBoolean(r, ref pos);
              var p5 = RemotingUtils.ReadBoolean(r, ref pos);
              obj_as.PlayWork(p0, p1, p2, p3, p4, p5, Result =>  { if (Result.IsSuccess) {
                                                                     using(MemoryStream ms = new MemoryStream()) {
                                                                       _cx.PutObject(Result.Value, ms, false);
                                                                       cb_result(new Result<byte[]>(ms.ToArray()));
                                                                     }
                                                                   } else {
                                                                     cb_result(new Result<byte[]>(Result));
                                                                   } });
              break;
           }
           case 89: { // Transport.PlayWorks
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              int token197 = RemotingUtils.ReadInteger(r, ref pos);
              int count198 = RemotingUtils.ReadInteger(r, ref pos);
              // The work list is read before both flags, matching the order used for album lists
              // in id 78.
              List<Zalsabex.Broker.Api.WorkBase> p3 = new List<Zalsabex.Broker.Api.WorkBase>(ListCapacity(count198, r, pos));
              for (int iter198 = 0; iter198 < count198; iter198++) {
                Zalsabex.Broker.Api.WorkBase elem198 = (Zalsabex.Broker.Api.WorkBase)_cx.GetObject(r, ref pos);
                p3.Add(elem198);
              }
              var p4 = RemotingUtils.ReadBoolean(r, ref pos);
              var p5 = RemotingUtils.ReadBoolean(r, ref pos);
              obj_as.PlayWorks(p0, p1, p2, p3, p4, p5, Result =>  { if (Result.IsSuccess) {
                                                                      using(MemoryStream ms = new MemoryStream()) {
                                                                        _cx.PutObject(Result.Value, ms, false);
                                                                        cb_result(new Result<byte[]>(ms.ToArray()));
                                                                      }
                                                                    } else {
                                                                      cb_result(new Result<byte[]>(Result));
                                                                    } });
              break;
           }
           case 90: { // Transport.PlayPerformance
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              // Performances read one flag after the object, like performers and unlike works.
              var p3 = (Zalsabex.Broker.Api.PerformanceBase)_cx.GetObject(r, ref pos);
              var p4 = RemotingUtils.ReadBoolean(r, ref pos);
              obj_as.PlayPerformance(p0, p1, p2, p3, p4, Result =>  { if (Result.IsSuccess) {
                                                                        using(MemoryStream ms = new MemoryStream()) {
                                                                          _cx.PutObject(Result.Value, ms, false);
                                                                          cb_result(new Result<byte[]>(ms.ToArray()));
                                                                        }
                                                                      } else {
                                                                        cb_result(new Result<byte[]>(Result));
                                                                      } });
              break;
           }
           case 91: { // Transport.PlayPerformances
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              int token199 = RemotingUtils.ReadInteger(r, ref pos);
              int count200 = RemotingUtils.ReadInteger(r, ref pos);
              // Elements are cast to PerformanceBase, and one flag follows the whole list, as in
              // id 87.
              List<Zalsabex.Broker.Api.PerformanceBase> p3 = new List<Zalsabex.Broker.Api.PerformanceBase>(ListCapacity(count200, r, pos));
              for (int iter200 = 0; iter200 < count200; iter200++) {
                Zalsabex.Broker.Api.PerformanceBase elem200 = (Zalsabex.Broker.Api.PerformanceBase)_cx.GetObject(r, ref pos);
                p3.Add(elem200);
              }
              var p4 = RemotingUtils.ReadBoolean(r, ref pos);
              obj_as.PlayPerformances(p0, p1, p2, p3, p4, Result =>  { if (Result.IsSuccess) {
                                                                         using(MemoryStream ms = new MemoryStream()) {
                                                                           _cx.PutObject(Result.Value, ms, false);
                                                                           cb_result(new Result<byte[]>(ms.ToArray()));
                                                                         }
                                                                       } else {
                                                                         cb_result(new Result<byte[]>(Result));
                                                                       } });
              break;
           }
           case 92: { // Transport.PlayComposer
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              // Composers are read as PerformerBase, the same type used for performers. Only the
              // method called differs.
              var p3 = (Zalsabex.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos);
              // Two flags follow the composer, the same number as for albums and works.
              var p4 = RemotingUtils.ReadBoolean(r, ref pos);
              var p5 = RemotingUtils.ReadBoolean(r, ref pos);
              obj_as.PlayComposer(p0, p1, p2, p3, p4, p5, Result =>  { if (Result.IsSuccess) {
                                                                         using(MemoryStream ms = new MemoryStream()) {
                                                                           _cx.PutObject(Result.Value, ms, false);
                                                                           cb_result(new Result<byte[]>(ms.ToArray()));
                                                                         }
                                                                       } else {
                                                                         cb_result(new Result<byte[]>(Result));
                                                                       } });
              break;
           }
           case 93: { // Transport.PlayComposers
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              int token201 = RemotingUtils.ReadInteger(r, ref pos);
              int count202 = RemotingUtils.ReadInteger(r, ref pos);
              // Composer lists use PerformerBase as the element type, as id 92 does for a single
              // composer.
              List<Zalsabex.Broker.Api.PerformerBase> p3 = new List<Zalsabex.Broker.Api.PerformerBase>(ListCapacity(count202, r, pos));
              for (int iter202 = 0; iter202 < count202; iter202++) {
                Zalsabex.Broker.Api.PerformerBase elem202 = (Zalsabex.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos);
                p3.Add(elem202);
              }
              var p4 = RemotingUtils.ReadBoolean(r, ref pos);
              var p5 = RemotingUtils.ReadBoolean(r, ref pos);
              obj_as.PlayComposers(p0, p1, p2, p3, p4, p5, Result =>  { if (Result.IsSuccess) {
                                                                          using(MemoryStream ms = new MemoryStream()) {
                                                                            _cx.PutObject(Result.Value, ms, false);
                                                                            cb_result(new Result<byte[]>(ms.ToArray()));
                                                                          }
                                                                        } else {
                                                                          cb_result(new Result<byte[]>(Result));
                                                                        } });
              break;
           }
           case 94: { // Transport.PlayAlbumQuery
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              // Query ids 94 to 98 each read one criteria object after the common prefix and
              // nothing more.
              var p3 = (Zalsabex.Broker.Api.AlbumQueryCriteria)_cx.GetObject(r, ref pos);
              obj_as.PlayAlbumQuery(p0, p1, p2, p3, Result =>  { if (Result.IsSuccess) {
                                                                   using(MemoryStream ms = new MemoryStream()) {
                                                                     _cx.PutObject(Result.Value, ms, false);
                                                                     cb_result(new Result<byte[]>(ms.ToArray()));
                                                                   }
                                                                 } else {
                                                                   cb_result(new Result<byte[]>(Result));
                                                                 } });
              break;
           }
           case 95: { // Transport.PlayPerformerQuery
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              // Performer queries read PerformerQueryCriteria, which id 96 also reads for
              // composers.
              var p3 = (Zalsabex.Broker.Api.PerformerQueryCriteria)_cx.GetObject(r, ref pos);
              obj_as.PlayPerformerQuery(p0, p1, p2, p3, Result =>  { if (Result.IsSuccess) {
                                                                       using(MemoryStream ms = new MemoryStream()) {
                                                                         _cx.PutObject(Result.Value, ms, false);
                                                                         cb_result(new Result<byte[]>(ms.ToArray()));
                                                                       }
                                                                     } else {
                                                                       cb_result(new Result<byte[]>(Result));
                                                                     } });
              break;
           }
           case 96: { // Transport.PlayComposerQuery
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              // Composer queries use the same criteria type as performer queries.
              var p3 = (Zalsabex.Broker.Api.PerformerQueryCriteria)_cx.GetObject(r, ref pos);
              obj_as.PlayComposerQuery(p0, p1, p2, p3, Result =>  { if (Result.IsSuccess) {
                                                                      using(MemoryStream ms = new MemoryStream()) {
                                                                        _cx.PutObject(Result.Value, ms, false);
                                                                        cb_result(new Result<byte[]>(ms.ToArray()));
                                                                      }
                                                                    } else {
                                                                      cb_result(new Result<byte[]>(Result));
                                                                    } });
              break;
           }
           case 97: { // Transport.PlayTrackQuery
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              // TrackQueryCriteria is the last value read for this id.
              var p3 = (Zalsabex.Broker.Api.TrackQueryCriteria)_cx.GetObject(r, ref pos);
              obj_as.PlayTrackQuery(p0, p1, p2, p3, Result =>  { if (Result.IsSuccess) {
                                                                   using(MemoryStream ms = new MemoryStream()) {
                                                                     _cx.PutObject(Result.Value, ms, false);
                                                                     cb_result(new Result<byte[]>(ms.ToArray()));
                                                                   }
                                                                 } else {
                                                                   cb_result(new Result<byte[]>(Result));
                                                                 } });
              break;
           }
           case 98: { // Transport.PlayWorkQuery
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              // WorkQueryCriteria is the last value read for this id.
              var p3 = (Zalsabex.Broker.Api.WorkQueryCriteria)_cx.GetObject(r, ref pos);
              obj_as.PlayWorkQuery(p0, p1, p2, p3, Result =>  { if (Result.IsSuccess) {
                                                                  using(MemoryStream ms = new MemoryStream()) {
                                                                    _cx.PutObject(Result.Value, ms, false);
                                                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                                                  }
                                                                } else {
                                                                  cb_result(new Result<byte[]>(Result));
                                                                } });
              break;
           }
           case 99: { // Transport.PlayFolderItemQuery
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              // The folder is read before the criteria, and both must stay in that order.
              var p3 = (Zalsabex.Broker.Api.Folder)_cx.GetObject(r, ref pos);
              // Here the criteria is the fifth argument, not the fourth, because the folder comes
              // before it.
              var p4 = (Zalsabex.Broker.Api.FolderItemQueryCriteria)_cx.GetObject(r, ref pos);
              obj_as.PlayFolderItemQuery(p0, p1, p2, p3, p4, Result =>  { if (Result.IsSuccess) {
                                                                            using(MemoryStream ms = new MemoryStream()) {
                                                                              _cx.PutObject(Result.Value, ms, false);
                                                                              cb_result(new Result<byte[]>(ms.ToArray()));
                                                                            }
                                                                          } else {
                                                                            cb_result(new Result<byte[]>(Result));
                                                                          } });
              break;
           }
           case 100: { // Transport.PlayPlaylistItemQuery
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
              // As in id 99, a container object comes before the criteria, here a Playlist.
              var p3 = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
              var p4 = (Zalsabex.Broker.Api.PlaylistItemQueryCriteria)_cx.GetObject(r, ref pos);
              obj_as.PlayPlaylistItemQuery(p0, p1, p2, p3, p4, Result =>  { if (Result.IsSuccess) {
                                                                              using(MemoryStream ms = new MemoryStream()) {
                                                                                _cx.PutObject(Result.Value, ms, false);
                                                                                cb_result(new Result<byte[]>(ms.ToArray()));
                                                                              }
                                                                            } else {
                                                                              cb_result(new Result<byte[]>(Result));
                                                                            } });
              break;
           }
           case 101: { // Transport.PlayChannel
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              // Channel calls have no PlayParameters: the Channel itself follows the Sooid.
              var p2 = (Zalsabex.Broker.Api.Channel)_cx.GetObject(r, ref pos);
              obj_as.PlayChannel(p0, p1, p2, Result =>  { if (Result.IsSuccess) {
                                                            using(MemoryStream ms = new MemoryStream()) {
                                                              _cx.PutObject(Result.Value, ms, false);
                                                              cb_result(new Result<byte[]>(ms.ToArray()));
                                                            }
                                                          } else {
                                                            cb_result(new Result<byte[]>(Result));
                                                          } });
              break;
           }
           case 102: { // Transport.PlayChannelStream
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              var p2 = (Zalsabex.Broker.Api.Channel)_cx.GetObject(r, ref pos);
              // Id 102 reads everything id 101 reads, plus this ChannelStream at the end.
              var p3 = (Zalsabex.Broker.Api.ChannelStream)_cx.GetObject(r, ref pos);
              // This id calls the PlayChannel overload that also takes a stream, which is read
              // after the channel.
              obj_as.PlayChannel(p0, p1, p2, p3, Result =>  { if (Result.IsSuccess) {
                                                                using(MemoryStream ms = new MemoryStream()) {
                                                                  _cx.PutObject(Result.Value, ms, false);
                                                                  cb_result(new Result<byte[]>(ms.ToArray()));
                                                                }
                                                              } else {
                                                                cb_result(new Result<byte[]>(Result));
                                                              } });
              break;
           }
           case 103: { // Transport.PlaySwim
              var p0 = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
              var p1 = RemotingUtils.ReadSooid(r, ref pos);
              // SwimParameters takes the place that PlayParameters holds in ids 74 to 100.
              var p2 = (Zalsabex.Broker.Api.SwimParameters)_cx.GetObject(r, ref pos);
              obj_as.PlaySwim(p0, p1, p2, Result =>  { if (Result.IsSuccess) {
                                                         using(MemoryStream ms = new MemoryStream()) {
                                                           _cx.PutObject(Result.Value, ms, false);
                                                           cb_result(new Result<byte[]>(ms.ToArray()));
                                                         }
                                                       } else {
                                                         cb_result(new Result<byte[]>(Result));
                                                       } });
              break;
           }
           // This call returns nothing and cb_result is never invoked for this id.
           case 104: { // Transport.StartSqueezeboxSniffer
              // No arguments are read, so pos is unchanged when this case returns.
              obj_as.StartSqueezeboxSniffer()
              ;
              break;
           }
           // An id with no case throws instead of replying, so the caller gets no result through
           // cb_result for it.
           default: {
             // The message shows the id in decimal; for example, 105 gives "unknown method id:
             // 105". Any id below 64 also lands here. No argument bytes are read before the throw,
             // so pos is left where it was.
             throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " +  methodid.ToString());
           }
         }
       }
   }
}
