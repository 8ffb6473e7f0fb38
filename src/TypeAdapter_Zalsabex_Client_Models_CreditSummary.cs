/*
 * Gives a Binding read-only access to a CreditSummary's Types, Tracks, Roles and Performer, each
 * returned through MakeDynamic. It offers no setters and no subscribe or unsubscribe.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Zendazo;
using QuameRio;
using Zendazo.Runtime;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Client_Models_CreditSummary
{
  /// <summary>
  /// A null or wrongly typed __objref makes the cast or the member read throw.
  /// </summary>
  public static Value property_get_types(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.CreditSummary)__objref).Types));
  }
  public static Value property_get_tracks(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.CreditSummary)__objref).Tracks));
  }
  public static Value property_get_roles(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.CreditSummary)__objref).Roles));
  }
  public static Value property_get_performer(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.CreditSummary)__objref).Performer));
  }
}
