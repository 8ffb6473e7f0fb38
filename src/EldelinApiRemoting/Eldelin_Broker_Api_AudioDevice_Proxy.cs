/*
 * Mirrors a remote audio device as a local proxy that keeps seven properties in backing fields and
 * offers two BeginSetup calls that run on the remote object. Populate decodes the fields from a
 * reply buffer as a list of property indexes and values ending at 0. It resolves Product
 * references through the remoting context and reads EndpointType as an integer, and later fills
 * clear every field first. Each BeginSetup runs inside the base class's Post, which supplies
 * clientcx. The request goes out through _cx.CallMethod, and the decoded AudioDeviceSetup or the
 * failure is posted back through clientcx to the caller's callback.
 */
using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Msg.Metadata;
using Base;

public class Eldelin_Broker_Api_AudioDevice_Proxy : Eldelin.Concurrency.SharedObject <Eldelin_Broker_Api_AudioDevice_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.AudioDevice
{
	readonly IRemotingContext _cx;
	readonly long _oid;
	/// <summary>
	/// Holds an object reference produced by _cx.GetObject rather than a string. Reset sets it back
	/// to null.
	/// </summary>
	private Zalsabex.Broker.Api.Product _backing__Eldelin_Broker_Api_AudioDevice_product;
	private string _backing__Eldelin_Broker_Api_AudioDevice_productstate;
	private Zalsabex.Broker.Api.Product _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct;
	private string _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate;
	private string _backing__Eldelin_Broker_Api_AudioDevice_name;
	private string _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename;
	/// <summary>
	/// Reset gives this field the enum's zero value, whether or not EndpointType names that value.
	/// </summary>
	private Zalsabex.Broker.Api.EndpointType _backing__Eldelin_Broker_Api_AudioDevice_endpointtype;

	internal Eldelin_Broker_Api_AudioDevice_Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	/// <summary>
	/// MemberwiseClone is shallow, so the clone shares _cx and the same Product instances.
	/// </summary>
	protected override Eldelin_Broker_Api_AudioDevice_Proxy Copy() {
		var proxy = (Eldelin_Broker_Api_AudioDevice_Proxy)MemberwiseClone();
		return proxy;
	}

	IRemotingContext IReferenceTypeProxy.Context
	{
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId
	{
		get { return _oid; }
	}

	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_AudioDevice_product = default(Zalsabex.Broker.Api.Product);
		_backing__Eldelin_Broker_Api_AudioDevice_productstate = default(string);
		_backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = default(Zalsabex.Broker.Api.Product);
		_backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = default(string);
		_backing__Eldelin_Broker_Api_AudioDevice_name = default(string);
		_backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = default(string);
		_backing__Eldelin_Broker_Api_AudioDevice_endpointtype = default(Zalsabex.Broker.Api.EndpointType);
	}

	internal void  Populate(PropertyMapping[] props, bool initial,  byte[] r, ref int pos)
	{
		// A non-initial fill calls WriteBarrier and then Reset, so a property absent from the
		// update reverts to null or to the enum's zero value.
		if (!initial)
		{
			WriteBarrier(false);
			Reset();
		}

		for (;;) {
			int propix = RemotingUtils.ReadFlexInt(r, ref pos);

			// Index 0 terminates the list, so props[0] is never used as a mapping.
			if (propix == 0) {
				break;
			}

			var p = props[propix];

			switch (p.LocalId) {
				// GetObject reads a reference at pos, and the cast requires a Product. Another
				// type throws InvalidCastException, while null passes through.
				case 1: {
// AudioDevice.Product = 1
					_backing__Eldelin_Broker_Api_AudioDevice_product = (Zalsabex.Broker.Api.Product)_cx.GetObject(r, ref pos); break;
				}
				case 2: {
// AudioDevice.ProductState = 2
					_backing__Eldelin_Broker_Api_AudioDevice_productstate = RemotingUtils.ReadString(r, ref pos); break;
				}
				case 3: {
// AudioDevice.BridgedProduct = 3
					_backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = (Zalsabex.Broker.Api.Product)_cx.GetObject(r, ref pos); break;
				}
				case 4: {
// AudioDevice.BridgedProductState = 4
					_backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = RemotingUtils.ReadString(r, ref pos); break;
				}
				case 5: {
// AudioDevice.Name = 5
					_backing__Eldelin_Broker_Api_AudioDevice_name = RemotingUtils.ReadString(r, ref pos); break;
				}
				case 6: {
// AudioDevice.BridgedDeviceName = 6
					_backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = RemotingUtils.ReadString(r, ref pos); break;
				}
				// The cast keeps any integer read here, including one that EndpointType does not
				// name.
				case 7: {
// AudioDevice.EndpointType = 7
					_backing__Eldelin_Broker_Api_AudioDevice_endpointtype = (Zalsabex.Broker.Api.EndpointType)RemotingUtils.ReadInteger(r, ref pos); break;
				}
				// Unknown LocalIds are skipped by the mapping's own Skip, which keeps pos aligned
				// on the next index.
				default:
				{
					p.Skip(r, ref pos);
					break;
				}
			}
		}

		if (!initial)
		{
		}
	}

