/*
 * Connects the broker's remoting layer to PEQFilter objects. It builds and populates proxies for
 * remote ids. Serialize writes the enabled flag and up to seven nested objects, handing each to
 * the shared context under its own tag. Call accepts a single method, which toggles the filter and
 * reports the outcome through cb_result.
 */
using System.IO;
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_PEQFilter_Adapter : ITypeAdapter {

	private readonly IRemotingContext _cx;

	public Zalsabex_Broker_Api_PEQFilter_Adapter(IRemotingContext cx) {
		this._cx = cx;
	}

	public object Create(long oid) {
		return new Eldelin_Broker_Api_PEQFilter_Proxy(_cx, oid);
	}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		Eldelin_Broker_Api_PEQFilter_Proxy proxy = (Eldelin_Broker_Api_PEQFilter_Proxy)obj;
		proxy.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// The layout is tag 1 for the flag, tags 2 to 8 for the nested objects, then a 0 terminator. A
	/// disabled filter with no nested objects writes only the 0.
	/// </summary>
	public void Serialize(object obj, Stream stream) {
		PEQFilter p = (PEQFilter)obj;
		// Only true is written, so a false IsEnabled appears as an absent tag 1 and the stream
		// holds no explicit false.
		if (p.IsEnabled) {
			RemotingUtils.WriteFlexInt((int)1, stream);
			RemotingUtils.WriteBoolean(p.IsEnabled, stream) ;
		}
		// Each nested member is written only when it is non-null. PutObject writes its payload
		// right after its tag.
		if (p.ParametricEqualizer != null) {
			RemotingUtils.WriteFlexInt((int)2, stream);
			_cx.PutObject(p.ParametricEqualizer, stream, false);
		}
		if (p.Delay != null) {
			RemotingUtils.WriteFlexInt((int)3, stream);
			_cx.PutObject(p.Delay, stream, false);
		}
		if (p.SOS != null) {
			RemotingUtils.WriteFlexInt((int)4, stream);
			_cx.PutObject(p.SOS, stream, false);
		}
		if (p.Remix != null) {
			RemotingUtils.WriteFlexInt((int)5, stream);
			_cx.PutObject(p.Remix, stream, false);
		}
		if (p.Gain != null) {
			RemotingUtils.WriteFlexInt((int)6, stream);
			_cx.PutObject(p.Gain, stream, false);
		}
		if (p.InvertPhase != null) {
			RemotingUtils.WriteFlexInt((int)7, stream);
			_cx.PutObject(p.InvertPhase, stream, false);
		}
		if (p.Mute != null) {
			RemotingUtils.WriteFlexInt((int)8, stream);
			_cx.PutObject(p.Mute, stream, false);
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {
	}

	public void Unbind(object obj) {
	}

	/// <summary>
	/// Method 407 reads one boolean from r at pos and passes it to SetEnabled. Success returns
	/// empty bytes. A failure passes its result on. Any other id throws.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		PEQFilter p = (PEQFilter)obj;
		switch(methodid) {
			case 407:
				{
					bool enabled = RemotingUtils.ReadBoolean(r, ref pos);
					p.SetEnabled(enabled, (var_result) => {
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
