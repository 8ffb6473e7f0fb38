/*
 * Adapts SonarworksSRItem to the remoting layer: Create makes a proxy for an object id, Populate
 * hands received property data to that proxy, Serialize writes the item's state as tagged fields 1
 * to 46, and Call decodes the arguments for command ids 426 to 435 and invokes the matching
 * operation. The single context _cx is handed to every proxy and is used both to write nested
 * objects and to resolve object-reference arguments. Bind and Unbind do nothing for this type.
 */
using System;
using System.IO;
using Base;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
/// <summary>
/// Adapter for SonarworksSRItem: proxies, tagged field writing and dispatch of remote commands 426
/// to 435.
/// </summary>
public class Eldelin_Broker_Api_SonarworksSRItem_Adapter : Eldelin.Broker.Remoting.ITypeAdapter {
	/// <summary>
	/// The one context shared by this adapter and every proxy it creates; Serialize writes nested
	/// values through it and Call resolves object arguments through it.
	/// </summary>
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_SonarworksSRItem_Adapter(IRemotingContext cx) { _cx = cx; }
	/// <summary>
	/// Each call constructs a new proxy; nothing here caches proxies by oid.
	/// </summary>
	public object Create(long oid) { 
		return new Eldelin_Broker_Api_SonarworksSRItem_Proxy(_cx, oid);
	}
	public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		// obj must be a proxy built by Create; passing the server-side SonarworksSRItem fails the
		// cast with InvalidCastException.
		var o = (Eldelin_Broker_Api_SonarworksSRItem_Proxy)obj;
		// pos is passed by ref, so the caller sees how far the proxy's reads moved through r.
		o.Populate(props, initial, r, ref pos);
	}
	public void Serialize(object obj, Stream stream) 
	{
		// Booleans are written only when true, and numbers only when nonzero, so false and 0 never
		// appear on the stream; the reader has to default missing tags to those values. A Tilt of
		// 0.0 therefore sends no tag 32 at all.
		Eldelin.Broker.Api.SonarworksSRItem o = (Eldelin.Broker.Api.SonarworksSRItem)obj;

		// For example, with IsLoading true and LoadingFailed false, the stream gets tag 1 and a
		// true value, and tag 2 is left out entirely.
		if (o.IsLoading != false) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteBoolean(o.IsLoading, stream);
		}
		if (o.LoadingFailed != false) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteBoolean(o.LoadingFailed, stream);
		}
		if (o.SupportsProfile != false) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteBoolean(o.SupportsProfile, stream);
		}
		// Tags are not grouped by value type (booleans, then nested objects at 4 and 5, then
		// booleans again), so the reader has to pick the decoder by tag, not by position.
		if (o.SupportedProfiles != null) {
			RemotingUtils.WriteFlexInt(4, stream);
			_cx.PutObject(o.SupportedProfiles, stream, false);
		}
		if (o.Profile != null) {
			RemotingUtils.WriteFlexInt(5, stream);
			_cx.PutObject(o.Profile, stream, false);
		}
		if (o.SupportsEnablePersonalizedCorrection != false) {
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteBoolean(o.SupportsEnablePersonalizedCorrection, stream);
		}
		if (o.EnablePersonalizedCorrection != false) {
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteBoolean(o.EnablePersonalizedCorrection, stream);
		}
		if (o.SupportsPersonalizedCorrectionAmount != false) {
			RemotingUtils.WriteFlexInt(8, stream);
			RemotingUtils.WriteBoolean(o.SupportsPersonalizedCorrectionAmount, stream);
		}
		// Amount, bass boost and tilt limits go out as doubles; ages go out as integers.
		if (o.MinPersonalizedCorrectionAmount != 0) {
			RemotingUtils.WriteFlexInt(9, stream);
			RemotingUtils.WriteDouble(o.MinPersonalizedCorrectionAmount, stream);
		}
		// Because zeros are skipped, a range of Min 0.0 and Max 1.0 sends tag 10 but no tag 9; the
		// reader must fill the missing minimum with 0.
		if (o.MaxPersonalizedCorrectionAmount != 0) {
			RemotingUtils.WriteFlexInt(10, stream);
			RemotingUtils.WriteDouble(o.MaxPersonalizedCorrectionAmount, stream);
		}
		if (o.DefaultPersonalizedCorrectionAmount != 0) {
			RemotingUtils.WriteFlexInt(11, stream);
			RemotingUtils.WriteDouble(o.DefaultPersonalizedCorrectionAmount, stream);
		}
		if (o.PersonalizedCorrectionAmount != 0) {
			RemotingUtils.WriteFlexInt(12, stream);
			RemotingUtils.WriteDouble(o.PersonalizedCorrectionAmount, stream);
		}
		if (o.SupportsAge != false) {
			RemotingUtils.WriteFlexInt(13, stream);
			RemotingUtils.WriteBoolean(o.SupportsAge, stream);
		}
		// Age limits and Age are written with WriteInteger, matching the ReadInteger used for
		// argument 430 in Call.
		if (o.MinAge != 0) {
			RemotingUtils.WriteFlexInt(14, stream);
			RemotingUtils.WriteInteger(o.MinAge, stream);
		}
		if (o.MaxAge != 0) {
			RemotingUtils.WriteFlexInt(15, stream);
			RemotingUtils.WriteInteger(o.MaxAge, stream);
		}
		// An Age of 0 and an Age that was never set produce the same bytes: no tag 16.
		if (o.Age != 0) {
			RemotingUtils.WriteFlexInt(16, stream);
			RemotingUtils.WriteInteger(o.Age, stream);
		}
		if (o.SupportsGender != false) {
			RemotingUtils.WriteFlexInt(17, stream);
			RemotingUtils.WriteBoolean(o.SupportsGender, stream);
		}
		// Only null is skipped here; an empty Gender string is still written under tag 18.
		if (o.Gender != null) {
			RemotingUtils.WriteFlexInt(18, stream);
			RemotingUtils.WriteString(o.Gender, stream);
		}
		if (o.SupportsEnableBassBoost != false) {
			RemotingUtils.WriteFlexInt(19, stream);
			RemotingUtils.WriteBoolean(o.SupportsEnableBassBoost, stream);
		}
		if (o.EnableBassBoost != false) {
			RemotingUtils.WriteFlexInt(20, stream);
			RemotingUtils.WriteBoolean(o.EnableBassBoost, stream);
		}
		if (o.SupportsBassBoost != false) {
			RemotingUtils.WriteFlexInt(21, stream);
			RemotingUtils.WriteBoolean(o.SupportsBassBoost, stream);
		}
		if (o.MinBassBoost != 0) {
			RemotingUtils.WriteFlexInt(22, stream);
			RemotingUtils.WriteDouble(o.MinBassBoost, stream);
		}
		if (o.MaxBassBoost != 0) {
			RemotingUtils.WriteFlexInt(23, stream);
			RemotingUtils.WriteDouble(o.MaxBassBoost, stream);
		}
		if (o.DefaultBassBoost != 0) {
			RemotingUtils.WriteFlexInt(24, stream);
			RemotingUtils.WriteDouble(o.DefaultBassBoost, stream);
		}
		if (o.BassBoost != 0) {
			RemotingUtils.WriteFlexInt(25, stream);
			RemotingUtils.WriteDouble(o.BassBoost, stream);
		}
		if (o.SupportsEnableTilt != false) {
			RemotingUtils.WriteFlexInt(26, stream);
			RemotingUtils.WriteBoolean(o.SupportsEnableTilt, stream);
		}
		if (o.EnableTilt != false) {
			RemotingUtils.WriteFlexInt(27, stream);
			RemotingUtils.WriteBoolean(o.EnableTilt, stream);
		}
		if (o.SupportsTilt != false) {
			RemotingUtils.WriteFlexInt(28, stream);
			RemotingUtils.WriteBoolean(o.SupportsTilt, stream);
		}
		if (o.MinTilt != 0) {
			RemotingUtils.WriteFlexInt(29, stream);
			RemotingUtils.WriteDouble(o.MinTilt, stream);
		}
		if (o.MaxTilt != 0) {
			RemotingUtils.WriteFlexInt(30, stream);
			RemotingUtils.WriteDouble(o.MaxTilt, stream);
		}
		if (o.DefaultTilt != 0) {
			RemotingUtils.WriteFlexInt(31, stream);
			RemotingUtils.WriteDouble(o.DefaultTilt, stream);
		}
		if (o.Tilt != 0) {
			RemotingUtils.WriteFlexInt(32, stream);
			RemotingUtils.WriteDouble(o.Tilt, stream);
		}
		// The curve fields (tags 33 to 46) go through the context as nested objects.
		if (o.LeftResponseCurve != null) {
			RemotingUtils.WriteFlexInt(33, stream);
			_cx.PutObject(o.LeftResponseCurve, stream, false);
		}
		if (o.RightResponseCurve != null) {
			RemotingUtils.WriteFlexInt(34, stream);
			_cx.PutObject(o.RightResponseCurve, stream, false);
		}
		if (o.LeftTargetCurve != null) {
			RemotingUtils.WriteFlexInt(35, stream);
			_cx.PutObject(o.LeftTargetCurve, stream, false);
		}
		if (o.RightTargetCurve != null) {
			RemotingUtils.WriteFlexInt(36, stream);
			_cx.PutObject(o.RightTargetCurve, stream, false);
		}
		if (o.BassBoostCurve != null) {
			RemotingUtils.WriteFlexInt(37, stream);
			_cx.PutObject(o.BassBoostCurve, stream, false);
		}
		if (o.TiltCurve != null) {
			RemotingUtils.WriteFlexInt(38, stream);
			_cx.PutObject(o.TiltCurve, stream, false);
		}
		// Each of the eight age and gender curves (tags 39 to 46) is checked on its own, so any
		// subset of them may be present.
		if (o.MaleUnder30Curve != null) {
			RemotingUtils.WriteFlexInt(39, stream);
			_cx.PutObject(o.MaleUnder30Curve, stream, false);
		}
		if (o.MaleUnder40Curve != null) {
			RemotingUtils.WriteFlexInt(40, stream);
			_cx.PutObject(o.MaleUnder40Curve, stream, false);
		}
		if (o.MaleUnder50Curve != null) {
			RemotingUtils.WriteFlexInt(41, stream);
			_cx.PutObject(o.MaleUnder50Curve, stream, false);
		}
		if (o.MaleOver50Curve != null) {
			RemotingUtils.WriteFlexInt(42, stream);
			_cx.PutObject(o.MaleOver50Curve, stream, false);
		}
		if (o.FemaleUnder30Curve != null) {
			RemotingUtils.WriteFlexInt(43, stream);
			_cx.PutObject(o.FemaleUnder30Curve, stream, false);
		}
		if (o.FemaleUnder40Curve != null) {
			RemotingUtils.WriteFlexInt(44, stream);
			_cx.PutObject(o.FemaleUnder40Curve, stream, false);
		}
		if (o.FemaleUnder50Curve != null) {
			RemotingUtils.WriteFlexInt(45, stream);
			_cx.PutObject(o.FemaleUnder50Curve, stream, false);
		}
		if (o.FemaleOver50Curve != null) {
			RemotingUtils.WriteFlexInt(46, stream);
			_cx.PutObject(o.FemaleOver50Curve, stream, false);
		}

		// Tag 0 ends the list; tags 1 to 46 must keep their numbers, because the reader matches
		// fields by tag.
		RemotingUtils.WriteFlexInt(0, stream);
	}
	/// <summary>
	/// Bind and Unbind are empty, so the remoting layer gets no per-object setup or teardown from
	/// this adapter.
	/// </summary>
	public void Bind (object obj) 
	{ 
	}
	public void Unbind (object obj) 
	{ 
	}
	public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) 
	{
		// Unlike Populate, Call works on the real SonarworksSRItem, not on a proxy; a proxy here
		// would fail the cast.
		Eldelin.Broker.Api.SonarworksSRItem o = (Eldelin.Broker.Api.SonarworksSRItem)obj;
		// Each case reads its arguments from r at pos in declaration order, then forwards them to
		// the matching operation.
		switch (methodid) {
			case 426: {
				// RetryLoad takes no callback, so cb_result is never invoked for id 426 and the
				// caller gets no reply.
				o.RetryLoad();
				// pos is left where it was, since RetryLoad reads no arguments from r.
				break;
			}
			case 427: {
				// The profile argument arrives as an object reference and is resolved by the
				// context.
				var profile = (Eldelin.Broker.Api.SonarworksSRProfile)_cx.GetObject(r, ref pos);
				// cb_result runs only from inside this callback, so the reply goes out whenever
				// SetProfile completes, not when Call returns.
				o.SetProfile(profile, delegate (Result result){
					if (result.IsSuccess) {
						// The setters return no value, so success is reported with an empty byte
						// payload.
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						// A failure is passed on unchanged, wrapped in a byte result.
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			// Each case sits in its own braces, so the local names enable and amount can be reused
			// in cases 428, 429 and 432 to 435.
			case 428: {
				// One boolean is read, and pos moves past it before the setter runs.
				var enable = RemotingUtils.ReadBoolean(r, ref pos);
				o.SetEnablePersonalizedCorrection(enable, delegate (Result result){
					if (result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 429: {
				// The amount is read as a double, the same type Serialize writes for tags 9 to 12.
				var amount = RemotingUtils.ReadDouble(r, ref pos);
				o.SetPersonalizedCorrectionAmount(amount, delegate (Result result){
					if (result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 430: {
				// Decoded with ReadInteger; reading it with a double reader would misplace pos for
				// any data that follows.
				var age = RemotingUtils.ReadInteger(r, ref pos);
				o.SetAge(age, delegate (Result result){
					if (result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 431: {
				// Gender arrives as a string, matching tag 18 in Serialize.
				var gender = RemotingUtils.ReadString(r, ref pos);
				o.SetGender(gender, delegate (Result result){
					if (result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 432: {
				// Bass boost is split into two commands: 432 switches it on or off and 433 sets
				// the amount.
				var enable = RemotingUtils.ReadBoolean(r, ref pos);
				o.SetEnableBassBoost(enable, delegate (Result result){
					if (result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 433: {
				// The amount is a double, like the bass boost values at tags 22 to 25.
				var amount = RemotingUtils.ReadDouble(r, ref pos);
				o.SetBassBoost(amount, delegate (Result result){
					if (result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 434: {
				// Tilt follows the bass boost pattern: 434 toggles it and 435 sets the amount.
				var enable = RemotingUtils.ReadBoolean(r, ref pos);
				o.SetEnableTilt(enable, delegate (Result result){
					if (result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 435: {
				// The double read here becomes the new Tilt, which Serialize writes as tag 32
				// whenever it is nonzero.
				var amount = RemotingUtils.ReadDouble(r, ref pos);
				o.SetTilt(amount, delegate (Result result){
					if (result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				// Every handled case breaks right after starting the operation; the reply for ids
				// 427 to 435 comes later through the callback.
				break;
			}
			// Ids outside 426 to 435 throw instead of replying.
			default: throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
