#nullable enable
using System;
using System.Collections.Generic;
using Zalsabex;
using Zalsabex.BitsManagement;
using Zalsabex.BitsManagement.Editor;
using Zalsabex.BitsManagement.Contracts;
using System.Linq;
using System.Runtime.CompilerServices;
using Zendazo;
using Newtonsoft.Json;

namespace QuameRio.WebView.BitsEditor
{
    [WebViewIntegration(BitsEditorConnection.IntegrationNameConst, Cardinality = WebViewIntegrationCardinality.One, Contract = "1.2")]
    public class BitsEditorConnection : WebViewConnection<BitsEditorState>
    {
        private readonly IBitsEditorSource? _remote;
        private IBitsEditorSource? _appliance;
        private readonly bool _followsHost;
        private IDisposable? _remoteSubscription;
        private IDisposable? _applianceSubscription;
        // A source may call back on another thread; the state has no lock, so
        // the reload is posted to the owner thread.
        private void _OnSourceChanged()
        {
            if (_owner.IsInvokeRequired)
                _owner.Post(_Reload);
            else
                _Reload();
        }

        /// <summary>
        /// Used when the host supplies both sources; only this constructor follows the host's
        /// appliance, so only it subscribes to ApplianceChanged and only it sets _followsHost,
        /// which tells _Detach and _Reattach to unsubscribe and subscribe again.
        /// </summary>
        public BitsEditorConnection()
            : this(BitsEditorHost.Remote, BitsEditorHost.Appliance)
        {
            _followsHost = true;
            BitsEditorHost.ApplianceChanged += _OnApplianceChanged;
        }

        // An appliance can connect later, or again after its link drops: the
        // pane follows the host's current appliance.
        private void _OnApplianceChanged()
        {
            if (_owner.IsInvokeRequired)
                _owner.Post(_SwapAppliance);
            else
                _SwapAppliance();
        }

        private void _SwapAppliance()
        {
            // A detached connection must not subscribe again: an appliance change that lands after
            // the page left would leave a live subscription that _Detach has already passed over.
            if (_detached)
                return;
            // The old appliance's subscription is disposed before the field is replaced, so a
            // departed appliance can no longer trigger reloads for this pane.
            _applianceSubscription?.Dispose();
            _appliance = BitsEditorHost.Appliance;
            _applianceSubscription = _appliance?.Subscribe(_OnSourceChanged);
            _Reload();
        }
        // The thread the connection was created on: reloads and answers are
        // posted back to it.
        private readonly CallingThread _owner = CallingThread.Current;
        private readonly BitsAnsweredWrites _answered = new BitsAnsweredWrites();
        /// <summary>
        /// Either source may be null. A null remote makes every reload publish an empty state; a
        /// null appliance simply leaves the appliance columns out.
        /// </summary>
        public BitsEditorConnection(IBitsEditorSource? remote, IBitsEditorSource? appliance)
            : base(new BitsEditorState())
        {
            _remote = remote;
            _appliance = appliance;
            if (_remote is not null)
                _remoteSubscription = _remote.Subscribe(_OnSourceChanged);
            if (_appliance is not null)
                _applianceSubscription = _appliance.Subscribe(_OnSourceChanged);
            // The first reload runs before the presets are published, so the presets are applied
            // onto the first real tree; _Reload carries Presets forward from the previous state
            // from then on.
            _Reload();
            _PublishPresets();
        }
        // The presets the app ships with, read once and cached.
        private BuiltInPresets.Result? _presets;

        /// <summary>
        /// Caches on the first call. When the host gives no preset factory, an empty result is
        /// cached, so a host that registers one later is never consulted by this connection.
        /// </summary>
        private BuiltInPresets.Result _Presets()
                => _presets ??= BitsEditorHost.Presets is not null
                    ? BitsEditorHost.Presets()
                    : new BuiltInPresets.Result(Array.Empty<Preset>(), Array.Empty<string>());

        // Presets belong in the FIRST published state: they change only when the
        // host's shipped set does, so they are read once and never per reload.
        private void _PublishPresets()
        {
            BuiltInPresets.Result built = _Presets();
            // With no presets and no errors there is nothing to show, and the empty arrays the
            // state already holds are left unchanged, which saves a commit.
            if (built.Presets.Count == 0 && built.Errors.Count == 0)
                return;
            Commit(previous => previous with
            {
                Presets = new EquatableArray<BitsPreset>(built.Presets.Select(p => new BitsPreset
                {
                    Name = p.Name,
                    EntryCount = p.Entries.Count,
                }).ToArray()),
                PresetErrors = new EquatableArray<string>(built.Errors.ToArray()),
            });
        }

