/*
 * Gives read and write access to AuxFileImageProperties. Each getter wraps one property with
 * binding.MakeDynamic. Each setter runs the incoming Value through binding.CoerceValue to the
 * property's type and casts the result before assigning. aspect_ratio is the one entry without a
 * setter, and it is computed by a static helper rather than read from the object.
 */
using System;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_AuxFileImageProperties
{
    public static Value property_get_width(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.AuxFileImageProperties)arg0 ).Width ));
    }
    /// <summary>
    /// This adapter does no range check. Whatever integer CoerceValue yields, zero or negative
    /// included, is passed straight to Width, and Height and Bpp below work the same way.
    /// </summary>
    public static void property_set_width(Binding binding, object arg0, Value arg1)
    {
            ( (Zalsabex.Broker.Api.AuxFileImageProperties)arg0 ).Width = (int)binding.CoerceValue(arg1, typeof(int));
    }
    public static Value property_get_type(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.AuxFileImageProperties)arg0 ).Type ));
    }
    /// <summary>
    /// Type is a plain string and is separate from the ImageFormat value that property_set_format
    /// assigns.
    /// </summary>
    public static void property_set_type(Binding binding, object arg0, Value arg1)
    {
            ( (Zalsabex.Broker.Api.AuxFileImageProperties)arg0 ).Type = (string)binding.CoerceValue(arg1, typeof(string));
    }
    public static Value property_get_height(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.AuxFileImageProperties)arg0 ).Height ));
    }
    public static void property_set_height(Binding binding, object arg0, Value arg1)
    {
            ( (Zalsabex.Broker.Api.AuxFileImageProperties)arg0 ).Height = (int)binding.CoerceValue(arg1, typeof(int));
    }
    public static Value property_get_format(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.AuxFileImageProperties)arg0 ).Format ));
    }
    public static void property_set_format(Binding binding, object arg0, Value arg1)
    {
            ( (Zalsabex.Broker.Api.AuxFileImageProperties)arg0 ).Format = (Zalsabex.Broker.Api.ImageFormat)binding.CoerceValue(arg1, typeof(Zalsabex.Broker.Api.ImageFormat));
    }
    public static Value property_get_bpp(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.AuxFileImageProperties)arg0 ).Bpp ));
    }
    public static void property_set_bpp(Binding binding, object arg0, Value arg1)
    {
            ( (Zalsabex.Broker.Api.AuxFileImageProperties)arg0 ).Bpp = (int)binding.CoerceValue(arg1, typeof(int));
    }
    /// <summary>
    /// The value is produced by a static helper from the cast object. There is no matching setter,
    /// so scripts can only read it.
    /// </summary>
    public static Value property_get_aspect_ratio(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( Zalsabex.Client.Models.brooexposure_BROKERAuxFileImageProperties.property_get_aspect_ratio((Zalsabex.Broker.Api.AuxFileImageProperties)arg0) ));
    }
}
