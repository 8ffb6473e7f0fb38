/*
 * Times the bring-up of a WebView as a list of named, timestamped steps and judges whether it is
 * still progressing, stalled after its last step, or past a cap on the whole run.
 * WebViewBringUpProfile supplies the idle allowance for each step and the cap. A
 * WebViewBringUpTrace must be armed before it records anything. Check and NextCheckInMs then
 * compare its last step and start time against a profile until Complete ends the run.
 * WebViewLayerOcclusion and LayerOcclusion collect the layers that a predicate judges higher, with
 * a dialog test based on ExtraZValue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Base;

namespace QuameRio.WebView;

public sealed class WebViewBringUpProfile
{
    public int IdleMs = 3000;

    public int CapMs = 30000;

    public readonly Dictionary<string, int> IdleAfterStepMs = new(StringComparer.Ordinal);

    /// <summary>
    /// A per-step allowance wins only when it is positive; otherwise IdleMs is used, or 3000 if
    /// IdleMs is not positive. For example, With("document", 0) leaves "document" on IdleMs.
    /// </summary>
    public int IdleAfter(string step)
    {
        if (step != null && IdleAfterStepMs.TryGetValue(step, out var ms) && ms > 0)
            return ms;
        return IdleMs > 0 ? IdleMs : 3000;
    }

    /// <summary>
    /// The cap is returned unclamped, so a CapMs of 0 or less makes every Check on an armed,
    /// unfinished trace return Capped.
    /// </summary>
    public int Cap => CapMs;

    /// <summary>
    /// Changes this profile and returns the same instance for chaining. A null or empty step name
    /// is ignored, and a repeated name replaces the earlier allowance.
    /// </summary>
    public WebViewBringUpProfile With(string step, int idleMs)
    {
        if (!string.IsNullOrEmpty(step))
            IdleAfterStepMs[step] = idleMs;
        return this;
    }
}

/// <summary>
/// What a bring-up check finds: still within its limits, idle past the allowance of its last step,
/// or past the cap on the whole bring-up.
/// </summary>
public enum BringUpVerdict
{
    Waiting,
    Stalled,
    Capped,
}

public static class WebViewBringUp
{
    /// <summary>
    /// Same text as the trace's first step, so an allowance keyed on Open applies to the idle time
    /// right after Arm.
    /// </summary>
    public const string Open = WebViewBringUpTrace.OpenStep;

    public const string Document = "document";

    public const string Handshake = "handshake";

    public const string Ready = "ready";

    /// <summary>
    /// Allows 3000 ms of idle after any step except open, which gets 10000 ms, and caps the whole
    /// bring-up at 30000 ms.
    /// </summary>
    public static WebViewBringUpProfile DefaultProfile() =>
        new WebViewBringUpProfile { IdleMs = 3000, CapMs = 30000 }.With(Open, 10000);
}

public sealed class WebViewBringUpTrace
{
    public readonly struct Step
    {
        public readonly string Name;
        public readonly long AtMs;

        public Step(string name, long atMs) { Name = name; AtMs = atMs; }
    }

    /// <summary>
    /// Every public member reads or writes the fields below only while holding this lock.
    /// </summary>
    private readonly object _lock = new();
    private readonly List<Step> _steps = new();
    private long _startedAtMs;
    private bool _armed;
    private bool _finished;

    public const string OpenStep = "open";

    /// <summary>
    /// Throws away any earlier run and starts over with the open step at nowMs, so arming a
    /// finished trace makes it active again.
    /// </summary>
    public void Arm(long nowMs)
    {
        lock (_lock)
        {
            _steps.Clear();
            _startedAtMs = nowMs;
            _armed = true;
            _finished = false;
            _steps.Add(new Step(OpenStep, nowMs));
        }
    }

    public bool Armed { get { lock (_lock) return _armed; } }

    public bool Finished { get { lock (_lock) return _finished; } }

    /// <summary>
    /// Returns false and records nothing for an empty name, an unarmed or finished trace, or a name
    /// already present (ordinal compare). Times never go backwards: if the last step is at 500 and
    /// nowMs is 480, the new step is stored at 500.
    /// </summary>
    public bool Record(string step, long nowMs)
    {
        if (string.IsNullOrEmpty(step))
            return false;
        lock (_lock)
        {
            if (!_armed || _finished)
                return false;
            for (int i = 0; i < _steps.Count; i++)
            {
                if (string.Equals(_steps[i].Name, step, StringComparison.Ordinal))
                    return false;
            }
            var at = _steps.Count > 0 && nowMs < _steps[_steps.Count - 1].AtMs
                ? _steps[_steps.Count - 1].AtMs
                : nowMs;
            _steps.Add(new Step(step, at));
            return true;
        }
    }

    /// <summary>
    /// Appends a final "complete" step with the same non-decreasing time clamp and closes the
    /// trace; later Record and Complete calls do nothing.
    /// </summary>
    public void Complete(long nowMs)
    {
        lock (_lock)
        {
            if (!_armed || _finished)
                return;
            var at = nowMs;
            if (_steps.Count > 0 && at < _steps[_steps.Count - 1].AtMs)
                at = _steps[_steps.Count - 1].AtMs;
            _steps.Add(new Step("complete", at));
            _finished = true;
        }
    }

    public string LastStep { get { lock (_lock) return _steps.Count > 0 ? _steps[_steps.Count - 1].Name : null; } }

    /// <summary>
    /// Measures from the last step, not from Arm, and returns 0 when there are no steps or nowMs is
    /// earlier than that step.
    /// </summary>
    public long IdleMs(long nowMs)
    {
        lock (_lock)
        {
            if (_steps.Count == 0)
                return 0;
            var idle = nowMs - _steps[_steps.Count - 1].AtMs;
            return idle < 0 ? 0 : idle;
        }
    }

    public long ElapsedMs(long nowMs)
    {
        lock (_lock)
        {
            if (!_armed)
                return 0;
            var total = nowMs - _startedAtMs;
            return total < 0 ? 0 : total;
        }
    }

    /// <summary>
    /// The cap is tested before idle, so a run past both limits reports Capped. With
    /// DefaultProfile, armed at 0 and "document" recorded at 4000: nowMs 7500 gives idle 3500
    /// against 3000, so Stalled; nowMs 31000 gives Capped. An unarmed or finished trace always
    /// reads Waiting.
    /// </summary>
    public BringUpVerdict Check(long nowMs, WebViewBringUpProfile profile)
    {
        profile ??= new WebViewBringUpProfile();
        string last;
        lock (_lock)
        {
            if (!_armed || _finished)
                return BringUpVerdict.Waiting;
            last = _steps.Count > 0 ? _steps[_steps.Count - 1].Name : null;
        }
        if (ElapsedMs(nowMs) >= profile.Cap)
            return BringUpVerdict.Capped;
        if (IdleMs(nowMs) >= profile.IdleAfter(last))
            return BringUpVerdict.Stalled;
        return BringUpVerdict.Waiting;
    }

    /// <summary>
    /// Returns milliseconds until the earlier of the idle and cap deadlines, floored at 0, or -1
    /// when the trace is unarmed or finished. With the example above at nowMs 5000: idle remaining
    /// is 3000-1000=2000 and cap remaining is 30000-5000=25000, so the result is 2000.
    /// </summary>
    public long NextCheckInMs(long nowMs, WebViewBringUpProfile profile)
    {
        profile ??= new WebViewBringUpProfile();
        lock (_lock)
        {
            if (!_armed || _finished)
                return -1;
        }
        var idleRemaining = profile.IdleAfter(LastStep) - IdleMs(nowMs);
        var capRemaining = profile.Cap - ElapsedMs(nowMs);
        var wait = Math.Min(idleRemaining, capRemaining);
        return wait < 0 ? 0 : wait;
    }

    /// <summary>
    /// Renders each step with its offset from Arm, for example "open 0ms -&gt; document 4000ms |
    /// done". The outcome suffix is added only when it is non-empty.
    /// </summary>
    public string Describe(long nowMs, string outcome = null)
    {
        var sb = new StringBuilder();
        lock (_lock)
        {
            if (!_armed)
                return "(not armed)";
            for (int i = 0; i < _steps.Count; i++)
            {
                if (i > 0)
                    sb.Append(" -> ");
                sb.Append(_steps[i].Name).Append(' ').Append(_steps[i].AtMs - _startedAtMs).Append("ms");
            }
        }
        if (!string.IsNullOrEmpty(outcome))
            sb.Append(" | ").Append(outcome);
        return sb.ToString();
    }

    /// <summary>
    /// Any verdict other than Stalled or Capped, including Waiting, gets the waiting text. A trace
    /// with no steps shows "(nothing)".
    /// </summary>
    public string Explain(BringUpVerdict verdict, long nowMs, WebViewBringUpProfile profile)
    {
        profile ??= new WebViewBringUpProfile();
        var last = LastStep ?? "(nothing)";
        switch (verdict)
        {
            case BringUpVerdict.Stalled:
                return $"STALLED at '{last}' for {IdleMs(nowMs)}ms " +
                       $"(allowed {profile.IdleAfter(last)}ms, total {ElapsedMs(nowMs)}ms)";
            case BringUpVerdict.Capped:
                return $"CAPPED after {ElapsedMs(nowMs)}ms (limit {profile.Cap}ms), " +
                       $"last step '{last}'";
            default:
                return $"waiting at '{last}' ({IdleMs(nowMs)}ms idle, " +
                       $"total {ElapsedMs(nowMs)}ms)";
        }
    }

    /// <summary>
    /// Returns a copy, so callers can neither change the trace nor see steps added later.
    /// </summary>
    public IReadOnlyList<Step> Steps { get { lock (_lock) return _steps.ToArray(); } }
}

public sealed class WebViewLayerOcclusion<TLayer> where TLayer : class
{
    private readonly HashSet<TLayer> _higherLayers = new HashSet<TLayer>();

    public bool IsOccluded => _higherLayers.Count != 0;

    public int Count => _higherLayers.Count;

    /// <summary>
    /// Rebuilds the set from scratch on each call and skips null layers; a layer listed twice
    /// counts once under the set's equality. Returns whether any higher layer remains.
    /// </summary>
    public bool Reevaluate(IEnumerable<TLayer> layers, Func<TLayer, bool> isHigher)
    {
        if (layers == null) throw new ArgumentNullException(nameof(layers));
        if (isHigher == null) throw new ArgumentNullException(nameof(isHigher));
        _higherLayers.Clear();
        foreach (var layer in layers)
        {
            if (!ReferenceEquals(layer, null) && isHigher(layer))
                _higherLayers.Add(layer);
        }
        return IsOccluded;
    }

    public void Clear() => _higherLayers.Clear();
}

public static class LayerOcclusion
{
    /// <summary>
    /// A layer counts only if it is a DialogWidget, or a Dialog when includeMdialog is set, is not
    /// own itself, and has a strictly greater ExtraZValue; an equal value does not count as higher.
    /// </summary>
    public static bool IsHigherDialog(Widget layer, Widget own, bool includeMdialog)
    {
        if ((layer is DialogWidget || (includeMdialog && layer is Dialog)) &&
            !ReferenceEquals(layer, own))
            return layer.ExtraZValue > own.ExtraZValue;
        return false;
    }
}