	/// <summary>
	/// There are no event cases, so every event id throws MissingEventException.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid,  byte[] r, ref int pos)
	{
		switch (eid)
		{
			default:
				throw new MissingEventException("unknown event id: " + eid);
		}
	}

	/// <summary>
	/// Nothing is written to the stream before ToArray, so this overload sends method id 243 with
	/// an empty payload.
	/// </summary>
	void AudioDevice.BeginSetup(ResultCallback<Zalsabex.Broker.Api.AudioDeviceSetup> cb_result)
	{
		// cb_result is invoked through clientcx.Post, not directly inside the result handler
		// passed to CallMethod.
		Post(clientcx =>
		{
			using (var str__ = new System.IO.MemoryStream()) {
				_cx.CallMethod(
					_oid,
					243 /* BeginSetup */,
					str__.ToArray(),
					result =>
					{
						// On success, the reply is decoded from position 0 as a single
						// AudioDeviceSetup reference. On failure, the failed result is wrapped so
						// the caller receives the error. If cb_result is null, the call is still
						// made and the outcome is dropped.
						if (result.IsSuccess)
						{
							var r = result.Value;
							int pos = 0;
							var ret = (Zalsabex.Broker.Api.AudioDeviceSetup)_cx.GetObject(r, ref pos);

							if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.AudioDeviceSetup>(ret)));
						} else {
							if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.AudioDeviceSetup>(result)));
						}
					}
				);
			}
		});
	}

	/// <summary>
	/// This overload uses method id 244, which separates it from the parameterless one, and sends
	/// ps as the payload.
	/// </summary>
	void AudioDevice.BeginSetup(Zalsabex.Broker.Api.BeginSetupParameters ps, ResultCallback<Zalsabex.Broker.Api.AudioDeviceSetup> cb_result)
	{
		Post(clientcx =>
		{
			using (var str__ = new System.IO.MemoryStream()) {
				// PutObject must run before ToArray, which copies the stream contents at that
				// moment. Any later write would never reach CallMethod.
				_cx.PutObject(ps, str__, false);
				_cx.CallMethod(
					_oid,
					244 /* BeginSetup */,
					str__.ToArray(),
					result =>
					{
						if (result.IsSuccess)
						{
							var r = result.Value;
							int pos = 0;
							var ret = (Zalsabex.Broker.Api.AudioDeviceSetup)_cx.GetObject(r, ref pos);

							if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.AudioDeviceSetup>(ret)));
						} else {
							if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.AudioDeviceSetup>(result)));
						}
					}
				);
			}
		});
	}

	/// <summary>
	/// Like the other getters, it reads its field through the base class's Read with a selector
	/// rather than returning the field directly.
	/// </summary>
	Zalsabex.Broker.Api.Product AudioDevice.Product
	{
		get { return Read(_ => _._backing__Eldelin_Broker_Api_AudioDevice_product); }
	}

	string AudioDevice.ProductState
	{
		get { return Read(_ => _._backing__Eldelin_Broker_Api_AudioDevice_productstate); }
	}

	Zalsabex.Broker.Api.Product AudioDevice.BridgedProduct
	{
		get { return Read(_ => _._backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct); }
	}

	string AudioDevice.BridgedProductState
	{
		get { return Read(_ => _._backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate); }
	}

	string AudioDevice.Name
	{
		get { return Read(_ => _._backing__Eldelin_Broker_Api_AudioDevice_name); }
	}

	string AudioDevice.BridgedDeviceName
	{
		get { return Read(_ => _._backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename); }
	}

	Zalsabex.Broker.Api.EndpointType AudioDevice.EndpointType
	{
		get { return Read(_ => _._backing__Eldelin_Broker_Api_AudioDevice_endpointtype); }
	}
}
