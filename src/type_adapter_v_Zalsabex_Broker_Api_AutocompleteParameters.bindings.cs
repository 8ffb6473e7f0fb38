/// <summary>
/// Lets the Zendazo runtime read and write Zalsabex.Broker.Api.AutocompleteParameters. Terms,
/// MaxCount and IncludeHidden are plain CLR properties, assigned after CoerceValue converts the
/// runtime value. Profile is write-only here and is set through a static helper instead of a
/// property.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AutocompleteParameters
{
    public static Zendazo.Runtime.Value
    property_get_terms(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Broker.Api.AutocompleteParameters)obj).Terms);
    }

    public static Zendazo.Runtime.Value
    property_get_max_count(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Broker.Api.AutocompleteParameters)obj).MaxCount);
    }

    public static Zendazo.Runtime.Value
    property_get_include_hidden(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Broker.Api.AutocompleteParameters)obj).IncludeHidden);
    }

    public static void
    property_set_profile(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value value0)
    {
        // The profile assignment goes through
        // brooexposure_BROKERAutocompleteParameters.property_set_profile, which receives the cast
        // parameters object and the coerced Profile. This adapter has no matching getter.
        Zalsabex.Client.brooexposure_BROKERAutocompleteParameters.property_set_profile((Zalsabex.Broker.Api.AutocompleteParameters)obj, (Zalsabex.Broker.Api.Profile)binding.CoerceValue(value0, typeof(Zalsabex.Broker.Api.Profile)));
    }

    public static void
    property_set_terms(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value value0)
    {
        ((Zalsabex.Broker.Api.AutocompleteParameters)obj).Terms = (System.String)binding.CoerceValue(value0, typeof(System.String));
    }

    /// <summary>
    /// The (int) unboxing cast throws unless CoerceValue yields a boxed int. MaxCount is assigned
    /// without a range check here, so zero or negative counts pass through.
    /// </summary>
    public static void
    property_set_max_count(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value value0)
    {
        ((Zalsabex.Broker.Api.AutocompleteParameters)obj).MaxCount = (int)binding.CoerceValue(value0, typeof(int));
    }

    public static void
    property_set_include_hidden(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value value0)
    {
        ((Zalsabex.Broker.Api.AutocompleteParameters)obj).IncludeHidden = (bool)binding.CoerceValue(value0, typeof(bool));
    }
}
