/*
 * Makes the title and composer list of a SwimWorkDescription readable and writable from the
 * Zendazo runtime. Reads are wrapped by the binding's MakeDynamic, and writes are converted
 * through CoerceValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_SwimWorkDescription {
        public static Zendazo.Runtime.Value property_get_title(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.SwimWorkDescription)_this).Title);
        }
        public static void property_set_title(Zendazo.Runtime.Binding src, object _this, Zendazo.Runtime.Value value)
        {
            ((global::Zalsabex.Broker.Api.SwimWorkDescription)_this).Title = (System.String)src.CoerceValue(value, typeof(System.String));
        }
        public static Zendazo.Runtime.Value property_get_composers(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.SwimWorkDescription)_this).Composers);
        }
        /// <summary>
        /// The coerced object must implement IList&lt;String&gt;; null passes the cast and is
        /// assigned.
        /// </summary>
        public static void property_set_composers(Zendazo.Runtime.Binding src, object _this, Zendazo.Runtime.Value value)
        {
            ((global::Zalsabex.Broker.Api.SwimWorkDescription)_this).Composers = (System.Collections.Generic.IList<System.String>)src.CoerceValue(value, typeof(System.Collections.Generic.IList<System.String>));
        }
}
