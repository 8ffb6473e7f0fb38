/*
 * Gives a Binding read access to four members of an AlbumCreditsSummary: Production, CreditedOn,
 * Composers and AlsoPerformsOn, each wrapped with MakeDynamic. It also lets the binding follow
 * changes by attaching its Handler1 to the summary's Changed event in subscribe and detaching it
 * in unsubscribe. There are no setters, so the binding cannot write these values through this
 * adapter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using Zendazo;
using QuameRio;
using Zendazo.Runtime;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Client_Models_AlbumCreditsSummary
{
  public static Value property_get_production(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.AlbumCreditsSummary)__objref).Production));
  }
  public static Value property_get_credited_on(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.AlbumCreditsSummary)__objref).CreditedOn));
  }
  public static Value property_get_composers(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.AlbumCreditsSummary)__objref).Composers));
  }
  public static Value property_get_also_performs_on(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.AlbumCreditsSummary)__objref).AlsoPerformsOn));
  }
  /// <summary>
  /// Changed here is an Action&lt;AlbumCreditsSummary&gt; rather than DataSourceChangedDelegate,
  /// yet the same Handler1(object) is used. CreateDelegate throws ArgumentException if it cannot
  /// bind the two.
  /// </summary>
  public static void subscribe(Binding __binding, Object __objref) {
    ((Zalsabex.Client.Models.AlbumCreditsSummary)__objref).Changed += (Action<Zalsabex.Client.Models.AlbumCreditsSummary>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.AlbumCreditsSummary>), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
  }

  /// <summary>
  /// The freshly made delegate equals the subscribed one by target and method, which is what lets
  /// -= find and remove it.
  /// </summary>
  public static void unsubscribe(Binding __binding, Object __objref) {
    ((Zalsabex.Client.Models.AlbumCreditsSummary)__objref).Changed -= (Action<Zalsabex.Client.Models.AlbumCreditsSummary>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.AlbumCreditsSummary>), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
  }
}