        [IntegrationMethod]
        public void SetOverride(BitsOverrideEdit? a)
        {
            if (a is null)
                return;
            // The page number is read NOW: by the time a remote answer lands,
            // the user may have closed the window and opened it again, and the
            // answer must be keyed to the window that asked.
            int page = _answered.Page;
            // The plan decides from the gate, the protected-path check and which sources exist;
            // the connection only carries out its decision and reports the answer.
            var plan = BitsWritePlan.For(a.path, a.valueJson, _Scope(a.scope), BitsEditorGate.IsAllowed, BitsEditorGate.IsProtectedPath, _remote is not null, _appliance is not null);
            if (plan.Notice is not null)
                _Notice(plan.Notice);
            if (plan.Refused)
            {
                // A refused write is still answered, as not applied, so a page waiting on this
                // writeId is never left hanging.
                _WriteAnswered(page, a.writeId, false);
                return;
            }
            var remote = plan.Remote ? _remote : null;
            var appliance = plan.Appliance ? _appliance : null;
            // Holds at most two targets; when the plan picks neither, the list is empty and the
            // answer is built with a count of zero.
            var sources = new List<IBitsEditorSource>(2);
            if (remote is not null)
                sources.Add(remote);
            if (appliance is not null)
                sources.Add(appliance);
            // The answer can land on another thread, so it is posted to the
            // owner thread. Both targets' answers are counted, and the page
            // hears about the write once all of them have.
            void Landed(bool applied)
            {
                // Sent whether or not the write applied. The unstored notice is only worth giving
                // for a value that actually took.
                _WriteAnswered(page, a.writeId, applied);
                if (!applied)
                    return;
                // A target that was not written counts as storing, so it cannot set off the
                // warning that an override will be lost on restart.
                string? unstored = plan.UnstoredNotice(remote?.StoresOverrides ?? true, appliance?.StoresOverrides ?? true);
                if (unstored is not null)
                    _Notice(unstored);
            }
            // Handed to every target. It waits for sources.Count answers before it calls back, so
            // with both targets the page gets a single answer once both have replied.
            var answer = new BitsWriteAnswer(sources.Count, applied =>
            {
                if (_owner.IsInvokeRequired)
                    _owner.Post(() => Landed(applied));
                else
                    Landed(applied);
            });
            foreach (IBitsEditorSource source in sources)
                source.SetOverride(a.path, plan.Value, answer.Answer);
            // Reloads at once so the page shows whatever the sources already report; the answer
            // that lands later reloads again.
            _Reload();
        }

        private void _WriteAnswered(int page, string? writeId, bool applied)
        {
            // Reloads before the answer is recorded, so when the page sees the answer, the
            // published rows already hold the outcome.
            _Reload();
            // Record returns false when the answer should not be published, for example when it
            // carries a page number from an earlier page; in that case only the reload above
            // happens.
            if (!_answered.Record(page, writeId, applied))
                return;
            Commit(previous => previous with { AnsweredWrites = _AnsweredWrites() });
        }

        private EquatableArray<BitsWriteAnswered> _AnsweredWrites()
                => new EquatableArray<BitsWriteAnswered>(_answered
                        .Answers.Select(a => new BitsWriteAnswered { WriteId = a.WriteId, Applied = a.Applied })
                        .ToArray());

        [IntegrationMethod]
        public void ClearOverride(BitsClearRequest? a)
        {
            if (a is null || !_EditsAllowed())
                return;
            // A page that asks for a SYSTEM reset without naming the path must
            // be able to, and must not be able to ask for a bit or subtree reset
            // of the root by naming "".
            BitsResetScope requested = _ResetScope(a.scope);
            // With the System scope the path may be empty; Bit and Subtree need a path, so an
            // empty one is turned away with a notice and nothing is cleared.
            if (requested != BitsResetScope.System && string.IsNullOrEmpty(a.path))
            {
                _Notice("a bit or subtree reset needs a path — nothing was changed");
                return;
            }
            BitsResetPlan plan = BitsResetPlan.For(requested, a.path);
            int cleared = 0;
            var targets = BitsEditTargets.For(_Scope(a.target));
            var notice = new BitsEditNotice(_Notice);
            if (targets.Remote && _remote is not null)
                cleared += _remote.ClearOverride(plan.Path, plan.Subtree, _Answered(notice, _remote, false)).Count;
            if (targets.Appliance && _appliance is not null)
                cleared += _appliance.ClearOverride(plan.Path, plan.Subtree, _Answered(notice, _appliance, true)).Count;
            _Reload();
            // Example: 1 cleared under "a.b" gives "cleared 1 override under a.b", while 3 with an
            // empty plan path gives "cleared 3 overrides".
            notice.Summary(cleared == 0 ? "nothing to clear" : $"cleared {cleared} override{(cleared == 1 ? "" : "s")}{(plan.Path.Length == 0 ? "" : " under " + plan.Path)}");
        }

