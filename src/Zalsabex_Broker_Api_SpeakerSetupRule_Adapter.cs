/*
 * Connects the broker's remoting layer to SpeakerSetupRule objects. It builds and populates
 * proxies for remote ids. Serialize writes a rule's channel, gain, distance, computed delay and
 * phase flag as tagged fields. Call applies the three setters for gain, distance and phase
 * inversion, each read from a byte buffer and reported through cb_result.
 */
using System.IO;
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_SpeakerSetupRule_Adapter : ITypeAdapter {

	private readonly IRemotingContext _cx;

	public Zalsabex_Broker_Api_SpeakerSetupRule_Adapter(IRemotingContext cx) {
		this._cx = cx;
	}

	public object Create(long oid) {
		return new Eldelin_Broker_Api_SpeakerSetupRule_Proxy(_cx, oid);
	}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		Eldelin_Broker_Api_SpeakerSetupRule_Proxy proxy = (Eldelin_Broker_Api_SpeakerSetupRule_Proxy)obj;
		proxy.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// The tags run from 1 for Channel to 5 for InvertPhase, and a 0 ends the record. A null
	/// Channel, zero doubles and a false flag are left out, so a rule with all defaults writes just
	/// the terminator.
	/// </summary>
	public void Serialize(object obj, Stream stream) {
		SpeakerSetupRule s = (SpeakerSetupRule)obj;
		if (s.Channel != null) {
			RemotingUtils.WriteFlexInt((int)1, stream);
			_cx.PutObject(s.Channel, stream, false);
		}
		if (s.GainDb != 0) {
			RemotingUtils.WriteFlexInt((int)2, stream);
			RemotingUtils.WriteDouble(s.GainDb, stream) ;
		}
		if (s.DistanceCm != 0) {
			RemotingUtils.WriteFlexInt((int)3, stream);
			RemotingUtils.WriteDouble(s.DistanceCm, stream) ;
		}
		// ComputedDelayMs is written here, but none of the methods in Call sets it.
		if (s.ComputedDelayMs != 0) {
			RemotingUtils.WriteFlexInt((int)4, stream);
			RemotingUtils.WriteDouble(s.ComputedDelayMs, stream) ;
		}
		// A false InvertPhase writes no tag at all, which is the same handling PEQFilter gives
		// IsEnabled.
		if (s.InvertPhase) {
			RemotingUtils.WriteFlexInt((int)5, stream);
			RemotingUtils.WriteBoolean(s.InvertPhase, stream) ;
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {
	}

	public void Unbind(object obj) {
	}

	/// <summary>
	/// Each branch reads exactly one argument from r at pos: a double for 400 and 401, or a boolean
	/// for 402. Results follow the empty-bytes-on-success pattern, and an unknown id throws
	/// MissingMethodException.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		SpeakerSetupRule s = (SpeakerSetupRule)obj;
		switch(methodid) {
			case 400:
				{
					double gain_db = RemotingUtils.ReadDouble(r, ref pos);
					s.SetGainDb(gain_db, (var_result) => {
						if (var_result.IsSuccess) cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
						else cb_result(new Base.Result<byte[]>(var_result));
					});
				}
				break;
			case 401:
				{
					double distance_cm = RemotingUtils.ReadDouble(r, ref pos);
					s.SetDistanceCm(distance_cm, (var_result) => {
						if (var_result.IsSuccess) cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
						else cb_result(new Base.Result<byte[]>(var_result));
					});
				}
				break;
			case 402:
				{
					bool invert_phase = RemotingUtils.ReadBoolean(r, ref pos);
					s.SetInvertPhase(invert_phase, (var_result) => {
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
