/*
 * Gives the runtime read access to an AudioDevice's product, name and bridged-device state, and
 * resolves its two setup operations. Property getters read the device directly and wrap the result
 * with bnd.MakeDynamic. Both setup methods are resolved as static helpers on
 * brooexposure_BROKERAudioDevice rather than on AudioDevice itself.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using System;

public static class TypeAdapter_Zalsabex_Broker_Api_AudioDevice
{
  // property 'public Zalsabex.Broker.Api.AudioDeviceSetup ProductState'
  public static Value property_get_product_state(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((AudioDevice)obj).ProductState);
  }

  // property 'public Zalsabex.Broker.Api.Product Product'
  public static Value property_get_product(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((AudioDevice)obj).Product);
  }

  // property 'public System.String Name'
  public static Value property_get_name(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((AudioDevice)obj).Name);
  }

  // property 'public Zalsabex.Broker.Api.AudioDeviceSetup BridgedProductState'
  public static Value property_get_bridged_product_state(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((AudioDevice)obj).BridgedProductState);
  }

  // property 'public System.String BridgedDeviceName'
  public static Value property_get_bridged_device_name(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((AudioDevice)obj).BridgedDeviceName);
  }

  // method 'void BeginSetupAvoidDisruption (System.Action_2[[System.String, mscorlib, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null],[Zalsabex.Broker.Api.AudioDeviceSetup, Zalsabex.Client.BrooModels, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null]] callback)'
  public static System.Reflection.MethodBase[] method_begin_setup_avoid_disruption()
  {
    // The helper is static and is matched on the device followed by an Action<string,
    // AudioDeviceSetup> callback. The instance method's receiver therefore becomes the first
    // argument, and whoever invokes it must pass the device there. Public | NonPublic | Static
    // finds it whatever its visibility.
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[]{typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDevice)
      .GetMethod(
        "method_begin_setup_avoid_disruption",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
        null,
        new Type[]
        {
          typeof(Zalsabex.Broker.Api.AudioDevice),
          typeof(Action<string, Zalsabex.Broker.Api.AudioDeviceSetup>)
        },
        null)};
    return result;
  }

  // method 'void BeginSetup (System.Action_2[[System.String, mscorlib, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null],[Zalsabex.Broker.Api.AudioDeviceSetup, Zalsabex.Client.BrooModels, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null]] callback)'
  public static System.Reflection.MethodBase[] method_begin_setup()
  {
    // Resolved the same way as the avoid-disruption variant. The two helpers share an identical
    // parameter list, so only the exact name string decides which one is returned.
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[]{typeof(Zalsabex.Client.Models.brooexposure_BROKERAudioDevice)
      .GetMethod(
        "method_begin_setup",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
        null,
        new Type[]
        {
          typeof(Zalsabex.Broker.Api.AudioDevice),
          typeof(Action<string, Zalsabex.Broker.Api.AudioDeviceSetup>)
        },
        null)};
    return result;
  }
}