        [IntegrationMethod]
        public void Restart(BitsRestartRequest? a)
        {
            if (!_EditsAllowed())
                return;
            // A null request, or any target other than "appliance" (including "both"), restarts
            // the remote.
            bool appliance = _Scope(a?.target) == BitsEditorScope.Appliance;
            // Restarting an appliance nobody is connected to would go nowhere,
            // so it is refused with a notice the user can read.
            if (appliance && _appliance?.Read()?.Manifest.Count is not > 0)
            {
                _Notice("no core is connected — nothing was restarted");
                return;
            }
            var restart = appliance ? BitsEditorHost.RestartAppliance : BitsEditorHost.RestartRemote;
            if (restart is null)
            {
                _Notice("this process cannot be restarted from here");
                return;
            }
            restart();
        }

        [IntegrationMethod]
        public void RefreshBits() => _Reload();

        [IntegrationMethod]
        public void ApplyPreset(BitsPresetApply? a)
        {
            if (a is null || string.IsNullOrEmpty(a.name) || !_EditsAllowed())
                return;
            Preset? preset = _Presets().Presets.FirstOrDefault(p => p.Name == a.name);
            if (preset is null)
            {
                _Notice($"no preset called '{a.name}' in this build");
                return;
            }
            bool appliance = _Scope(a.target) == BitsEditorScope.Appliance;
            IBitsEditorSource? source = appliance ? _appliance : _remote;
            var manifest = source?.Read()?.Manifest;
            if (manifest is null || manifest.Count <= 0)
            {
                _Notice("that process is not connected");
                return;
            }
            // Protected paths are left out of the preset and counted, and the
            // applier is given the paths the target's manifest declares.
            int skipped = preset.Entries.Count(e => BitsEditorGate.IsProtectedPath(e.Path));
            // Copies the record so the shipped, cached preset keeps all its entries; only the copy
            // has its protected paths taken out.
            var onThisCore = preset with { Entries = preset.Entries.Where(e => !BitsEditorGate.IsProtectedPath(e.Path)).ToArray() };
            var notice = new BitsEditNotice(_Notice);
            var answered = _Answered(notice, source, appliance);
            // Paths are given as this target's manifest declares them, so the applier works only
            // against bits the target actually knows.
            PresetResult result = PresetApplier.Apply(
                onThisCore,
                manifest.Select(e => e.Path).ToArray(),
                (path, value) => source.SetOverride(path, value, answered),
                path => source.ClearOverride(path, false, answered));
            _Reload();
            notice.Summary($"{preset.Name}: {result.Summary}{(skipped > 0 ? $"; {skipped} protected path(s) skipped" : "")}");
        }

        // Whether the source stores its overrides is read when the answer
        // lands, so the notice can say that an override will not survive a
        // restart; the notice itself is given on the owner thread.
        private Action<bool> _Answered(BitsEditNotice notice, IBitsEditorSource source, bool appliance)
                => changed =>
                {
                    // StoresOverrides is read on the answering thread, at the moment the answer
                    // lands, not when the request was made.
                    bool stores = source.StoresOverrides;
                    if (_owner.IsInvokeRequired)
                        _owner.Post(() => notice.Answered(appliance, changed, stores));
                    else
                        notice.Answered(appliance, changed, stores);
                };

        private bool _EditsAllowed()
        {
            if (BitsEditorGate.IsAllowed)
                return true;
            _Notice("this build does not allow bits edits — nothing was changed");
            return false;
        }

        // Two kinds of publish:
        //   structure — the set of bit paths changed, so the whole tree is
        //               rebuilt.
        //   cells     — everything else: the rows, the override counts, the
        //               appliance flag and the restart figures are applied to
        //               the published tree in one commit.
        private string[]? _paths;

