#nullable disable warnings
using System;
using System.IO;
using Eldelin.Broker;
using Eldelin.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_CastAudioDevice_Proxy :
	SharedObject<Eldelin_Broker_Api_CastAudioDevice_Proxy, RemotingThread>,
	IReferenceTypeProxy,
	Eldelin.Broker.Api.CastAudioDevice,
	Eldelin.Broker.Api.AudioDevice
{
	private readonly IRemotingContext _cx;
	private readonly Int64 _oid;

	// Properties
	private String _backing__Eldelin_Broker_Api_CastAudioDevice_ipaddress;
	private String _backing__Eldelin_Broker_Api_CastAudioDevice_model;
	private String _backing__Eldelin_Broker_Api_CastAudioDevice_serial;
	private String _backing__Eldelin_Broker_Api_CastAudioDevice_configurl;
	private String _backing__Eldelin_Broker_Api_CastAudioDevice_version;
	private Boolean _backing__Eldelin_Broker_Api_CastAudioDevice_isenabled;
	private Eldelin.Broker.Api.Endpoint _backing__Eldelin_Broker_Api_CastAudioDevice_endpoint;
	private Eldelin.Broker.Api.AudioDeviceCommonConfig _backing__Eldelin_Broker_Api_CastAudioDevice_commonconfig;
	private Boolean _backing__Eldelin_Broker_Api_CastAudioDevice_supportsdisablevolume;
	private Boolean _backing__Eldelin_Broker_Api_CastAudioDevice_disablevolume;
	private Boolean _backing__Eldelin_Broker_Api_CastAudioDevice_supportsresyncdelay;
	private Double _backing__Eldelin_Broker_Api_CastAudioDevice_resyncdelay;

	private Eldelin.Broker.Api.Product _backing__Eldelin_Broker_Api_AudioDevice_product;
	private String _backing__Eldelin_Broker_Api_AudioDevice_productstate;
	private Eldelin.Broker.Api.Product _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct;
	private String _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate;
	private String _backing__Eldelin_Broker_Api_AudioDevice_name;
	private String _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename;
	private Eldelin.Broker.Api.EndpointType _backing__Eldelin_Broker_Api_AudioDevice_endpointtype;

	// Static events
	private static Event<Action<Eldelin.Broker.Api.CastAudioDevice>> Eldelin_Broker_Api_CastAudioDevice_ChangedEvent = new Event<Action<Eldelin.Broker.Api.CastAudioDevice>>();

	// Constructor
	internal Eldelin_Broker_Api_CastAudioDevice_Proxy(IRemotingContext cx, Int64 oid)
	{
		_cx = cx;
		_oid = oid;
	}

	// Shallow copy of this proxy
	protected override Eldelin_Broker_Api_CastAudioDevice_Proxy Copy()
	{
		Eldelin_Broker_Api_CastAudioDevice_Proxy instance = (Eldelin_Broker_Api_CastAudioDevice_Proxy)MemberwiseClone();
		return instance;
	}

	// Context accessor
	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	Int64 IReferenceTypeProxy.ObjectId { get { return _oid; } }

	// Clear any cached property values after a previous snapshot update
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_CastAudioDevice_ipaddress = null;
		_backing__Eldelin_Broker_Api_CastAudioDevice_model = null;
		_backing__Eldelin_Broker_Api_CastAudioDevice_serial = null;
		_backing__Eldelin_Broker_Api_CastAudioDevice_configurl = null;
		_backing__Eldelin_Broker_Api_CastAudioDevice_version = null;
		_backing__Eldelin_Broker_Api_CastAudioDevice_isenabled = false;
		_backing__Eldelin_Broker_Api_CastAudioDevice_endpoint = null;
		_backing__Eldelin_Broker_Api_CastAudioDevice_commonconfig = null;
		_backing__Eldelin_Broker_Api_CastAudioDevice_supportsdisablevolume = false;
		_backing__Eldelin_Broker_Api_CastAudioDevice_disablevolume = false;
		_backing__Eldelin_Broker_Api_CastAudioDevice_supportsresyncdelay = false;
		_backing__Eldelin_Broker_Api_CastAudioDevice_resyncdelay = 0;

		_backing__Eldelin_Broker_Api_AudioDevice_product = null;
		_backing__Eldelin_Broker_Api_AudioDevice_productstate = null;
		_backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = null;
		_backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = null;
		_backing__Eldelin_Broker_Api_AudioDevice_name = null;
		_backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = null;
		_backing__Eldelin_Broker_Api_AudioDevice_endpointtype = (Eldelin.Broker.Api.EndpointType)0;
	}

	// Read properties from the remoting buffer
	internal void Populate(PropertyMapping[] props,
		Boolean initial,
		Byte[] r, ref Int32 pos)
	{
		if (!initial)
		{
			WriteBarrier(false);
			Reset();
		}

		Int32 slot;

		while ((slot = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			PropertyMapping p = props[slot];

			switch (p.LocalId)
			{
				case 1: // CastAudioDevice.IPAddress
					_backing__Eldelin_Broker_Api_CastAudioDevice_ipaddress = RemotingUtils.ReadString(r, ref pos);
					break;
				case 2: // CastAudioDevice.Model
					_backing__Eldelin_Broker_Api_CastAudioDevice_model = RemotingUtils.ReadString(r, ref pos);
					break;
				case 3: // CastAudioDevice.Serial
					_backing__Eldelin_Broker_Api_CastAudioDevice_serial = RemotingUtils.ReadString(r, ref pos);
					break;
				case 4: // CastAudioDevice.ConfigUrl
					_backing__Eldelin_Broker_Api_CastAudioDevice_configurl = RemotingUtils.ReadString(r, ref pos);
					break;
				case 5: // CastAudioDevice.Version
					_backing__Eldelin_Broker_Api_CastAudioDevice_version = RemotingUtils.ReadString(r, ref pos);
					break;
				case 6: // CastAudioDevice.IsEnabled
					_backing__Eldelin_Broker_Api_CastAudioDevice_isenabled = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 7: // CastAudioDevice.Endpoint
					_backing__Eldelin_Broker_Api_CastAudioDevice_endpoint = (Eldelin.Broker.Api.Endpoint)_cx.GetObject(r, ref pos);
					break;
				case 8: // CastAudioDevice.CommonConfig
					_backing__Eldelin_Broker_Api_CastAudioDevice_commonconfig = (Eldelin.Broker.Api.AudioDeviceCommonConfig)_cx.GetObject(r, ref pos);
					break;
				case 9: // CastAudioDevice.SupportsDisableVolume
					_backing__Eldelin_Broker_Api_CastAudioDevice_supportsdisablevolume = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 10: // CastAudioDevice.DisableVolume
					_backing__Eldelin_Broker_Api_CastAudioDevice_disablevolume = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 11: // CastAudioDevice.SupportsResyncDelay
					_backing__Eldelin_Broker_Api_CastAudioDevice_supportsresyncdelay = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 12: // CastAudioDevice.ResyncDelay
					_backing__Eldelin_Broker_Api_CastAudioDevice_resyncdelay = RemotingUtils.ReadDouble(r, ref pos);
					break;

				case 13: // Eldelin.Broker.Api.AudioDevice.Product
					_backing__Eldelin_Broker_Api_AudioDevice_product = (Eldelin.Broker.Api.Product)_cx.GetObject(r, ref pos);
					break;
				case 14: // Eldelin.Broker.Api.AudioDevice.ProductState
					_backing__Eldelin_Broker_Api_AudioDevice_productstate = RemotingUtils.ReadString(r, ref pos);
					break;
				case 15: // Eldelin.Broker.Api.AudioDevice.BridgedProduct
					_backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = (Eldelin.Broker.Api.Product)_cx.GetObject(r, ref pos);
					break;
				case 16: // Eldelin.Broker.Api.AudioDevice.BridgedProductState
					_backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = RemotingUtils.ReadString(r, ref pos);
					break;
				case 17: // Eldelin.Broker.Api.AudioDevice.Name
					_backing__Eldelin_Broker_Api_AudioDevice_name = RemotingUtils.ReadString(r, ref pos);
					break;
				case 18: // Eldelin.Broker.Api.AudioDevice.BridgedDeviceName
					_backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = RemotingUtils.ReadString(r, ref pos);
					break;
				case 19: // Eldelin.Broker.Api.AudioDevice.EndpointType
					_backing__Eldelin_Broker_Api_AudioDevice_endpointtype = (Eldelin.Broker.Api.EndpointType)RemotingUtils.ReadInteger(r, ref pos);
					break;

				default: p.Skip(r, ref pos); break;
			}
		}

		if (!initial)
			FireEvent<Action<Eldelin.Broker.Api.CastAudioDevice>>(Eldelin_Broker_Api_CastAudioDevice_ChangedEvent, h => h((Eldelin.Broker.Api.CastAudioDevice)this));
	}

	// Dispatch remote events; this type defines none
	void IReferenceTypeProxy.NotifyEvent(Int32 eid, Byte[] r, ref Int32 pos)
	{
		switch (eid)
		{
			default:
				throw new MissingEventException("unknown event id: " + eid);
		}
	}

	// Event forwarding
	event Action<Eldelin.Broker.Api.CastAudioDevice> Eldelin.Broker.Api.CastAudioDevice.Changed
	{
		add       { AddHandler<Action<Eldelin.Broker.Api.CastAudioDevice>>(Eldelin_Broker_Api_CastAudioDevice_ChangedEvent, value); }
		remove    { RemoveHandler<Action<Eldelin.Broker.Api.CastAudioDevice>>(Eldelin_Broker_Api_CastAudioDevice_ChangedEvent, value); }
	}

	void Eldelin.Broker.Api.CastAudioDevice.Enable(Base.ResultCallback<Eldelin.Broker.Api.Endpoint> cb_result)
	{
		Post(clientcx =>
	    {
			using (MemoryStream mstrm = new MemoryStream())
				_cx.CallMethod(
					_oid,
					231,
					mstrm.ToArray(),
					(Base.Result<Byte[]> result) =>
					{
						if (result.IsSuccess)
						{
							Int32 pos = 0;
							Eldelin.Broker.Api.Endpoint ret = (Eldelin.Broker.Api.Endpoint)_cx.GetObject(result.Value, ref pos);
							if (cb_result != null) clientcx.Post(() =>
								cb_result(new Base.Result<Eldelin.Broker.Api.Endpoint>(ret))
							);
						}
						else
						{
							if (cb_result != null) clientcx.Post(() =>
								cb_result(new Base.Result<Eldelin.Broker.Api.Endpoint>(result))
							);
						}
					} );
		} );
	}

	void Eldelin.Broker.Api.CastAudioDevice.Disable(Base.ResultCallback cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream mstrm = new MemoryStream())
				_cx.CallMethod(
					_oid,
					232,
					mstrm.ToArray(),
					(Base.Result<Byte[]> result) =>
					{
						if (cb_result != null) clientcx.Post(() =>
							cb_result(new Base.Result(result))
						);
					} );
		} );
	}

	void Eldelin.Broker.Api.CastAudioDevice.SetDisableVolume(Boolean enabled)
	{
		Post(clientcx =>
		{
			using (MemoryStream mstrm = new MemoryStream())
			{
				RemotingUtils.WriteBoolean(enabled, mstrm);
				_cx.CallMethod(
					_oid,
					233,
					mstrm.ToArray());
			}
		} );
	}

	void Eldelin.Broker.Api.CastAudioDevice.SetResyncDelay(Double delay)
	{
		Post(clientcx =>
		{
			using (MemoryStream mstrm = new MemoryStream())
			{
				RemotingUtils.WriteDouble(delay, mstrm);
				_cx.CallMethod(
					_oid,
					234,
					mstrm.ToArray());
			}
		} );
	}

	void Eldelin.Broker.Api.AudioDevice.BeginSetup(Base.ResultCallback<Eldelin.Broker.Api.AudioDeviceSetup> cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream mstrm = new MemoryStream())
				_cx.CallMethod(
					_oid,
					235,
					mstrm.ToArray(),
					(Base.Result<Byte[]> result) =>
					{
						if (result.IsSuccess)
						{
							Int32 pos = 0;
							Eldelin.Broker.Api.AudioDeviceSetup ret = (Eldelin.Broker.Api.AudioDeviceSetup)_cx.GetObject(result.Value, ref pos);
							if (cb_result != null) clientcx.Post(() =>
								cb_result(new Base.Result<Eldelin.Broker.Api.AudioDeviceSetup>(ret))
							);
						}
						else
						{
							if (cb_result != null) clientcx.Post(() =>
								cb_result(new Base.Result<Eldelin.Broker.Api.AudioDeviceSetup>(result))
							);
						}
					} );
		} );
	}

	void Eldelin.Broker.Api.AudioDevice.BeginSetup(Eldelin.Broker.Api.BeginSetupParameters ps, Base.ResultCallback<Eldelin.Broker.Api.AudioDeviceSetup> cb_result)
	{
		Post(clientcx =>
		{
			using (MemoryStream mstrm = new MemoryStream())
			{
				_cx.PutObject(ps, mstrm, false);
				_cx.CallMethod(
					_oid,
					236,
					mstrm.ToArray(),
					(Base.Result<Byte[]> result) =>
					{
						if (result.IsSuccess)
						{
							Int32 pos = 0;
							Eldelin.Broker.Api.AudioDeviceSetup ret = (Eldelin.Broker.Api.AudioDeviceSetup)_cx.GetObject(result.Value, ref pos);
							if (cb_result != null) clientcx.Post(() =>
								cb_result(new Base.Result<Eldelin.Broker.Api.AudioDeviceSetup>(ret))
							);
						}
						else
						{
							if (cb_result != null) clientcx.Post(() =>
								cb_result(new Base.Result<Eldelin.Broker.Api.AudioDeviceSetup>(result))
							);
						}
					} );
			}
		} );
	}

	String Eldelin.Broker.Api.CastAudioDevice.IPAddress { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_ipaddress); } }
	String Eldelin.Broker.Api.CastAudioDevice.Model { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_model); } }
	String Eldelin.Broker.Api.CastAudioDevice.Serial { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_serial); } }
	String Eldelin.Broker.Api.CastAudioDevice.ConfigUrl { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_configurl); } }
	String Eldelin.Broker.Api.CastAudioDevice.Version { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_version); } }
	Boolean Eldelin.Broker.Api.CastAudioDevice.IsEnabled { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_isenabled); } }
	Eldelin.Broker.Api.Endpoint Eldelin.Broker.Api.CastAudioDevice.Endpoint { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_endpoint); } }
	Eldelin.Broker.Api.AudioDeviceCommonConfig Eldelin.Broker.Api.CastAudioDevice.CommonConfig { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_commonconfig); } }
	Boolean Eldelin.Broker.Api.CastAudioDevice.SupportsDisableVolume { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_supportsdisablevolume); } }
	Boolean Eldelin.Broker.Api.CastAudioDevice.DisableVolume { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_disablevolume); } }
	Boolean Eldelin.Broker.Api.CastAudioDevice.SupportsResyncDelay { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_supportsresyncdelay); } }
	Double Eldelin.Broker.Api.CastAudioDevice.ResyncDelay { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_resyncdelay); } }

	Eldelin.Broker.Api.Product Eldelin.Broker.Api.AudioDevice.Product { get { return Read(h => h._backing__Eldelin_Broker_Api_AudioDevice_product); } }
	String Eldelin.Broker.Api.AudioDevice.ProductState { get { return Read(h => h._backing__Eldelin_Broker_Api_AudioDevice_productstate); } }
	Eldelin.Broker.Api.Product Eldelin.Broker.Api.AudioDevice.BridgedProduct { get { return Read(h => h._backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct); } }
	String Eldelin.Broker.Api.AudioDevice.BridgedProductState { get { return Read(h => h._backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate); } }
	String Eldelin.Broker.Api.AudioDevice.Name { get { return Read(h => h._backing__Eldelin_Broker_Api_AudioDevice_name); } }
	String Eldelin.Broker.Api.AudioDevice.BridgedDeviceName { get { return Read(h => h._backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename); } }
	Eldelin.Broker.Api.EndpointType Eldelin.Broker.Api.AudioDevice.EndpointType { get { return Read(h => h._backing__Eldelin_Broker_Api_AudioDevice_endpointtype); } }

}
