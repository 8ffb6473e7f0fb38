/*
 * Exposes a DspPreset to the Zendazo runtime through static functions that each take the Binding
 * and an untyped instance. One function reads Name through the binding's MakeDynamic. A
 * subscribe/unsubscribe pair attaches the binding's Handler1(object) method to the preset's
 * Changed event.
 */
using System;
using System.Dynamic;
using System.Linq.Expressions;
using System.Reflection;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_DspPreset {
        public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.DspPreset)_this).Name);
        }
        /// <summary>
        /// Builds a delegate closed over src that calls src.Handler1. An Action&lt;DspPreset&gt;
        /// can be bound to that object parameter because a DspPreset is accepted as object. Calling
        /// this twice adds the handler twice.
        /// </summary>
        public static void subscribe(Zendazo.Runtime.Binding src, object _this)
        {
            ((global::Zalsabex.Broker.Api.DspPreset)_this).Changed += (global::System.Action<global::Zalsabex.Broker.Api.DspPreset>)Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.DspPreset>), src, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, System.Type.DefaultBinder, new System.Type[] { typeof(object) }, null));
        }
        /// <summary>
        /// A newly built delegate removes the earlier one because delegate equality compares target
        /// and method, so this must get the same Binding instance that was passed to subscribe.
        /// </summary>
        public static void unsubscribe(Zendazo.Runtime.Binding src, object _this)
        {
            ((global::Zalsabex.Broker.Api.DspPreset)_this).Changed -= (global::System.Action<global::Zalsabex.Broker.Api.DspPreset>)Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.DspPreset>), src, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, System.Type.DefaultBinder, new System.Type[] { typeof(object) }, null));
        }
}
