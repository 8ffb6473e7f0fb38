/*
 * Exposes seven IBrokerEssentialsBits properties as Value results. Each static getter casts the
 * untyped receiver to the interface, reads one property and hands it to the binding's MakeDynamic.
 * The class keeps no state, so every call reads the property afresh.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IBrokerEssentialsBits
{
    /// <summary>
    /// A receiver that does not implement IBrokerEssentialsBits throws InvalidCastException at the
    /// cast. A null receiver passes the cast and then throws NullReferenceException on the property
    /// read.
    /// </summary>
    public static Value property_get_Timing(Binding lbinding, object @this) => lbinding.MakeDynamic(((IBrokerEssentialsBits)@this).Timing);
    public static Value property_get_ForceForyou(Binding lbinding, object @this) => lbinding.MakeDynamic(((IBrokerEssentialsBits)@this).ForceForyou);
    public static Value property_get_EngagementPlays(Binding lbinding, object @this) => lbinding.MakeDynamic(((IBrokerEssentialsBits)@this).EngagementPlays);
    public static Value property_get_CreateMaxTracks(Binding lbinding, object @this) => lbinding.MakeDynamic(((IBrokerEssentialsBits)@this).CreateMaxTracks);
    public static Value property_get_CollectionRegion(Binding lbinding, object @this) => lbinding.MakeDynamic(((IBrokerEssentialsBits)@this).CollectionRegion);
    public static Value property_get_PopularCount(Binding lbinding, object @this) => lbinding.MakeDynamic(((IBrokerEssentialsBits)@this).PopularCount);
    public static Value property_get_Enable(Binding lbinding, object @this) => lbinding.MakeDynamic(((IBrokerEssentialsBits)@this).Enable);
}