        // The tree's revision: advanced on every structural rebuild and when
        // there is no remote at all; a cells publish leaves it alone.
        private long _revision;

        private void _Reload()
        {
            BitsScopeSnapshot? remote = _remote?.Read();
            if (remote is null)
            {
                // No remote at all: a fresh empty state with the next revision.
                _paths = null;
                // Every state field goes back to its default, notices and answers included, except
                // the presets, which are read once and carried forward; _paths is cleared so the
                // next remote snapshot forces a structural rebuild.
                Commit(previous => new BitsEditorState
                {
                    Revision = ++_revision,
                    Presets = previous.Presets,
                    PresetErrors = previous.PresetErrors,
                });
                return;
            }
            BitsScopeSnapshot? appliance = _appliance?.Read();
            // An appliance that declares no bits is treated as absent: the
            // classification runs without it, exactly as if it had never been given.
            if (appliance?.Manifest.Count == 0)
                appliance = null;
            var agreed = BitsEditorProjection.Rows(remote, appliance);
            var counts = BitsEditorProjection.Counts(remote, appliance);
            var paths = agreed.Select(r => r.Path).ToArray();
            int remoteRestarts = agreed.Count(r => r.Remote is { RestartPending: true });
            int applianceRestarts = agreed.Count(r => r.Appliance is { RestartPending: true });
            // A restart only has a target the PROCESS has: the host decides
            // which are offered.
            bool canRestartRemote = BitsEditorHost.RestartRemote is not null;
            bool canRestartAppliance = appliance is not null && BitsEditorHost.RestartAppliance is not null;
            // Paths are compared by ordinal value and in order, so a reordering alone also causes
            // a structural rebuild.
            if (_paths is null || !paths.SequenceEqual(_paths, StringComparer.Ordinal))
            {
                _paths = paths;
                // Bumps the revision only on a rebuild; a cells publish below keeps the same
                // revision.
                var rebuilt = BitsEditorTree.Build(agreed, counts, appliance is not null, ++_revision);
                Commit(previous => rebuilt with
                {
                    Notice = previous.Notice,
                    // The answer log survives a rebuild like the notice: a
                    // write answered while the tree rebuilds still reaches
                    // the page.
                    AnsweredWrites = previous.AnsweredWrites,
                    // The host's presets are read once and belong to no single
                    // observation, so a rebuild carries the published ones.
                    Presets = previous.Presets,
                    PresetErrors = previous.PresetErrors,
                    RemoteRestartsPending = remoteRestarts,
                    ApplianceRestartsPending = applianceRestarts,
                    CanRestartRemote = canRestartRemote,
                    CanRestartAppliance = canRestartAppliance,
                });
                return;
            }
            // Each row is patched into the published tree one at a time. The counts and flags are
            // replaced only when they differ, so an unchanged observation leaves the state as it
            // was.
            Commit(previous =>
            {
                BitsEditorState state = previous;
                foreach (BitsEditorRow row in agreed)
                    state = BitsEditorTree.WithBit(state, row);
                // The override counts are a cells publish; the structure did
                // not change, so there is no rebuild.
                int applianceCount = counts.Appliance ?? 0;
                if (state.RemoteOverrides != counts.Remote || state.ApplianceOverrides != applianceCount)
                    state = state with { RemoteOverrides = counts.Remote, ApplianceOverrides = applianceCount };
                if (state.HasAppliance != (appliance is not null))
                    state = state with { HasAppliance = appliance is not null };
                if (state.RemoteRestartsPending != remoteRestarts || state.ApplianceRestartsPending != applianceRestarts
                    || state.CanRestartRemote != canRestartRemote || state.CanRestartAppliance != canRestartAppliance)
                    state = state with
                    {
                        RemoteRestartsPending = remoteRestarts,
                        ApplianceRestartsPending = applianceRestarts,
                        CanRestartRemote = canRestartRemote,
                        CanRestartAppliance = canRestartAppliance,
                    };
                return state;
            });
        }

        // A notice is PAGE STATE, published through a commit like any other
        // change so the client's mirror stays in step with the server.
        private void _Notice(string notice) => Commit(previous => BitsEditorTree.WithNotice(previous, notice));

        // The WIRE vocabulary — the string a page puts in the field —
        // converts here, once. Anything that is neither "appliance" nor
        // "both" targets the remote.
        private static BitsEditorScope _Scope(string? scope) => scope switch
        {
            "appliance" => BitsEditorScope.Appliance,
            "both" => BitsEditorScope.Both,
            _ => BitsEditorScope.Remote,
        };

