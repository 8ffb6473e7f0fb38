/*
 * Adapters that let a remoting layer handle five broker API types. For each type, the adapter
 * makes a proxy for a remote object id and hands incoming property bytes to that proxy. It also
 * writes a local object's properties as tagged fields and runs incoming method calls on the local
 * object, chosen by a numeric method id. Serialize writes each property that is set as a flex-int
 * tag followed by its value, and ends with tag 0. Call reads arguments from r starting at pos,
 * calls the method and reports the outcome as bytes through cb_result. Nested objects are written
 * and read through the shared IRemotingContext. Only the Radio and RestoreStatus adapters accept
 * method ids; the other three throw for every id.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.IO;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker.Api;

/// <summary>
/// Adapter for Radio, which has two tagged properties and the numbered call cases 192 to 205.
/// </summary>
public class Eldelin_Broker_Api_Radio_Adapter : ITypeAdapter {
    /// <summary>
    /// Shared remoting context, passed on to every proxy this adapter creates and used to read and
    /// write nested objects such as ChannelData and Channel.
    /// </summary>
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_Radio_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    /// <summary>
    /// Wraps the remote object id in a new proxy bound to the same context; the body itself sends
    /// no request.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_Radio_Proxy(_cx, oid);
    }
    /// <summary>
    /// obj must be a proxy made by Create; any other type fails the cast with InvalidCastException.
    /// The proxy reads from r and moves pos forward itself.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
    	Eldelin_Broker_Api_Radio_Proxy prx = (Eldelin_Broker_Api_Radio_Proxy) obj;
    	prx.Populate(props,initial,r,ref pos);
    }
    /// <summary>
    /// Tag 1 is CountryCode and tag 2 is Channels; a null property is skipped, so the reader never
    /// sees its tag. For example, a Radio with CountryCode set and Channels null yields tag 1, the
    /// string, then tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
    	Zalsabex.Broker.Api.Radio cb = (Zalsabex.Broker.Api.Radio)obj;
    	if (cb.CountryCode!=null)
    	{
    		RemotingUtils.WriteFlexInt(1,stream);
    		RemotingUtils.WriteString(cb.CountryCode,stream);
    	}
    	if (cb.Channels!=null)
    	{
    		RemotingUtils.WriteFlexInt(2,stream);
    		_cx.PutObject(cb.Channels,stream,false);
    	}
    	// Tag 0 ends the field list and is written even when no field was, so an empty object is
    	// just this terminator.
    	RemotingUtils.WriteFlexInt(0,stream);
    }
    /// <summary>
    /// Radio needs no work when bound or unbound, so both methods are empty.
    /// </summary>
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    /// <summary>
    /// Each case must read its arguments in the same order and with the same encodings the caller
    /// used to write them, because all of them share pos. The result arrives through cb_result
    /// whenever the object's callback fires, which may be after this method has returned.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
    	Zalsabex.Broker.Api.Radio rd = (Zalsabex.Broker.Api.Radio)obj;
    	switch(methodid)
    	{
    		case 192: {
    			Zalsabex.Broker.Api.ChannelData cd_data = (Zalsabex.Broker.Api.ChannelData) _cx.GetObject(r,ref pos);
    			// CreateOrEdit reports no value, so success is sent back as EmptyBytes.
    			rd.CreateOrEdit(cd_data,result=>{
    				if (result.IsSuccess)
    				{
    					cb_result.Invoke(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
    				}
    				else
    				{
    					// On failure the untyped result is passed on as-is, so the caller gets its
    					// error state.
    					cb_result.Invoke(new Base.Result<byte[]>(result));
    				}
    			});
    			break;
    		}
    		case 193: {
    			System.Sooid cd_id = RemotingUtils.ReadSooid(r,ref pos);
    			rd.GetChannelData(cd_id,result=>{
    				if (result.IsSuccess)
    				{
    					// The returned ChannelData goes through the context into a fresh stream,
    					// and that stream's bytes become the reply.
    					using (MemoryStream ms = new MemoryStream())
    					{
    						_cx.PutObject(result.Value,ms,false);
    						cb_result.Invoke(new Base.Result<byte[]>(ms.ToArray()));
    					}
    				}
    				else
    				{
    					// The typed result is cast to Base.Result so only its failure state is
    					// carried into the byte[] result; its value is not sent.
    					cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
    				}
    			});
    			break;
    		}
    		case 194: {
    			string cd_url = RemotingUtils.ReadString(r,ref pos);
    			rd.AddChannelByUrl(cd_url,result=>{
    				if (result.IsSuccess)
    				{
    					using (MemoryStream ms = new MemoryStream())
    					{
    						_cx.PutObject(result.Value,ms,false);
    						cb_result.Invoke(new Base.Result<byte[]>(ms.ToArray()));
    					}
    				}
    				else
    				{
    					cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
    				}
    			});
    			break;
    		}
    		case 195: {
    			System.Sooid cq_parent = RemotingUtils.ReadSooid(r,ref pos);
    			// The parent id is read first and the criteria object second, in that order.
    			Zalsabex.Broker.Api.ChannelQueryCriteria cq_criteria = (Zalsabex.Broker.Api.ChannelQueryCriteria) _cx.GetObject(r,ref pos);
    			rd.ChannelQuery(cq_parent,cq_criteria,result=>{
    				if (result.IsSuccess)
    				{
    					using (MemoryStream ms = new MemoryStream())
    					{
    						_cx.PutObject(result.Value,ms,false);
    						cb_result.Invoke(new Base.Result<byte[]>(ms.ToArray()));
    					}
    				}
    				else
    				{
    					cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
    				}
    			});
    			break;
    		}
    		case 196: {
    			Zalsabex.Broker.Api.ChannelQueryCriteria scq_criteria = (Zalsabex.Broker.Api.ChannelQueryCriteria) _cx.GetObject(r,ref pos);
    			// This case and 197 form a pair: one turns query criteria into raw bytes, the
    			// other turns such bytes back into criteria.
    			rd.SerializeChannelQuery(scq_criteria,result=>{
    				if (result.IsSuccess)
    				{
    					using (MemoryStream ms = new MemoryStream())
    					{
    						// The serialized query is a byte array already, so WriteByteArray
    						// writes it directly, not PutObject; case 197 reads it back with
    						// ReadByteArray.
    						RemotingUtils.WriteByteArray(result.Value,ms);
    						cb_result.Invoke(new Base.Result<byte[]>(ms.ToArray()));
    					}
    				}
    				else
    				{
    					cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
    				}
    			});
    			break;
    		}
    		case 197: {
    			byte[] dcq_serialized = RemotingUtils.ReadByteArray(r,ref pos);
    			rd.DeserializeChannelQuery(dcq_serialized,result=>{
    				if (result.IsSuccess)
    				{
    					using (MemoryStream ms = new MemoryStream())
    					{
    						_cx.PutObject(result.Value,ms,false);
    						cb_result.Invoke(new Base.Result<byte[]>(ms.ToArray()));
    					}
    				}
    				else
    				{
    					cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
    				}
    			});
    			break;
    		}
    		case 198: {
    			System.Sooid bc_parent = RemotingUtils.ReadSooid(r,ref pos);
    			Zalsabex.Broker.Api.RadioBrowseCriteria bc_criteria = (Zalsabex.Broker.Api.RadioBrowseCriteria) _cx.GetObject(r,ref pos);
    			rd.BrowseCategories(bc_parent,bc_criteria,result=>{
    				if (result.IsSuccess)
    				{
    					using (MemoryStream ms = new MemoryStream())
    					{
    						_cx.PutObject(result.Value,ms,false);
    						cb_result.Invoke(new Base.Result<byte[]>(ms.ToArray()));
    					}
    				}
    				else
    				{
    					cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
    				}
    			});
    			break;
    		}
    		case 199: {
    			System.Sooid cc_category_id = RemotingUtils.ReadSooid(r,ref pos);
    			Zalsabex.Broker.Api.RadioBrowseCriteria cc_criteria = (Zalsabex.Broker.Api.RadioBrowseCriteria) _cx.GetObject(r,ref pos);
    			// The channel limit is optional and stays null when the caller sent none; it is
    			// read after the category id and criteria.
    			System.Nullable<int> cc_max_channels = RemotingUtils.ReadOptionalInteger(r,ref pos);
    			rd.BrowseChannels(cc_category_id,cc_criteria,cc_max_channels,result=>{
    				if (result.IsSuccess)
    				{
    					using (MemoryStream ms = new MemoryStream())
    					{
    						_cx.PutObject(result.Value,ms,false);
    						cb_result.Invoke(new Base.Result<byte[]>(ms.ToArray()));
    					}
    				}
    				else
    				{
    					cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
    				}
    			});
    			break;
    		}
    		case 200: {
    			System.Sooid bl_category_id = RemotingUtils.ReadSooid(r,ref pos);
    			Zalsabex.Broker.Api.RadioBrowseCriteria bl_criteria = (Zalsabex.Broker.Api.RadioBrowseCriteria) _cx.GetObject(r,ref pos);
    			rd.BrowseLanguages(bl_category_id,bl_criteria,result=>{
    				if (result.IsSuccess)
    				{
    					using (MemoryStream ms = new MemoryStream())
    					{
    						_cx.PutObject(result.Value,ms,false);
    						cb_result.Invoke(new Base.Result<byte[]>(ms.ToArray()));
    					}
    				}
    				else
    				{
    					cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
    				}
    			});
    			break;
    		}
    		case 201: {
    			System.Sooid gc_id = RemotingUtils.ReadSooid(r,ref pos);
    			rd.GetCategory(gc_id,result=>{
    				if (result.IsSuccess)
    				{
    					using (MemoryStream ms = new MemoryStream())
    					{
    						_cx.PutObject(result.Value,ms,false);
    						cb_result.Invoke(new Base.Result<byte[]>(ms.ToArray()));
    					}
    				}
    				else
    				{
    					cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
    				}
    			});
    			break;
    		}
    		case 202: {
    			System.Sooid gc_1_id = RemotingUtils.ReadSooid(r,ref pos);
    			rd.GetChannel(gc_1_id,result=>{
    				if (result.IsSuccess)
    				{
    					using (MemoryStream ms = new MemoryStream())
    					{
    						_cx.PutObject(result.Value,ms,false);
    						cb_result.Invoke(new Base.Result<byte[]>(ms.ToArray()));
    					}
    				}
    				else
    				{
    					cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
    				}
    			});
    			break;
    		}
    		case 203: {
    			Zalsabex.Broker.Api.Channel msd_channel = (Zalsabex.Broker.Api.Channel) _cx.GetObject(r,ref pos);
    			Zalsabex.Broker.Api.ChannelStream msd_stream = (Zalsabex.Broker.Api.ChannelStream) _cx.GetObject(r,ref pos);
    			// Both the channel and the stream are read as full objects through the context,
    			// the channel first.
    			rd.MakeStreamDefault(msd_channel,msd_stream,result=>{
    				if (result.IsSuccess)
    				{
    					cb_result.Invoke(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
    				}
    				else
    				{
    					cb_result.Invoke(new Base.Result<byte[]>(result));
    				}
    			});
    			break;
    		}
    		// Adds a list of channels to the library and replies with EmptyBytes on success.
    		case 204: {
    			int atl_count = 0;
    			// The first integer is consumed before the count so that pos lines up with the
    			// count that follows.
    			int ls_pos = RemotingUtils.ReadInteger(r,ref pos);
    			atl_count = RemotingUtils.ReadInteger(r,ref pos);
    			// A negative count stops the call with InvalidDataException before any list is
    			// made.
    			if (atl_count < 0) throw new InvalidDataException("invalid element count: " + atl_count.ToString());
    			// The initial capacity is capped at the bytes left in r, and at zero from below.
    			// For example, a count of 1000000 with 40 bytes left gives a capacity of 40. The
    			// loop still tries to read the full count.
    			IList<Zalsabex.Broker.Api.Channel> atl_library_channels = new List<Zalsabex.Broker.Api.Channel>(Math.Max(0, Math.Min(atl_count, r.Length - pos)));
    			for (int atl_library_channels_index=0;atl_library_channels_index<atl_count;atl_library_channels_index++)
    			{
    				// Each element is a complete object read through the context, so pos moves by
    				// a varying amount per item.
    				Zalsabex.Broker.Api.Channel atl_library_channels_item = (Zalsabex.Broker.Api.Channel) _cx.GetObject(r,ref pos);
    				atl_library_channels.Add(atl_library_channels_item);
    			}
    			rd.AddToLibrary(atl_library_channels,result=>{
    				if (result.IsSuccess)
    				{
    					cb_result.Invoke(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
    				}
    				else
    				{
    					cb_result.Invoke(new Base.Result<byte[]>(result));
    				}
    			});
    			break;
    		}
    		// Mirrors case 204 for removing channels, with the same leading integer, count check
    		// and capacity cap.
    		case 205: {
    			int rfl_count = 0;
    			int ls_1_pos = RemotingUtils.ReadInteger(r,ref pos);
    			rfl_count = RemotingUtils.ReadInteger(r,ref pos);
    			if (rfl_count < 0) throw new InvalidDataException("invalid element count: " + rfl_count.ToString());
    			IList<Zalsabex.Broker.Api.Channel> rfl_removed_channels = new List<Zalsabex.Broker.Api.Channel>(Math.Max(0, Math.Min(rfl_count, r.Length - pos)));
    			for (int rfl_removed_channels_index=0;rfl_removed_channels_index<rfl_count;rfl_removed_channels_index++)
    			{
    				Zalsabex.Broker.Api.Channel rfl_removed_channels_item = (Zalsabex.Broker.Api.Channel) _cx.GetObject(r,ref pos);
    				rfl_removed_channels.Add(rfl_removed_channels_item);
    			}
    			rd.RemoveFromLibrary(rfl_removed_channels,result=>{
    				if (result.IsSuccess)
    				{
    					cb_result.Invoke(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
    				}
    				else
    				{
    					cb_result.Invoke(new Base.Result<byte[]>(result));
    				}
    			});
    			break;
    		}
    		// An id with no case throws the remoting MissingMethodException, not the System one,
    		// and cb_result is never invoked.
    		default:  throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    	}
    }
}
/// <summary>
/// Adapter for BackupDestination, whose only tagged property is Status (tag 1). It accepts no
/// method ids.
/// </summary>
public class Eldelin_Broker_Api_BackupDestination_Adapter : ITypeAdapter {
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_BackupDestination_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_BackupDestination_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
    	Eldelin_Broker_Api_BackupDestination_Proxy prx = (Eldelin_Broker_Api_BackupDestination_Proxy) obj;
    	prx.Populate(props,initial,r,ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
    	Zalsabex.Broker.Api.BackupDestination cb = (Zalsabex.Broker.Api.BackupDestination)obj;
    	if (cb.Status!=null)
    	{
    		RemotingUtils.WriteFlexInt(1,stream);
    		_cx.PutObject(cb.Status,stream,false);
    	}
    	RemotingUtils.WriteFlexInt(0,stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
    	// The cast runs before the switch, so an object of the wrong type fails with
    	// InvalidCastException before any id is checked.
    	Zalsabex.Broker.Api.BackupDestination bd = (Zalsabex.Broker.Api.BackupDestination)obj;
    	switch(methodid)
    	{
    		default:  throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    	}
    }
}
/// <summary>
/// Adapter for ImmediateBackupDestination: Location is tag 1 and Status is tag 2, both written
/// through the context when not null. It accepts no method ids.
/// </summary>
public class Eldelin_Broker_Api_ImmediateBackupDestination_Adapter : ITypeAdapter {
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_ImmediateBackupDestination_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_ImmediateBackupDestination_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
    	Eldelin_Broker_Api_ImmediateBackupDestination_Proxy prx = (Eldelin_Broker_Api_ImmediateBackupDestination_Proxy) obj;
    	prx.Populate(props,initial,r,ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
    	Zalsabex.Broker.Api.ImmediateBackupDestination cb = (Zalsabex.Broker.Api.ImmediateBackupDestination)obj;
    	if (cb.Location!=null)
    	{
    		RemotingUtils.WriteFlexInt(1,stream);
    		_cx.PutObject(cb.Location,stream,false);
    	}
    	if (cb.Status!=null)
    	{
    		RemotingUtils.WriteFlexInt(2,stream);
    		_cx.PutObject(cb.Status,stream,false);
    	}
    	RemotingUtils.WriteFlexInt(0,stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
    	Zalsabex.Broker.Api.ImmediateBackupDestination rbd = (Zalsabex.Broker.Api.ImmediateBackupDestination)obj;
    	switch(methodid)
    	{
    		default:  throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    	}
    }
}
/// <summary>
/// Adapter for AutomaticBackupDestination, with four integer fields (tags 1 to 4) and two object
/// fields (tags 5 and 6).
/// </summary>
public class Eldelin_Broker_Api_AutomaticBackupDestination_Adapter : ITypeAdapter {
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_AutomaticBackupDestination_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_AutomaticBackupDestination_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
    	Eldelin_Broker_Api_AutomaticBackupDestination_Proxy prx = (Eldelin_Broker_Api_AutomaticBackupDestination_Proxy) obj;
    	prx.Populate(props,initial,r,ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
    	Zalsabex.Broker.Api.AutomaticBackupDestination cb = (Zalsabex.Broker.Api.AutomaticBackupDestination)obj;
    	// An integer field equal to zero is skipped, so zero is never sent and the reader gets no
    	// field for it. For example, SecondsAfterMidnightUtc of 0 and SecondsBetweenBackups of
    	// 3600 give only tag 3, 3600, then tag 0.
    	if (cb.SecondsAfterMidnightUtc!=default(int))
    	{
    		RemotingUtils.WriteFlexInt(1,stream);
    		RemotingUtils.WriteInteger(cb.SecondsAfterMidnightUtc,stream);
    	}
    	if (cb.SecondsAfterMidnightLocal!=default(int))
    	{
    		RemotingUtils.WriteFlexInt(2,stream);
    		RemotingUtils.WriteInteger(cb.SecondsAfterMidnightLocal,stream);
    	}
    	if (cb.SecondsBetweenBackups!=default(int))
    	{
    		RemotingUtils.WriteFlexInt(3,stream);
    		RemotingUtils.WriteInteger(cb.SecondsBetweenBackups,stream);
    	}
    	if (cb.NumberOfBackupsKept!=default(int))
    	{
    		RemotingUtils.WriteFlexInt(4,stream);
    		RemotingUtils.WriteInteger(cb.NumberOfBackupsKept,stream);
    	}
    	// Location and Status are skipped when null, like the object fields in the other adapters.
    	if (cb.Location!=null)
    	{
    		RemotingUtils.WriteFlexInt(5,stream);
    		_cx.PutObject(cb.Location,stream,false);
    	}
    	if (cb.Status!=null)
    	{
    		RemotingUtils.WriteFlexInt(6,stream);
    		_cx.PutObject(cb.Status,stream,false);
    	}
    	RemotingUtils.WriteFlexInt(0,stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
    	Zalsabex.Broker.Api.AutomaticBackupDestination dbd = (Zalsabex.Broker.Api.AutomaticBackupDestination)obj;
    	switch(methodid)
    	{
    		default:  throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    	}
    }
}
/// <summary>
/// Adapter for RestoreStatus: two string fields, one optional integer and two argument-free calls.
/// </summary>
public class Eldelin_Broker_Api_RestoreStatus_Adapter : ITypeAdapter {
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_RestoreStatus_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_RestoreStatus_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
    	Eldelin_Broker_Api_RestoreStatus_Proxy prx = (Eldelin_Broker_Api_RestoreStatus_Proxy) obj;
    	prx.Populate(props,initial,r,ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
    	Zalsabex.Broker.Api.RestoreStatus cb = (Zalsabex.Broker.Api.RestoreStatus)obj;
    	// ProgressState and ResultStatus are written as strings with tags 1 and 2, each only when
    	// not null.
    	if (cb.ProgressState!=null)
    	{
    		RemotingUtils.WriteFlexInt(1,stream);
    		RemotingUtils.WriteString(cb.ProgressState,stream);
    	}
    	if (cb.ResultStatus!=null)
    	{
    		RemotingUtils.WriteFlexInt(2,stream);
    		RemotingUtils.WriteString(cb.ResultStatus,stream);
    	}
    	// ProgressPercent is tag 3 and is written only when it has a value. It still goes through
    	// WriteOptionalInteger, the same encoding ReadOptionalInteger reads in the Radio call.
    	if (cb.ProgressPercent.HasValue)
    	{
    		RemotingUtils.WriteFlexInt(3,stream);
    		RemotingUtils.WriteOptionalInteger(cb.ProgressPercent,stream);
    	}
    	RemotingUtils.WriteFlexInt(0,stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    /// <summary>
    /// Ids 190 and 191 run synchronously and read nothing from r. No result is reported through
    /// cb_result for them.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
    	Zalsabex.Broker.Api.RestoreStatus crs = (Zalsabex.Broker.Api.RestoreStatus)obj;
    	switch(methodid)
    	{
    		case 190: {
    			crs.Cancel();
    			break;
    		}
    		case 191: {
    			crs.BreakDelay();
    			break;
    		}
    		default:  throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    	}
    }
}
