/*
 * Exposes the Summary and Details lists of an Instrumentation, both for reading and for
 * replacement.
 */
using System.Collections.Generic;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_Instrumentation
{
    public static Value property_get_summary(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.Instrumentation)arg0 ).Summary ));
    }
    public static Value property_get_details(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.Instrumentation)arg0 ).Details ));
    }
    /// <summary>
    /// Assignment replaces the whole list reference with what CoerceValue produces for
    /// IList&lt;InstrumentationElement&gt;. A result that is not such a list makes the cast throw,
    /// and a null result is assigned as null.
    /// </summary>
    public static void property_set_summary(Binding binding, object arg0, Value arg1)
    {
            ( (Zalsabex.Broker.Api.Instrumentation)arg0 ).Summary = (IList<Zalsabex.Broker.Api.InstrumentationElement>)binding.CoerceValue(arg1, typeof(IList<Zalsabex.Broker.Api.InstrumentationElement>));
    }
    /// <summary>
    /// Follows the same rule as property_set_summary, applied to Details.
    /// </summary>
    public static void property_set_details(Binding binding, object arg0, Value arg1)
    {
            ( (Zalsabex.Broker.Api.Instrumentation)arg0 ).Details = (IList<Zalsabex.Broker.Api.InstrumentationElement>)binding.CoerceValue(arg1, typeof(IList<Zalsabex.Broker.Api.InstrumentationElement>));
    }
}
