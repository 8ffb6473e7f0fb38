/*
 * Connects the broker's remoting layer to ParametricEqualizerItem objects. It creates and
 * populates proxies for remote ids. Serialize writes only the Spec, reached by casting the item to
 * ParametricEqualizerConfig. Call applies three methods, setting a spec, loading a preset or
 * resetting to defaults, and each reaches its member through that same cast.
 */
using System.IO;
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_ParametricEqualizerItem_Adapter : ITypeAdapter {

	private readonly IRemotingContext _cx;

	public Zalsabex_Broker_Api_ParametricEqualizerItem_Adapter(IRemotingContext cx) {
		this._cx = cx;
	}

	public object Create(long oid) {
		return new Eldelin_Broker_Api_ParametricEqualizerItem_Proxy(_cx, oid);
	}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		Eldelin_Broker_Api_ParametricEqualizerItem_Proxy proxy = (Eldelin_Broker_Api_ParametricEqualizerItem_Proxy)obj;
		proxy.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// The record holds at most one field, tag 1 for the Spec, followed by a 0 terminator. A null
	/// Spec writes only the 0.
	/// </summary>
	public void Serialize(object obj, Stream stream) {
		ParametricEqualizerItem p = (ParametricEqualizerItem)obj;
		// Spec is read through ParametricEqualizerConfig, so an item that is not also that type
		// throws InvalidCastException here.
		if (((ParametricEqualizerConfig)p).Spec != null) {
			RemotingUtils.WriteFlexInt((int)1, stream);
			_cx.PutObject(((ParametricEqualizerConfig)p).Spec, stream, false);
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {
	}

	public void Unbind(object obj) {
	}

	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		ParametricEqualizerItem p = (ParametricEqualizerItem)obj;
		switch(methodid) {
			case 394:
				{
					// The spec object must be read before the boolean because both come from r in
					// sequence at pos. Reading them in the other order would misread both values.
					ParametricEqualizerSpec spec = (ParametricEqualizerSpec)_cx.GetObject(r, ref pos);
					bool open_app = RemotingUtils.ReadBoolean(r, ref pos);
					((ParametricEqualizerConfig)p).SetSpec(spec, open_app, (var_result) => {
						if (var_result.IsSuccess) cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
						else cb_result(new Base.Result<byte[]>(var_result));
					});
				}
				break;
			case 395:
				{
					// The preset is decoded through the context. The cast throws
					// InvalidCastException if the object it returns is neither null nor a
					// ParametricEqualizerPreset.
					ParametricEqualizerPreset preset = (ParametricEqualizerPreset)_cx.GetObject(r, ref pos);
					((ParametricEqualizerConfig)p).LoadPreset(preset, (var_result) => {
						if (var_result.IsSuccess) cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
						else cb_result(new Base.Result<byte[]>(var_result));
					});
				}
				break;
			case 396:
				((ParametricEqualizerConfig)p).ResetToDefault((var_result) => {
					if (var_result.IsSuccess) cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					else cb_result(new Base.Result<byte[]>(var_result));
				});
				break;
			default:
				throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
