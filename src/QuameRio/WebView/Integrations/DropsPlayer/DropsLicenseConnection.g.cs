#nullable enable
using Zendazo;
using Zendazo.Runtime;
using System;
using System.Collections.Immutable;



namespace QuameRio.WebView.Integrations.DropsPlayer;

public readonly ref struct DropsLicenseStateCursor
{
    private readonly StateTxn<global::QuameRio.WebView.Integrations.DropsPlayer.DropsLicenseState> __t;
    internal DropsLicenseStateCursor(StateTxn<global::QuameRio.WebView.Integrations.DropsPlayer.DropsLicenseState> t)
    {
        __t = t;
    }

    public DropsLicenseState_RowsCursor Rows
    {
        get
        {
            return new DropsLicenseState_RowsCursor(__t);
        }
    }

    public DropsLicenseState_EnabledCursor Enabled
    {
        get
        {
            return new DropsLicenseState_EnabledCursor(__t);
        }
    }

    public DropsLicenseState_CapacityCursor Capacity
    {
        get
        {
            return new DropsLicenseState_CapacityCursor(__t);
        }
    }

}
public readonly ref struct DropsLicenseState_RowsCursor
{
    private readonly StateTxn<global::QuameRio.WebView.Integrations.DropsPlayer.DropsLicenseState> __t;
    internal DropsLicenseState_RowsCursor(StateTxn<global::QuameRio.WebView.Integrations.DropsPlayer.DropsLicenseState> t)
    {
        __t = t;
    }

    public void Update(global::System.Func<global::Zendazo.EquatableArray<global::QuameRio.WebView.Integrations.DropsPlayer.DropsLicenseRow>, global::Zendazo.EquatableArray<global::QuameRio.WebView.Integrations.DropsPlayer.DropsLicenseRow>> op)
    {
        var current = __t.Root.Rows;
        __t.Root = __t.Root with { Rows = op(current) };
    }

    public void Clear()
    {
        __t.Root = __t.Root with { Rows = global::Zendazo.EquatableArray<global::QuameRio.WebView.Integrations.DropsPlayer.DropsLicenseRow>.Empty };
    }

    public void Add(global::QuameRio.WebView.Integrations.DropsPlayer.DropsLicenseRow item)
    {
        var current = __t.Root.Rows;
        __t.Root = __t.Root with { Rows = current.Add(item) };
    }

}
public readonly ref struct DropsLicenseState_EnabledCursor
{
    private readonly StateTxn<global::QuameRio.WebView.Integrations.DropsPlayer.DropsLicenseState> __t;
    internal DropsLicenseState_EnabledCursor(StateTxn<global::QuameRio.WebView.Integrations.DropsPlayer.DropsLicenseState> t)
    {
        __t = t;
    }

    public void Set(bool value)
    {
        __t.Root = __t.Root with { Enabled = value };
    }

}
public readonly ref struct DropsLicenseState_CapacityCursor
{
    private readonly StateTxn<global::QuameRio.WebView.Integrations.DropsPlayer.DropsLicenseState> __t;
    internal DropsLicenseState_CapacityCursor(StateTxn<global::QuameRio.WebView.Integrations.DropsPlayer.DropsLicenseState> t)
    {
        __t = t;
    }

    public void Set(int value)
    {
        __t.Root = __t.Root with { Capacity = value };
    }

}

partial class DropsLicenseConnection
{
    public const string IntegrationNameConst = "dropslicense";
    public const string ContractVersionConst = "1.0.0";
    public const string ContractHashConst = "7891c5ffd6378c7c";
    public const string ShimJs = "(function () {\r\n  if (!window.ZalsabexRuntime) throw new Error('zalsabex: ZalsabexRuntime not injected before shim');\r\n  window.ZalsabexRuntime.install({\r\n    integration: 'dropslicense',\r\n    contract: '1.0.0',\r\n    contractHash: '7891c5ffd6378c7c',\r\n    methods: ['refresh', 'clear', 'ready', 'fail', 'pageLog', 'playbackStopped', 'ping', 'pong', 'localize', 'requestFullState'],\r\n    stateChannel: 'onStateChanged'\r\n  });\r\n})();\r\n";

