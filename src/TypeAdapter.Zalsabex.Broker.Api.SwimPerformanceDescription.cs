/*
 * Exposes the work and the main-performer list of a SwimPerformanceDescription to the Zendazo
 * runtime as readable and writable properties, using the binding's MakeDynamic on reads and
 * CoerceValue on writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_SwimPerformanceDescription {
        public static Zendazo.Runtime.Value property_get_work(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.SwimPerformanceDescription)_this).Work);
        }
        /// <summary>
        /// Work is a nested SwimWorkDescription, so the coerced object must be that type or null.
        /// The whole object is assigned, not its fields one by one.
        /// </summary>
        public static void property_set_work(Zendazo.Runtime.Binding src, object _this, Zendazo.Runtime.Value value)
        {
            ((global::Zalsabex.Broker.Api.SwimPerformanceDescription)_this).Work = (global::Zalsabex.Broker.Api.SwimWorkDescription)src.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.SwimWorkDescription));
        }
        public static Zendazo.Runtime.Value property_get_main_performers(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.SwimPerformanceDescription)_this).MainPerformers);
        }
        /// <summary>
        /// Any result implementing IList&lt;String&gt; is accepted; anything else throws
        /// InvalidCastException.
        /// </summary>
        public static void property_set_main_performers(Zendazo.Runtime.Binding src, object _this, Zendazo.Runtime.Value value)
        {
            ((global::Zalsabex.Broker.Api.SwimPerformanceDescription)_this).MainPerformers = (System.Collections.Generic.IList<System.String>)src.CoerceValue(value, typeof(System.Collections.Generic.IList<System.String>));
        }
}
