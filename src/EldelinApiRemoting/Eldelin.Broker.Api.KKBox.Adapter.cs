/*
 * Lets a remoting context stand in for a KKBox API object: it builds proxies by object id, writes
 * the object's state as tagged fields, and runs incoming method calls picked by numeric id. Call
 * reads each call's arguments from the request buffer at the shared position `pos` and moves it
 * forward. The argument reads must come in the same order in which the calling side wrote them.
 * Calls that take a callback turn their outcome into bytes and hand it to `cb_result`. Object
 * values are written through the same context, `_cx`, that Serialize uses.
 */
using System;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System.IO;
using Eldelin.Broker.Api;

/// <summary>
/// Plugs into the remoting layer through ITypeAdapter; the same instance handles proxy creation,
/// state population, serialization and method dispatch for KKBox objects.
/// </summary>
public class Eldelin_Broker_Api_KKBox_Adapter : ITypeAdapter {
    /// <summary>
    /// The shared remoting context, used to write nested objects during Serialize and to encode
    /// call results.
    /// </summary>
    readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_KKBox_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}

    /// <summary>
    /// Returns a client-side proxy bound to the context and remote object id; nothing is read from
    /// the wire here.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_KKBox_Proxy(_cx, oid);
    }
    
    /// <summary>
    /// Hands field decoding to the proxy itself, which advances `pos` past whatever it consumes
    /// from `r`.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var proxy = (Eldelin_Broker_Api_KKBox_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }
    
    /// <summary>
    /// Writes each field as a flex-int tag followed by its value, then a closing tag of 0.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
		Zalsabex.Broker.Api.KKBox api = (Zalsabex.Broker.Api.KKBox)obj;
		
		// Fields equal to their default (false, null, or the zero enum value) are left out, so a
		// missing tag stands for the default. For example, with only the flag true and Username
		// "ab", the stream is tag 1, true, tag 5, "ab", tag 0.
		if (api.SupportsDesiredStreamFormat != default(bool)) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteBoolean(api.SupportsDesiredStreamFormat, stream);
		}
		if (api.AvailableDesiredStreamFormat != null) {
			RemotingUtils.WriteFlexInt(2, stream);
			// A nested object goes through the context rather than RemotingUtils, so its own
			// adapter decides how it is written.
			_cx.PutObject(api.AvailableDesiredStreamFormat, stream, false);
		}
		if (api.DesiredStreamFormat != default(Zalsabex.Broker.Api.KKBoxStreamFormat)) {
			RemotingUtils.WriteFlexInt(3, stream);
			// Enums go on the wire as their integer value.
			RemotingUtils.WriteInteger((int)api.DesiredStreamFormat, stream);
		}
		if (api.LoginStatus != default(Zalsabex.Broker.Api.LoginStatus)) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteInteger((int)api.LoginStatus, stream);
		}
		if (api.Username != null) {
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteString(api.Username, stream);
		}

		// The 0 tag ends the field list, which is why real fields are numbered from 1.
		RemotingUtils.WriteFlexInt(0, stream);
    }
    
    /// <summary>
    /// Binding and unbinding need no per-object setup for this type, so both are empty.
    /// </summary>
    public void Bind(object obj) {
    }
    
    public void Unbind(object obj)
    {
    }
	
	/// <summary>
	/// Dispatches on `methodid`. Arguments are read from `r` at `pos`, and each asynchronous result
	/// reaches the caller only through `cb_result`.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
		Zalsabex.Broker.Api.KKBox api = (Zalsabex.Broker.Api.KKBox)obj;
		
		switch (methodid) {
            // method 1
			case 1065:
				bool disabled = RemotingUtils.ReadBoolean(r, ref pos);
				// A call with no return value answers success with the empty byte array. On
				// failure, the failed result is wrapped so that its outcome reaches the caller as
				// a `Result<byte[]>`.
				api.SetDisabled(disabled, result => {
					if (result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
            
            // method 2
			case 1066:
				string hashid = RemotingUtils.ReadString(r, ref pos);
				api.StartOauth(hashid, (result) => {
					if (result.IsSuccess) {
						// The returned value is written into a fresh buffer through the context,
						// and the whole buffer becomes the reply payload.
						using (var ms = new MemoryStream()) {
							_cx.PutObject(result.Value, ms, false);
							cb_result(new Result<byte[]>(ms.ToArray()));
						}
					} else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
            
            // method 3
			case 1067:
				api.RetryOauth(result => {
					if (result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
            
            // method 4
			case 1068:
				// Ids 1068 to 1071 call methods without a callback, so `cb_result` is not invoked
				// for them here.
				api.PollOauth();
				break;
				
            // method 5
            case 1069:
                api.ClearLogin();
                break;
                
            // method 6
            case 1070:
                api.SyncLibrary();
                break;
                
            // method 7
            case 1071:
                api.SyncPlaylists();
                break;
                	
        	// method 8
			case 1072:
				// The integer read from the request is cast straight to the stream-format enum
				// before it is passed on.
				Zalsabex.Broker.Api.KKBoxStreamFormat df = (Zalsabex.Broker.Api.KKBoxStreamFormat)RemotingUtils.ReadInteger(r, ref pos);
				api.SetDesiredStreamFormat(df, result => {
					if (result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
            
            // method 9                
			case 1073:
				// For the paged calls, count is read before offset. Swapping the reads would swap
				// the meaning of the two values.
				int gftCount = RemotingUtils.ReadInteger(r, ref pos);
				int gftOffset = RemotingUtils.ReadInteger(r, ref pos);
				api.GetFavoriteTracks(gftCount, gftOffset, result => {
					if (result.IsSuccess) {
						using (var ms = new MemoryStream()) {
							_cx.PutObject(result.Value, ms, false);
							cb_result(new Result<byte[]>(ms.ToArray()));
						}
					} else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
            
            // method 10            
			case 1074:
				int gfaCount = RemotingUtils.ReadInteger(r, ref pos);
				int gfaOffset = RemotingUtils.ReadInteger(r, ref pos);
				api.GetFavoriteAlbums(gfaCount, gfaOffset, result => {
					if (result.IsSuccess) {
						using (var ms = new MemoryStream()) {
							_cx.PutObject(result.Value, ms, false);
							cb_result(new Result<byte[]>(ms.ToArray()));
						}
					} else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
            
            // method 11                
			case 1075:
				int gcpCount = RemotingUtils.ReadInteger(r, ref pos);
				int gcpOffset = RemotingUtils.ReadInteger(r, ref pos);
				api.GetCollectedPlaylists(gcpCount, gcpOffset, result => {
					if (result.IsSuccess) {
						using (var ms = new MemoryStream()) {
							_cx.PutObject(result.Value, ms, false);
							cb_result(new Result<byte[]>(ms.ToArray()));
						}
					} else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
            
            // method 12                
			case 1076:
				int nhpCount = RemotingUtils.ReadInteger(r, ref pos);
				int nhpOffset = RemotingUtils.ReadInteger(r, ref pos);
				api.GetNewHitsPlaylists(nhpCount, nhpOffset, result => {
					if (result.IsSuccess) {
						using (var ms = new MemoryStream()) {
							_cx.PutObject(result.Value, ms, false);
							cb_result(new Result<byte[]>(ms.ToArray()));
						}
					} else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
            
            // method 13                
			case 1077:
				int fpCount = RemotingUtils.ReadInteger(r, ref pos);
				int fpOffset = RemotingUtils.ReadInteger(r, ref pos);
				api.GetFeaturedPlaylists(fpCount, fpOffset, result => {
					if (result.IsSuccess) {
						using (var ms = new MemoryStream()) {
							_cx.PutObject(result.Value, ms, false);
							cb_result(new Result<byte[]>(ms.ToArray()));
						}
					} else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
            
            // method 14                
			case 1078:
				int spCount = RemotingUtils.ReadInteger(r, ref pos);
				int spOffset = RemotingUtils.ReadInteger(r, ref pos);
				api.GetSessionPlaylists(spCount, spOffset, result => {
					if (result.IsSuccess) {
						using (var ms = new MemoryStream()) {
							_cx.PutObject(result.Value, ms, false);
							cb_result(new Result<byte[]>(ms.ToArray()));
						}
					} else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
            
            // method 15                
			case 1079:
				int rsCount = RemotingUtils.ReadInteger(r, ref pos);
				int rsOffset = RemotingUtils.ReadInteger(r, ref pos);
				api.GetRecommendedSeeds(rsCount, rsOffset, result => {
					if (result.IsSuccess) {
						using (var ms = new MemoryStream()) {
							_cx.PutObject(result.Value, ms, false);
							cb_result(new Result<byte[]>(ms.ToArray()));
						}
					} else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
            
            // method 16                
			case 1080:
				int gnCount = RemotingUtils.ReadInteger(r, ref pos);
				int gnOffset = RemotingUtils.ReadInteger(r, ref pos);
				api.GetGenres(gnCount, gnOffset, result => {
					if (result.IsSuccess) {
						using (var ms = new MemoryStream()) {
							_cx.PutObject(result.Value, ms, false);
							cb_result(new Result<byte[]>(ms.ToArray()));
						}
					} else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
            
            // method 17                
			case 1081:
				int mCount = RemotingUtils.ReadInteger(r, ref pos);
				int mOffset = RemotingUtils.ReadInteger(r, ref pos);
				api.GetMoods(mCount, mOffset, result => {
					if (result.IsSuccess) {
						using (var ms = new MemoryStream()) {
							_cx.PutObject(result.Value, ms, false);
							cb_result(new Result<byte[]>(ms.ToArray()));
						}
					} else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
            
            // method 18                
			case 1082:
				int rcCount = RemotingUtils.ReadInteger(r, ref pos);
				int rcOffset = RemotingUtils.ReadInteger(r, ref pos);
				api.GetRadioCategories(rcCount, rcOffset, result => {
					if (result.IsSuccess) {
						using (var ms = new MemoryStream()) {
							_cx.PutObject(result.Value, ms, false);
							cb_result(new Result<byte[]>(ms.ToArray()));
						}
					} else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			
			// The whole playlist in one list: a length prefix, the count, then the tracks.
			case 1083:
				// The playlist is named by a Sooid read from the request.
				Sooid plPlaylistId = RemotingUtils.ReadSooid(r, ref pos);
				api.GetPlaylistTrackLites(plPlaylistId, result => {
					if (result.IsSuccess) {
						using (var ms = new MemoryStream()) {
							// The mark returned here is passed to EndLengthPrefix once all items
							// are written, so the prefix covers the count and every item. For
							// example, two tracks give prefix, 2, track, track.
							int mark = RemotingUtils.BeginLengthPrefix(ms);
							RemotingUtils.WriteInteger(result.Value.Count, ms);
							foreach (var item in result.Value)
								_cx.PutObject(item, ms, false);
							RemotingUtils.EndLengthPrefix(ms, mark);
							cb_result(new Result<byte[]>(ms.ToArray()));
						}
					} else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			
			// An unknown id throws at once. No callback is invoked, and any bytes after `pos` are
			// left unread.
			default:
				throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
	
}
