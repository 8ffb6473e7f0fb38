#nullable disable warnings
using System;
using System.IO;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_CastAudioDevice_Proxy :
	SharedObject<Eldelin_Broker_Api_CastAudioDevice_Proxy, RemotingThread>,
	IReferenceTypeProxy,
	Zalsabex.Broker.Api.CastAudioDevice,
	Zalsabex.Broker.Api.AudioDevice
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
	private Zalsabex.Broker.Api.Endpoint _backing__Eldelin_Broker_Api_CastAudioDevice_endpoint;
	private Zalsabex.Broker.Api.AudioDeviceCommonConfig _backing__Eldelin_Broker_Api_CastAudioDevice_commonconfig;
	private Boolean _backing__Eldelin_Broker_Api_CastAudioDevice_supportsdisablevolume;
	private Boolean _backing__Eldelin_Broker_Api_CastAudioDevice_disablevolume;
	private Boolean _backing__Eldelin_Broker_Api_CastAudioDevice_supportsresyncdelay;
	private Double _backing__Eldelin_Broker_Api_CastAudioDevice_resyncdelay;

	private Zalsabex.Broker.Api.Product _backing__Eldelin_Broker_Api_AudioDevice_product;
	private String _backing__Eldelin_Broker_Api_AudioDevice_productstate;
	private Zalsabex.Broker.Api.Product _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct;
	private String _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate;
	private String _backing__Eldelin_Broker_Api_AudioDevice_name;
	private String _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename;
	private Zalsabex.Broker.Api.EndpointType _backing__Eldelin_Broker_Api_AudioDevice_endpointtype;

	// Static events
	private static Event<Action<Zalsabex.Broker.Api.CastAudioDevice>> Eldelin_Broker_Api_CastAudioDevice_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.CastAudioDevice>>();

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
		_backing__Eldelin_Broker_Api_AudioDevice_endpointtype = (Zalsabex.Broker.Api.EndpointType)0;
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
					_backing__Eldelin_Broker_Api_CastAudioDevice_endpoint = (Zalsabex.Broker.Api.Endpoint)_cx.GetObject(r, ref pos);
					break;
				case 8: // CastAudioDevice.CommonConfig
					_backing__Eldelin_Broker_Api_CastAudioDevice_commonconfig = (Zalsabex.Broker.Api.AudioDeviceCommonConfig)_cx.GetObject(r, ref pos);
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
					_backing__Eldelin_Broker_Api_AudioDevice_product = (Zalsabex.Broker.Api.Product)_cx.GetObject(r, ref pos);
					break;
				case 14: // Eldelin.Broker.Api.AudioDevice.ProductState
					_backing__Eldelin_Broker_Api_AudioDevice_productstate = RemotingUtils.ReadString(r, ref pos);
					break;
				case 15: // Eldelin.Broker.Api.AudioDevice.BridgedProduct
					_backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = (Zalsabex.Broker.Api.Product)_cx.GetObject(r, ref pos);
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
					_backing__Eldelin_Broker_Api_AudioDevice_endpointtype = (Zalsabex.Broker.Api.EndpointType)RemotingUtils.ReadInteger(r, ref pos);
					break;

				default: p.Skip(r, ref pos); break;
			}
		}

		if (!initial)
			FireEvent<Action<Zalsabex.Broker.Api.CastAudioDevice>>(Eldelin_Broker_Api_CastAudioDevice_ChangedEvent, h => h((Zalsabex.Broker.Api.CastAudioDevice)this));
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
	event Action<Zalsabex.Broker.Api.CastAudioDevice> Zalsabex.Broker.Api.CastAudioDevice.Changed
	{
		add       { AddHandler<Action<Zalsabex.Broker.Api.CastAudioDevice>>(Eldelin_Broker_Api_CastAudioDevice_ChangedEvent, value); }
		remove    { RemoveHandler<Action<Zalsabex.Broker.Api.CastAudioDevice>>(Eldelin_Broker_Api_CastAudioDevice_ChangedEvent, value); }
	}

	void Zalsabex.Broker.Api.CastAudioDevice.Enable(Base.ResultCallback<Zalsabex.Broker.Api.Endpoint> cb_result)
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
							Zalsabex.Broker.Api.Endpoint ret = (Zalsabex.Broker.Api.Endpoint)_cx.GetObject(result.Value, ref pos);
							if (cb_result != null) clientcx.Post(() =>
								cb_result(new Base.Result<Zalsabex.Broker.Api.Endpoint>(ret))
							);
						}
						else
						{
							if (cb_result != null) clientcx.Post(() =>
								cb_result(new Base.Result<Zalsabex.Broker.Api.Endpoint>(result))
							);
						}
					} );
		} );
	}

	void Zalsabex.Broker.Api.CastAudioDevice.Disable(Base.ResultCallback cb_result)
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

	void Zalsabex.Broker.Api.CastAudioDevice.SetDisableVolume(Boolean enabled)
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

	void Zalsabex.Broker.Api.CastAudioDevice.SetResyncDelay(Double delay)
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

	void Zalsabex.Broker.Api.AudioDevice.BeginSetup(Base.ResultCallback<Zalsabex.Broker.Api.AudioDeviceSetup> cb_result)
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
							Zalsabex.Broker.Api.AudioDeviceSetup ret = (Zalsabex.Broker.Api.AudioDeviceSetup)_cx.GetObject(result.Value, ref pos);
							if (cb_result != null) clientcx.Post(() =>
								cb_result(new Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup>(ret))
							);
						}
						else
						{
							if (cb_result != null) clientcx.Post(() =>
								cb_result(new Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup>(result))
							);
						}
					} );
		} );
	}

	void Zalsabex.Broker.Api.AudioDevice.BeginSetup(Zalsabex.Broker.Api.BeginSetupParameters ps, Base.ResultCallback<Zalsabex.Broker.Api.AudioDeviceSetup> cb_result)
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
							Zalsabex.Broker.Api.AudioDeviceSetup ret = (Zalsabex.Broker.Api.AudioDeviceSetup)_cx.GetObject(result.Value, ref pos);
							if (cb_result != null) clientcx.Post(() =>
								cb_result(new Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup>(ret))
							);
						}
						else
						{
							if (cb_result != null) clientcx.Post(() =>
								cb_result(new Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup>(result))
							);
						}
					} );
			}
		} );
	}

	String Zalsabex.Broker.Api.CastAudioDevice.IPAddress { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_ipaddress); } }
	String Zalsabex.Broker.Api.CastAudioDevice.Model { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_model); } }
	String Zalsabex.Broker.Api.CastAudioDevice.Serial { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_serial); } }
	String Zalsabex.Broker.Api.CastAudioDevice.ConfigUrl { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_configurl); } }
	String Zalsabex.Broker.Api.CastAudioDevice.Version { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_version); } }
	Boolean Zalsabex.Broker.Api.CastAudioDevice.IsEnabled { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_isenabled); } }
	Zalsabex.Broker.Api.Endpoint Zalsabex.Broker.Api.CastAudioDevice.Endpoint { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_endpoint); } }
	Zalsabex.Broker.Api.AudioDeviceCommonConfig Zalsabex.Broker.Api.CastAudioDevice.CommonConfig { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_commonconfig); } }
	Boolean Zalsabex.Broker.Api.CastAudioDevice.SupportsDisableVolume { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_supportsdisablevolume); } }
	Boolean Zalsabex.Broker.Api.CastAudioDevice.DisableVolume { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_disablevolume); } }
	Boolean Zalsabex.Broker.Api.CastAudioDevice.SupportsResyncDelay { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_supportsresyncdelay); } }
	Double Zalsabex.Broker.Api.CastAudioDevice.ResyncDelay { get { return Read(h => h._backing__Eldelin_Broker_Api_CastAudioDevice_resyncdelay); } }

	Zalsabex.Broker.Api.Product Zalsabex.Broker.Api.AudioDevice.Product { get { return Read(h => h._backing__Eldelin_Broker_Api_AudioDevice_product); } }
	String Zalsabex.Broker.Api.AudioDevice.ProductState { get { return Read(h => h._backing__Eldelin_Broker_Api_AudioDevice_productstate); } }
	Zalsabex.Broker.Api.Product Zalsabex.Broker.Api.AudioDevice.BridgedProduct { get { return Read(h => h._backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct); } }
	String Zalsabex.Broker.Api.AudioDevice.BridgedProductState { get { return Read(h => h._backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate); } }
	String Zalsabex.Broker.Api.AudioDevice.Name { get { return Read(h => h._backing__Eldelin_Broker_Api_AudioDevice_name); } }
	String Zalsabex.Broker.Api.AudioDevice.BridgedDeviceName { get { return Read(h => h._backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename); } }
	Zalsabex.Broker.Api.EndpointType Zalsabex.Broker.Api.AudioDevice.EndpointType { get { return Read(h => h._backing__Eldelin_Broker_Api_AudioDevice_endpointtype); } }

}
