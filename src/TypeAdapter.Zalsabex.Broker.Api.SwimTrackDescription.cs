/*
 * Adapts SwimTrackDescription for the Zendazo runtime. Its title, performer list and album can
 * each be read, wrapped by the binding's MakeDynamic. Each can also be written after CoerceValue
 * converts the incoming Value to the declared type. The album is itself a SwimAlbumDescription,
 * which has its own adapter in this code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_SwimTrackDescription {
        public static Zendazo.Runtime.Value property_get_title(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.SwimTrackDescription)_this).Title);
        }
        public static void property_set_title(Zendazo.Runtime.Binding src, object _this, Zendazo.Runtime.Value value)
        {
            ((global::Zalsabex.Broker.Api.SwimTrackDescription)_this).Title = (System.String)src.CoerceValue(value, typeof(System.String));
        }
        public static Zendazo.Runtime.Value property_get_main_performers(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.SwimTrackDescription)_this).MainPerformers);
        }
        public static void property_set_main_performers(Zendazo.Runtime.Binding src, object _this, Zendazo.Runtime.Value value)
        {
            ((global::Zalsabex.Broker.Api.SwimTrackDescription)_this).MainPerformers = (System.Collections.Generic.IList<System.String>)src.CoerceValue(value, typeof(System.Collections.Generic.IList<System.String>));
        }
        /// <summary>
        /// Reading Album passes the nested SwimAlbumDescription object to MakeDynamic as is; this
        /// adapter makes no copy of it.
        /// </summary>
        public static Zendazo.Runtime.Value property_get_album(Zendazo.Runtime.Binding src, object _this)
        {
            return src.MakeDynamic(((global::Zalsabex.Broker.Api.SwimTrackDescription)_this).Album);
        }
        /// <summary>
        /// The reference cast lets a null result through and throws InvalidCastException for any
        /// object that is not a SwimAlbumDescription.
        /// </summary>
        public static void property_set_album(Zendazo.Runtime.Binding src, object _this, Zendazo.Runtime.Value value)
        {
            ((global::Zalsabex.Broker.Api.SwimTrackDescription)_this).Album = (global::Zalsabex.Broker.Api.SwimAlbumDescription)src.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.SwimAlbumDescription));
        }
}
