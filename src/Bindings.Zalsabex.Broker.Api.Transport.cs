/*
 * Adapts a Transport for the runtime. Getters expose its zones, capability flags and per-kind
 * device and control collections, a set of method_ functions resolve its operations by reflection,
 * and subscribe and unsubscribe connect the binding to its Changed event. Most getters read a
 * Transport property directly and wrap it with bnd.MakeDynamic, but ZoneDisplays goes through a
 * static helper on brooexposure_BROKERTransport. Refresh, AddHQPlayerAudioDevice and
 * SetSongcastDirectSubnet are likewise resolved as static helpers on that type, while
 * StartSqueezeboxSniffer is resolved on Transport itself.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using System;

public static class TypeAdapter_Zalsabex_Broker_Api_Transport
{
  // property 'public Zalsabex.Broker.Api.ZoneDisplaysCollection ZoneDisplays'
  public static Value property_get_zone_displays(
    Binding bnd,
    object obj)
  {
    // ZoneDisplays is not read from Transport. The Transport is passed to
    // brooexposure_BROKERTransport.property_get_zone_displays, and that helper's return value is
    // what gets wrapped.
    return bnd.MakeDynamic(
      Zalsabex.Client.brooexposure_BROKERTransport.property_get_zone_displays((Transport)obj));
  }

  // property 'public Zalsabex.Broker.Api.ZoneFacadesCollection Zones'
  public static Value property_get_zones(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Transport)obj).Zones);
  }

  // property 'public System.Boolean SupportsZoneDisplays'
  public static Value property_get_supports_zone_displays(
    Binding bnd,
    object obj)
  {
    // Each Supports flag is a plain bool read straight from Transport. No entry point in this
    // adapter checks these flags, so the matching collections and methods stay reachable whatever
    // the flags say.
    return bnd.MakeDynamic(((Transport)obj).SupportsZoneDisplays);
  }

  // property 'public System.Boolean SupportsSqueezeboxSniffer'
  public static Value property_get_supports_squeezebox_sniffer(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Transport)obj).SupportsSqueezeboxSniffer);
  }

  // property 'public System.Boolean SupportsSongcastDirectSubnet'
  public static Value property_get_supports_songcast_direct_subnet(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Transport)obj).SupportsSongcastDirectSubnet);
  }

  // property 'public System.Boolean SupportsAddHQPlayerAudioDevice'
  public static Value property_get_supports_add_hqplayer_audio_device(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Transport)obj).SupportsAddHQPlayerAudioDevice);
  }

  // property 'public Zalsabex.Broker.Api.SqueezeboxAudioDevicesCollection SqueezeboxAudioDevices'
  public static Value property_get_squeezebox_audio_devices(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Transport)obj).SqueezeboxAudioDevices);
  }

  // property 'public Zalsabex.Broker.Api.WelratraDevicesCollection WelratraAudioDevices'
  public static Value property_get_welratra_audio_devices(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Transport)obj).WelratraAudioDevices);
  }

  // property 'public Zalsabex.Broker.Api.SongcastDirectSubnetsCollection SongcastDirectSubnets'
  public static Value property_get_songcast_direct_subnets(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Transport)obj).SongcastDirectSubnets);
  }

  // property 'public System.String SongcastDirectSubnet'
  public static Value property_get_songcast_direct_subnet(
    Binding bnd,
    object obj)
  {
    // SongcastDirectSubnet is a single string, separate from the SongcastDirectSubnets collection
    // above. This adapter has no setter for it, and the SetSongcastDirectSubnet lookup further
    // down is the only entry here that takes a subnet string.
    return bnd.MakeDynamic(((Transport)obj).SongcastDirectSubnet);
  }

  // property 'public Zalsabex.Broker.Api.SongcastDirectAudioDevicesCollection SongcastDirectAudioDevices'
  public static Value property_get_songcast_direct_audio_devices(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Transport)obj).SongcastDirectAudioDevices);
  }

  // property 'public Zalsabex.Broker.Api.RaatServerCollection RaatServers'
  public static Value property_get_raat_servers(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Transport)obj).RaatServers);
  }

  // property 'public Zalsabex.Broker.Api.RaatDevicesCollection RaatAudioDevices'
  public static Value property_get_raat_audio_devices(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Transport)obj).RaatAudioDevices);
  }

  // property 'public Zalsabex.Broker.Api.ValbedorAudioDevicesCollection ValbedorAudioDevices'
  public static Value property_get_valbedor_audio_devices(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Transport)obj).ValbedorAudioDevices);
  }

  // property 'public Zalsabex.Broker.Api.GalvelinAudioDevicesCollection GalvelinAudioDevices'
  public static Value property_get_galvelin_audio_devices(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Transport)obj).GalvelinAudioDevices);
  }

  // property 'public Zalsabex.Broker.Api.HQPlayerDevicesCollection HQPlayerAudioDevices'
  public static Value property_get_hqplayer_audio_devices(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Transport)obj).HQPlayerAudioDevices);
  }

  // property 'public Zalsabex.Broker.Api.ExternalVolumeControlsCollection ExternalVolumeControls'
  public static Value property_get_external_volume_controls(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Transport)obj).ExternalVolumeControls);
  }

  // property 'public Zalsabex.Broker.Api.ExternalSourceControlsCollection ExternalSourceControls'
  public static Value property_get_external_source_controls(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Transport)obj).ExternalSourceControls);
  }

  // property 'public Zalsabex.Broker.Api.DeviceDb DeviceDb'
  public static Value property_get_devicedb(
    Binding bnd,
    object obj)
  {
    // DeviceDb is wrapped as a whole object. Its product and vendor operations are resolved by the
    // separate DeviceDb adapter, not here.
    return bnd.MakeDynamic(((Transport)obj).DeviceDb);
  }

  // property 'public Zalsabex.Broker.Api.TelnorexAudioDevicesCollection TelnorexAudioDevices'
  public static Value property_get_telnorex_audio_devices(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Transport)obj).TelnorexAudioDevices);
  }

  // property 'public Zalsabex.Broker.Api.CastDevicesCollection CastAudioDevices'
  public static Value property_get_cast_audio_devices(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Transport)obj).CastAudioDevices);
  }

  // property 'public Zalsabex.Broker.Api.AirPlayDevicesCollection AirPlayAudioDevices'
  public static Value property_get_airplay_audio_devices(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Transport)obj).AirPlayAudioDevices);
  }

  // method 'Zalsabex.Primitives.IAsyncAction Refresh ()'
  public static System.Reflection.MethodBase[] method_refresh()
  {
    // Refresh is looked up as a static helper taking only the Transport, so the receiver of the
    // instance call is passed as the sole argument. As with every lookup here, a failed match
    // leaves a null element in the one-element array rather than throwing.
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[]{typeof(Zalsabex.Client.brooexposure_BROKERTransport)
      .GetMethod(
        "method_refresh",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
        null,
        new Type[]
        {
          typeof(Zalsabex.Broker.Api.Transport)
        },
        null)};
    return result;
  }

  // method 'void AddHQPlayerAudioDevice (System.String hostName, System.Action_2[[System.String, mscorlib, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null],[Zalsabex.Broker.Api.HQPlayerDevice, Zalsabex.Client.BrooModels, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null]] callback)'
  public static System.Reflection.MethodBase[] method_add_hqplayer_audio_device()
  {
    // GetMethod with a Type array requires the parameter types to match exactly and in order. Any
    // change to the helper's signature must therefore be mirrored in this array, or the lookup
    // yields null.
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[]{typeof(Zalsabex.Client.brooexposure_BROKERTransport)
      .GetMethod(
        "method_add_hqplayer_audio_device",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
        null,
        new Type[]
        {
          typeof(Zalsabex.Broker.Api.Transport),
          typeof(string),
          typeof(Action<string>)
        },
        null)};
    return result;
  }

  // method 'void SetSongcastDirectSubnet (System.String subnetId, System.Action_1[[Zalsabex.Primitives.IOptionalSettingError, Zalsabex.Client.BrooModels, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null]] callback)'
  public static System.Reflection.MethodBase[] method_set_songcast_direct_subnet()
  {
    // Resolved the same way as AddHQPlayerAudioDevice: a static helper with the Transport first
    // and then the subnet id string. Because no other member is tried, the name must match the
    // helper exactly.
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[]{typeof(Zalsabex.Client.brooexposure_BROKERTransport)
      .GetMethod(
        "method_set_songcast_direct_subnet",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
        null,
        new Type[]
        {
          typeof(Zalsabex.Broker.Api.Transport),
          typeof(string),
          typeof(Action<string>)
        },
        null)};
    return result;
  }

  // method 'void StartSqueezeboxSniffer ()'
  public static System.Reflection.MethodBase[] method_start_squeezebox_sniffer()
  {
    // Unlike the three operations above, StartSqueezeboxSniffer is resolved on Transport itself as
    // a parameterless instance method. Invoking it therefore needs the Transport as the target
    // object rather than as an argument.
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[]{typeof(Transport)
      .GetMethod(
        "StartSqueezeboxSniffer",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null,
        new Type[]
        {
        },
        null)};
    return result;
  }

  // event 'System.Action_1[[Zalsabex.Broker.Api.Transport, Zalsabex.Client.BrooModels, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null]] Changed'
  public static void subscribe(
    Binding bnd,
    object obj)
  {
    ((Transport)obj).Changed +=
      (Action<Transport>)Delegate.CreateDelegate(
        typeof(Action<Transport>),
        bnd,
        typeof(Binding).GetMethod(
          "Handler1",
          System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
          null,
          new Type[]
          {
            typeof(object)
          },
          null));
  }

  /// <summary>
  /// Mirrors subscribe: a new delegate over the same bnd and Handler1 compares equal to the one
  /// added earlier, because delegate equality checks target and method, so -= removes one matching
  /// subscription. Handler1 taking object is what lets it bind to Action&lt;Transport&gt;.
  /// </summary>
  public static void unsubscribe(
    Binding bnd,
    object obj)
  {
    ((Transport)obj).Changed -=
      (Action<Transport>)Delegate.CreateDelegate(
        typeof(Action<Transport>),
        bnd,
        typeof(Binding).GetMethod(
          "Handler1",
          System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
          null,
          new Type[]
          {
            typeof(object)
          },
          null));
  }
}
