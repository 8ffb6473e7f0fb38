/// <summary>
/// Exposes IncludeHidden of Zalsabex.Broker.Api.GetGenreParameters to the Zendazo runtime for both
/// reading and writing.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_GetGenreParameters
{
    public static Zendazo.Runtime.Value
    property_get_include_hidden(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Broker.Api.GetGenreParameters)obj).IncludeHidden);
    }

    /// <summary>
    /// The (bool) unboxing cast throws unless CoerceValue returns a boxed bool.
    /// </summary>
    public static void
    property_set_include_hidden(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value value0)
    {
        ((Zalsabex.Broker.Api.GetGenreParameters)obj).IncludeHidden = (bool)binding.CoerceValue(value0, typeof(bool));
    }
}
