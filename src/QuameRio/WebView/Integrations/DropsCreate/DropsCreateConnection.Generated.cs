#nullable enable
namespace QuameRio.WebView.Integrations.DropsCreate;
/// <summary>
/// A track entry in the page state. Its zalsabexTrackId carries [Key] and is the field the tracks
/// cursor's Upsert matches on. A null mediaTrackId appears as null in the TypeScript contract.
/// </summary>
public sealed record DropsGapTrack
{
    public DropsGapTrack(
        string zalsabexTrackId,
        string title,
        string albumTitle,
        string imageUrl,
        string? mediaTrackId = null)
    {
        this.zalsabexTrackId = zalsabexTrackId;
        this.title = title;
        this.albumTitle = albumTitle;
        this.imageUrl = imageUrl;
        this.mediaTrackId = mediaTrackId;
    }
    [Key]
    public string zalsabexTrackId { get; init; }
    public string title { get; init; }
    public string albumTitle { get; init; }
    public string imageUrl { get; init; }
    public string? mediaTrackId { get; init; }
    /// <summary>
    /// Supports positional deconstruction, such as var (id, title, album, image, media) = track, in
    /// the same order as the constructor parameters.
    /// </summary>
    public void Deconstruct(out string zalsabexTrackId, out string title, out string albumTitle, out string imageUrl, out string? mediaTrackId)
    {
        zalsabexTrackId = this.zalsabexTrackId;
        title = this.title;
        albumTitle = this.albumTitle;
        imageUrl = this.imageUrl;
        mediaTrackId = this.mediaTrackId;
    }
}
/// <summary>
/// The root state sent to the page on the "onStateChanged" channel. Instances are never modified:
/// each cursor Set builds a new copy with a with-expression. Headline and ArtistName have no
/// initializer, so they stay null until SetArtist runs.
/// </summary>
public sealed record DropsCreateState
{
    public DropsCreateState()
    {
        // Tracks starts as Empty, so HasTracks reads false before any tracks are set.
        Tracks = global::Zendazo.EquatableArray<global::QuameRio.WebView.Integrations.DropsCreate.DropsGapTrack>.Empty;
    }
    public string Headline { get; init; }
    public string ArtistName { get; init; }
    public global::Zendazo.EquatableArray<global::QuameRio.WebView.Integrations.DropsCreate.DropsGapTrack> Tracks { get; init; }
    public bool Installed { get; init; }
    /// <summary>
    /// Nullable so the page can tell that no appearance was applied yet (boolean | null in the
    /// contract). SetAppearance always writes a non-null value.
    /// </summary>
    public bool? IsDark { get; init; }
    public bool IsCompact { get; init; }
    /// <summary>
    /// Computed from Tracks and sent as hasTracks. The root cursor has no member for it, so no edit
    /// can set it directly.
    /// </summary>
    [Derived]
    public bool HasTracks => Tracks.Count > 0;
}
/// <summary>
/// The argument of reportCreateIntent, deserialized from the page's JSON with WireJson. Its
/// property name matches the zalsabexTrackId field of the TypeScript interface.
/// </summary>
public sealed record DropsCreateIntentReport
{
    public DropsCreateIntentReport(
        string zalsabexTrackId)
    {
        this.zalsabexTrackId = zalsabexTrackId;
    }
    public string zalsabexTrackId { get; init; }
    public void Deconstruct(out string zalsabexTrackId)
    {
        zalsabexTrackId = this.zalsabexTrackId;
    }
}
/// <summary>
/// The argument of reportContentHeight. ReportContentHeight drops values that are zero or negative.
/// </summary>
public sealed record DropsCreateHeightReport
{
    public DropsCreateHeightReport(
        double height)
    {
        this.height = height;
    }
    public double height { get; init; }
    public void Deconstruct(out double height)
    {
        height = this.height;
    }
}
[Zendazo.WebViewIntegration("dropscreate")]
public class DropsCreateConnection
    : global::QuameRio.WebView.WebViewConnection<global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateState>
{
    /// <summary>
    /// Not readonly because ApplyLaunchContext can replace it with the store carried in the launch
    /// context.
    /// </summary>
    private global::QuameRio.WebView.Integrations.DropsCreate.IDropsInstallStore _installs;
    public const string IntegrationNameConst = "dropscreate";
    public const string ContractVersionConst = "1.0.0";
    public const string ContractHashConst = "ed9c0e2dbf009fe6";
    /// <summary>
    /// Throws on load if ZalsabexRuntime was not injected first, so the runtime script must run before
    /// this shim. The integration name, contract and hash must match the constants above.
    /// </summary>
    public const string ShimJs = @"(function () {
  if (!window.ZalsabexRuntime) throw new Error('zalsabex: ZalsabexRuntime not injected before shim');
  window.ZalsabexRuntime.install({
    integration: 'dropscreate',
    contract: '1.0.0',
    contractHash: 'ed9c0e2dbf009fe6',
    methods: ['markInstalled', 'markNotInstalled', 'reportCreateIntent', 'requestClose', 'reportContentHeight', 'ready', 'fail', 'pageLog', 'playbackStopped', 'ping', 'pong', 'localize', 'requestFullState'],
    stateChannel: 'onStateChanged'
  });
})();
";
    /// <summary>
    /// TypeScript declarations of the wire contract. State fields are the camelCase names of the C#
    /// properties, and hasTracks is included even though it is derived. ZalsabexApi lists the same
    /// thirteen method names as the shim's methods array and the DispatchCore cases, plus register
    /// and __invoke. ZalsabexPage lists the callbacks that the host may invoke on the page.
    /// </summary>
    public const string DtsText = @"export interface ZalsabexStateNode {
  readonly $t?: string;
  readonly $id?: number;
}
export interface DropsCreateState extends ZalsabexStateNode {
  readonly headline: string;
  readonly artistName: string;
  readonly tracks: ReadonlyArray<DropsGapTrack>;
  readonly installed: boolean;
  readonly isDark: boolean | null;
  readonly isCompact: boolean;
  readonly hasTracks: boolean;
}
export interface DropsGapTrack extends ZalsabexStateNode {
  readonly zalsabexTrackId: string;
  readonly title: string;
  readonly albumTitle: string;
  readonly imageUrl: string;
  readonly mediaTrackId: string | null;
}
export interface DropsCreateIntentReport {
  zalsabexTrackId: string;
}
export interface DropsCreateHeightReport {
  height: number;
}
export interface ResumeArgs {
  firstShow: boolean;
  reason: string;
}
export interface SuspendArgs {
  reason: string;
}
export interface CloseArgs {
  reason: string;
}
export interface LocalizeArgs {
  /** the English source strings this surface renders. Ask ONCE, for all of them. */
  keys: string[];
}
export interface LocalizedString {
  /** echoed back exactly as asked, so the page can build its own map. */
  key: string;
  /** the listener's language, or the English key when there is no translation. */
  text: string;
}
export interface LocalizedStrings {
  strings: LocalizedString[];
}
export interface ReadyArgs {
  /** semver range this page works with, e.g. ""^1.0"". Required for a page deployed separately from Zalsabex. */
  contract?: string;
  /** this page build's own id, for the deploy log. Not a contract version. */
  build?: string;
}
export interface HandshakeArgs {
  integration: string;
  /** the shell's EXACT contract version, or null when unversioned. */
  contract: string | null;
  hash: string;
  /** false => this page will NOT be driven: no onResume, no state, no deltas. */
  accepted: boolean;
  reason: string | null;
}
export interface FailArgs {
  reason: string;
}
export interface ZalsabexContract {
  integration: string;
  /** delivered by the shell with this shim, so it is readable BEFORE ready(). */
  version: string | null;
  hash: string;
}
export interface ZalsabexApi {
  register(impl: ZalsabexPage): void;
  readonly contract: ZalsabexContract;
  markInstalled(): void;
  markNotInstalled(): void;
  reportCreateIntent(a: DropsCreateIntentReport): void;
  requestClose(): void;
  reportContentHeight(a: DropsCreateHeightReport): void;
  ready(a?: ReadyArgs): void;
  fail(a: FailArgs): void;
  pageLog(a: { line: string }): void;
  playbackStopped(): void;
  ping(): void;
  pong(): void;
  localize(a: LocalizeArgs): void;
  requestFullState(): void;
  __invoke(name: string, args: any): void;
}
export interface ZalsabexPage {
  onHandshake?(a: HandshakeArgs): void;
  onResume?(a: ResumeArgs): void;
  onSuspend?(a: SuspendArgs): void;
  onClose?(a: CloseArgs): void;
  stopPlayback?(): void;
  onLocalized?(a: LocalizedStrings): void;
  onStateChanged?(state: DropsCreateState): void;
}
";
    /// <summary>
    /// The constructor the registry factory uses. It passes a typed null, so the connection falls
    /// back to its own in-memory install store.
    /// </summary>
    public DropsCreateConnection() : this((global::QuameRio.WebView.Integrations.DropsCreate.IDropsInstallStore?)null) { }
    public DropsCreateConnection(
        global::QuameRio.WebView.Integrations.DropsCreate.IDropsInstallStore? installs)
        : base(new global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateState())
    {
        // The fallback store lives only as long as this connection, so install flags set through
        // it are lost when the connection is discarded.
        _installs = installs ?? new global::QuameRio.WebView.Integrations.DropsCreate.InMemoryInstallStore();
        ExternalNavigation = global::QuameRio.WebView.ExternalNavigationPolicy.OpenExternal;
    }
    public override void ApplyLaunchContext(object? context)
    {
        // A null context returns silently. Any other type is logged with its type name and
        // ignored, and state stays at its defaults.
        if (context is not global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateContext ctx)
        {
            if (context is not null)
                Base.Log.WriteWarning("[Drops] create flow got a {0} as launch context — ignoring", context.GetType().Name);
            return;
        }
        // A context without a store keeps the current one rather than resetting it.
        if (ctx.Installs is not null) _installs = ctx.Installs;
        // ProfileId and the store must be in place before SetArtist, which reads
        // IsInstalled(ProfileId) to fill the Installed field.
        ProfileId = ctx.ProfileId;
        SetAppearance(ctx.IsDark, ctx.IsCompact);
        // A null Tracks array becomes an empty one, so HasTracks ends up false rather than
        // failing.
        SetArtist(ctx.ArtistName, ctx.Headline, new global::Zendazo.EquatableArray<global::QuameRio.WebView.Integrations.DropsCreate.DropsGapTrack>(ctx.Tracks ?? []));
    }
    // The listener's profile id — the key the install state is stored under.
    public string? ProfileId { get; set; }
    /// <summary>What the creator page points at, and the install state for it.</summary>
    public void SetArtist(string artistName, string headline, global::Zendazo.EquatableArray<global::QuameRio.WebView.Integrations.DropsCreate.DropsGapTrack> tracks)
    {
        // The flag is read once, before the edit runs, so the edit only writes a value that is
        // already known. With the in-memory store, a null ProfileId or an unseen one reads false.
        bool installed = _installs.IsInstalled(ProfileId);
        // All four fields change in one commit. Tracks.Update ignores the old array and replaces
        // it whole.
        Mutate(s => { s.ArtistName.Set(artistName); s.Headline.Set(headline); s.Tracks.Update(_ => tracks); s.Installed.Set(installed); });
    }

    /// <summary>Page brightness and layout density, handed to the page as state.</summary>
    public void SetAppearance(bool isDark, bool isCompact) =>
        Mutate(s => { s.IsDark.Set(isDark); s.IsCompact.Set(isCompact); });
    /// <summary>
    /// Writes the store first, then mirrors the value into state. With the in-memory store and a
    /// null ProfileId, the store records nothing while state still flips to true, so a later
    /// SetArtist reads false again.
    /// </summary>
    [Zendazo.IntegrationMethod]
    public void MarkInstalled()
    {
        _installs.SetInstalled(ProfileId, true);
        Mutate(s => s.Installed.Set(true));
    }
    [Zendazo.IntegrationMethod]
    public void MarkNotInstalled()
    {
        _installs.SetInstalled(ProfileId, false);
        Mutate(s => s.Installed.Set(false));
    }
    [Zendazo.IntegrationMethod]
    public void ReportCreateIntent(global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateIntentReport report)
    {
        // A null report logs a null id instead of throwing, because the id is read with
        // null-conditional access.
        Base.Log.WriteInfo("[Drops] create intent for zalsabexTrackId '{0}'", report?.zalsabexTrackId);
        // Unset store → the call still succeeds and the page can't tell.
        IntentStore?.NoteIntent(report?.zalsabexTrackId);
    }
    [Zendazo.IntegrationMethod]
    public void RequestClose()
    {
        // Closing is left to whoever implements the shared store. With no store set, the request
        // is dropped.
        IntentStore?.RequestClose();
    }
    [Zendazo.IntegrationMethod]
    public void ReportContentHeight(global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateHeightReport report)
    {
        // A missing report becomes 0 and returns early. A positive height is rounded up, for
        // example 312.2 publishes 313.
        double height = report?.height ?? 0;
        if (height <= 0) return;
        PublishContentHeight((int)Math.Ceiling(height));
    }

    // The listener closed the loading harness. Route it through the same close path the method uses.
    internal override void OnPageDismissRequested()
    {
        Base.Log.WriteInfo("[Drops] the create surface's loading harness was closed by the listener");
        IntentStore?.RequestClose();
    }
    // Process-wide store that create intents and close requests land on. Unset is a silent no-op.
    public static global::QuameRio.WebView.Integrations.DropsCreate.IDropsCreateIntentStore? IntentStore { get; set; }
    public override string IntegrationName => IntegrationNameConst;
    public override string ContractVersion => ContractVersionConst;
    public override string ContractHash => ContractHashConst;
    /// <summary>
    /// Unknown method names match no case and are ignored silently. The "!" only silences the
    /// nullable warning: a JSON null argument still reaches the handler as null, and the handlers
    /// use null-conditional access. Lifecycle names such as ready, fail and localize are passed to
    /// the base handlers with the raw JSON.
    /// </summary>
    protected override void DispatchCore(string method, string argsJson)
    {
        switch (method)
        {
            case "markInstalled": MarkInstalled(); return;
            case "markNotInstalled": MarkNotInstalled(); return;
            case "reportCreateIntent": ReportCreateIntent(global::Newtonsoft.Json.JsonConvert.DeserializeObject<global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateIntentReport>(argsJson, global::QuameRio.WebView.WebViewConnection.WireJson)!); return;
            case "requestClose": RequestClose(); return;
            case "reportContentHeight": ReportContentHeight(global::Newtonsoft.Json.JsonConvert.DeserializeObject<global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateHeightReport>(argsJson, global::QuameRio.WebView.WebViewConnection.WireJson)!); return;
            case "ready": OnPageReady(argsJson); return;
            case "fail": OnPageFailed(argsJson); return;
            case "pageLog": OnPageLog(argsJson); return;
            case "playbackStopped": OnPlaybackStopped(); return;
            case "ping": OnPagePing(); return;
            case "pong": OnPagePong(); return;
            case "localize": OnPageLocalize(argsJson); return;
            case "requestFullState": RequestFullState(); return;
        }
    }
    /// <summary>
    /// Must equal the stateChannel value installed by ShimJs, or the page's onStateChanged callback
    /// receives nothing.
    /// </summary>
    protected override string StateChannelWire => "onStateChanged";
    /// <summary>Mutate this integration's state. Route every state change through this.
    /// The DropsCreateStateCursor handed to your edit writes into a transaction that is then committed.</summary>
    public void Mutate(global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateStateEdit edit)
        => Commit(root =>
        {
            // Commit supplies the current root. The transaction holds a working copy, and each
            // cursor write replaces it with a with-copy, so writes inside one edit build on each
            // other. For example, SetAppearance sets IsDark and then IsCompact on that result, and
            // the final root is what gets committed.
            var __txn = new global::QuameRio.WebView.StateTxn<global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateState>(root);
            edit(new global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateStateCursor(__txn));
            return __txn.Root;
        });
}
/// <summary>
/// The launch payload read by ApplyLaunchContext. Installs may be null to keep the current store,
/// and Tracks may be null to mean no tracks.
/// </summary>
public sealed class DropsCreateContext
{
    public string ProfileId;
    public string ArtistName;
    public string Headline;
    public global::QuameRio.WebView.Integrations.DropsCreate.DropsGapTrack[] Tracks;
    public bool IsDark;
    public bool IsCompact;
    public global::QuameRio.WebView.Integrations.DropsCreate.IDropsInstallStore? Installs;
}
/// <summary>
/// The default install store, keyed by profile id with ordinal comparison. A null or unknown
/// profile reads false, and a write with a null profile is ignored.
/// </summary>
public sealed class InMemoryInstallStore : global::QuameRio.WebView.Integrations.DropsCreate.IDropsInstallStore
{
    private readonly global::System.Collections.Generic.Dictionary<string, bool> _byProfile =
        new(global::System.StringComparer.Ordinal);
    public bool IsInstalled(string? profileId) => profileId is not null && _byProfile.TryGetValue(profileId, out bool v) && v;
    public void SetInstalled(string? profileId, bool installed)
    {
        if (profileId is not null) _byProfile[profileId] = installed;
    }
}
internal static class DropsCreateRegistration
{
    /// <summary>
    /// Runs when the module loads, registering the factory, shim script, Single cardinality and
    /// contract version. The factory uses the parameterless constructor, so each new connection
    /// starts with its own in-memory install store until a launch context supplies one.
    /// </summary>
    [global::System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Init() => global::QuameRio.WebView.WebViewRegistry.Register(
            "app://dropscreate",
            static () => new global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateConnection(),
            global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateConnection.ShimJs,
            global::Zendazo.WebViewIntegrationCardinality.Single,
            global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateConnection.ContractVersionConst);
}
/// <summary>
/// Counts create intents and close requests. Only the most recent track id is kept, and a null id
/// is still counted.
/// </summary>
public sealed class InMemoryCreateIntentStore : global::QuameRio.WebView.Integrations.DropsCreate.IDropsCreateIntentStore
{
    public int Count { get; private set; }
    public string? LastZalsabexTrackId { get; private set; }
    public void NoteIntent(string? zalsabexTrackId) { Count++; LastZalsabexTrackId = zalsabexTrackId; }
    public int Closes { get; private set; }
    public void RequestClose() => Closes++;
}
/// <summary>
/// A ref struct cannot be stored in a field or captured by a lambda, so cursors cannot outlive the
/// edit callback they were handed. Each property creates a new field cursor over the same
/// transaction.
/// </summary>
public readonly ref struct DropsCreateStateCursor
{
    private readonly global::QuameRio.WebView.StateTxn<global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateState> __t;
    internal DropsCreateStateCursor(global::QuameRio.WebView.StateTxn<global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateState> t)
    { __t = t; }
    public global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateState_HeadlineCursor Headline => new(__t);
    public global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateState_ArtistNameCursor ArtistName => new(__t);
    public global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateState_TracksCursor Tracks => new(__t);
    public global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateState_InstalledCursor Installed => new(__t);
    public global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateState_IsDarkCursor IsDark => new(__t);
    public global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateState_IsCompactCursor IsCompact => new(__t);
}
public readonly ref struct DropsCreateState_HeadlineCursor
{
    private readonly global::QuameRio.WebView.StateTxn<global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateState> __t;
    internal DropsCreateState_HeadlineCursor(global::QuameRio.WebView.StateTxn<global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateState> t)
    { __t = t; }
    /// <summary>
    /// Replaces the working root with a copy in which only Headline differs.
    /// </summary>
    public void Set(string value) => __t.Root = __t.Root with { Headline = value };
}
public readonly ref struct DropsCreateState_ArtistNameCursor
{
    private readonly global::QuameRio.WebView.StateTxn<global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateState> __t;
    internal DropsCreateState_ArtistNameCursor(global::QuameRio.WebView.StateTxn<global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateState> t)
    { __t = t; }
    public void Set(string value) => __t.Root = __t.Root with { ArtistName = value };
}
public readonly ref struct DropsCreateState_TracksCursor
{
    private readonly global::QuameRio.WebView.StateTxn<global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateState> __t;
    internal DropsCreateState_TracksCursor(global::QuameRio.WebView.StateTxn<global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateState> t)
    { __t = t; }
    /// <summary>
    /// Passes the current array to op and stores whatever it returns. SetArtist uses this to
    /// replace the array wholesale.
    /// </summary>
    public void Update(global::System.Func<global::Zendazo.EquatableArray<global::QuameRio.WebView.Integrations.DropsCreate.DropsGapTrack>, global::Zendazo.EquatableArray<global::QuameRio.WebView.Integrations.DropsCreate.DropsGapTrack>> op)
    { var __a = __t.Root.Tracks; __t.Root = __t.Root with { Tracks = op(__a) }; }
    /// <summary>
    /// Resets to the shared Empty array, which makes HasTracks false in the next committed state.
    /// </summary>
    public void Clear() => __t.Root = __t.Root with { Tracks = global::Zendazo.EquatableArray<global::QuameRio.WebView.Integrations.DropsCreate.DropsGapTrack>.Empty };
    /// <summary>
    /// Appends without checking keys, so two tracks can end up sharing one zalsabexTrackId. Upsert
    /// would then only ever reach the first of them.
    /// </summary>
    public void Add(global::QuameRio.WebView.Integrations.DropsCreate.DropsGapTrack item)
    { var __a = __t.Root.Tracks; __t.Root = __t.Root with { Tracks = __a.Add(item) }; }
    /// <summary>
    /// Finds the first track whose zalsabexTrackId equals key by ordinal string equality and replaces
    /// it in place, keeping its position. With no match, ifNew is appended as given, even if its
    /// own zalsabexTrackId differs from key.
    /// </summary>
    public void Upsert(string key, global::System.Func<global::QuameRio.WebView.Integrations.DropsCreate.DropsGapTrack, global::QuameRio.WebView.Integrations.DropsCreate.DropsGapTrack> update, global::QuameRio.WebView.Integrations.DropsCreate.DropsGapTrack ifNew)
    { var __a = __t.Root.Tracks; int __idx = __a.FindIndex(__e => __e.zalsabexTrackId.Equals(key)); __t.Root = __t.Root with { Tracks = __idx >= 0 ? __a.SetItem(__idx, update(__a[__idx])) : __a.Add(ifNew) }; }
    /// <summary>
    /// Builds an item cursor over the same transaction, addressed by the given key.
    /// </summary>
    public global::QuameRio.WebView.Integrations.DropsCreate.DropsCreateState_Tracks_ItemCursor this[string key] => new(__t, key);
}
