/*
 * Connects the broker's remoting layer to EqualizerItem objects. It creates and populates proxies
 * for remote object ids. It serializes an item's fields as tagged values, writing the band
 * collection as a nested object through the shared context. Call dispatches two numbered methods
 * read from a byte buffer and reports each outcome through cb_result.
 */
using System.IO;
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_EqualizerItem_Adapter : ITypeAdapter {

	private readonly IRemotingContext _cx;

	public Zalsabex_Broker_Api_EqualizerItem_Adapter(IRemotingContext cx) {
		this._cx = cx;
	}

	public object Create(long oid) {
		return new Eldelin_Broker_Api_EqualizerItem_Proxy(_cx, oid);
	}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		Eldelin_Broker_Api_EqualizerItem_Proxy proxy = (Eldelin_Broker_Api_EqualizerItem_Proxy)obj;
		proxy.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// Tags 1 to 4 stay in this order and a 0 tag ends the record. Fields that are null or 0 are
	/// left out.
	/// </summary>
	public void Serialize(object obj, Stream stream) {
		EqualizerItem e = (EqualizerItem)obj;
		if (e.Bands != null) {
			RemotingUtils.WriteFlexInt((int)1, stream);
			// The context writes the bands, so their encoding is its concern; the false argument
			// is passed unchanged to PutObject.
			_cx.PutObject(e.Bands, stream, false);
		}
		if (e.MinPreampGainDb != 0) {
			RemotingUtils.WriteFlexInt((int)2, stream);
			RemotingUtils.WriteDouble(e.MinPreampGainDb, stream) ;
		}
		if (e.MaxPreampGainDb != 0) {
			RemotingUtils.WriteFlexInt((int)3, stream);
			RemotingUtils.WriteDouble(e.MaxPreampGainDb, stream) ;
		}
		if (e.PreampGainDb != 0) {
			RemotingUtils.WriteFlexInt((int)4, stream);
			RemotingUtils.WriteDouble(e.PreampGainDb, stream) ;
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {
	}

	public void Unbind(object obj) {
	}

	/// <summary>
	/// Every branch answers through cb_result, sending empty bytes on success and passing the
	/// failed result on otherwise. An unknown id throws instead.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		EqualizerItem e = (EqualizerItem)obj;
		switch(methodid) {
			case 397:
				{
					// Reading advances pos by one double, so no other argument may be read before
					// it.
					double preamp_gain_db = RemotingUtils.ReadDouble(r, ref pos);
					e.SetPreampGainDb(preamp_gain_db, (var_result) => {
						if (var_result.IsSuccess) cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
						else cb_result(new Base.Result<byte[]>(var_result));
					});
				}
				break;
			case 398:
				// ResetAll takes no arguments, so nothing is read from r and pos stays where it
				// was.
				e.ResetAll((var_result) => {
					if (var_result.IsSuccess) cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					else cb_result(new Base.Result<byte[]>(var_result));
				});
				break;
			default:
				throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
