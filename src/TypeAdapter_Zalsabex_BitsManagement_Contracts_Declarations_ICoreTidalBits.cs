/*
 * Exposes eight ICoreTidalBits properties as Value results. Each getter casts the object argument
 * to ICoreTidalBits, reads one property and converts it with the supplied binding's MakeDynamic.
 * The class holds no fields, so results reflect the receiver at the moment of the call.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_ICoreTidalBits
{
    /// <summary>
    /// Receivers that are not ICoreTidalBits fail the cast with InvalidCastException. A null
    /// receiver fails with NullReferenceException on the property access.
    /// </summary>
    public static Value property_get_UsePersonalizedSuggestions(Binding lbinding, object @this) => lbinding.MakeDynamic(((ICoreTidalBits)@this).UsePersonalizedSuggestions);
    public static Value property_get_UseMax(Binding lbinding, object @this) => lbinding.MakeDynamic(((ICoreTidalBits)@this).UseMax);
    public static Value property_get_ShowUserfeedPlaylists(Binding lbinding, object @this) => lbinding.MakeDynamic(((ICoreTidalBits)@this).ShowUserfeedPlaylists);
    public static Value property_get_ShowRecentlyUpdatedPlaylists(Binding lbinding, object @this) => lbinding.MakeDynamic(((ICoreTidalBits)@this).ShowRecentlyUpdatedPlaylists);
    public static Value property_get_ShowHiresPlaylists(Binding lbinding, object @this) => lbinding.MakeDynamic(((ICoreTidalBits)@this).ShowHiresPlaylists);
    public static Value property_get_RefreshTokenAfterError(Binding lbinding, object @this) => lbinding.MakeDynamic(((ICoreTidalBits)@this).RefreshTokenAfterError);
    public static Value property_get_OptimizedPlaylistSyncing(Binding lbinding, object @this) => lbinding.MakeDynamic(((ICoreTidalBits)@this).OptimizedPlaylistSyncing);
    public static Value property_get_ClientVersion(Binding lbinding, object @this) => lbinding.MakeDynamic(((ICoreTidalBits)@this).ClientVersion);
}
