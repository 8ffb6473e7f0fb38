/*
 * Adapter for ContentLocation. relative_path and location_id can be read and written through
 * MakeDynamic and CoerceValue. location is read-only and is computed by
 * brooexposure_BROKERContentLocation.property_get_location from the cast object.
 */
using System;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_ContentLocation
{
    public static Value property_get_relative_path(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.ContentLocation)arg0 ).RelativePath ));
    }
    public static void property_set_relative_path(Binding binding, object arg0, Value arg1)
    {
            ( (Zalsabex.Broker.Api.ContentLocation)arg0 ).RelativePath = (string)binding.CoerceValue(arg1, typeof(string));
    }
    public static Value property_get_location(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( Zalsabex.Client.brooexposure_BROKERContentLocation.property_get_location((Zalsabex.Broker.Api.ContentLocation)arg0) ));
    }
    public static Value property_get_location_id(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.ContentLocation)arg0 ).LocationId ));
    }
    /// <summary>
    /// The incoming Value has to coerce to a Guid. The unboxing cast fails on anything else
    /// CoerceValue returns, including null.
    /// </summary>
    public static void property_set_location_id(Binding binding, object arg0, Value arg1)
    {
            ( (Zalsabex.Broker.Api.ContentLocation)arg0 ).LocationId = (Guid)binding.CoerceValue(arg1, typeof(Guid));
    }
}
