/*
 * Exposes an Updates object's state, operations and change event to the Zendazo runtime through
 * static adapters that each take a Binding and the target as a plain object. Getters cast the
 * object to Updates, read one property and return it wrapped by bnd.MakeDynamic. The method_
 * functions return one-element MethodBase arrays found by reflection, and subscribe and
 * unsubscribe attach and detach the binding's Handler1 on the Changed event. Every entry point
 * casts obj directly, so any object other than an Updates throws InvalidCastException, and a null
 * obj throws NullReferenceException when the property or event is accessed.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using System;

public static class TypeAdapter_Zalsabex_Broker_Api_Updates
{
  // property 'public Zalsabex.Broker.Api.UpdateStatus Status'
  public static Value property_get_status(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Updates)obj).Status);
  }

  // property 'public System.Double Progress'
  public static Value property_get_progress(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Updates)obj).Progress);
  }

  // property 'public System.Boolean IsSupported'
  public static Value property_get_is_supported(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Updates)obj).IsSupported);
  }

  // property 'public System.Boolean IsDisabled'
  public static Value property_get_is_disabled(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Updates)obj).IsDisabled);
  }

  // property 'public Zalsabex.Broker.Api.Version CurrentVersion'
  public static Value property_get_current_version(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Updates)obj).CurrentVersion);
  }

  // property 'public Zalsabex.Broker.Api.Version AvailableVersion'
  public static Value property_get_available_version(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Updates)obj).AvailableVersion);
  }

  // method 'void Relaunch ()'
  public static System.Reflection.MethodBase[] method_relaunch()
  {
    // Public | NonPublic | Instance with an empty Type array matches only a parameterless instance
    // method named Relaunch, whatever its visibility. Type.GetMethod returns null when nothing
    // matches, so the array would then hold a single null entry instead of throwing here.
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[]{typeof(Updates)
      .GetMethod(
        "Relaunch",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null,
        new Type[]
        {
        },
        null)};
    return result;
  }

  // method 'Zalsabex.Primitives.IAsyncAction DownloadAndInstallAndRelaunch ()'
  public static System.Reflection.MethodBase[] method_download_and_install_and_relaunch()
  {
    // GetMethod matches the name exactly, so this lookup and the DownloadAndInstall lookup below
    // never pick up each other's method despite the shared prefix.
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[]{typeof(Updates)
      .GetMethod(
        "DownloadAndInstallAndRelaunch",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null,
        new Type[]
        {
        },
        null)};
    return result;
  }

  // method 'Zalsabex.Primitives.IAsyncAction DownloadAndInstall ()'
  public static System.Reflection.MethodBase[] method_download_and_install()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[]{typeof(Updates)
      .GetMethod(
        "DownloadAndInstall",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null,
        new Type[]
        {
        },
        null)};
    return result;
  }

  // method 'void CheckForUpdates ()'
  public static System.Reflection.MethodBase[] method_check_for_updates()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[]{typeof(Updates)
      .GetMethod(
        "CheckForUpdates",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null,
        new Type[]
        {
        },
        null)};
    return result;
  }

  // event 'System.Action_1[[Zalsabex.Broker.Api.Updates, Zalsabex.Client.BrooModels, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null]] Changed'
  public static void subscribe(
    Binding bnd,
    object obj)
  {
    ((Updates)obj).Changed +=
      (Action<Updates>)Delegate.CreateDelegate(
        typeof(Action<Updates>),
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
  /// Subscribe builds the delegate with Delegate.CreateDelegate, binding the binding's
  /// Handler1(object) to Action&lt;Updates&gt;. This is allowed because Updates converts to object.
  /// Removal here works with a freshly built delegate because delegate equality compares target and
  /// method, so -= removes one earlier subscription made with the same bnd. If that bnd never
  /// subscribed, the event is left unchanged.
  /// </summary>
  public static void unsubscribe(
    Binding bnd,
    object obj)
  {
    ((Updates)obj).Changed -=
      (Action<Updates>)Delegate.CreateDelegate(
        typeof(Action<Updates>),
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
