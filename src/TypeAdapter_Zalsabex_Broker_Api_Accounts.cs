/*
 * Exposes Accounts to the binding through sign-in, sign-up, password, SSO and machine operations,
 * plus status and capability values. Every operation except logout resolves a static helper on
 * brooexposure_BROKERAccounts whose first parameter is the Accounts instance. Logout alone
 * resolves an instance method on Accounts itself. Unlike the Account adapter, subscribe wires only
 * the Changed handler and makes no helper registration.
 */
using Zendazo.Runtime;
using System;

/// <summary>
/// Adapter that exposes Zalsabex.Broker.Api.Accounts to the binding layer: property getters wrap
/// values with Binding.MakeDynamic, method entries return reflection handles, and
/// subscribe/unsubscribe forward Changed to the binding.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Accounts
{
  /// <summary>
  /// Each helper lookup accepts Public or NonPublic static methods but demands the exact parameter
  /// types listed. A helper's visibility can change freely, but its parameter list cannot, and a
  /// mismatch leaves null in the single array slot.
  /// </summary>
  public static System.Reflection.MethodBase[] method_refresh_account_data()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERAccounts).GetMethod("method_refresh_account_data", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Accounts), typeof(Action<string>)}, null);
    return result;
  }
  public static Value property_get_supports_facebook(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Accounts)obj).SupportsFacebook);
  }
  public static Value property_get_machine_status(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Accounts)obj).MachineStatus);
  }
  public static System.Reflection.MethodBase[] method_refresh_machine_status()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERAccounts).GetMethod("method_refresh_machine_status", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Accounts), typeof(Action<string>)}, null);
    return result;
  }
  public static Value property_get_is_sso_supported(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Accounts)obj).IsSSOSupported);
  }
  /// <summary>
  /// bump_machine adds one string before the callback. refresh_account_data, refresh_machine_status
  /// and generate_sso_url take only the Accounts and an Action&lt;string&gt;.
  /// </summary>
  public static System.Reflection.MethodBase[] method_bump_machine()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERAccounts).GetMethod("method_bump_machine", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Accounts), typeof(string), typeof(Action<string>)}, null);
    return result;
  }
  public static Value property_get_bump_machines(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Accounts)obj).BumpMachines);
  }
  /// <summary>
  /// reset_password has the same shape as bump_machine: the Accounts, one string, then
  /// Action&lt;string&gt;.
  /// </summary>
  public static System.Reflection.MethodBase[] method_reset_password()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERAccounts).GetMethod("method_reset_password", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Accounts), typeof(string), typeof(Action<string>)}, null);
    return result;
  }
  /// <summary>
  /// Eleven parameters must match in order: the Accounts, six strings, a bool, a string, a bool?
  /// and the callback. bool and bool? are distinct types, so swapping them makes the lookup fail.
  /// </summary>
  public static System.Reflection.MethodBase[] method_user_create()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERAccounts).GetMethod("method_user_create", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Accounts), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(string), typeof(bool?), typeof(Action<string>)}, null);
    return result;
  }
  /// <summary>
  /// login is the only Accounts helper whose callback also carries an Account, typed
  /// Action&lt;string, Account&gt;, the same shape as create_profile's Action&lt;string,
  /// Profile&gt;.
  /// </summary>
  public static System.Reflection.MethodBase[] method_login()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERAccounts).GetMethod("method_login", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Accounts), typeof(string), typeof(string), typeof(Action<string, Zalsabex.Broker.Api.Account>)}, null);
    return result;
  }
  public static System.Reflection.MethodBase[] method_generate_sso_url()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERAccounts).GetMethod("method_generate_sso_url", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Accounts), typeof(Action<string>)}, null);
    return result;
  }
  public static Value property_get_account_status(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Accounts)obj).AccountStatus);
  }
  public static Value property_get_account(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Accounts)obj).Account);
  }
  /// <summary>
  /// Logout is found as a parameterless instance method, so an invoker must pass the Accounts
  /// object as the target and supply no arguments. Treating it like the static helpers, with the
  /// Accounts object as the first argument, would not match.
  /// </summary>
  public static System.Reflection.MethodBase[] method_logout()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Broker.Api.Accounts).GetMethod("Logout", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { }, null);
    return result;
  }
  /// <summary>
  /// Only Changed is wired, so unsubscribe needs to undo nothing besides the handler.
  /// </summary>
  public static void subscribe(Binding binding, object obj)
  {
    Binding cx = binding;
    Zalsabex.Broker.Api.Accounts p = (Zalsabex.Broker.Api.Accounts)obj;
    p.Changed += (Action<Zalsabex.Broker.Api.Accounts>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.Accounts>), cx, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object)}, null));
  }
  public static void unsubscribe(Binding binding, object obj)
  {
    Binding cx = binding;
    Zalsabex.Broker.Api.Accounts p = (Zalsabex.Broker.Api.Accounts)obj;
    // Removal depends on delegate equality by target and method. Passing a different Binding than
    // the one used in subscribe leaves the original handler attached.
    p.Changed -= (Action<Zalsabex.Broker.Api.Accounts>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.Accounts>), cx, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object)}, null));
  }
}