        /// <summary>
        /// Anything other than "subtree" or "system", null included, resets a single bit.
        /// </summary>
        private static BitsResetScope _ResetScope(string? scope) => scope switch
        {
            "subtree" => BitsResetScope.Subtree,
            "system" => BitsResetScope.System,
            _ => BitsResetScope.Bit,
        };

        internal override void OnPageLost()
        {
            base.OnPageLost();
            // Losing the page only detaches; unlike close, the connection can attach again once a
            // page returns.
            _Detach();
        }

        // CLOSED is terminal: after this the connection neither re-subscribes
        // nor accepts a page back.
        internal override void OnClosed()
        {
            base.OnClosed();
            // Set before detaching, so _Reattach turns away every later attempt.
            _closed = true;
            _Detach();
        }

        // Idempotent: a departure and a close are one state away from each
        // other, and a double detach must not disturb anything.
        private void _Detach()
        {
            // Without this guard a second detach would take the handler off the host event again
            // and dispose the subscriptions again.
            if (_detached)
                return;
            if (_followsHost)
                BitsEditorHost.ApplianceChanged -= _OnApplianceChanged;
            _remoteSubscription?.Dispose();
            _remoteSubscription = null;
            _applianceSubscription?.Dispose();
            _applianceSubscription = null;
            _detached = true;
        }

        // Set by OnClosed, and NEVER cleared: re-attaching a closed connection
        // would leak its host subscription forever.
        private bool _closed;
        internal override void OnPageReady()
        {
            // A new page number is taken first, so answers to writes from the earlier page no
            // longer match and are dropped by Record.
            _answered.NewPage();
            NotifyGone();
            // A page ASKS again: the answers it already had belong to the
            // window it had, and a fresh one starts blank (its writes will be
            // keyed to THIS page).
            Commit(previous => previous with { AnsweredWrites = EquatableArray<BitsWriteAnswered>.Empty });
            base.OnPageReady();
            _Reattach();
        }

        // The BRIDGE says the page came back: a connection that detached can
        // come back WITHOUT the page needing to re-announce.
        public override void Reattached(string reason)
        {
            base.Reattached(reason);
            _Reattach();
        }

        private void _Reattach()
        {
            // A connection that is attached, or one that is closed, is left as it is; this stops a
            // second set of subscriptions being added.
            if (!_detached || _closed)
                return;
            _detached = false;
            if (_followsHost)
            {
                BitsEditorHost.ApplianceChanged += _OnApplianceChanged;
                // Re-read rather than trusting the detached cache: an
                // appliance that connected (or left) while detached would
                // otherwise stay stale until the next event.
                _appliance = BitsEditorHost.Appliance;
            }
            if (_remote is not null)
                _remoteSubscription = _remote.Subscribe(_OnSourceChanged);
            if (_appliance is not null)
                _applianceSubscription = _appliance.Subscribe(_OnSourceChanged);
            _Reload();
        }

        private bool _detached;

        public override string IntegrationName => IntegrationNameConst;
        public override string ContractVersion => ContractVersionConst;
        public override string ContractHash => ContractHashConst;

        public const string IntegrationNameConst = "bits";
        public const string ContractVersionConst = "1.2.0";
        public const string ContractHashConst = "9d1d59259aed0d64";

        public const string ShimJs = """
(function () {
  if (!window.ZalsabexRuntime) throw new Error('zalsabex: ZalsabexRuntime not injected before shim');
  window.ZalsabexRuntime.install({
    integration: 'bits',
    contract: '1.2.0',
    contractHash: '9d1d59259aed0d64',
    methods: ['setOverride', 'clearOverride', 'restart', 'refreshBits', 'applyPreset', 'ready', 'fail', 'pageLog', 'playbackStopped', 'ping', 'pong', 'localize', 'requestFullState'],
    stateChannel: 'onStateChanged'
  });
})();

""";

