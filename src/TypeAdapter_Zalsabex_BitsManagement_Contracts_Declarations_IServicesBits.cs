/*
 * Exposes nineteen IServicesBits properties, mostly base URLs, as Value results. Each getter casts
 * the object receiver to IServicesBits, reads one property and converts it with the binding's
 * MakeDynamic. Nothing is cached, so a changed property shows up on the next call.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IServicesBits
{
    /// <summary>
    /// AudioAnalysisMinversion is passed on as read; no version comparison happens in this adapter.
    /// </summary>
    public static Value property_get_AudioAnalysisMinversion(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).AudioAnalysisMinversion);
    public static Value property_get_DropsindalriVikUrl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).DropsindalriVikUrl);
    /// <summary>
    /// DiscoveryserviceBaseUrl and DiscoverserviceBaseUrl have nearly identical names but are
    /// separate properties with separate getters. Swapping one for the other silently reads the
    /// other setting.
    /// </summary>
    public static Value property_get_DiscoveryserviceBaseUrl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).DiscoveryserviceBaseUrl);
    /// <summary>
    /// Each URL getter returns the string as the property gives it. No scheme, trailing-slash or
    /// emptiness check is made here, so joining paths is left to callers.
    /// </summary>
    public static Value property_get_OauthcbBaseUrl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).OauthcbBaseUrl);
    public static Value property_get_InternetradioserviceBaseUrl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).InternetradioserviceBaseUrl);
    public static Value property_get_BrowseserviceBaseUrl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).BrowseserviceBaseUrl);
    public static Value property_get_DiscoverserviceBaseUrl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).DiscoverserviceBaseUrl);
    public static Value property_get_SearchserviceBaseUrl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).SearchserviceBaseUrl);
    public static Value property_get_KkboxserviceBaseUrl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).KkboxserviceBaseUrl);
    public static Value property_get_TidalserviceBaseUrl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).TidalserviceBaseUrl);
    public static Value property_get_QobuzserviceBaseUrl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).QobuzserviceBaseUrl);
    public static Value property_get_MetadatatextserviceBaseUrl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).MetadatatextserviceBaseUrl);
    public static Value property_get_Metadataservice2BaseUrl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).Metadataservice2BaseUrl);
    public static Value property_get_SwimBaseUrl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).SwimBaseUrl);
    public static Value property_get_ImagecacheBaseUrl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).ImagecacheBaseUrl);
    public static Value property_get_IdentifierBaseUrl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).IdentifierBaseUrl);
    public static Value property_get_MetadataBaseUrl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).MetadataBaseUrl);
    public static Value property_get_DottraceuploadproxyBaseUrl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).DottraceuploadproxyBaseUrl);
    /// <summary>
    /// MetadataEnv sits among the URLs but is read the same way: one cast, one property read, one
    /// MakeDynamic call.
    /// </summary>
    public static Value property_get_MetadataEnv(Binding lbinding, object @this) => lbinding.MakeDynamic(((IServicesBits)@this).MetadataEnv);
}
