/*
 * Connects the broker's remoting layer to PEQItem objects. It creates and populates proxies for
 * remote ids. It serializes the filter collection, the show-all flag and the filter type list.
 * Call handles four methods: two decode a counted list of filters from the buffer, one sets a
 * flag, and one adds a filter and sends the new object back.
 */
using System.IO;
using System.Collections.Generic;
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_PEQItem_Adapter : ITypeAdapter {

	private readonly IRemotingContext _cx;

	public Zalsabex_Broker_Api_PEQItem_Adapter(IRemotingContext cx) {
		this._cx = cx;
	}

	public object Create(long oid) {
		return new Eldelin_Broker_Api_PEQItem_Proxy(_cx, oid);
	}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		Eldelin_Broker_Api_PEQItem_Proxy proxy = (Eldelin_Broker_Api_PEQItem_Proxy)obj;
		proxy.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// Filters and AddFilterTypes go through the context as nested objects under tags 1 and 3.
	/// ShowAllChannels uses tag 2 and is written only when true. A 0 tag ends the record.
	/// </summary>
	public void Serialize(object obj, Stream stream) {
		PEQItem p = (PEQItem)obj;
		if (p.Filters != null) {
			RemotingUtils.WriteFlexInt((int)1, stream);
			_cx.PutObject(p.Filters, stream, false);
		}
		if (p.ShowAllChannels) {
			RemotingUtils.WriteFlexInt((int)2, stream);
			RemotingUtils.WriteBoolean(p.ShowAllChannels, stream) ;
		}
		if (p.AddFilterTypes != null) {
			RemotingUtils.WriteFlexInt((int)3, stream);
			_cx.PutObject(p.AddFilterTypes, stream, false);
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {
	}

	public void Unbind(object obj) {
	}

	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		PEQItem p = (PEQItem)obj;
		switch(methodid) {
			case 403:
				{
					// This integer is read and discarded, so pos moves past it before the element
					// count is read.
					RemotingUtils.ReadInteger(r, ref pos);
					System.Collections.Generic.IList<PEQFilter > reorder;
					int var_reorder_size = RemotingUtils.ReadInteger(r, ref pos);
					// The initial capacity is clamped between 0 and the bytes left. For example, a
					// count of 1000 with 40 bytes remaining gives capacity 40, and a negative
					// count gives 0 and the loop never runs.
					reorder = new System.Collections.Generic.List<PEQFilter >(Math.Max(0, Math.Min(var_reorder_size, r.Length - pos)));
					for (int i = 0; i < var_reorder_size; i++) {
						var var_i = (PEQFilter)_cx.GetObject(r, ref pos);
						// A null element is dropped, so the list passed to ReorderFilters can be
						// shorter than the count read.
						if (var_i != null) reorder.Add(var_i);
					}
					p.ReorderFilters(reorder, (var_result) => {
						if (var_result.IsSuccess) cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
						else cb_result(new Base.Result<byte[]>(var_result));
					});
				}
				break;
			case 404:
				{
					// The list is decoded the same way as in 403: a discarded integer, a count,
					// then one object per element, with nulls left out.
					RemotingUtils.ReadInteger(r, ref pos);
					System.Collections.Generic.IList<PEQFilter > filters;
					int var_filters_size = RemotingUtils.ReadInteger(r, ref pos);
					filters = new System.Collections.Generic.List<PEQFilter >(Math.Max(0, Math.Min(var_filters_size, r.Length - pos)));
					for (int i = 0; i < var_filters_size; i++) {
						var var_i = (PEQFilter)_cx.GetObject(r, ref pos);
						if (var_i != null) filters.Add(var_i);
					}
					p.RemoveFilters(filters, (var_result) => {
						if (var_result.IsSuccess) cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
						else cb_result(new Base.Result<byte[]>(var_result));
					});
				}
				break;
			case 405:
				{
					bool show_all_channels = RemotingUtils.ReadBoolean(r, ref pos);
					p.SetShowAllChannels(show_all_channels, (var_result) => {
						if (var_result.IsSuccess) cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
						else cb_result(new Base.Result<byte[]>(var_result));
					});
				}
				break;
			case 406:
				{
					string type = RemotingUtils.ReadString(r, ref pos);
					// Unlike the other methods, success here returns data: the result value is
					// written through the context into a memory buffer, and the bytes of that
					// buffer are the reply.
					p.AddFilter(type, (var_result) => {
						if (var_result.IsSuccess) {
							using(var var_mem = new MemoryStream()) {
								 _cx.PutObject(var_result.Value, var_mem, false);
								cb_result(new Base.Result<byte[]>(var_mem.ToArray()));
							}
						} else cb_result(new Base.Result<byte[]>((Base.Result)var_result));
					});
				}
				break;
			default:
				throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
