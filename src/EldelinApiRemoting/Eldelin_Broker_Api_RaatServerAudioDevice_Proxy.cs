 /*
  * Exposes the device's cached state as read-only interface properties, each returning a backing
  * field that Populate fills. No getter contacts the server: a value changes only when Populate
  * decodes it or Reset clears it before a later update. The static event object serves as the
  * shared key under which Changed handlers are added and fired.
  */
 using System;
 using Base;
 
 using Zalsabex.Broker.Remoting;
 using Eldelin.Concurrency;
 using Zalsabex.Broker.Api;
 
 /// <summary>
 /// Generated for Source/RaatServerAudioDevice.cs
 /// </summary>
 
 public partial class Eldelin_Broker_Api_RaatServerAudioDevice_Proxy
 {
 	// Events
 
 	static Event<Action<RaatServerAudioDevice>> Eldelin_Broker_Api_RaatServerAudioDevice_ChangedEvent = new Event<Action<RaatServerAudioDevice>>();
 	
 	// Properties
 
 	RaatServer Zalsabex.Broker.Api.RaatServerAudioDevice.RaatServer
 	{
 		// Every getter reads through Read with a selector on the instance rather than touching the
 		// field directly; this one returns null until Populate supplies a server object.
 		get { return Read<RaatServer>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_raatserver); }
 	}
 	
 	string Zalsabex.Broker.Api.RaatServerAudioDevice.LocalUniqueId
 	{
 		get { return Read<String>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_localuniqueid); }
 	}
 	
 	string Zalsabex.Broker.Api.RaatServerAudioDevice.GlobalUniqueId
 	{
 		get { return Read<String>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_globaluniqueid); }
 	}
 	
 	string Zalsabex.Broker.Api.RaatServerAudioDevice.InterfaceName
 	{
 		get { return Read<String>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_interfacename); }
 	}
 	
 	string Zalsabex.Broker.Api.RaatServerAudioDevice.Vendor
 	{
 		get { return Read<String>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_vendor); }
 	}
 	
 	string Zalsabex.Broker.Api.RaatServerAudioDevice.Type
 	{
 		get { return Read<String>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_type); }
 	}
 	
 	bool Zalsabex.Broker.Api.RaatServerAudioDevice.IsSystemOutput
 	{
 		get { return Read<Boolean>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_issystemoutput); }
 	}
 	
 	bool Zalsabex.Broker.Api.RaatServerAudioDevice.IsUsbDevice
 	{
 		get { return Read<Boolean>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_isusbdevice); }
 	}
 	
 	bool Zalsabex.Broker.Api.RaatServerAudioDevice.IsEnabled
 	{
 		get { return Read<Boolean>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_isenabled); }
 	}
 	
 	bool Zalsabex.Broker.Api.RaatServerAudioDevice.IsConfigured
 	{
 		get { return Read<Boolean>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_isconfigured); }
 	}
 	
 	Endpoint Zalsabex.Broker.Api.RaatServerAudioDevice.Endpoint
 	{
 		get { return Read<Endpoint>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_endpoint); }
 	}
 	
 	/// <summary>
 	/// Null both before any value is decoded and after Reset, because that is the field's default.
 	/// </summary>
 	Guid? Zalsabex.Broker.Api.RaatServerAudioDevice.PrivateToMachineId
 	{
 		get { return Read<Guid?>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_privatetomachineid); }
 	}
 	
 	string Zalsabex.Broker.Api.RaatServerAudioDevice.Status
 	{
 		get { return Read<String>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_status); }
 	}
 	
 	string Zalsabex.Broker.Api.RaatServerAudioDevice.ErrorMessage
 	{
 		get { return Read<String>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_errormessage); }
 	}
 	
 	bool Zalsabex.Broker.Api.RaatServerAudioDevice.IsSecondaryDriver
 	{
 		get { return Read<Boolean>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_issecondarydriver); }
 	}
 	
 	int Zalsabex.Broker.Api.RaatServerAudioDevice.ConfigVersion
 	{
 		// Zero until an update carries a version, and zero again after Reset.
 		get { return Read<Int32>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_configversion); }
 	}
 	
 	AudioDeviceCommonConfig Zalsabex.Broker.Api.RaatServerAudioDevice.CommonConfig
 	{
 		get { return Read<AudioDeviceCommonConfig>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_commonconfig); }
 	}
 	
 	/// <summary>
 	/// Members from here through EndpointType implement AudioDevice; as explicit implementations,
 	/// they can only be reached through a reference of that interface type.
 	/// </summary>
 	Product Zalsabex.Broker.Api.AudioDevice.Product
 	{
 		get { return Read<Product>(self => self._backing__Eldelin_Broker_Api_AudioDevice_product); }
 	}
 	
 	string Zalsabex.Broker.Api.AudioDevice.ProductState
 	{
 		get { return Read<String>(self => self._backing__Eldelin_Broker_Api_AudioDevice_productstate); }
 	}
 	
 	Product Zalsabex.Broker.Api.AudioDevice.BridgedProduct
 	{
 		get { return Read<Product>(self => self._backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct); }
 	}
 	
 	string Zalsabex.Broker.Api.AudioDevice.BridgedProductState
 	{
 		get { return Read<String>(self => self._backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate); }
 	}
 	
 	string Zalsabex.Broker.Api.AudioDevice.Name
 	{
 		get { return Read<String>(self => self._backing__Eldelin_Broker_Api_AudioDevice_name); }
 	}
 	
 	string Zalsabex.Broker.Api.AudioDevice.BridgedDeviceName
 	{
 		get { return Read<String>(self => self._backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename); }
 	}
 	
 	EndpointType Zalsabex.Broker.Api.AudioDevice.EndpointType
 	{
 		// This property may hold a value that is not a defined enum member, because Populate casts
 		// the raw integer without checking it.
 		get { return Read<EndpointType>(self => self._backing__Eldelin_Broker_Api_AudioDevice_endpointtype); }
 	}
 	
 	Boolean Zalsabex.Broker.Api.RaatServerAudioDevice.IsSinkConnected
 	{
 		// IsSinkConnected and IsHdmiPort read false until an update sets them, and Reset returns
 		// them to false.
 		get { return Read<Boolean>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_issinkconnected); }
 	}
 	
 	Boolean Zalsabex.Broker.Api.RaatServerAudioDevice.IsHdmiPort
 	{
 		get { return Read<Boolean>(self => self._backing__Eldelin_Broker_Api_RaatServerAudioDevice_ishdmiport); }
 	}
 }
