/*
 * Declares the reach and reset enums and the two contracts behind the bits editor: a source that
 * publishes snapshots, writes or clears overrides and signals changes, and a transport that
 * answers verb requests with frames.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Editor;

/// <summary>
/// A view's reach.
/// </summary>
public enum BitsEditorScope
{
    Remote,
    Appliance,
    Both,
}

public enum BitsResetScope
{
    Bit,
    Subtree,
    System,
}

public interface IBitsEditorSource
{
    BitsScopeSnapshot Read();

    void SetOverride(string path, object value, System.Action<bool> done = null);

    bool StoresOverrides { get; }

    System.Collections.Generic.IReadOnlyList<string> ClearOverride(string path, bool subtree, System.Action<bool> done = null);

    System.IDisposable Subscribe(System.Action onChanged);
}

public interface IBitsRemoteTransport
{
    /// <summary>
    /// onFrame can fire several times per request; callers act only once a frame is final.
    /// </summary>
    void Request(string verb, Base.JDictionary body, System.Action<BitsRemoteFrame> onFrame);
}
