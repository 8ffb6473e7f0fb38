namespace QuameRio.WebView;

/// <summary>
/// What a web view does with a navigation away from its trusted origins: load it in place, hand it
/// to the OS, or drop it. Deny, Cancel and Block are one decision under the names its callers use.
/// </summary>
public enum ExternalNavigationPolicy
{
    Allow = 0,
    AllowInPlace = Allow,
    OpenExternal = 1,
    Deny = 2,
    Cancel = Deny,
    Block = Deny,
}
