/*
 * Gives the Zendazo runtime read and write access to the properties of PlayFeedback. Each getter
 * wraps the current value with the binding's MakeDynamic. Each setter asks CoerceValue to convert
 * the incoming Value to the property's declared type, then casts and assigns the result. No
 * methods or events are exposed.
 */
using System;
using System.Dynamic;
using System.Linq.Expressions;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_PlayFeedback {
        public static Zendazo.Runtime.Value property_get_item_count_limit(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.PlayFeedback)_this).ItemCountLimit);
        }
        /// <summary>
        /// The coerced result is unboxed to Int32. A null result throws NullReferenceException, and
        /// a boxed value of another type, such as a long, throws InvalidCastException; CoerceValue
        /// must therefore return a boxed int exactly.
        /// </summary>
        public static void property_set_item_count_limit(Zendazo.Runtime.Binding src, object _this, Zendazo.Runtime.Value value)
        {
            ((global::Zalsabex.Broker.Api.PlayFeedback)_this).ItemCountLimit = (System.Int32)src.CoerceValue(value, typeof(System.Int32));
        }
        public static Zendazo.Runtime.Value property_get_item_count(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.PlayFeedback)_this).ItemCount);
        }
        public static void property_set_item_count(Zendazo.Runtime.Binding src, object _this, Zendazo.Runtime.Value value)
        {
            ((global::Zalsabex.Broker.Api.PlayFeedback)_this).ItemCount = (System.Int32)src.CoerceValue(value, typeof(System.Int32));
        }
        public static Zendazo.Runtime.Value property_get_did_limit_item_count(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.PlayFeedback)_this).DidLimitItemCount);
        }
        /// <summary>
        /// The same unboxing rule holds for Boolean: only a boxed bool succeeds, and null throws.
        /// </summary>
        public static void property_set_did_limit_item_count(Zendazo.Runtime.Binding src, object _this, Zendazo.Runtime.Value value)
        {
            ((global::Zalsabex.Broker.Api.PlayFeedback)_this).DidLimitItemCount = (System.Boolean)src.CoerceValue(value, typeof(System.Boolean));
        }
        public static Zendazo.Runtime.Value property_get_action(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.PlayFeedback)_this).Action);
        }
        /// <summary>
        /// Unboxing to the PlayAction enum accepts a boxed PlayAction or a boxed value of its
        /// underlying integer type. Any other result throws InvalidCastException.
        /// </summary>
        public static void property_set_action(Zendazo.Runtime.Binding src, object _this, Zendazo.Runtime.Value value)
        {
            ((global::Zalsabex.Broker.Api.PlayFeedback)_this).Action = (global::Zalsabex.Broker.Api.PlayAction)src.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.PlayAction));
        }
}
