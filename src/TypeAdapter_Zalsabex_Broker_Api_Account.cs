/*
 * Exposes one Account to the Binding from Zendazo.Runtime. Property getters cast the untyped
 * object to Account and wrap the result with MakeDynamic. The one setter coerces an incoming Value
 * to Profile before passing it on. Each method_ or constmethod_ entry returns a one-element
 * MethodBase array found by reflection on a static helper. unsubscribe undoes subscribe only when
 * it is given the same Binding, because the removed handler is matched by its target and method.
 */
using Zendazo.Runtime;
using System;

/// <summary>
/// Adapter for a single Zalsabex.Broker.Api.Account; current_profile and the profile actions route
/// through static helpers on Zalsabex.Client.BrokerAccount instead of members of Account.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Account
{
  /// <summary>
  /// A non-Account obj makes the cast throw InvalidCastException before the helper runs.
  /// </summary>
  public static Value property_get_current_profile(Binding binding, object obj)
  {
    return binding.MakeDynamic(Zalsabex.Client.BrokerAccount.property_get_current_profile(((Zalsabex.Broker.Api.Account)obj)));
  }
  /// <summary>
  /// The Value is coerced by the binding with Profile as the requested type and then cast. If the
  /// coerced result is not a Profile, the cast throws InvalidCastException before the helper is
  /// reached.
  /// </summary>
  public static void property_set_current_profile(Binding binding, object obj, Value val)
  {
    Zalsabex.Client.BrokerAccount.property_set_current_profile(((Zalsabex.Broker.Api.Account)obj),((Zalsabex.Broker.Api.Profile)binding.CoerceValue(val,typeof(Zalsabex.Broker.Api.Profile))));
  }
  /// <summary>
  /// The lookup matches Public or NonPublic statics with exactly the parameters Account, string,
  /// string and Action&lt;string, Profile&gt;. If the helper's signature drifts, GetMethod returns
  /// null and the array holds a null entry instead of failing here.
  /// </summary>
  public static System.Reflection.MethodBase[] method_create_profile()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.BrokerAccount).GetMethod("method_create_profile", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Account), typeof(string), typeof(string), typeof(Action<string, Zalsabex.Broker.Api.Profile>)}, null);
    return result;
  }
  /// <summary>
  /// edit takes six parameters counting the Account: three strings and a bool, then an
  /// Action&lt;string&gt; callback.
  /// </summary>
  public static System.Reflection.MethodBase[] method_edit()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.BrokerAccount).GetMethod("method_edit", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Account), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(Action<string>)}, null);
    return result;
  }
  /// <summary>
  /// method_profile_by_id and constmethod_profile_by_id both resolve the helper named
  /// constmethod_profile_by_id, so either entry reaches one implementation.
  /// </summary>
  public static System.Reflection.MethodBase[] method_profile_by_id()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    // The id is matched as the nullable Sooid?, so a helper declared with plain Sooid would not be
    // found.
    result[0] = typeof(Zalsabex.Client.BrokerAccount).GetMethod("constmethod_profile_by_id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Account), typeof(Sooid?)}, null);
    return result;
  }
  public static System.Reflection.MethodBase[] constmethod_profile_by_id()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.BrokerAccount).GetMethod("constmethod_profile_by_id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Account), typeof(Sooid?)}, null);
    return result;
  }
  /// <summary>
  /// As with profile_by_id, both stable_random_number entries point at
  /// constmethod_stable_random_number, which takes an Account and a string.
  /// </summary>
  public static System.Reflection.MethodBase[] method_stable_random_number()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.BrokerAccount).GetMethod("constmethod_stable_random_number", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Account), typeof(string)}, null);
    return result;
  }
  public static System.Reflection.MethodBase[] constmethod_stable_random_number()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.BrokerAccount).GetMethod("constmethod_stable_random_number", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Account), typeof(string)}, null);
    return result;
  }
  /// <summary>
  /// From here on, getters read Account members directly with no helper. A null obj passes the cast
  /// and then throws NullReferenceException on the member access.
  /// </summary>
  public static Value property_get_user_id(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Account)obj).UserId);
  }
  public static Value property_get_token(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Account)obj).Token);
  }
  public static Value property_get_profiles(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Account)obj).Profiles);
  }
  public static Value property_get_nag(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Account)obj).Nag);
  }
  public static Value property_get_last_name(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Account)obj).LastName);
  }
  public static Value property_get_join_mailing_list(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Account)obj).JoinMailingList);
  }
  public static Value property_get_is_burn_in(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Account)obj).IsBurnIn);
  }
  public static Value property_get_first_name(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Account)obj).FirstName);
  }
  public static Value property_get_expiring_soon(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Account)obj).ExpiringSoon);
  }
  public static Value property_get_email(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Account)obj).Email);
  }
  public static void subscribe(Binding binding, object obj)
  {
    Binding cx = binding;
    Zalsabex.Broker.Api.Account p = (Zalsabex.Broker.Api.Account)obj;
    // The helper registration with the binding's _cx comes before the Changed handler is attached,
    // and unsubscribe follows the same order.
    Zalsabex.Client.BrokerAccount.Subscribe(p,cx._cx);
    // Handler1 is an instance method on Binding that takes object. CreateDelegate binds it to cx
    // as an Action<Account>, which is allowed because Account is a reference type. If Handler1 is
    // renamed or its parameter changes, GetMethod returns null and CreateDelegate throws.
    p.Changed += (Action<Zalsabex.Broker.Api.Account>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.Account>), cx, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object)}, null));
  }
  public static void unsubscribe(Binding binding, object obj)
  {
    Binding cx = binding;
    Zalsabex.Broker.Api.Account p = (Zalsabex.Broker.Api.Account)obj;
    Zalsabex.Client.BrokerAccount.Unsubscribe(p,cx._cx);
    // A fresh delegate is built here instead of a stored one. Removal still works because
    // delegates with the same target and method compare equal, so the handler added in subscribe
    // is found.
    p.Changed -= (Action<Zalsabex.Broker.Api.Account>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.Account>), cx, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object)}, null));
  }
}