        public const string DtsText = """
export interface ZalsabexStateNode {
  readonly $t?: string;
  readonly $id?: number;
}
export interface BitsEditorState extends ZalsabexStateNode {
  readonly groups: ReadonlyArray<BitsGroup>;
  readonly bits: ReadonlyArray<BitsBit>;
  readonly hasAppliance: boolean;
  readonly remoteOverrides: number;
  readonly applianceOverrides: number;
  readonly notice: string;
  readonly answeredWrites: ReadonlyArray<BitsWriteAnswered>;
  readonly remoteRestartsPending: number;
  readonly applianceRestartsPending: number;
  readonly canRestartRemote: boolean;
  readonly canRestartAppliance: boolean;
  readonly presets: ReadonlyArray<BitsPreset>;
  readonly presetErrors: ReadonlyArray<string>;
  readonly revision: number;
}
export interface BitsGroup extends ZalsabexStateNode {
  readonly path: string;
  readonly name: string;
  readonly groups: ReadonlyArray<BitsGroup>;
  readonly bits: ReadonlyArray<BitsBit>;
  readonly overriddenCount: number;
  readonly divergentCount: number;
}
export interface BitsBit extends ZalsabexStateNode {
  readonly path: string;
  readonly name: string;
  readonly type: string;
  readonly description: string;
  readonly unit: string;
  readonly defaultJson: string;
  readonly rangeMin: number | null;
  readonly rangeMax: number | null;
  readonly clampMin: number | null;
  readonly clampMax: number | null;
  readonly clampSentinel: number | null;
  readonly step: number | null;
  readonly values: ReadonlyArray<string>;
  readonly restartRequired: boolean;
  readonly remoteDeclared: boolean;
  readonly remoteValueJson: string;
  readonly remoteProvenance: string;
  readonly remoteOverridden: boolean;
  readonly remoteLayers: ReadonlyArray<BitsLayer>;
  readonly remoteRestartPending: boolean;
  readonly applianceDeclared: boolean;
  readonly applianceValueJson: string;
  readonly applianceProvenance: string;
  readonly applianceOverridden: boolean;
  readonly applianceLayers: ReadonlyArray<BitsLayer>;
  readonly applianceRestartPending: boolean;
  readonly divergent: boolean;
  readonly overridden: boolean;
  readonly restartPending: boolean;
  readonly commandLinePinned: boolean;
}
export interface BitsLayer extends ZalsabexStateNode {
  readonly provenance: string;
  readonly valueJson: string;
}
export interface BitsWriteAnswered extends ZalsabexStateNode {
  readonly writeId: string;
  readonly applied: boolean;
}
export interface BitsPreset extends ZalsabexStateNode {
  readonly name: string;
  readonly entryCount: number;
}
export interface BitsOverrideEdit {
  path: string;
  valueJson: string;
  scope: string;
  writeId: string;
}
export interface BitsClearRequest {
  path: string;
  scope: string;
  target: string;
}
export interface BitsRestartRequest {
  target: string;
}
export interface BitsPresetApply {
  name: string;
  target: string;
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
  /** semver range this page works with, e.g. "^1.2". Required for a page deployed separately from Zalsabex. */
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
  setOverride(a: BitsOverrideEdit): void;
  clearOverride(a: BitsClearRequest): void;
  restart(a: BitsRestartRequest): void;
  refreshBits(): void;
  applyPreset(a: BitsPresetApply): void;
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
  onStateChanged?(state: BitsEditorState): void;
}

""";

        protected override void DispatchCore(string method, string argsJson)
        {
            switch (method)
            {
                case "setOverride":
                    // A body that deserializes to null reaches the handler as null; SetOverride,
                    // ClearOverride and ApplyPreset return early on it, and Restart treats it as a
                    // remote restart.
                    SetOverride(JsonConvert.DeserializeObject<BitsOverrideEdit>(argsJson, WebViewConnection.WireJson));
                    return;
                case "clearOverride":
                    ClearOverride(JsonConvert.DeserializeObject<BitsClearRequest>(argsJson, WebViewConnection.WireJson));
                    return;
                case "restart":
                    Restart(JsonConvert.DeserializeObject<BitsRestartRequest>(argsJson, WebViewConnection.WireJson));
                    return;
                case "refreshBits":
                    RefreshBits();
                    return;
                case "applyPreset":
                    ApplyPreset(JsonConvert.DeserializeObject<BitsPresetApply>(argsJson, WebViewConnection.WireJson));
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
                default:
                    // A method name this connection does not know is ignored without any error.
                    return;
            }
        }

        protected override string StateChannelWire => "onStateChanged";

        public void Mutate(BitsEditorStateEdit edit)
        {
            Commit(root =>
            {
                // The edit works on a transaction over the current root, and the root that comes
                // out of it is committed as a single change.
                var txn = new StateTxn<BitsEditorState>(root);
                edit(new BitsEditorStateCursor(txn));
                return txn.Root;
            });
        }
    }
}
#nullable restore
