/*
 * Exposes WorkBase's WorkId, Source and Broker as read-only values, and offers
 * generate_bookmark_id as a reflected method handle.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_WorkBase
{
    public static Value property_get_work_id(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkBase)arg0 ).WorkId ));
    }
    public static Value property_get_source(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkBase)arg0 ).Source ));
    }
    public static Value property_get_broker(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkBase)arg0 ).Broker ));
    }
    /// <summary>
    /// Returns a one-element array holding the static (WorkBase, Action&lt;string&gt;) helper,
    /// found by exact signature on brooexposure_BROKERWorkBase. Whoever invokes it must supply both
    /// the WorkBase and an Action&lt;string&gt;. If no such overload exists, the element is null.
    /// </summary>
    public static MethodBase[] method_generate_bookmark_id()
    {
            return new MethodBase[] {
                typeof(Zalsabex.Client.Models.brooexposure_BROKERWorkBase).GetMethod("method_generate_bookmark_id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static
                    , null
                    , new System.Type[]{ typeof(Zalsabex.Broker.Api.WorkBase), typeof(Action<string>) }
                    , null
                )
            };
    }
}
