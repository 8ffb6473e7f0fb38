/// <summary>
/// Gives the Zendazo runtime read and write access to a Credit's Type, Role and Performer, using
/// the model's own property names directly. Getters wrap each value with the binding's MakeDynamic.
/// Setters convert the incoming Value with CoerceValue to CreditType, string or PerformerLite, then
/// cast and assign.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Credit
{
    public static Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Broker.Api.Credit)obj).Type);
    }

    public static Zendazo.Runtime.Value property_get_role(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Broker.Api.Credit)obj).Role);
    }

    public static Zendazo.Runtime.Value property_get_performer(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Broker.Api.Credit)obj).Performer);
    }

    public static void property_set_type(Zendazo.Runtime.Binding self, object obj, Zendazo.Runtime.Value val)
    {
        ((Zalsabex.Broker.Api.Credit)obj).Type = ((Zalsabex.Broker.Api.CreditType)self.CoerceValue(val, typeof(Zalsabex.Broker.Api.CreditType)));
    }

    /// <summary>
    /// string is a reference type, so a null from CoerceValue clears Role rather than throwing.
    /// </summary>
    public static void property_set_role(Zendazo.Runtime.Binding self, object obj, Zendazo.Runtime.Value val)
    {
        ((Zalsabex.Broker.Api.Credit)obj).Role = ((string)self.CoerceValue(val, typeof(string)));
    }

    public static void property_set_performer(Zendazo.Runtime.Binding self, object obj, Zendazo.Runtime.Value val)
    {
        ((Zalsabex.Broker.Api.Credit)obj).Performer = ((Zalsabex.Broker.Api.PerformerLite)self.CoerceValue(val, typeof(Zalsabex.Broker.Api.PerformerLite)));
    }
}
