/*
 * Serializes track, album or performer lists into length-prefixed requests for remote methods 765,
 * 766 and 767, and turns each reply into a DumpToExcelResult for the caller's callback. A Call
 * object holds the arguments and the callback. Its Body__ writes the request and registers a
 * paired Reply. The Reply's Body__ either decodes the reply bytes or carries the failure, then
 * posts the callback through the ClientContext captured at call time. The ErrorPost and ResultPost
 * classes hold a result and a reply chain, and invoke the callback directly when run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public partial class Eldelin_Broker_Api_Library_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy,Zalsabex.Broker.RemotingThread>,Zalsabex.Broker.Remoting.IReferenceTypeProxy,Zalsabex.Broker.Api.Library
{
private sealed partial class TracksDumpCall {
/// <summary>
/// Builds the request for method 765: the element count, then each track through PutObject. The
/// Reply is created first so that its Body__ can be handed to CallMethod as the completion. An
/// empty list still sends a request, with a count of zero.
/// </summary>
internal void Body__(Eldelin.Concurrency.ClientContext clientcx){ TracksDumpReply h = new TracksDumpReply(); h.call = this; h.clientcx = clientcx;
using ( System.IO.MemoryStream memory_stream = new System.IO.MemoryStream() ){
// The returned value ties this call to the EndLengthPrefix call below, so every payload write has
// to come between the two.
int length_prefix = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memory_stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(tracks.Count,memory_stream);
foreach( Zalsabex.Broker.Api.TrackBase arg in tracks ){
xwv._cx.PutObject(arg,memory_stream,false);
}
Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(memory_stream,length_prefix);
// ToArray is taken only after EndLengthPrefix, so the sent bytes include the finished prefix. The
// reply arrives later through h.Body__.
xwv._cx.CallMethod(xwv._oid,765,memory_stream.ToArray(),h.Body__);
}
}
}
/// <summary>
/// Completion handler for the tracks call. It keeps the Call so it can still reach the connection
/// and the callback after the request has gone out.
/// </summary>
private sealed class TracksDumpReply {
public Eldelin.Concurrency.ClientContext clientcx;
public TracksDumpCall call;
internal void Body__(Base.Result<byte[]> result){
if( result.IsSuccess ){
var raw_buffer = result.Value;
int raw_buffer_offset = 0;
// Only one object is read, starting at offset 0. If that object is some other type, the cast
// throws an InvalidCastException.
var ret = (Zalsabex.Broker.Api.DumpToExcelResult)call.xwv._cx.GetObject(raw_buffer, ref raw_buffer_offset);
// The callback runs through clientcx.Post, not on the thread that delivered the reply. With no
// callback set, the decoded result is dropped.
if( call.cb_result != null ) clientcx.Post( () => call.cb_result( new Result<Zalsabex.Broker.Api.DumpToExcelResult>( ret)));
}
else {
// A failed byte-array result is wrapped as a typed result, so the caller sees the failure through
// the same callback.
if( call.cb_result != null ) clientcx.Post( () => call.cb_result( new Result<Zalsabex.Broker.Api.DumpToExcelResult>( result)));
}
}
}
/// <summary>
/// When Body__ runs, wraps the stored byte-array result as a typed result and invokes the callback
/// reached through reply.call.
/// </summary>
private sealed class TracksDumpErrorPost {
public Base.Result<byte[]> result;
public TracksDumpReply reply;
internal void Body__() => reply.call.cb_result(new Base.Result<Zalsabex.Broker.Api.DumpToExcelResult>(result));
}
/// <summary>
/// Builds a successful typed result from ret and invokes the callback reached through
/// errorPost.reply.call. That whole chain must be set before Body__ runs.
/// </summary>
private sealed class TracksDumpResultPost {
public Zalsabex.Broker.Api.DumpToExcelResult ret;
public TracksDumpErrorPost errorPost;
internal void Body__() => errorPost.reply.call.cb_result(new Base.Result<Zalsabex.Broker.Api.DumpToExcelResult>(ret));
}
/// <summary>
/// Same request layout as the tracks call, but for method 766; proxy supplies both the connection
/// and the object id.
/// </summary>
private sealed class AlbumsDumpCall {
public System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase> albums;
public Eldelin_Broker_Api_Library_Proxy proxy;
public Base.ResultCallback<Zalsabex.Broker.Api.DumpToExcelResult> cb_result;
internal void Body__(Eldelin.Concurrency.ClientContext clientcx){ AlbumsDumpReply h = new AlbumsDumpReply(); h.call = this; h.clientcx = clientcx;
using ( System.IO.MemoryStream memory_stream = new System.IO.MemoryStream() ){
int length_prefix = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memory_stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(albums.Count,memory_stream);
foreach( Zalsabex.Broker.Api.AlbumBase arg in albums ){
proxy._cx.PutObject(arg,memory_stream,false);
}
Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(memory_stream,length_prefix);
// Sends to the proxy's object id as method 766. The album reply handler h receives the raw result
// bytes.
proxy._cx.CallMethod(proxy._oid,766,memory_stream.ToArray(),h.Body__);
}
}
}
private sealed class AlbumsDumpReply {
public Eldelin.Concurrency.ClientContext clientcx;
public AlbumsDumpCall call;
internal void Body__(Base.Result<byte[]> result){
if( result.IsSuccess ){
var raw_buffer = result.Value;
int raw_buffer_offset = 0;
// Same decoding as the tracks reply, except the connection is reached through call.proxy.
var ret = (Zalsabex.Broker.Api.DumpToExcelResult)call.proxy._cx.GetObject(raw_buffer, ref raw_buffer_offset);
if( call.cb_result != null ) clientcx.Post( () => call.cb_result( new Result<Zalsabex.Broker.Api.DumpToExcelResult>( ret)));
}
else {
if( call.cb_result != null ) clientcx.Post( () => call.cb_result( new Result<Zalsabex.Broker.Api.DumpToExcelResult>( result)));
}
}
}
private sealed class AlbumsDumpErrorPost {
public Base.Result<byte[]> result;
public AlbumsDumpReply reply;
internal void Body__() => reply.call.cb_result(new Base.Result<Zalsabex.Broker.Api.DumpToExcelResult>(result));
}
private sealed class AlbumsDumpResultPost {
public Zalsabex.Broker.Api.DumpToExcelResult ret;
public AlbumsDumpErrorPost errorPost;
internal void Body__() => errorPost.reply.call.cb_result(new Base.Result<Zalsabex.Broker.Api.DumpToExcelResult>(ret));
}
/// <summary>
/// Performer variant, sent as method 767 with the same layout: the count, then each object.
/// </summary>
private sealed class PerformersDumpCall {
public System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase> performers;
public Eldelin_Broker_Api_Library_Proxy proxy;
public Base.ResultCallback<Zalsabex.Broker.Api.DumpToExcelResult> cb_result;
internal void Body__(Eldelin.Concurrency.ClientContext clientcx){ PerformersDumpReply h = new PerformersDumpReply(); h.call = this; h.clientcx = clientcx;
using ( System.IO.MemoryStream memory_stream = new System.IO.MemoryStream() ){
int length_prefix = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memory_stream);
Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(performers.Count,memory_stream);
foreach( Zalsabex.Broker.Api.PerformerBase arg in performers ){
proxy._cx.PutObject(arg,memory_stream,false);
}
Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(memory_stream,length_prefix);
proxy._cx.CallMethod(proxy._oid,767,memory_stream.ToArray(),h.Body__);
}
}
}
/// <summary>
/// Success and failure handling match the other replies; only the argument type behind the call
/// differs.
/// </summary>
private sealed class PerformersDumpReply {
public Eldelin.Concurrency.ClientContext clientcx;
public PerformersDumpCall call;
internal void Body__(Base.Result<byte[]> result){
if( result.IsSuccess ){
var raw_buffer = result.Value;
int raw_buffer_offset = 0;
var ret = (Zalsabex.Broker.Api.DumpToExcelResult)call.proxy._cx.GetObject(raw_buffer, ref raw_buffer_offset);
if( call.cb_result != null ) clientcx.Post( () => call.cb_result( new Result<Zalsabex.Broker.Api.DumpToExcelResult>( ret)));
}
else {
if( call.cb_result != null ) clientcx.Post( () => call.cb_result( new Result<Zalsabex.Broker.Api.DumpToExcelResult>( result)));
}
}
}
private sealed class PerformersDumpErrorPost {
public Base.Result<byte[]> result;
public PerformersDumpReply reply;
internal void Body__() => reply.call.cb_result(new Base.Result<Zalsabex.Broker.Api.DumpToExcelResult>(result));
}
/// <summary>
/// Like the tracks and albums versions, it reaches the callback through errorPost, so
/// errorPost.reply.call must be set.
/// </summary>
private sealed class PerformersDumpResultPost {
public Zalsabex.Broker.Api.DumpToExcelResult ret;
public PerformersDumpErrorPost errorPost;
internal void Body__() => errorPost.reply.call.cb_result(new Base.Result<Zalsabex.Broker.Api.DumpToExcelResult>(ret));
}
}
