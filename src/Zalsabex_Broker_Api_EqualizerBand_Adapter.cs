/*
 * Connects the broker's remoting layer to EqualizerBand objects. Create and Populate build and
 * fill a client-side proxy for a remote object id. Serialize writes a band's values as tagged
 * fields. Call decodes an invocation from a byte buffer, runs it on the local band and reports the
 * outcome through cb_result.
 */
using System.IO;
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_EqualizerBand_Adapter : ITypeAdapter {

	private readonly IRemotingContext _cx;

	public Zalsabex_Broker_Api_EqualizerBand_Adapter(IRemotingContext cx) {
		this._cx = cx;
	}

	/// <summary>
	/// The proxy shares this adapter's context and keeps only the id; Populate fills its property
	/// values later.
	/// </summary>
	public object Create(long oid) {
		return new Eldelin_Broker_Api_EqualizerBand_Proxy(_cx, oid);
	}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		Eldelin_Broker_Api_EqualizerBand_Proxy proxy = (Eldelin_Broker_Api_EqualizerBand_Proxy)obj;
		proxy.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// Each nonzero double is written as a tag from 1 to 4 followed by its value, and a 0 tag ends
	/// the record, so a band whose values are all 0 writes only the terminator.
	/// </summary>
	public void Serialize(object obj, Stream stream) {
		EqualizerBand e = (EqualizerBand)obj;
		// The comparison follows double rules: -0.0 equals 0 and is skipped, while NaN is unequal
		// to 0 and is written.
		if (e.Frequency != 0) {
			RemotingUtils.WriteFlexInt((int)1, stream);
			RemotingUtils.WriteDouble(e.Frequency, stream) ;
		}
		if (e.MinGainDb != 0) {
			RemotingUtils.WriteFlexInt((int)2, stream);
			RemotingUtils.WriteDouble(e.MinGainDb, stream) ;
		}
		if (e.MaxGainDb != 0) {
			RemotingUtils.WriteFlexInt((int)3, stream);
			RemotingUtils.WriteDouble(e.MaxGainDb, stream) ;
		}
		if (e.GainDb != 0) {
			RemotingUtils.WriteFlexInt((int)4, stream);
			RemotingUtils.WriteDouble(e.GainDb, stream) ;
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {
	}

	public void Unbind(object obj) {
	}

	/// <summary>
	/// Arguments are read from r starting at pos, which is advanced past them. A successful call
	/// returns an empty payload, a failure passes its result on, and an id not listed throws
	/// instead of calling cb_result.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		EqualizerBand e = (EqualizerBand)obj;
		switch(methodid) {
			case 399:
				{
					double gain_db = RemotingUtils.ReadDouble(r, ref pos);
					e.SetGainDb(gain_db, (var_result) => {
						if (var_result.IsSuccess) cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
						else cb_result(new Base.Result<byte[]>(var_result));
					});
				}
				break;
			default:
				throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
