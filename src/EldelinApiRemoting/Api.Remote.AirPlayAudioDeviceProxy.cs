/*
 * Keeps a client-side copy of a remote AirPlay audio device and forwards its method calls through
 * a remoting context, with the remote object named by a numeric id. Populate decodes a stream of
 * keyed property values into private backing fields. On every update after the first it calls
 * WriteBarrier and Reset first, so any property missing from the update falls back to its default,
 * and it then raises Changed. Getters hand a field selector to Read. Each method runs inside Post,
 * writes its arguments into a MemoryStream and calls CallMethod with _oid and a fixed method
 * number; any decoded reply is posted back through the client context.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using MusicDb;
using System.Linq;

public class Eldelin_Broker_Api_AirPlayAudioDevice_Proxy : SharedObject<Eldelin_Broker_Api_AirPlayAudioDevice_Proxy,RemotingThread>, IReferenceTypeProxy, AirPlayAudioDevice, AudioDevice {


    /// <summary>
    /// Remoting context used for all traffic: GetObject decodes object-valued properties and
    /// results, PutObject encodes object arguments, and CallMethod sends requests. It is also
    /// exposed through IReferenceTypeProxy.Context.
    /// </summary>
    private readonly IRemotingContext _cx;
    /// <summary>
    /// Id of the remote object, passed as the first argument of every CallMethod and exposed
    /// through IReferenceTypeProxy.ObjectId.
    /// </summary>
    private readonly long        _oid;

    /// <summary>
    /// Backing fields are written only by Populate and Reset. Each one matches one LocalId case, 1
    /// to 19, in Populate's switch, in the order declared here.
    /// </summary>
    private string _backing__Eldelin_Broker_Api_AirPlayAudioDevice_airplaydeviceid;
    private string _backing__Eldelin_Broker_Api_AirPlayAudioDevice_ipaddress;
    private string _backing__Eldelin_Broker_Api_AirPlayAudioDevice_model;
    private string _backing__Eldelin_Broker_Api_AirPlayAudioDevice_version;
    private string _backing__Eldelin_Broker_Api_AirPlayAudioDevice_airplayversion;
    private bool _backing__Eldelin_Broker_Api_AirPlayAudioDevice_requirespassword;
    private bool _backing__Eldelin_Broker_Api_AirPlayAudioDevice_requiresverification;
    private bool _backing__Eldelin_Broker_Api_AirPlayAudioDevice_isenabled;
    private Endpoint _backing__Eldelin_Broker_Api_AirPlayAudioDevice_endpoint;
    private AudioDeviceCommonConfig _backing__Eldelin_Broker_Api_AirPlayAudioDevice_commonconfig;
    private bool _backing__Eldelin_Broker_Api_AirPlayAudioDevice_supportsdisablevolume;
    private bool _backing__Eldelin_Broker_Api_AirPlayAudioDevice_disablevolume;
    private Product _backing__Eldelin_Broker_Api_AudioDevice_product;
    private string _backing__Eldelin_Broker_Api_AudioDevice_productstate;
    private Product _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct;
    private string _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate;
    private string _backing__Eldelin_Broker_Api_AudioDevice_name;
    private string _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename;
    private EndpointType _backing__Eldelin_Broker_Api_AudioDevice_endpointtype;

    /// <summary>
    /// Leaves every backing field at its default, so getters return null, false or zero until
    /// Populate is called.
    /// </summary>
    internal Eldelin_Broker_Api_AirPlayAudioDevice_Proxy( IRemotingContext cx, long oid) {
        _cx  = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy: the clone shares _cx, _oid and the same Endpoint,
    /// AudioDeviceCommonConfig and Product instances as this object.
    /// </summary>
    protected override Eldelin_Broker_Api_AirPlayAudioDevice_Proxy  Copy() {
        var _loc_res = (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy ) this.MemberwiseClone();

        return _loc_res;
    }

    IRemotingContext IReferenceTypeProxy.Context  { get {
        return _cx;
    } }

    long IReferenceTypeProxy.ObjectId  { get {
        return _oid;
    } }

    /// <summary>
    /// Puts each backing field back to its type default, the same state as right after
    /// construction. The enum is set to (EndpointType)0 whether or not 0 is a named member.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_AirPlayAudioDevice_airplaydeviceid = null;
        _backing__Eldelin_Broker_Api_AirPlayAudioDevice_ipaddress = null;
        _backing__Eldelin_Broker_Api_AirPlayAudioDevice_model = null;
        _backing__Eldelin_Broker_Api_AirPlayAudioDevice_version = null;
        _backing__Eldelin_Broker_Api_AirPlayAudioDevice_airplayversion = null;
        _backing__Eldelin_Broker_Api_AirPlayAudioDevice_requirespassword = false;
        _backing__Eldelin_Broker_Api_AirPlayAudioDevice_requiresverification = false;
        _backing__Eldelin_Broker_Api_AirPlayAudioDevice_isenabled = false;
        _backing__Eldelin_Broker_Api_AirPlayAudioDevice_endpoint = null;
        _backing__Eldelin_Broker_Api_AirPlayAudioDevice_commonconfig = null;
        _backing__Eldelin_Broker_Api_AirPlayAudioDevice_supportsdisablevolume = false;
        _backing__Eldelin_Broker_Api_AirPlayAudioDevice_disablevolume = false;
        _backing__Eldelin_Broker_Api_AudioDevice_product = null;
        _backing__Eldelin_Broker_Api_AudioDevice_productstate = null;
        _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = null;
        _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = null;
        _backing__Eldelin_Broker_Api_AudioDevice_name = null;
        _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = null;
        _backing__Eldelin_Broker_Api_AudioDevice_endpointtype = (EndpointType)(0);
    }

    /// <summary>
    /// Reads pairs of key and value from r, starting at pos, until it reads a key of 0. The key
    /// indexes props, and the LocalId of that mapping picks the field. Because pos is passed by
    /// ref, the caller resumes right after the terminating 0. For example, if props[3].LocalId is
    /// 17, then key 3 followed by a string sets the name, and the next key 0 ends the loop.
    /// </summary>
    internal void Populate( PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        // On the first fill the fields are already at their defaults, so the barrier, the reset
        // and the Changed event are all skipped. On a later fill, Reset runs before decoding, so a
        // property absent from this update reads back as null, false or zero instead of keeping
        // its old value.
        if ( ! initial) {
            this.WriteBarrier( false );
            this.Reset();
        }

        int _lqk;

        // Key 0 only ends the loop, so props[0] is never looked up here. Each value has to be
        // fully consumed before the next key is read, or the stream goes out of step.
        while ((_lqk = RemotingUtils.ReadFlexInt( r, ref pos)) != 0) {
            // A key at or past props.Length throws IndexOutOfRangeException, which leaves pos
            // partway through the stream and the fields partly updated.
            var _loc_p = props[_lqk];
            switch (_loc_p.LocalId) {
            case 1:
                    _backing__Eldelin_Broker_Api_AirPlayAudioDevice_airplaydeviceid = RemotingUtils.ReadString(r, ref pos);

                break;
            case 2:
                    _backing__Eldelin_Broker_Api_AirPlayAudioDevice_ipaddress = RemotingUtils.ReadString(r, ref pos);

                break;
            case 3:
                    _backing__Eldelin_Broker_Api_AirPlayAudioDevice_model = RemotingUtils.ReadString(r, ref pos);

                break;
            case 4:
                    _backing__Eldelin_Broker_Api_AirPlayAudioDevice_version = RemotingUtils.ReadString(r, ref pos);

                break;
            case 5:
                    _backing__Eldelin_Broker_Api_AirPlayAudioDevice_airplayversion = RemotingUtils.ReadString(r, ref pos);

                break;
            case 6:
                    _backing__Eldelin_Broker_Api_AirPlayAudioDevice_requirespassword = RemotingUtils.ReadBoolean(r, ref pos);

                break;
            case 7:
                    _backing__Eldelin_Broker_Api_AirPlayAudioDevice_requiresverification = RemotingUtils.ReadBoolean(r, ref pos);

                break;
            case 8:
                    _backing__Eldelin_Broker_Api_AirPlayAudioDevice_isenabled = RemotingUtils.ReadBoolean(r, ref pos);

                break;
            case 9:
                    // Object-valued properties are decoded through the context rather than read
                    // inline. The explicit cast throws InvalidCastException if the decoded object
                    // is not null and not an Endpoint.
                    _backing__Eldelin_Broker_Api_AirPlayAudioDevice_endpoint = (Endpoint)_cx.GetObject(r, ref pos);

                break;
            case 10:
                    _backing__Eldelin_Broker_Api_AirPlayAudioDevice_commonconfig = (AudioDeviceCommonConfig)_cx.GetObject(r, ref pos);

                break;
            case 11:
                    _backing__Eldelin_Broker_Api_AirPlayAudioDevice_supportsdisablevolume = RemotingUtils.ReadBoolean(r, ref pos);

                break;
            case 12:
                    _backing__Eldelin_Broker_Api_AirPlayAudioDevice_disablevolume = RemotingUtils.ReadBoolean(r, ref pos);

                break;
            case 13:
                    // Product and BridgedProduct, LocalIds 13 and 15, are decoded the same way and
                    // cast to Product.
                    _backing__Eldelin_Broker_Api_AudioDevice_product = (Product)_cx.GetObject(r, ref pos);

                break;
            case 14:
                    _backing__Eldelin_Broker_Api_AudioDevice_productstate = RemotingUtils.ReadString(r, ref pos);

                break;
            case 15:
                    _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = (Product)_cx.GetObject(r, ref pos);

                break;
            case 16:
                    _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = RemotingUtils.ReadString(r, ref pos);

                break;
            case 17:
                    _backing__Eldelin_Broker_Api_AudioDevice_name = RemotingUtils.ReadString(r, ref pos);

                break;
            case 18:
                    _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = RemotingUtils.ReadString(r, ref pos);

                break;
            case 19:
                    // The integer is cast to the enum without a range check, so a value with no
                    // named member is stored as it is.
                    _backing__Eldelin_Broker_Api_AudioDevice_endpointtype = (EndpointType)RemotingUtils.ReadInteger(r, ref pos);

                break;
            default:
                    // A LocalId this class does not know is passed to the mapping's Skip, which
                    // consumes its value. This keeps pos aligned so the following keys still
                    // decode.
                    _loc_p.Skip( r, ref pos );

                break;
            }
        }

        // Changed is raised only after all fields of a non-initial update are decoded, so handlers
        // see the complete new state. Each handler receives this object.
        if ( ! initial) {
            {
                this.FireEvent<Action<AirPlayAudioDevice>>( Eldelin_Broker_Api_AirPlayAudioDevice_ChangedEvent, (_loc_h) => _loc_h(this) );
            }
        }
    }

    /// <summary>
    /// No event ids are handled, so any id throws MissingEventException. Changed is raised from
    /// Populate, not from here.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent( int eid, byte[] r, ref int pos) {
        switch (eid) {
        default:
                throw new MissingEventException( "unknown event id: " + eid.ToString() );
        }
    }

    /// <summary>
    /// Handlers are registered under the static event key shared by every instance of this class.
    /// AddHandler and RemoveHandler receive that key together with the handler.
    /// </summary>
    event Action<AirPlayAudioDevice> AirPlayAudioDevice.Changed {
        add {
            AddHandler<Action<AirPlayAudioDevice>>(Eldelin_Broker_Api_AirPlayAudioDevice_ChangedEvent, value);
        }

        remove {
            RemoveHandler<Action<AirPlayAudioDevice>>(Eldelin_Broker_Api_AirPlayAudioDevice_ChangedEvent, value);
        }
    }

    /// <summary>
    /// Static, so one Event object serves as the key for all instances. FireEvent in Populate uses
    /// the same key.
    /// </summary>
    static Eldelin.Concurrency.Event< Action<AirPlayAudioDevice> > Eldelin_Broker_Api_AirPlayAudioDevice_ChangedEvent= new Eldelin.Concurrency.Event< Action<AirPlayAudioDevice>>();

    /// <summary>
    /// Calls method 286 with the password as a string payload. On success the reply is decoded from
    /// position 0 as an Endpoint. On failure the raw call result is wrapped so the callback can
    /// inspect the error.
    /// </summary>
    void AirPlayAudioDevice.Enable( string password, ResultCallback<Endpoint> cb_result ) {
        Post((_loc_clientcx) => {
                    using ( var _loc_m = new System.IO.MemoryStream()) {
                        RemotingUtils.WriteString( password, _loc_m );
                        _cx.CallMethod( _oid, 286,  _loc_m.ToArray(), (_loc_result) => {
                                if (_loc_result.IsSuccess) {
                                    Endpoint _loc_ret;
                                    int _loc_resultPos = 0;
                                    byte[]        _loc_resultArray = _loc_result.Value;
                                    _loc_ret = (Endpoint )_cx.GetObject(_loc_resultArray, ref _loc_resultPos);
                                    // The callback runs through the client context captured by
                                    // Post, not on the thread that delivered the reply. If
                                    // cb_result is null, the call is still sent and the result is
                                    // dropped.
                                    if (cb_result != null) _loc_clientcx.Post( () => cb_result( new Result<Endpoint>(  _loc_ret)) );
                                } else {
                                    if (cb_result != null) _loc_clientcx.Post( () => cb_result( new Result<Endpoint>(  _loc_result)) );
                                }
                            } );
                    }
                });
    }

    /// <summary>
    /// Calls method 287 with an empty payload, since nothing is written to the stream. Success and
    /// failure both reach the callback as Result built from the call result, and there is no value
    /// to decode.
    /// </summary>
    void AirPlayAudioDevice.Disable( ResultCallback cb_result ) {
        Post((_loc_clientcx) => {
                    using ( var _loc_m = new System.IO.MemoryStream()) {
                        _cx.CallMethod( _oid, 287,  _loc_m.ToArray(), (_loc_result) => {
                                if (cb_result != null) _loc_clientcx.Post( () => cb_result( new Result(_loc_result)) );
                            } );
                    }
                });
    }

    /// <summary>
    /// Calls method 288 with one boolean and gives no reply to the caller. The cached DisableVolume
    /// value is not changed here; it changes only when a later Populate delivers it.
    /// </summary>
    void AirPlayAudioDevice.SetDisableVolume( bool enabled ) {
        Post((_loc_clientcx) => {
                    using ( var _loc_m = new System.IO.MemoryStream()) {
                        RemotingUtils.WriteBoolean( enabled, _loc_m );
                        _cx.CallMethod( _oid, 288,  _loc_m.ToArray());
                    }
                });
    }

    /// <summary>
    /// Sends an empty payload; the reply carries one boolean, read from position 0.
    /// </summary>
    void AirPlayAudioDevice.StartPin( ResultCallback<bool> cb_result ) {
        Post((_loc_clientcx) => {
                    using ( var _loc_m = new System.IO.MemoryStream()) {
                        _cx.CallMethod( _oid, 289,  _loc_m.ToArray(), (_loc_result) => {
                                // On failure, a null cb_result means the error is never observed
                                // by anyone.
                                if (_loc_result.IsSuccess) {
                                    int _loc_resultPos = 0;
                                    bool _loc_ret = RemotingUtils.ReadBoolean(_loc_result.Value, ref _loc_resultPos);
                                    if (cb_result != null) _loc_clientcx.Post( () => cb_result( new Result<bool>(  _loc_ret)) );
                                } else {
                                    if (cb_result != null) _loc_clientcx.Post( () => cb_result( new Result<bool>(  _loc_result)) );
                                }
                            } );
                    }
                });
    }

    /// <summary>
    /// Calls method 290 with no arguments. On success an AudioDeviceSetup is decoded from the start
    /// of the reply through the context.
    /// </summary>
    void AudioDevice.BeginSetup( ResultCallback<AudioDeviceSetup> cb_result ) {
        Post((_loc_clientcx) => {
                    using ( var _loc_m = new System.IO.MemoryStream()) {
                        _cx.CallMethod( _oid, 290,  _loc_m.ToArray(), (_loc_result) => {
                                if (_loc_result.IsSuccess) {
                                    AudioDeviceSetup _loc_ret;
                                    int _loc_resultPos = 0;
                                    byte[]        _loc_resultArray = _loc_result.Value;
                                    _loc_ret = (AudioDeviceSetup )_cx.GetObject(_loc_resultArray, ref _loc_resultPos);
                                    if (cb_result != null) _loc_clientcx.Post( () => cb_result( new Result<AudioDeviceSetup>(  _loc_ret)) );
                                } else {
                                    if (cb_result != null) _loc_clientcx.Post( () => cb_result( new Result<AudioDeviceSetup>(  _loc_result)) );
                                }
                            } );
                    }
                });
    }
    
    /// <summary>
    /// Calls method 291 with ps encoded by PutObject as the only payload. Apart from that, the
    /// handling of the reply matches the parameterless BeginSetup.
    /// </summary>
    void AudioDevice.BeginSetup( BeginSetupParameters ps, ResultCallback<AudioDeviceSetup> cb_result ) {
        Post((_loc_clientcx) => {
                    using ( var _loc_m = new System.IO.MemoryStream()) {
                        _cx.PutObject( ps, _loc_m, false );
                        _cx.CallMethod( _oid, 291,  _loc_m.ToArray(), (_loc_result) => {
                                if (_loc_result.IsSuccess) {
                                    AudioDeviceSetup _loc_ret;
                                    int _loc_resultPos = 0;
                                    byte[]        _loc_resultArray = _loc_result.Value;
                                    _loc_ret = (AudioDeviceSetup )_cx.GetObject(_loc_resultArray, ref _loc_resultPos);
                                    if (cb_result != null) _loc_clientcx.Post( () => cb_result( new Result<AudioDeviceSetup>(  _loc_ret)) );
                                } else {
                                    if (cb_result != null) _loc_clientcx.Post( () => cb_result( new Result<AudioDeviceSetup>(  _loc_result)) );
                                }
                            } );
                    }
                });
    }
    
    /// <summary>
    /// Every getter passes Read a selector over an instance of this class rather than reading the
    /// field directly. It returns whatever the last Populate or Reset left in the field.
    /// </summary>
    string AirPlayAudioDevice.AirPlayDeviceId     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AirPlayAudioDevice_airplaydeviceid);
    }   
    
                                                  }

    string AirPlayAudioDevice.IPAddress     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AirPlayAudioDevice_ipaddress);
    }   
    
                                              }

    string AirPlayAudioDevice.Model     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AirPlayAudioDevice_model);
    }   
    
                                          }

    string AirPlayAudioDevice.Version     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AirPlayAudioDevice_version);
    }   
    
                                            }

    string AirPlayAudioDevice.AirPlayVersion     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AirPlayAudioDevice_airplayversion);
    }   
    
                                                   }

    bool AirPlayAudioDevice.RequiresPassword     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AirPlayAudioDevice_requirespassword);
    }   
    
                                                   }

    bool AirPlayAudioDevice.RequiresVerification     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AirPlayAudioDevice_requiresverification);
    }   
    
                                                       }

    bool AirPlayAudioDevice.IsEnabled     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AirPlayAudioDevice_isenabled);
    }   
    
                                            }

    /// <summary>
    /// Returns the Endpoint decoded under LocalId 9. This value is separate from the Endpoint
    /// returned by Enable's callback.
    /// </summary>
    Endpoint AirPlayAudioDevice.Endpoint     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AirPlayAudioDevice_endpoint);
    }   
    
                                               }

    AudioDeviceCommonConfig AirPlayAudioDevice.CommonConfig     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AirPlayAudioDevice_commonconfig);
    }   
    
                                                                }

    bool AirPlayAudioDevice.SupportsDisableVolume     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AirPlayAudioDevice_supportsdisablevolume);
    }   
    
                                                        }

    bool AirPlayAudioDevice.DisableVolume     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AirPlayAudioDevice_disablevolume);
    }   
    
                                                }

    /// <summary>
    /// Product and the fields below implement AudioDevice rather than AirPlayAudioDevice; they are
    /// filled by LocalIds 13 to 19.
    /// </summary>
    Product AudioDevice.Product     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AudioDevice_product);
    }   
    
                                      }

    string AudioDevice.ProductState     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AudioDevice_productstate);
    }   
    
                                          }

    Product AudioDevice.BridgedProduct     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct);
    }   
    
                                             }

    string AudioDevice.BridgedProductState     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate);
    }   
    
                                                 }

    string AudioDevice.Name     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AudioDevice_name);
    }   
    
                                  }

    string AudioDevice.BridgedDeviceName     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename);
    }   
    
                                               }

    /// <summary>
    /// Returns (EndpointType)0 after a Reset, or if no update has carried LocalId 19.
    /// </summary>
    EndpointType AudioDevice.EndpointType     { get {
        return Read( (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy _loc_self) => _loc_self._backing__Eldelin_Broker_Api_AudioDevice_endpointtype);
    }   
    
                                                }
}
