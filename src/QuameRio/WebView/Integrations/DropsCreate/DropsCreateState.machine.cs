
namespace QuameRio.WebView.Integrations.DropsCreate;

/// <summary>
/// Cursor onto one track of Tracks, addressed by zalsabexTrackId. Each edit swaps in a new root record
/// rather than mutating the list, so the change lands on the transaction.
/// </summary>
public readonly ref struct DropsCreateState_Tracks_ItemCursor
{
    private readonly StateTxn<DropsCreateState> __t;
    private readonly string __key;
    internal DropsCreateState_Tracks_ItemCursor(StateTxn<DropsCreateState> t, string key) { __t = t; __key = key; }

    // Edit the whole item in place (loop or match bodies compose naturally).
    public void Update(System.Func<DropsGapTrack, DropsGapTrack> op)
    {
        var k = __key;
        var list = __t.Root.Tracks;
        // Only the first match is edited. On a duplicate id later copies stay as they are, and a
        // null zalsabexTrackId in the list throws here.
        var i = list.FindIndex(e => e.zalsabexTrackId.Equals(k));
        // A key with no matching track is a silent no-op, and op is never called then.
        if (i >= 0) __t.Root = __t.Root with { Tracks = list.SetItem(i, op(list[i])) };
    }

    // Upsert by zalsabexTrackId (replaces the whole item when present).
    public void Set(DropsGapTrack value)
    {
        var k = __key;
        var list = __t.Root.Tracks;
        var i = list.FindIndex(e => e.zalsabexTrackId.Equals(k));
        // A missing key appends at the end, so insertion order follows first Set. The value's own
        // zalsabexTrackId is not checked against the key.
        __t.Root = __t.Root with { Tracks = i >= 0 ? list.SetItem(i, value) : list.Add(value) };
    }

    // Delete when present.
    public void Remove()
    {
        var k = __key;
        var list = __t.Root.Tracks;
        var i = list.FindIndex(e => e.zalsabexTrackId.Equals(k));
        // Only the first match is removed, so a duplicate id leaves later copies in place.
        if (i >= 0) __t.Root = __t.Root with { Tracks = list.RemoveAt(i) };
    }

}


public readonly ref struct DropsCreateState_InstalledCursor
{
    private readonly StateTxn<DropsCreateState> __t;
    internal DropsCreateState_InstalledCursor(StateTxn<DropsCreateState> t) { __t = t; }

    public void Set(bool value) { __t.Root = __t.Root with { Installed = value }; }

}


public readonly ref struct DropsCreateState_IsDarkCursor
{
    private readonly StateTxn<DropsCreateState> __t;
    internal DropsCreateState_IsDarkCursor(StateTxn<DropsCreateState> t) { __t = t; }

    public void Set(bool? value) { __t.Root = __t.Root with { IsDark = value }; }

}


public readonly ref struct DropsCreateState_IsCompactCursor
{
    private readonly StateTxn<DropsCreateState> __t;
    internal DropsCreateState_IsCompactCursor(StateTxn<DropsCreateState> t) { __t = t; }

    public void Set(bool value) { __t.Root = __t.Root with { IsCompact = value }; }

}
