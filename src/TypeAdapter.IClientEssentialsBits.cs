/*
 * Exposes five properties of an IClientEssentialsBits object to the Zendazo runtime: each getter
 * casts the untyped receiver to the interface, reads one property and returns what
 * binding.MakeDynamic builds from that value.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

/// TypeAdapter impl for IClientEssentialsBits (interface).
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IClientEssentialsBits
{
    public static Value property_get_StripForyou(Binding binding, object receiver)
    {
        // The cast throws InvalidCastException when the receiver does not implement
        // IClientEssentialsBits. A null receiver passes the cast and then fails on the property
        // read with NullReferenceException.
        var typed = (IClientEssentialsBits)receiver;
        return binding.MakeDynamic(typed.StripForyou);
    }

    public static Value property_get_RevealMs(Binding binding, object receiver)
    {
        var typed = (IClientEssentialsBits)receiver;
        return binding.MakeDynamic(typed.RevealMs);
    }

    public static Value property_get_MinStripCards(Binding binding, object receiver)
    {
        var typed = (IClientEssentialsBits)receiver;
        return binding.MakeDynamic(typed.MinStripCards);
    }

    public static Value property_get_CountPollWindowMs(Binding binding, object receiver)
    {
        var typed = (IClientEssentialsBits)receiver;
        return binding.MakeDynamic(typed.CountPollWindowMs);
    }

    public static Value property_get_CountPollMs(Binding binding, object receiver)
    {
        var typed = (IClientEssentialsBits)receiver;
        return binding.MakeDynamic(typed.CountPollMs);
    }
}
