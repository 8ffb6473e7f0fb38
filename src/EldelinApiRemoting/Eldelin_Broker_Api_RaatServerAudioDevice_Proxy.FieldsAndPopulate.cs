 /*
  * Keeps a client-side copy of a remote audio device's state and forwards the device's operations
  * to the server. Populate decodes a byte stream of property updates into the backing fields. On
  * every fill but the first, it clears the fields beforehand and raises Changed afterwards. Each
  * operation method posts work to the client thread and sends a request with the object id and a
  * fixed method id through the remoting context. When the reply arrives on a pool thread, the
  * method decodes any return value there and posts the callback back to the client context. The
  * context and object id are fixed at construction and name the remote object in every call.
  */
 using System;
 using System.IO;
 using System.Linq;
 using Base;
 
 using Zalsabex.Broker;
 using Zalsabex.Broker.Remoting;
 using Eldelin.Concurrency;
 using Zalsabex.Broker.Api;
 
 /// <summary>
 /// Generated for Source/RaatServerAudioDevice_proxy.cs
 /// </summary>
 
 /// <summary>
 /// Proxy implementation of RaatServerAudioDevice
 /// </summary>
 
 public partial class Eldelin_Broker_Api_RaatServerAudioDevice_Proxy : SharedObject<Eldelin_Broker_Api_RaatServerAudioDevice_Proxy, RemotingThread>, IReferenceTypeProxy, RaatServerAudioDevice, AudioDevice
 {
 	/// <summary>
 	/// Remoting context used for each call, object decode and parameter encode in this class; it is
 	/// readonly, so a proxy stays bound to one context for its lifetime.
 	/// </summary>
 	readonly IRemotingContext _cx;
 	/// <summary>
 	/// Identifier of the remote object, passed as the first argument of each CallMethod and exposed
 	/// as ObjectId.
 	/// </summary>
 	readonly long _oid;
 
 	// Fields
     
  	RaatServer _backing__Eldelin_Broker_Api_RaatServerAudioDevice_raatserver;
  	
  	String _backing__Eldelin_Broker_Api_RaatServerAudioDevice_localuniqueid;
  	
  	String _backing__Eldelin_Broker_Api_RaatServerAudioDevice_globaluniqueid;
  	
  	String _backing__Eldelin_Broker_Api_RaatServerAudioDevice_interfacename;
  	
  	String _backing__Eldelin_Broker_Api_RaatServerAudioDevice_vendor;
  	
  	String _backing__Eldelin_Broker_Api_RaatServerAudioDevice_type;
  	
  	Boolean _backing__Eldelin_Broker_Api_RaatServerAudioDevice_issystemoutput;
  	
  	Boolean _backing__Eldelin_Broker_Api_RaatServerAudioDevice_isusbdevice;
  	
  	Boolean _backing__Eldelin_Broker_Api_RaatServerAudioDevice_isenabled;
  	
  	Boolean _backing__Eldelin_Broker_Api_RaatServerAudioDevice_isconfigured;
  	
  	/// <summary>
  	/// Reference-typed fields such as this one are filled through the context's GetObject, while
  	/// strings, flags and numbers are read straight from the stream.
  	/// </summary>
  	Endpoint _backing__Eldelin_Broker_Api_RaatServerAudioDevice_endpoint;
  	
  	/// <summary>
  	/// Nullable: it is null until Populate reads a value for it, and Reset sets it back to null.
  	/// </summary>
  	Guid? _backing__Eldelin_Broker_Api_RaatServerAudioDevice_privatetomachineid;
  	
  	String _backing__Eldelin_Broker_Api_RaatServerAudioDevice_status;
  	
  	String _backing__Eldelin_Broker_Api_RaatServerAudioDevice_errormessage;
  	
  	Boolean _backing__Eldelin_Broker_Api_RaatServerAudioDevice_issecondarydriver;
  	
  	Int32 _backing__Eldelin_Broker_Api_RaatServerAudioDevice_configversion;
  	
  	AudioDeviceCommonConfig _backing__Eldelin_Broker_Api_RaatServerAudioDevice_commonconfig;
  	
  	Product _backing__Eldelin_Broker_Api_AudioDevice_product;
  	
  	String _backing__Eldelin_Broker_Api_AudioDevice_productstate;
  	
  	Product _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct;
  	
  	String _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate;
  	
  	String _backing__Eldelin_Broker_Api_AudioDevice_name;
  	
  	String _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename;
  	
  	EndpointType _backing__Eldelin_Broker_Api_AudioDevice_endpointtype;
  	
  	Boolean _backing__Eldelin_Broker_Api_RaatServerAudioDevice_issinkconnected;
  	
  	Boolean _backing__Eldelin_Broker_Api_RaatServerAudioDevice_ishdmiport;
  	#region "Remoting plumbing"
 
 	/// <summary>
 	/// Only the context and id are set here, so every property reads as its default until Populate
 	/// runs.
 	/// </summary>
 	internal Eldelin_Broker_Api_RaatServerAudioDevice_Proxy(IRemotingContext cx, long oid)
 	{
 		_cx = cx;
 		_oid = oid;
 	}
 
 	/// <summary>
 	/// MemberwiseClone makes a shallow copy: the server, endpoint, config and product objects are
 	/// shared with the original, and the copy keeps the same context and object id.
 	/// </summary>
 	protected override Eldelin_Broker_Api_RaatServerAudioDevice_Proxy Copy()
 	{
 		Eldelin_Broker_Api_RaatServerAudioDevice_Proxy copy =
 			(Eldelin_Broker_Api_RaatServerAudioDevice_Proxy)MemberwiseClone();
 
 		return copy;
 	}
     
  	/// <summary>
  	/// These two explicit implementations let code that holds only the IReferenceTypeProxy
  	/// interface read the binding set in the constructor.
  	/// </summary>
  	IRemotingContext IReferenceTypeProxy.Context
  	{
  		get { return _cx; }
  	}
  	
  	long IReferenceTypeProxy.ObjectId
  	{
  		get { return _oid; }
  	}
  	
  	/// <summary>
  	/// Returns all 26 backing fields to their defaults (null, false, zero, or the zero enum value);
  	/// Populate calls this before a non-initial update, so a property left out of that update reads
  	/// as a default rather than keeping its earlier value.
  	/// </summary>
  	internal void Reset()
  	{
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_raatserver = default(RaatServer);
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_localuniqueid = default(String);
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_globaluniqueid = default(String);
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_interfacename = default(String);
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_vendor = default(String);
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_type = default(String);
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_issystemoutput = default(Boolean);
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_isusbdevice = default(Boolean);
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_isenabled = default(Boolean);
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_isconfigured = default(Boolean);
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_endpoint = default(Endpoint);
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_privatetomachineid = default(Guid?);
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_status = default(String);
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_errormessage = default(String);
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_issecondarydriver = default(Boolean);
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_configversion = default(Int32);
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_commonconfig = default(AudioDeviceCommonConfig);
  		_backing__Eldelin_Broker_Api_AudioDevice_product = default(Product);
  		_backing__Eldelin_Broker_Api_AudioDevice_productstate = default(String);
  		_backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = default(Product);
  		_backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = default(String);
  		_backing__Eldelin_Broker_Api_AudioDevice_name = default(String);
  		_backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = default(String);
  		_backing__Eldelin_Broker_Api_AudioDevice_endpointtype = default(EndpointType);
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_issinkconnected = default(Boolean);
  		_backing__Eldelin_Broker_Api_RaatServerAudioDevice_ishdmiport = default(Boolean);
  	}
 
 	/// <summary>
 	/// Decodes property updates from r starting at pos and leaves pos just past the terminating
 	/// zero id, so the caller can keep reading after it; props translates each stream id into a
 	/// PropertyMapping whose LocalId selects the field.
 	/// </summary>
 	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
 	{
 		// LOCK: Caller must already hold write lock
 
 		if (!initial)
 		{
 			WriteBarrier(false); // LOCK: At the moment full fences are not per-object
 			// Clearing before decoding makes a non-initial update replace the whole state instead
 			// of merging into it.
 			Reset();
 		}
     
		int localid;
		// A zero id ends the list. A stream holding only that zero leaves the fields unchanged on
		// the initial fill, and all at defaults with Changed still raised on a later one.
		while ((localid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			// The stream id indexes props directly, so an id past the array's end throws
			// IndexOutOfRangeException. Example: if props[5].LocalId is 13, then a stream of id 5,
			// a string, and 0 sets the status field and ends the loop.
			PropertyMapping mapping = props[localid];
			switch (mapping.LocalId)
			{
            
   			// Object values are resolved by the context, which reads them from the same buffer and
   			// advances pos past them.
   			case 1: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_raatserver = (RaatServer)_cx.GetObject(r, ref pos); break;
  			
   			case 2: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_localuniqueid = RemotingUtils.ReadString(r, ref pos); break;
  			
   			case 3: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_globaluniqueid = RemotingUtils.ReadString(r, ref pos); break;
  			
   			case 4: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_interfacename = RemotingUtils.ReadString(r, ref pos); break;
  			
   			case 5: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_vendor = RemotingUtils.ReadString(r, ref pos); break;
  			
   			case 6: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_type = RemotingUtils.ReadString(r, ref pos); break;
  			
   			case 7: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_issystemoutput = RemotingUtils.ReadBoolean(r, ref pos); break;
  			
   			case 8: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_isusbdevice = RemotingUtils.ReadBoolean(r, ref pos); break;
  			
   			case 9: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_isenabled = RemotingUtils.ReadBoolean(r, ref pos); break;
  			
   			case 10: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_isconfigured = RemotingUtils.ReadBoolean(r, ref pos); break;
  			
   			case 11: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_endpoint = (Endpoint)_cx.GetObject(r, ref pos); break;
  			
   			case 12: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_privatetomachineid = RemotingUtils.ReadOptionalGuid(r, ref pos); break;
  			
   			case 13: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_status = RemotingUtils.ReadString(r, ref pos); break;
  			
   			case 14: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_errormessage = RemotingUtils.ReadString(r, ref pos); break;
  			
   			case 15: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_issecondarydriver = RemotingUtils.ReadBoolean(r, ref pos); break;
  			
   			case 16: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_configversion = RemotingUtils.ReadInteger(r, ref pos); break;
  			
   			case 17: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_commonconfig = (AudioDeviceCommonConfig)_cx.GetObject(r, ref pos); break;
  			
   			case 18: _backing__Eldelin_Broker_Api_AudioDevice_product = (Product)_cx.GetObject(r, ref pos); break;
  			
   			case 19: _backing__Eldelin_Broker_Api_AudioDevice_productstate = RemotingUtils.ReadString(r, ref pos); break;
  			
   			case 20: _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = (Product)_cx.GetObject(r, ref pos); break;
  			
   			case 21: _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = RemotingUtils.ReadString(r, ref pos); break;
  			
   			case 22: _backing__Eldelin_Broker_Api_AudioDevice_name = RemotingUtils.ReadString(r, ref pos); break;
  			
   			case 23: _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = RemotingUtils.ReadString(r, ref pos); break;
  			
   			// The decoded integer is cast without any check that it names a defined EndpointType
   			// member.
   			case 24: _backing__Eldelin_Broker_Api_AudioDevice_endpointtype = (EndpointType)RemotingUtils.ReadInteger(r, ref pos); break;
  			
   			case 25: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_issinkconnected = RemotingUtils.ReadBoolean(r, ref pos); break;
  			
   			case 26: _backing__Eldelin_Broker_Api_RaatServerAudioDevice_ishdmiport = RemotingUtils.ReadBoolean(r, ref pos); break;
  			
			default:
				// Ids whose LocalId has no field here are consumed by the mapping itself, so pos
				// stays aligned; without this, the next id would be read from inside this value.
				mapping.Skip(r, ref pos);
				break;
			}
		}
 
 		// Changed is raised only after every field in the stream is decoded, so handlers see the
 		// complete update; the initial fill raises nothing.
 		if (!initial)
 		{
 			FireEvent<Action<RaatServerAudioDevice>>(
 				Eldelin_Broker_Api_RaatServerAudioDevice_ChangedEvent,
 				h => h(this));
 		}
 	}
 
 	/// <summary>
 	/// Every event id reaches the default branch and throws MissingEventException; the only event
 	/// this type exposes, Changed, is raised from Populate instead.
 	/// </summary>
 	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
 	{
 		// CALLED ON CLIENT THREAD
 
 		switch (eid)
 		{
		default:
			throw new MissingEventException("unknown event id: " + eid);
		}
 	}
  	#endregion "Remoting plumbing"
  	
  	// Events
  	
  	event Action<RaatServerAudioDevice> RaatServerAudioDevice.Changed
  	{
  		// Handlers register under the same ChangedEvent key that Populate fires on, and each
  		// receives this proxy as its argument.
  		add { AddHandler<System.Action<RaatServerAudioDevice>>(Eldelin_Broker_Api_RaatServerAudioDevice_ChangedEvent, value); }
  		remove { RemoveHandler<System.Action<RaatServerAudioDevice>>(Eldelin_Broker_Api_RaatServerAudioDevice_ChangedEvent, value); }
  	}
  	
  	// Methods
  	
  	void RaatServerAudioDevice.Enable(Base.ResultCallback<Endpoint> cb_result)
  	{
   		// Sends an empty request; the reply handler decodes the returned Endpoint on the pool
   		// thread. The call and decode still happen when cb_result is null, and the result is then
   		// dropped.
   		Post(
   			clientcx =>
   			{
   				// CALLED ON CLIENT THREAD
   
   				using (MemoryStream ms = new MemoryStream())
   				{
   					// The method ids 319 to 326 must match the server's numbering for this
   					// interface; the request body is empty here.
   					this._cx.CallMethod(
   						this._oid,
   						319 /* methods[0] */,
   						ms.ToArray(),
   						result =>
   						{
   							// CALLED ON GLOBAL THREAD POOL
   
  							if (result.IsSuccess)
  							{
  								int pos = 0;
  
  								Endpoint ret = (Endpoint)this._cx.GetObject(result.Value, ref pos);
  
  								if (cb_result != null)
  								{
  									// Posting through clientcx runs the callback on the client
  									// context rather than on the pool thread that received the
  									// reply.
  									clientcx.Post(() => cb_result(new Result<Endpoint>(ret)));
  								}
  							} 
      						else
  							{
   								if (cb_result != null)
   								{
   									// A failed call is wrapped in a typed Result built from the
   									// failed one, so the callback sees the failure in place of a
   									// value.
   									clientcx.Post(
   										() => cb_result(new Result<Endpoint>(result))
   									);
  								}
  							}
   						}
   					);
   				}
   			}
   		);
  	}
  	
  	/// <summary>
  	/// There is no return value to decode, so success or failure is passed to the callback as a
  	/// plain Result built from the reply.
  	/// </summary>
  	void RaatServerAudioDevice.Disable(Base.ResultCallback cb_result)
  	{
   		Post(
   			clientcx =>
   			{
   				// CALLED ON CLIENT THREAD
   
   				using (MemoryStream ms = new MemoryStream())
   				{
   					this._cx.CallMethod(
   						this._oid,
   						320 /* methods[1] */,
   						ms.ToArray(),
   						result =>
   						{
   							// CALLED ON GLOBAL THREAD POOL
   
   							if (cb_result != null)
   							{
   								clientcx.Post(() => cb_result(new Result(result)));
    						}
   						}
   					);
  				}
 			}
 		);
  	}
  	
  	/// <summary>
  	/// Same flow as Disable under method id 321; a null callback means the outcome is silently
  	/// ignored.
  	/// </summary>
  	void RaatServerAudioDevice.Retry(Base.ResultCallback cb_result)
  	{
   		Post(
   			clientcx =>
   			{
   				// CALLED ON CLIENT THREAD
   
   				using (MemoryStream ms = new MemoryStream())
   				{
   					this._cx.CallMethod(
   						this._oid,
   						321 /* methods[2] */,
   						ms.ToArray(),
   						result =>
   						{
   							// CALLED ON GLOBAL THREAD POOL
   
   							if (cb_result != null)
   							{
   								clientcx.Post(() => cb_result(new Result(result)));
    						}
   						}
   					);
  				}
 			}
 		);
  	}
  	
  	void RaatServerAudioDevice.SetConfig(String config, Base.ResultCallback cb_result)
  	{
   		Post(
   			clientcx =>
   			{
   				// CALLED ON CLIENT THREAD
   
   				using (MemoryStream ms = new MemoryStream())
   				{
   					// The config string is the whole request body, and it must be written before
   					// ToArray copies the stream for the call.
   					RemotingUtils.WriteString(config, ms);
  					this._cx.CallMethod(
  						this._oid,
  						322 /* methods[3] */,
  						ms.ToArray(),
  						result =>
  						{
  							// CALLED ON GLOBAL THREAD POOL
  
  							if (cb_result != null)
  							{
  								clientcx.Post(() => cb_result(new Result(result)));
   							}
  						}
  					);
 				}
			}
		);
  	}
  	
  	/// <summary>
  	/// The reply is decoded with the same string reader that Populate uses for string fields.
  	/// </summary>
  	void RaatServerAudioDevice.GetConfig(Base.ResultCallback<String> cb_result)
  	{
   		Post(
   			clientcx =>
   			{
   				// CALLED ON CLIENT THREAD
   
   				using (MemoryStream ms = new MemoryStream())
   				{
   					this._cx.CallMethod(
   						this._oid,
   						323 /* methods[4] */,
   						ms.ToArray(),
   						result =>
   						{
   							// CALLED ON GLOBAL THREAD POOL
   
  							if (result.IsSuccess)
  							{
  								int pos = 0;
  
  								String ret = RemotingUtils.ReadString(result.Value, ref pos);
  
  								if (cb_result != null)
  								{
  									clientcx.Post(() => cb_result(new Result<String>(ret)));
  								}
  							} 
      						else
  							{
   								if (cb_result != null)
   								{
   									clientcx.Post(
   										() => cb_result(new Result<String>(result))
   									);
  								}
  							}
   						}
   					);
   				}
   			}
   		);
  	}
  	
  	void RaatServerAudioDevice.GetConfigInfo(String options, Base.ResultCallback<RaatServerAudioDeviceConfigInfo> cb_result)
  	{
   		Post(
   			clientcx =>
   			{
   				// CALLED ON CLIENT THREAD
   
   				using (MemoryStream ms = new MemoryStream())
   				{
   					// The options string forms the entire request body; the reply is decoded as an
   					// object through the context.
   					RemotingUtils.WriteString(options, ms);
  					this._cx.CallMethod(
  						this._oid,
  						324 /* methods[5] */,
  						ms.ToArray(),
  						result =>
  						{
  							// CALLED ON GLOBAL THREAD POOL
  
  							if (result.IsSuccess)
  							{
  								int pos = 0;
  
  								RaatServerAudioDeviceConfigInfo ret = (RaatServerAudioDeviceConfigInfo)this._cx.GetObject(result.Value, ref pos);
  
  								if (cb_result != null)
  								{
  									clientcx.Post(() => cb_result(new Result<RaatServerAudioDeviceConfigInfo>(ret)));
  								}
  							} 
      						else
  							{
   								if (cb_result != null)
   								{
   									clientcx.Post(
   										() => cb_result(new Result<RaatServerAudioDeviceConfigInfo>(result))
   									);
  								}
  							}
  						}
  					);
 				}
			}
		);
  	}
  	
  	/// <summary>
  	/// This overload sends an empty body under id 325, while the one below encodes its parameters
  	/// and uses 326; both decode an AudioDeviceSetup from the reply.
  	/// </summary>
  	void AudioDevice.BeginSetup(Base.ResultCallback<AudioDeviceSetup> cb_result)
  	{
   		Post(
   			clientcx =>
   			{
   				// CALLED ON CLIENT THREAD
   
   				using (MemoryStream ms = new MemoryStream())
   				{
   					this._cx.CallMethod(
   						this._oid,
   						325 /* methods[6] */,
   						ms.ToArray(),
   						result =>
   						{
   							// CALLED ON GLOBAL THREAD POOL
   
  							if (result.IsSuccess)
  							{
  								int pos = 0;
  
  								AudioDeviceSetup ret = (AudioDeviceSetup)this._cx.GetObject(result.Value, ref pos);
  
  								if (cb_result != null)
  								{
  									clientcx.Post(() => cb_result(new Result<AudioDeviceSetup>(ret)));
  								}
  							} 
      						else
  							{
   								if (cb_result != null)
   								{
   									clientcx.Post(
   										() => cb_result(new Result<AudioDeviceSetup>(result))
   									);
  								}
  							}
   						}
   					);
   				}
   			}
   		);
  	}
  	
  	void AudioDevice.BeginSetup(BeginSetupParameters ps, Base.ResultCallback<AudioDeviceSetup> cb_result)
  	{
   		Post(
   			clientcx =>
   			{
   				// CALLED ON CLIENT THREAD
   
   				using (MemoryStream ms = new MemoryStream())
   				{
   					// The parameters are encoded through the context into ms, and this must happen
   					// before ToArray takes the request bytes.
   					this._cx.PutObject(ps, ms, false);
  					this._cx.CallMethod(
  						this._oid,
  						326 /* methods[7] */,
  						ms.ToArray(),
  						result =>
  						{
  							// CALLED ON GLOBAL THREAD POOL
  
  							if (result.IsSuccess)
  							{
  								int pos = 0;
  
  								AudioDeviceSetup ret = (AudioDeviceSetup)this._cx.GetObject(result.Value, ref pos);
  
  								if (cb_result != null)
  								{
  									clientcx.Post(() => cb_result(new Result<AudioDeviceSetup>(ret)));
  								}
  							} 
      						else
  							{
   								if (cb_result != null)
   								{
   									clientcx.Post(
   										() => cb_result(new Result<AudioDeviceSetup>(result))
   									);
  								}
  							}
  						}
  					);
 				}
			}
		);
  	}
 }
