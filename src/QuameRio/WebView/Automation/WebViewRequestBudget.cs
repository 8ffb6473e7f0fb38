using System;

namespace QuameRio.WebView.Automation;

/// <summary>Pure wait arithmetic for WebView reads and gestures.</summary>
public static class WebViewRequestBudget
{
    /// <summary>Fixed per-frame timeout when no gesture asks for longer.</summary>
    public const int DefaultTimeoutMs = 5000;

    /// <summary>Upper bound for a long_press hold.</summary>
    public const int MaxLongPressMs = 30_000;

    /// <summary>long_press's default hold when ms is absent, unparseable or not positive.</summary>
    public const int DefaultLongPressMs = 600;

    /// <summary>Settle time added on top of a gesture's hold.</summary>
    public const int GestureOverheadMs = 2_000;

    /// <summary>The floor for one frame's wait.</summary>
    public const int MinFrameBudgetMs = 250;

    /// <summary>The hold a gesture asks for, or 0 when the action is not long_press.
    /// Absent, unparseable and &lt;= 0 values all give DefaultLongPressMs; larger values
    /// are capped at MaxLongPressMs.</summary>
    public static int GestureDurationMs(string action, System.Collections.Generic.IReadOnlyDictionary<string, string>? parms)
    {
        if (action != "long_press") return 0;
        if (parms == null || !parms.TryGetValue("ms", out var raw)) return DefaultLongPressMs;
        // A negative value such as "-5" parses, but it is treated like a missing one and gives
        // DefaultLongPressMs.
        if (!TryParseMsTheWayTheAgentDoes(raw, out var ms) || ms <= 0) return DefaultLongPressMs;
        return Math.Min(ms, MaxLongPressMs);
    }

    /// <summary>One frame's stand-alone wait: DefaultTimeoutMs while no gesture asks,
    /// else at least the gesture's hold plus settle.</summary>
    public static int PerFrameTimeoutMs(string action, System.Collections.Generic.IReadOnlyDictionary<string, string>? parms)
    {
        var gesture = GestureDurationMs(action, parms);
        if (gesture <= 0) return DefaultTimeoutMs;
        // Example: ms "4000" gives a hold of 4000, so the wait is 6000. A 600 hold gives 2600,
        // which is raised to DefaultTimeoutMs.
        return Math.Max(DefaultTimeoutMs, gesture + GestureOverheadMs);
    }

    /// <summary>Whitespace as JavaScript's \s sees it: NEL is excluded, the BOM included.</summary>
    static bool IsParseIntSpace(char c)
    {
        // Matches JavaScript's whitespace rules so that "ms" is read here exactly as the page
        // script reads it.
        return (char.IsWhiteSpace(c) && c != '\u0085') || c == '\uFEFF';
    }

    /// <summary>Parses leading whitespace, an optional sign and leading digits, like
    /// JavaScript's parseInt; digits stop accumulating once the value passes MaxLongPressMs.</summary>
    public static bool TryParseMsTheWayTheAgentDoes(string? text, out int value)
    {
        value = 0;
        if (text == null) return false;
        int i = 0;
        while (i < text.Length && IsParseIntSpace(text[i])) i++;
        bool neg = false;
        if (i < text.Length && (text[i] == '+' || text[i] == '-'))
        {
            neg = text[i] == '-';
            i++;
        }
        int digStart = i;
        long n = 0;
        while (i < text.Length && text[i] >= '0' && text[i] <= '9')
        {
            // Accumulation stops once past MaxLongPressMs, so n stays small and cannot overflow.
            // Extra digits still advance i, and the result stays above the cap.
            if (n <= MaxLongPressMs) n = n * 10 + (text[i] - '0');
            i++;
        }
        // No digits after optional whitespace and sign, as in "", "-" or "abc", counts as
        // unparseable.
        if (i == digStart) return false;
        value = (int)Math.Min(n, int.MaxValue);
        if (neg) value = -value;
        return true;
    }

    /// <summary>One frame's wait with no gesture hold.</summary>
    public static int FrameBudgetMs(int perFrameMs, int msLeft, int framesRemaining)
    {
        return FrameBudgetMs(perFrameMs, msLeft, framesRemaining, 0);
    }

    /// <summary>One frame's wait, capped at perFrameMs; gestureMs is long_press's own hold,
    /// 0 when there is none.</summary>
    public static int FrameBudgetMs(int perFrameMs, int msLeft, int framesRemaining, int gestureMs)
    {
        // A reserve of 1 ms per other frame leaves this frame almost the whole window.
        return ShareMs(perFrameMs, msLeft, framesRemaining, gestureMs, 1);
    }

    /// <summary>One session's share of the remaining window, reserving MinFrameBudgetMs
    /// for each other session.</summary>
    public static int SessionShareMs(int msLeft, int sessionsRemaining, int gestureMs)
    {
        return ShareMs(msLeft, msLeft, sessionsRemaining, gestureMs, MinFrameBudgetMs);
    }

    /// <summary>The remaining window less MinFrameBudgetMs per session, never below
    /// MinFrameBudgetMs.</summary>
    public static int OwnerShareMs(int msLeft, int sessions)
    {
        if (msLeft <= 0) return 0;
        if (sessions < 1) sessions = 1;
        return Math.Max(MinFrameBudgetMs, msLeft - MinFrameBudgetMs * sessions);
    }

    static int ShareMs(int ceilingMs, int msLeft, int remaining, int gestureMs, int reserveEachMs)
    {
        if (msLeft <= 0) return 0;
        if (remaining < 1) remaining = 1;
        // Holds back reserveEachMs for each later frame or session. Example: msLeft 1000,
        // remaining 3, reserve 250 gives max(250, 1000 - 500) = 500.
        int reserve = Math.Max(reserveEachMs, msLeft - reserveEachMs * (remaining - 1));
        // Continuing the example: max(250, 1000 / 3) = 333, and the result is 333.
        int totalShare = Math.Max(MinFrameBudgetMs, msLeft / remaining);
        if (gestureMs > 0)
            totalShare = Math.Max(totalShare, gestureMs + GestureOverheadMs);
        totalShare = Math.Min(totalShare, reserve);
        // The result never exceeds the ceiling or msLeft, even when MinFrameBudgetMs is larger
        // than msLeft.
        return Math.Min(ceilingMs, Math.Min(msLeft, totalShare));
    }

    // The silent failures, ranked worst first.
    static bool ShouldRememberSilence(int bestRankSoFar, bool ok, string? error)
    {
        // The comparison is strict, so an equal rank keeps the failure seen first. Success and
        // unknown errors rank 0, so they never replace anything.
        return SilenceRank(ok, error) > bestRankSoFar;
    }

    /// <summary>Keeps the highest-ranked failure seen so far; returns whether this one replaced it.</summary>
    public static bool TryRememberSilence(ref int bestRank, bool ok, string? error)
    {
        if (!ShouldRememberSilence(bestRank, ok, error)) return false;
        bestRank = SilenceRank(ok, error);
        return true;
    }
    public static bool IsTimeout(bool ok, string? error) => !ok && error == "timeout";
    public static int SilenceRank(bool ok, string? error)
    {
        // Rank 0 covers success and any unlisted error alike.
        if (ok) return 0;
        if (IsTimeout(ok, error)) return 5;
        if (error == "no_such_frame") return 4;
        if (error != null && error.StartsWith("send_failed:", StringComparison.Ordinal)) return 3;
        if (error == "no_frames") return 2;
        if (error == "automation_stopped") return 1;
        return 0;
    }
}
