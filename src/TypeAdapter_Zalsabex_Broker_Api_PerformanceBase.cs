/*
 * Lets the Zendazo runtime read a performance's source, id and broker. Each getter casts its
 * argument to PerformanceBase, so any subclass instance is accepted, and boxes the value for
 * MakeDynamic.
 */
using Zendazo.Runtime;

/// <summary>
/// Read-only identity fields shared by all performance objects.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PerformanceBase
{
    public static Value property_get_source(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.PerformanceBase)arg0 ).Source ));
    }
    public static Value property_get_performance_id(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.PerformanceBase)arg0 ).PerformanceId ));
    }
    public static Value property_get_broker(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.PerformanceBase)arg0 ).Broker ));
    }
}
