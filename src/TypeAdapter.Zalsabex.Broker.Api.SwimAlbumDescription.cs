/*
 * Lets the Zendazo runtime read and assign the title, the performer string and the performer list
 * of a SwimAlbumDescription. Values that are read are wrapped with the binding's MakeDynamic.
 * Values that are written pass through CoerceValue with the target type and are then cast.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_SwimAlbumDescription {
        public static Zendazo.Runtime.Value property_get_title(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.SwimAlbumDescription)_this).Title);
        }
        /// <summary>
        /// Casting the coerced result to String is a reference cast: null is assigned as is, while
        /// a non-string result throws InvalidCastException.
        /// </summary>
        public static void property_set_title(Zendazo.Runtime.Binding src, object _this, Zendazo.Runtime.Value value)
        {
            ((global::Zalsabex.Broker.Api.SwimAlbumDescription)_this).Title = (System.String)src.CoerceValue(value, typeof(System.String));
        }
        public static Zendazo.Runtime.Value property_get_performed_by(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.SwimAlbumDescription)_this).PerformedBy);
        }
        public static void property_set_performed_by(Zendazo.Runtime.Binding src, object _this, Zendazo.Runtime.Value value)
        {
            ((global::Zalsabex.Broker.Api.SwimAlbumDescription)_this).PerformedBy = (System.String)src.CoerceValue(value, typeof(System.String));
        }
        public static Zendazo.Runtime.Value property_get_main_performers(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.SwimAlbumDescription)_this).MainPerformers);
        }
        /// <summary>
        /// The result must implement IList&lt;String&gt; or the cast throws InvalidCastException; a
        /// null result passes the cast and is assigned.
        /// </summary>
        public static void property_set_main_performers(Zendazo.Runtime.Binding src, object _this, Zendazo.Runtime.Value value)
        {
            ((global::Zalsabex.Broker.Api.SwimAlbumDescription)_this).MainPerformers = (System.Collections.Generic.IList<System.String>)src.CoerceValue(value, typeof(System.Collections.Generic.IList<System.String>));
        }
}
