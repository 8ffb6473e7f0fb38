namespace QuameRio.WebView.BitsEditor;

/// <summary>
/// One raw-Bits layer as the editor panel holds it: where its content came from and what
/// it created, as decoded JSON for display and later re-encoding.
/// </summary>
public sealed record BitsLayer
{
    /// <summary>
    /// Where this layer's content came from; "default" when nothing set it.
    /// </summary>
    public string Provenance { get; init; } = "default";
    // The decoded JSON of this layer's Bits data. Empty string means no layer content yet.
    public string ValueJson { get; init; } = "";
}