    public const string DtsText = "export interface ZalsabexStateNode {\n  readonly $t?: string;\n  readonly $id?: number;\n}\r\nexport interface DropsLicenseState extends ZalsabexStateNode {\r\n  readonly rows: ReadonlyArray<DropsLicenseRow>;\r\n  readonly enabled: boolean;\r\n  readonly capacity: number;\r\n  readonly hasRows: boolean;\r\n}\r\nexport interface DropsLicenseRow extends ZalsabexStateNode {\r\n  readonly at: string;\r\n  readonly kind: string;\r\n  readonly vendor: string;\r\n  readonly mediaTrackId: string;\r\n  readonly zalsabexTrackId: string;\r\n  readonly playedMs: string;\r\n  readonly dropMs: string;\r\n}\r\nexport interface ResumeArgs {\n  firstShow: boolean;\n  reason: string;\n}\r\nexport interface SuspendArgs {\n  reason: string;\n}\r\nexport interface CloseArgs {\n  reason: string;\n}\r\nexport interface LocalizeArgs {\n  /** the English source strings this surface renders. Ask ONCE, for all of them. */\n  keys: string[];\n}\r\nexport interface LocalizedString {\n  /** echoed back exactly as asked, so the page can build its own map. */\n  key: string;\n  /** the listener's language, or the English key when there is no translation. */\n  text: string;\n}\r\nexport interface LocalizedStrings {\n  strings: LocalizedString[];\n}\r\nexport interface ReadyArgs {\n  /** semver range this page works with, e.g. \"^1.0\". Required for a page deployed separately from Zalsabex. */\n  contract?: string;\n  /** this page build's own id, for the deploy log. Not a contract version. */\n  build?: string;\n}\r\nexport interface HandshakeArgs {\n  integration: string;\n  /** the shell's EXACT contract version, or null when unversioned. */\n  contract: string | null;\n  hash: string;\n  /** false => this page will NOT be driven: no onResume, no state, no deltas. */\n  accepted: boolean;\n  reason: string | null;\n}\r\nexport interface FailArgs {\n  reason: string;\n}\r\nexport interface ZalsabexContract {\n  integration: string;\n  /** delivered by the shell with this shim, so it is readable BEFORE ready(). */\n  version: string | null;\n  hash: string;\n}\r\nexport interface ZalsabexApi {\r\n  register(impl: ZalsabexPage): void;\r\n  readonly contract: ZalsabexContract;\r\n  refresh(): void;\r\n  clear(): void;\r\n  ready(a?: ReadyArgs): void;\r\n  fail(a: FailArgs): void;\r\n  pageLog(a: { line: string }): void;\r\n  playbackStopped(): void;\r\n  ping(): void;\r\n  pong(): void;\r\n  localize(a: LocalizeArgs): void;\r\n  requestFullState(): void;\r\n  __invoke(name: string, args: any): void;\r\n}\r\nexport interface ZalsabexPage {\r\n  onHandshake?(a: HandshakeArgs): void;\r\n  onResume?(a: ResumeArgs): void;\r\n  onSuspend?(a: SuspendArgs): void;\r\n  onClose?(a: CloseArgs): void;\r\n  stopPlayback?(): void;\r\n  onLocalized?(a: LocalizedStrings): void;\r\n  onStateChanged?(state: DropsLicenseState): void;\r\n}\r\n";

    public override string IntegrationName
    {
        get
        {
            return IntegrationNameConst;
        }
    }

    public override string ContractVersion
    {
        get
        {
            return ContractVersionConst;
        }
    }

    public override string ContractHash
    {
        get
        {
            return ContractHashConst;
        }
    }

    protected override void DispatchCore(global::System.String method, global::System.String argsJson)
    {
        switch (method)
        {
            case "refresh":
                Refresh();
                return;
            case "clear":
                Clear();
                return;
            case "ready":
                OnPageReady(argsJson);
                return;
            case "fail":
                OnPageFailed(argsJson);
                return;
            case "pageLog":
                OnPageLog(argsJson);
                return;
            case "playbackStopped":
                OnPlaybackStopped();
                return;
            case "ping":
                OnPagePing();
                return;
            case "pong":
                OnPagePong();
                return;
            case "localize":
                OnPageLocalize(argsJson);
                return;
            case "requestFullState":
                RequestFullState();
                return;
        }
    }

    protected override global::System.String StateChannelWire { get; } = "onStateChanged";

    public void Mutate(DropsLicenseStateEdit edit)
    {
        Commit(root =>
        {
            var txn = new StateTxn<global::QuameRio.WebView.Integrations.DropsPlayer.DropsLicenseState>(root);
            edit(new global::QuameRio.WebView.Integrations.DropsPlayer.DropsLicenseStateCursor(txn));
            return txn.Root;
        });
    }

}
