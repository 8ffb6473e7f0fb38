namespace Zalsabex.BitsManagement.Editor;

/// <summary>
/// Scope → (remote, appliance) targets; a scope not listed here throws
/// rather than fall through into an unrelated target.
/// </summary>
public static class BitsEditTargets
{
    /// <summary>
    /// Any int can be cast to BitsEditorScope, so the discard arm also catches undefined numeric
    /// values.
    /// </summary>
    public static (bool Remote, bool Appliance) For(BitsEditorScope scope) => scope switch
    {
        BitsEditorScope.Remote => (true, false),
        BitsEditorScope.Appliance => (false, true),
        BitsEditorScope.Both => (true, true),
        _ => throw new ArgumentOutOfRangeException(nameof(scope), scope, "unknown edit scope"),
    };
}
