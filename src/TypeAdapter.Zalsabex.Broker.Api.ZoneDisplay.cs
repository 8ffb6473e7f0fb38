/*
 * Adapts ZoneDisplay for the Zendazo runtime in three ways. Its properties (type, product, name,
 * the two enable flags with their support flags, and the zone values) are read-only here, each
 * wrapped by the binding's MakeDynamic. Operations that change the display are found by reflection
 * as static methods of brooexposure_BROKERZoneDisplay that take the display first and an
 * Action<String> last. A subscribe and unsubscribe pair attaches the binding's Handler1(object) to
 * the display's Changed event, and it must be called with the same binding to detach it.
 */
using System;
using System.Dynamic;
using System.Linq.Expressions;
using System.Reflection;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_ZoneDisplay {
        /// <summary>
        /// Every getter casts _this to ZoneDisplay first. Another type throws InvalidCastException,
        /// and a null _this passes the cast but throws NullReferenceException on the read.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.ZoneDisplay)_this).Type);
        }
        /// <summary>
        /// The support flags are read separately from IsEnabled and EnableLyrics; this adapter does
        /// not check one against the other.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_supports_is_enabled(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.ZoneDisplay)_this).SupportsIsEnabled);
        }
        public static Zendazo.Runtime.Value property_get_supports_enable_lyrics(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.ZoneDisplay)_this).SupportsEnableLyrics);
        }
        public static Zendazo.Runtime.Value property_get_product(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.ZoneDisplay)_this).Product);
        }
        public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.ZoneDisplay)_this).Name);
        }
        public static Zendazo.Runtime.Value property_get_is_enabled(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.ZoneDisplay)_this).IsEnabled);
        }
        public static Zendazo.Runtime.Value property_get_enable_lyrics(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.ZoneDisplay)_this).EnableLyrics);
        }
        /// <summary>
        /// Zone-related values are passed to MakeDynamic as they are; this adapter does no copying
        /// or conversion.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_automatic_zones(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.ZoneDisplay)_this).AutomaticZones);
        }
        public static Zendazo.Runtime.Value property_get_active_zone(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.ZoneDisplay)_this).ActiveZone);
        }
        /// <summary>
        /// Each method_ function returns a one-element array holding the MethodBase found by exact
        /// parameter types among public and non-public statics. If the signature on
        /// brooexposure_BROKERZoneDisplay changes, that element is null instead of an exception
        /// being thrown here. Nothing is cached, so the lookup runs again on every call.
        /// </summary>
        public static System.Reflection.MethodBase[] method_set_enable_lyrics()
        {
            return new MethodBase[] {
                            typeof(global::Zalsabex.Client.Models.brooexposure_BROKERZoneDisplay).GetMethod("method_set_enable_lyrics", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.ZoneDisplay), typeof(System.Boolean), typeof(global::System.Action<System.String>) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// Matches the same parameter shape as method_set_enable_lyrics: the display, a Boolean and
        /// an Action&lt;String&gt;.
        /// </summary>
        public static System.Reflection.MethodBase[] method_set_is_enabled()
        {
            return new MethodBase[] {
                            typeof(global::Zalsabex.Client.Models.brooexposure_BROKERZoneDisplay).GetMethod("method_set_is_enabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.ZoneDisplay), typeof(System.Boolean), typeof(global::System.Action<System.String>) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// Here the middle parameter is a String rather than a Boolean.
        /// </summary>
        public static System.Reflection.MethodBase[] method_set_name()
        {
            return new MethodBase[] {
                            typeof(global::Zalsabex.Client.Models.brooexposure_BROKERZoneDisplay).GetMethod("method_set_name", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.ZoneDisplay), typeof(System.String), typeof(global::System.Action<System.String>) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// Add and remove both match a Zone as the middle parameter, so the two lookups differ only
        /// in method name.
        /// </summary>
        public static System.Reflection.MethodBase[] method_add_automatic_zone()
        {
            return new MethodBase[] {
                            typeof(global::Zalsabex.Client.Models.brooexposure_BROKERZoneDisplay).GetMethod("method_add_automatic_zone", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.ZoneDisplay), typeof(global::Zalsabex.Broker.Api.Zone), typeof(global::System.Action<System.String>) }, new ParameterModifier[] {}),
            };
        }
        public static System.Reflection.MethodBase[] method_remove_automatic_zone()
        {
            return new MethodBase[] {
                            typeof(global::Zalsabex.Client.Models.brooexposure_BROKERZoneDisplay).GetMethod("method_remove_automatic_zone", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.ZoneDisplay), typeof(global::Zalsabex.Broker.Api.Zone), typeof(global::System.Action<System.String>) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// Deactivate is the only lookup with no middle parameter: just the display and the
        /// Action&lt;String&gt;.
        /// </summary>
        public static System.Reflection.MethodBase[] method_deactivate()
        {
            return new MethodBase[] {
                            typeof(global::Zalsabex.Client.Models.brooexposure_BROKERZoneDisplay).GetMethod("method_deactivate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.ZoneDisplay), typeof(global::System.Action<System.String>) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// Activate matches the same types as add and remove: the display, a Zone and an
        /// Action&lt;String&gt;.
        /// </summary>
        public static System.Reflection.MethodBase[] method_activate()
        {
            return new MethodBase[] {
                            typeof(global::Zalsabex.Client.Models.brooexposure_BROKERZoneDisplay).GetMethod("method_activate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(global::Zalsabex.Broker.Api.ZoneDisplay), typeof(global::Zalsabex.Broker.Api.Zone), typeof(global::System.Action<System.String>) }, new ParameterModifier[] {}),
            };
        }
        /// <summary>
        /// CreateDelegate closes the delegate over src and binds Handler1's object parameter to
        /// Action&lt;ZoneDisplay&gt;. If no Handler1(object) is found, GetMethod returns null and
        /// CreateDelegate throws. Each call adds another handler, so repeated subscribes cause
        /// repeated invocations.
        /// </summary>
        public static void subscribe(Zendazo.Runtime.Binding src, object _this)
        {
            ((global::Zalsabex.Broker.Api.ZoneDisplay)_this).Changed += (global::System.Action<global::Zalsabex.Broker.Api.ZoneDisplay>)Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.ZoneDisplay>), src, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, System.Type.DefaultBinder, new System.Type[] { typeof(object) }, null));
        }
        /// <summary>
        /// The new delegate equals the subscribed one only when target and method match, so a
        /// different Binding instance leaves the original handler attached. Removing a handler that
        /// was never added does nothing.
        /// </summary>
        public static void unsubscribe(Zendazo.Runtime.Binding src, object _this)
        {
            ((global::Zalsabex.Broker.Api.ZoneDisplay)_this).Changed -= (global::System.Action<global::Zalsabex.Broker.Api.ZoneDisplay>)Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.ZoneDisplay>), src, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, System.Type.DefaultBinder, new System.Type[] { typeof(object) }, null));
        }
}
