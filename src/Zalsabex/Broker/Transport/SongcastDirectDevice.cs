/*
 * Wraps a discovered OpenHome/UPnP control-point device as a Songcast Direct audio output that can
 * be enabled, configured and watched for loss of control. The constructor reads the device's UDN
 * and its location host, plus the persisted enabled flag, fixed-volume flag and resync delay.
 * Initialize subscribes to the Product service; the first property event fills names, room and
 * attributes, checks for the Transport attribute, the "SCD" mode and DSD support, and reports the
 * result on the calling thread. A separate thread-pool call asks the Volkano service for serial
 * and version. Source-list and standby changes locate the Scd (master) and Receiver (slave)
 * sources and raise LostControl, while the nested Setup stages volume-control and resync-delay
 * edits until they are committed.
 */
using Zalsabex.Broker.Audio;
namespace Zalsabex.Broker.Transport
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Xml;
  using Zalsabex;
  using Zalsabex.Http;
  using Eldelin;
  using Zalsabex.Logging;
  using Zalsabex.Audio;
  using Base;
  using Concurrency;
  using global::Messaging;
  using Broker.Api;
  using Api = Zalsabex.Broker.Api;
  using OpenHome.Net.ControlPoint;
  using OpenHome.Net.ControlPoint.Proxies;

  /// <summary>
  /// Some members are explicit implementations of SongcastDirectAudioDevice (Endpoint,
  /// CommonConfig), so they are reached only through that interface.
  /// </summary>
  public class SongcastDirectDevice : SharedObject<SongcastDirectDevice,TransportThread>, SongcastDirectAudioDevice, IAudioDevice
  {
    /// <summary>
    /// Starts as the owning SongcastDirect logger and is replaced in the Product initial event by
    /// one prefixed with the descriptive name.
    /// </summary>
    internal Logger Log;
    private readonly SongcastDirect _songcast;
    private readonly ICpDevice _device;
    /// <summary>
    /// Set once by Dispose, so repeated Dispose calls return early.
    /// </summary>
    private bool _isdisposed;

    /// <summary>
    /// The user's enable choice. It is loaded in the constructor and saved by Enable and Disable,
    /// independent of whether an endpoint object currently exists.
    /// </summary>
    private bool _isenabled;
    /// <summary>
    /// Assigned only through SetEndpoint; Enable hands whatever value it holds to its callback.
    /// </summary>
    private Endpoint _endpoint;
    private AudioDeviceCommonConfig _commonconfig;

    /// <summary>
    /// Each setting stores only a non-default value. _SettingsChanged deletes the setting when the
    /// flag is false or the delay is zero.
    /// </summary>
    private readonly EldelinSettings _setting_output_disablevolume;
    private bool _isdisablevolume;
    private readonly EldelinSettings _setting_output_resyncdelay;
    private double _resyncdelay;

    private CpProxyAvOpenhomeOrgProduct2 _svc_product;
    private CpProxyLinnCoUkVolkano1 _svc_volkano;
    private bool _supports_volume;

    private readonly string _udn;
    private string _descriptive_name;
    private string _display_name;
    private string _model_name;
    private string _vendor_name;
    private string _serial;
    private string _room_name;
    private string _config_url;
    private string _version;
    private string _ipaddress;

    /// <summary>
    /// Zero-based positions of the Scd and Receiver entries in the device's source list, or null
    /// when no such entry exists; rebuilt by _UpdateSourceXml.
    /// </summary>
    private int? _master_sourceindex;
    private int? _slave_sourceindex;
    /// <summary>
    /// Last computed control state per role. _UpdateIsSelected compares against these so
    /// LostControl fires only on a true-to-false transition.
    /// </summary>
    private bool _has_control_master;
    private bool _has_control_slave;

    /// <summary>
    /// Set during Initialize when the playlist protocol info contains "audio/dsf"; it adds the DSD
    /// entries to SupportedFormats.
    /// </summary>
    private bool _supports_dsd;

    /// <summary>
    /// A static field, so one Event object is shared by every instance; Changed and OnChanged route
    /// through it with AddHandler and FireEvent.
    /// </summary>
    private static Zalsabex.Concurrency.Event<Action<SongcastDirectAudioDevice>> ChangedEvent = new Zalsabex.Concurrency.Event<Action<SongcastDirectAudioDevice>>();

    /// <summary>
    /// Filled by DeviceDb.Autodetect from vendor and model. Null makes ProductState report "none".
    /// </summary>
    private Product _product;

    /// <summary>
    /// Only the UDN is known here. _room_name and _product are still null, so the display name can
    /// draw only on the "Unknown:" placeholder until Initialize learns more.
    /// </summary>
    public SongcastDirectDevice( SongcastDirect songcast, ICpDevice device )
    {
      Log = songcast.Log;

      _device = device;
      _udn = _device.Udn();
      _svc_product = new CpProxyAvOpenhomeOrgProduct2( device );
      _svc_volkano = new CpProxyLinnCoUkVolkano1( device );

      _descriptive_name = "Unknown:" + _udn;
      _display_name = TransportUtil.MakeDisplayName( _room_name, _product?.FriendlyName, _descriptive_name );

      string url;
      // The device's Upnp.Location URL is parsed, and only its host part is kept as the reported
      // IP address.
      _device.GetAttribute("Upnp.Location", out url);
      _ipaddress = new Uri(url).Host;

      // _songcast has to be assigned before the config lookup and the AudioDeviceCommonConfig
      // construction that follow, since both go through its module.
      _songcast = songcast;
      _isenabled = _songcast._module.Config.LoadSongcastDirectIsEnabled(EndpointId);

      _commonconfig = new AudioDeviceCommonConfig(_songcast._module, this);

      // Each settings key embeds the encoded EndpointId, giving each device its own pair of
      // persisted settings.
      _setting_output_disablevolume = new EldelinSettings("songcast_direct_" + Sooid.Encode(EndpointId) + "_isdisablevolume");
      _setting_output_resyncdelay = new EldelinSettings("songcast_direct_" + Sooid.Encode(EndpointId) + "_resyncdelay");

      _isdisablevolume = _setting_output_disablevolume.Bool;
      _resyncdelay = _setting_output_resyncdelay.Double;
    }

    public Api.Product Product
    {
      get { return Read( self=>self._product ); }
    }

    public string ProductState
    {
      // "exact_match" just means autodetection produced a product. No other match level is
      // reported.
      get { return Read( self=>self._product != null ? "exact_match" : "none" ); }
    }

    /// <summary>
    /// This device type has no bridging or product override: the next several members return fixed
    /// null, false or "none" values.
    /// </summary>
    public Api.Product BridgedProduct
    {
      get { return null; }
    }

    public string BridgedProductState
    {
      get { return "none"; }
    }

    public bool OverrideProduct
    {
      get { return false; }
    }

    public Product OverrideProductValue
    {
      get { return null; }
    }

    public Product OverrideBridgeProductValue
    {
      get { return null; }
    }

    public string BridgedDeviceName
    {
      get { return null; }
    }

    public DeviceAutodetectData AutodetectData
    {
      // Built fresh on each call from the current vendor and model, which stay null until the
      // Product initial event has run.
      get { return new DeviceAutodetectData { Type = DeviceAutodetectType.Linn, Vendor = Vendor, Model = Model }; }
    }

    public EndpointType EndpointType
    {
      get { return EndpointType.Linn; }
    }

    public string Name
    {
      // Goes through DescriptiveName, so it falls back to the UDN if the descriptive name is ever
      // null.
      get { return Read( self=>self.DescriptiveName ); }
    }

    public string SongcastDirectDeviceId
    {
      get { return _udn; }
    }

    public string Model
    {
      get { return _model_name; }
    }

    public string IPAddress
    {
      get { return _ipaddress; }
    }

    public string Vendor
    {
      get { return _vendor_name; }
    }

    public string ConfigUrl
    {
      get { return _config_url; }
    }

    public bool IsEnabled
    {
      get { return Read( self=>self._isenabled ); }
    }

    Api.Endpoint SongcastDirectAudioDevice.Endpoint
    {
      get { return Read( self=>self._endpoint ); }
    }

    public string RoomName
    {
      get { return Read( self=>self._room_name ); }
    }

    public string Serial
    {
      get { return Read( self=>self._serial ); }
    }

    public string Version
    {
      get { return Read( self=>self._version ); }
    }

    /// <summary>
    /// Same field as IsEnabled, but read directly instead of through Read.
    /// </summary>
    public bool IsUserEnabled
    {
      get { return _isenabled; }
    }

    internal ICpDevice CpDevice
    {
      get { return _device; }
    }

    /// <summary>
    /// A shallow clone, so copies share the service proxies, settings objects and SongcastDirect
    /// reference with the original.
    /// </summary>
    protected override SongcastDirectDevice Copy()
    {
      return (SongcastDirectDevice)MemberwiseClone();
    }

    /// <summary>
    /// Idempotent. When already enabled it only reports the current endpoint. Otherwise it persists
    /// the flag, registers with the module and fires Changed, and the callback receives _endpoint
    /// as it stands after _AddSongcastDirectEndpoint returns.
    /// </summary>
    public void Enable( ResultCallback<Api.Endpoint> cb_result )
    {
      Post( clientcx =>
      {
        if( _isenabled )
        {
          clientcx.Post( () => { cb_result( _endpoint ); } );
          return;
        }

        // Every state change in this class that goes through Post calls WriteBarrier(false) before
        // mutating fields.
        WriteBarrier( false );
        _isenabled = true;
        _songcast._module.Config.SaveSongcastDirectIsEnabled( EndpointId, _isenabled );
        _songcast._module._AddSongcastDirectEndpoint( this );
        OnChanged();
        clientcx.Post( () => { cb_result( _endpoint ); } );
      } );

    }

    /// <summary>
    /// Idempotent. When enabled, it unlinks this endpoint's id first, then persists the flag,
    /// removes the endpoint from the module and fires Changed before reporting success.
    /// </summary>
    public void Disable( ResultCallback cb_result )
    {
      Post( clientcx =>
      {
        if( !_isenabled )
        {
          clientcx.Post( () => { cb_result( Status.Success ); } );
          return;
        }

        WriteBarrier( false );
        _isenabled = false;
        _songcast._module.UnlinkEndpoints( new[] { EndpointId } );
        _songcast._module.Config.SaveSongcastDirectIsEnabled( EndpointId, _isenabled );
        _songcast._module._RemoveSongcastDirectEndpoint( this );
        OnChanged();
        clientcx.Post( () => { cb_result( Status.Success ); } );
      }
      );
    }

    /// <summary>
    /// cx captures the caller's thread, and every result and state update found on the event and
    /// thread-pool paths is posted back to it. The callbacks are registered before Subscribe, so
    /// they are in place when the first Product event arrives.
    /// </summary>
    public void Initialize( ResultCallback cb_result )
    {
      CallingThread cx = CallingThread.Current;

      // Runs once, when the subscription delivers its first full set of Product properties.
      // cb_result is posted exactly once on each branch below.
      _svc_product.SetPropertyInitialEvent( () =>
                                            {
                                              try
                                              {
                                                string modelname, modelinfo, modelurl, modelimageuri;
                                                string manufacturername, manufacturerinfo, manufacturerurl, manufacturerimageuri;
                                                string productname, productinfo, producturl, productimageuri, productroom;
                                                string attr;

                                                modelname = _svc_product.PropertyModelName();
                                                modelinfo = _svc_product.PropertyModelInfo();
                                                modelurl = _svc_product.PropertyModelUrl();
                                                modelimageuri = _svc_product.PropertyModelImageUri();
                                                manufacturername = _svc_product.PropertyManufacturerName();
                                                manufacturerinfo = _svc_product.PropertyManufacturerInfo();
                                                manufacturerurl = _svc_product.PropertyManufacturerUrl();
                                                manufacturerimageuri = _svc_product.PropertyManufacturerImageUri();
                                                productname = _svc_product.PropertyProductName();
                                                productinfo = _svc_product.PropertyProductInfo();
                                                producturl = _svc_product.PropertyProductUrl();
                                                productimageuri = _svc_product.PropertyProductImageUri();
                                                productroom = _svc_product.PropertyProductRoom();
                                                attr = _svc_product.PropertyAttributes();

                                                _room_name = productroom;

                                                // Attributes are space-separated tokens. A token
                                                // such as "App:Config=abc" yields the config URL
                                                // "abc"; when no such token exists, _config_url
                                                // keeps its previous value.
                                                var attrs = attr.Split( ' ' );
                                                var config_url = attrs.FirstOrDefault( x => x.StartsWith( "App:Config=", StringComparison.Ordinal ) );
                                                if( null != config_url )
                                                {
                                                  _config_url = config_url.Substring( "App:Config=".Length );
                                                }
                                                // An exact token match, so "Volume" must appear as
                                                // its own word in the attribute string.
                                                _supports_volume = attrs.Contains( "Volume" );

                                                _model_name = modelname;
                                                _vendor_name = manufacturername;
                                                // Precedence for the descriptive name: for example,
                                                // vendor "V" with model "M1" gives "V M1". Without
                                                // both, the product name is used. If that is null
                                                // too, the constructor's "Unknown:" placeholder
                                                // stays.
                                                if( (_model_name != null) && (_vendor_name != null) )
                                                {
                                                  _descriptive_name = _vendor_name + " " + _model_name;
                                                }
                                                else if( (productname != null) )
                                                {
                                                  _descriptive_name = productname;
                                                }

                                                Log = new Logger( debugflag: "scddebug", gate: Zalsabex.BitsManagement.Bits.Gate( new[] { "zalsabex.broker.transport.songcast_direct_debug" } ), prefixes: new[] { "songcastdirect", _descriptive_name } );

                                                // Only devices advertising the "Transport" attribute
                                                // are probed for Songcast Direct. Others get
                                                // NotSupported.
                                                bool supports_fragment = attrs.Contains( "Transport" );
                                                Log.WriteDebug( "device udn=" + _udn );
                                                Log.WriteDebug( "  product" );
                                                Log.WriteDebug( "    model_name            " + modelname );
                                                Log.WriteDebug( "    model_info            " + modelinfo );
                                                Log.WriteDebug( "    model_url             " + modelurl );
                                                Log.WriteDebug( "    model_imageurl        " + modelimageuri );
                                                Log.WriteDebug( "    manufacturer_name     " + manufacturername );
                                                Log.WriteDebug( "    manufacturer_info     " + manufacturerinfo );
                                                Log.WriteDebug( "    manufacturer_url      " + manufacturerurl );
                                                Log.WriteDebug( "    manufacturer_imageurl " + manufacturerimageuri );
                                                Log.WriteDebug( "    product_name          " + productname );
                                                Log.WriteDebug( "    product_info          " + productinfo );
                                                Log.WriteDebug( "    product_url           " + producturl );
                                                Log.WriteDebug( "    product_imageurl      " + productimageuri );
                                                Log.WriteDebug( "    room                  " + productroom );
                                                Log.WriteDebug( "    attrs                 " + attr );
                                                Log.WriteDebug( "    config_url            " + _config_url );
                                                Log.WriteDebug( $"    supports_volume       {_supports_volume}" );
                                                Log.WriteDebug( $"    supports_transport    {supports_fragment}" );

                                                // Posted before the Transport probe, so product
                                                // autodetection, the display name, Changed and the
                                                // neighborhood push happen whether or not the device
                                                // turns out to support Songcast Direct.
                                                cx.Post( () =>
                                                {
                                                  WriteBarrier( false );
                                                  _songcast._module.DeviceDb.Autodetect( AutodetectData, out _product );
                                                  _display_name = TransportUtil.MakeDisplayName( _room_name, _product?.FriendlyName, _descriptive_name );

                                                  OnChanged();
                                                  _UpdatePushNeighborhood();
                                                } );

                                                if( supports_fragment )
                                                {
                                                  using( var transport = new CpProxyAvOpenhomeOrgTransport1( _device ) )
                                                  {
                                                    try
                                                    {
                                                      string modes;
                                                      transport.SyncModes( out modes );
                                                      Log.WriteDebug( "    Transport.modes       " + modes );

                                                      // Modes arrive as a JSON list. The device qualifies
                                                      // only if the decoded list contains "SCD". A result
                                                      // that does not decode to a list is treated as
                                                      // unsupported.
                                                      var modelist = JSON.JsonDecode( modes ) as JList;
                                                      if( (modelist != null) && modelist.Contains( "SCD" ) )
                                                      {
                                                        Log.WriteTrace( "device supports Songcast Direct" );
                                                        using( var playlist = new CpProxyAvOpenhomeOrgPlaylist1( _device ) )
                                                        {
                                                          string protocol_info;
                                                          playlist.SyncProtocolInfo( out protocol_info );
                                                          Log.WriteDebug( "got protocol info " + protocol_info );
                                                          if( protocol_info.Contains( "audio/dsf" ) )
                                                          {
                                                            Log.WriteTrace( "Device supports DSD" );
                                                            _supports_dsd = true;
                                                          }
                                                        }

                                                        // The endpoint is added to the module only if the
                                                        // user had it enabled. Otherwise Enable registers it
                                                        // later.
                                                        cx.Post( () =>
                                                        {
                                                          if( _isenabled )
                                                          {
                                                            _songcast._module._AddSongcastDirectEndpoint( this );
                                                          }
                                                          cb_result( Status.Success );
                                                        } );
                                                      }
                                                      else
                                                      {
                                                        Log.WriteWarning( "device doesn't support Songcast Direct" );
                                                        cx.Post( () =>
                                                        {
                                                          cb_result( Status.NotSupported );
                                                        } );
                                                      }
                                                    }
                                                    catch( Exception ex )
                                                    {
                                                      Log.WriteException( "initializing2", ex );
                                                      cx.Post( () => { cb_result( Status.UnexpectedError ); } );
                                                    }
                                                  }
                                                }
                                                else
                                                {
                                                  cx.Post( () => { cb_result( Status.NotSupported ); } );
                                                }
                                              }
                                              catch( Exception ex )
                                              {
                                                Log.WriteException( "initializing1", ex );
                                                cx.Post( () => { cb_result( Status.UnexpectedError ); } );
                                              }
                                              // Runs after either branch, including after an
                                              // exception, so source indices and control state are
                                              // refreshed even when initialization failed.
                                              _UpdateSourceXml();
                                              _UpdateIsSelected();
                                            }
      );

      // Standby and source-index changes both recompute control state; source-list changes
      // recompute the Scd and Receiver indices.
      _svc_product.SetPropertyStandbyChanged( _UpdateIsSelected );
      _svc_product.SetPropertySourceIndexChanged( _UpdateIsSelected );
      _svc_product.SetPropertySourceXmlChanged( _UpdateSourceXml );
      _svc_product.Subscribe();

      // The Volkano query runs independently of the Product path, and its outcome never affects
      // cb_result. On failure it only logs, leaving serial and version null.
      CallingThread.Current.DoThreadPoolWork( ( _ ) =>
      {
        try
        {
          string productid;
          string version;
          _svc_volkano.SyncProductId( out productid );
          _svc_volkano.SyncSoftwareVersion( out version );
          cx.Post( () =>
          {
            WriteBarrier( false );

            // Autodetection and the display name are recomputed here as well, because this post
            // and the one from the Product initial event can arrive in either order.
            _songcast._module.DeviceDb.Autodetect( AutodetectData, out _product );
            _display_name = TransportUtil.MakeDisplayName( _room_name, _product?.FriendlyName, _descriptive_name );
            _serial = productid;
            _version = version;

            OnChanged();
          } );
        }
        catch( Exception ex )
        {
          Log.WriteWarning( "we were unable to get a productid or softwareversion from device udn=" + _udn + ", most likely it doesn't support the Linn Volkano service needed" );
          Log.WriteDebug( "Exception: {0}", ex );
        }
      } );
    }

    /// <summary>
    /// Property values are read on the calling thread and only compared inside Post. For example,
    /// with master index 3, device source index 3 and no standby, master control is held. A later
    /// standby raises LostControl(this, true, "standby"), while a change of source index raises it
    /// with "source_deselected".
    /// </summary>
    void _UpdateIsSelected()
    {
      bool is_selected_master = (_master_sourceindex != null) && (_master_sourceindex == _svc_product.PropertySourceIndex());
      bool is_selected_slave = (_slave_sourceindex != null) && (_slave_sourceindex == _svc_product.PropertySourceIndex());
      bool is_standby = _svc_product.PropertyStandby();
      Post( () =>
          {
            // A null index never matches, so a role whose source is missing from the source list
            // never gains control. Gaining control raises no event; only losing it does.
            bool has_control_master = !is_standby && is_selected_master;
            if( has_control_master != _has_control_master )
            {
              _has_control_master = has_control_master;
              if( !has_control_master )
              {
                if( is_standby )
                {
                  Log.WriteInfo( "LostControl(standby)" );
                  LostControl?.Invoke( this, true, "standby" );
                }
                else
                {
                  Log.WriteInfo( $"LostControl(source_deselected, my_sourceindex={_master_sourceindex} deviceindex={_svc_product.PropertySourceIndex()})" );
                  LostControl?.Invoke( this, true, "source_deselected" );
                }
              }
            }
            // Same transition logic for the Receiver role, reported with false as the second
            // LostControl argument.
            bool has_control_slave = !is_standby && is_selected_slave;
            if( has_control_slave != _has_control_slave )
            {
              _has_control_slave = has_control_slave;
              if( !has_control_slave )
              {
                if( is_standby )
                {
                  Log.WriteInfo( "LostControl(standby)" );
                  LostControl?.Invoke( this, false, "standby" );
                }
                else
                {
                  Log.WriteInfo( $"LostControl(source_deselected, my_sourceindex={_slave_sourceindex} deviceindex={_svc_product.PropertySourceIndex()})" );
                  LostControl?.Invoke( this, false, "source_deselected" );
                }
              }
            }
          }
      );
    }

    /// <summary>
    /// Arguments: the device, true for the master (Scd) role or false for the slave (Receiver)
    /// role, and the reason "standby" or "source_deselected".
    /// </summary>
    public event Action<SongcastDirectDevice,bool,string> LostControl;

    /// <summary>
    /// Returns a new list on each call: stereo PCM at 16 and 24 bits over six rates, giving 12
    /// entries. Two 1-bit DSD entries are added at 64× and 128× of 44100 Hz when DSD was detected.
    /// </summary>
    public IList<StreamFormat> SupportedFormats
    {
      get
      {
        var baselist = new List<StreamFormat> {
               new StreamFormat(2,16,44100),
               new StreamFormat(2,16,48000),
               new StreamFormat(2,16,88200),
               new StreamFormat(2,16,96000),
               new StreamFormat(2,16,176400),
               new StreamFormat(2,16,192000),
               new StreamFormat(2,24,44100),
               new StreamFormat(2,24,48000),
               new StreamFormat(2,24,88200),
               new StreamFormat(2,24,96000),
               new StreamFormat(2,24,176400),
               new StreamFormat(2,24,192000)
            };

        if( _supports_dsd )
        {
          baselist.Add( new StreamFormat( 2, 1, 2822400 ) );
          baselist.Add( new StreamFormat( 2, 1, 5644800 ) );
        }

        return baselist;
      }
    }

    /// <summary>
    /// Both indices are cleared before the walk, so a source that disappears from the list drops
    /// back to null. idx counts every Source entry, visible or not. For example, Playlist, Radio,
    /// Receiver, Scd gives slave 2 and master 3. If a type repeats, the last match wins.
    /// </summary>
    void _UpdateSourceXml()
    {
      Post( () =>
      {
        var source_xml = _svc_product.PropertySourceXml();
        var doc = new XmlDocument();
        doc.LoadXml( source_xml );

        Log.WriteDebug( "updated sources" );
        _master_sourceindex = null;
        _slave_sourceindex = null;

        int idx = 0;
        foreach( XmlNode source in doc.SelectNodes( "/SourceList/Source" ) )
        {
          var name = source.SelectSingleNode( "Name" ).InnerText.Trim();
          var systemname = source.SelectSingleNode( "SystemName" ).InnerText.Trim();
          var type = source.SelectSingleNode( "Type" ).InnerText.Trim();
          var visible = source.SelectSingleNode( "Visible" ).InnerText.Trim().ToLowerInvariant() == "true";
          Log.WriteDebug( $"    name={name} systemname={systemname} type={type} visible={visible} index={idx}" );

          if( type == "Receiver" )
          {
            _slave_sourceindex = idx;
            Log.WriteDebug( $"        Receiver found at idx={idx}" );
          }
          if( type == "Scd" )
          {
            _master_sourceindex = idx;
            Log.WriteDebug( $"        Scd found at idx={idx}" );
          }

          ++idx;
        }

        if( _master_sourceindex == null )
        {
          Log.WriteDebug( "        Scd not found. Bad OpenHome implementation? Convenience switching will not work" );
        }

        if( _slave_sourceindex == null )
        {
          Log.WriteDebug( "        Receiver not found. Bad OpenHome implementation? Convenience switching will not work" );
        }

      }
      );
    }

    public int? MasterSourceIndex
    {
      get { return _master_sourceindex; }
    }

    public int? SlaveSourceIndex
    {
      get { return _slave_sourceindex; }
    }

    internal bool DisableVolumeInternal
    {
      get { return _isdisablevolume; }
    }

    public bool SupportsDisableVolume
    {
      get { return true; }
    }

    public bool DisableVolume
    {
      get { return Read( self=>self._isdisablevolume ); }
    }

    /// <summary>
    /// A no-op when the value is unchanged. Otherwise the new value is persisted and Changed fires
    /// through _SettingsChanged.
    /// </summary>
    public void SetDisableVolume( bool enabled )
    {
      Post( () =>
      {
        if( !SupportsDisableVolume )
        {
          return;
        }
        if( _isdisablevolume == enabled )
        {
          return;
        }

        WriteBarrier( false );
        _isdisablevolume = enabled;
        _SettingsChanged();
      } );
    }

    internal double ResyncDelayInternal
    {
      get { return _resyncdelay; }
    }

    public bool SupportsResyncDelay
    {
      get { return true; }
    }

    public double ResyncDelay
    {
      get { return Read( self=>self._resyncdelay ); }
    }

    public void SetResyncDelay( double delay )
    {
      Post( () =>
      {
        if( !SupportsResyncDelay )
        {
          return;
        }
        // Exact double comparison: only an identical value skips the write.
        if( _resyncdelay == delay )
        {
          return;
        }

        WriteBarrier( false );
        _resyncdelay = delay;
        _SettingsChanged();
      } );
    }

    /// <summary>
    /// Persists both settings and fires Changed. Default values (false, 0) delete the stored entry
    /// instead of writing it, and the constructor reads the result back on the next start.
    /// </summary>
    void _SettingsChanged()
    {
      if( SupportsDisableVolume )
      {
        if( _isdisablevolume )
        {
          _setting_output_disablevolume.Bool = true;
        }
        else
        {
          _setting_output_disablevolume.Delete();
        }
      }

      if( SupportsResyncDelay )
      {
        if( _resyncdelay != 0 )
        {
          _setting_output_resyncdelay.Double = _resyncdelay;
        }
        else
        {
          _setting_output_resyncdelay.Delete();
        }
      }

      OnChanged();
    }

    public void BeginSetup( ResultCallback<AudioDeviceSetup> cb_result )
    {
      BeginSetup( BeginSetupParameters.Default, cb_result );
    }

    /// <summary>
    /// The Setup snapshots the current volume flag and resync delay inside Post, so later device
    /// changes are not seen by an open Setup.
    /// </summary>
    public void BeginSetup( BeginSetupParameters ps, ResultCallback<AudioDeviceSetup> cb_result )
    {
      Post( clientcx =>
      {
        var setup = new Setup( this );
        clientcx.Post( () => cb_result( setup ) );
      } );
    }

    public string PushDeviceId
    {
      get { return "songcastdirectendpoint/" + _udn; }
    }

    /// <summary>
    /// is_enabled here reflects whether an endpoint object exists, not _isenabled. zone_name is
    /// null with no endpoint and "" when the endpoint has no computed name.
    /// </summary>
    void _UpdatePushNeighborhood()
    {
      DeviceMap.Instance.ChangeNeighborhood( additem: new DeviceMap.Device
      {
        Type = "songcastdirectendpoint",
        Id = _udn,
        Information = new JDictionary(
             "model", _model_name,
             "vendor", _vendor_name,
             "name", _descriptive_name,
             "ips", new JList { this.IPAddress },
             "is_enabled", this.Endpoint != null,
             "zone_name", this.Endpoint != null ? (this.Endpoint.ComputedName ?? "") : null
       )
      } );
    }

    internal SongcastDirect SongcastDirect
    {
      get { return _songcast; }
    }

    internal CpProxyAvOpenhomeOrgProduct2 ProductService
    {
      get { return _svc_product; }
    }

    internal bool IsVolumeSupported
    {
      get { return _supports_volume; }
    }

    public override string ToString()
    {
      return _descriptive_name;
    }

    public MQACapabilities? MQACapabilities
    {
      get { return null; }
    }

    public Sooid EndpointId
    {
      // Rebuilt on each call from a fixed type byte and a GUID derived from the UDN string.
      get { return new Sooid( (byte)23, StringHash.StringToGuid( _udn ) ); }
    }

    public string DescriptiveName
    {
      get { return _descriptive_name ?? _udn; }
    }

    public Endpoint Endpoint
    {
      get { return _endpoint; }
    }

    public AudioDeviceCommonConfig CommonConfig
    {
      get { return _commonconfig; }
    }

    Api.AudioDeviceCommonConfig SongcastDirectAudioDevice.CommonConfig
    {
      get { return _commonconfig; }
    }

    /// <summary>
    /// A plain assignment with no Post or WriteBarrier, unlike the other state changes in this
    /// class.
    /// </summary>
    internal void SetEndpoint( Endpoint endpoint )
    {
      _endpoint = endpoint;
    }

    protected void OnChanged()
    {
      FireEvent( ChangedEvent, h => h( this ) );
    }

    public event Action<SongcastDirectAudioDevice> Changed
    {
      add { AddHandler( ChangedEvent, value ); }
      remove { RemoveHandler( ChangedEvent, value ); }
    }

    internal bool IsDisposed
    {
      get { return _isdisposed; }
    }

    /// <summary>
    /// Removes the module endpoint first, then unsubscribes and disposes the Product proxy, and
    /// finally disposes the Volkano proxy.
    /// </summary>
    public void Dispose()
    {
      if( _isdisposed )
      {
        return;
      }

      _isdisposed = true;

      Log.WriteDebug( "dispose: remove endpoint" );
      _songcast._module._RemoveSongcastDirectEndpoint( this );

      Log.WriteDebug( "dispose: dispose product service" );
      _svc_product.Unsubscribe();
      _svc_product.Dispose();

      Log.WriteDebug( "dispose: dispose volkano service" );
      _svc_volkano.Dispose();
    }


    /// <summary>
    /// Holds edits for the two device settings. A null _new_ value means that setting was not
    /// touched, and nothing reaches the device until CommitImp.
    /// </summary>
    public class Setup : AudioDeviceSetupBase<Setup, SongcastDirectDevice>
    {
      bool _orig_disablevolume;
      bool? _new_disablevolume;
      double _orig_resyncdelay;
      double? _new_resyncdelay;

      public Setup( SongcastDirectDevice device ) : base( device._songcast._module, device )
      {
        _orig_disablevolume = _device._isdisablevolume;
        _orig_resyncdelay = _device._resyncdelay;
      }

      public override bool AlwaysExclusiveMode
      {
        get { return true; }
      }

      protected override bool HasUnsavedChanges
      {
        // Compares effective against original values, so setting a value back to its original
        // reports no unsaved changes, even though Dirty was called. For example, an original delay
        // of 0.5 set again to 0.5 counts as unchanged.
        get { return ((_new_disablevolume ?? _orig_disablevolume) != _orig_disablevolume) || ((_new_resyncdelay ?? _orig_resyncdelay) != _orig_resyncdelay); }
      }

      protected override bool SupportsVolumeControl
      {
        get { return true; }
      }

      protected override DataList<Api.AudioDeviceVolumeControl> SupportedVolumeControls
      {
        get
        {
          return new List<Api.AudioDeviceVolumeControl> {
        new AudioDeviceVolumeControl("device"),
        new AudioDeviceVolumeControl("fixed")
      }.ToDataList();
        }
      }

      protected override AudioDeviceVolumeControl VolumeControl
      {
        // The fixed-volume flag maps false to "device" and true to "fixed".
        get { return Read( self => ((self._new_disablevolume ?? self._orig_disablevolume) == false ? new AudioDeviceVolumeControl( "device" ) : new AudioDeviceVolumeControl( "fixed" )) ); }
      }

      protected override void SetVolumeControl(Api.AudioDeviceVolumeControl value)
      {
        Dirty();
        // Any control type other than "fixed" is stored as device volume.
        _new_disablevolume = value.Type == "fixed";
      }

      public override bool SupportsResyncDelay
      {
        get { return true; }
      }

      public override double ResyncDelay
      {
        get { return Read( self => ((self._new_resyncdelay ?? self._orig_resyncdelay)) ); }
      }

      public override void SetResyncDelay( double delay, ResultCallback cb_result )
      {
        Post( clientcx =>
        {
          Dirty();
          _new_resyncdelay = delay;
          clientcx.Post( () => { cb_result( Status.Success ); } );
        } );
      }

      /// <summary>
      /// Stages the defaults false and 0, which _SettingsChanged stores as deleted settings once
      /// committed.
      /// </summary>
      protected override void RestoreDefaultsImp(ResultCallback cb_result)
      {
        _new_disablevolume = false;
        _new_resyncdelay = 0;
        cb_result(Status.Success);
      }

      /// <summary>
      /// Copies only the staged values into the device. _SettingsChanged then persists both
      /// settings and fires the device's Changed event.
      /// </summary>
      protected override void CommitImp(ResultCallback cb_result)
      {
        _device.WriteBarrier(false);
        if (_new_disablevolume != null)
        {
          _device._isdisablevolume = (bool)_new_disablevolume;
        }
        if (_new_resyncdelay != null)
        {
          _device._resyncdelay = (double)_new_resyncdelay;
        }
        _device._SettingsChanged();
        cb_result(Status.Success);
      }
    }

  }
}
