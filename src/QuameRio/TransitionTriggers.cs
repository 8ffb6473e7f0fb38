using System;

namespace QuameRio;

/// <summary>
/// The transition triggers requested from a comma-separated list (`show`, `hover`, `click`).
/// Parsed fail-safe: an empty or unknown token is reported and ignored so the values that
/// are valid still apply.
/// </summary>
internal struct TransitionTriggers
{
    internal bool Show;
    internal bool Hover;
    internal bool Click;

    /// <summary>True when hover or click requires cursor hit tests.</summary>
    internal bool NeedsHitTest => Hover || Click;

    /// <summary>Parses a comma-separated trigger list. Logging is delegated so this type stays unit-testable.</summary>
    /// <param name="triggers">The comma-separated trigger list.</param>
    /// <param name="logBadValue">Receives one message per malformed or unknown token.</param>
    internal static TransitionTriggers Parse(string? triggers, Action<string> logBadValue)
    {
        var parsed = new TransitionTriggers();
        // Null or empty input enables no triggers and logs nothing.
        if (string.IsNullOrEmpty(triggers))
        {
            return parsed;
        }
        // Tokens are case-sensitive; a repeated token only sets its flag again.
        foreach (var token in triggers.Split(','))
        {
            var trimmed = token.Trim();
            if (trimmed.Length == 0)
            {
                // Empty and whitespace-only tokens (a stray comma) are malformed, not ignorable
                // noise: report so a typo is visible instead of silently vanishing.
                logBadValue("Empty transition trigger in '" + triggers + "', ignoring.");
                continue;
            }
            switch (trimmed)
            {
                case "show": parsed.Show = true; break;
                case "hover": parsed.Hover = true; break;
                case "click": parsed.Click = true; break;
                default:
                    logBadValue("Unknown transition trigger: " + trimmed + ", ignoring.");
                    break;
            }
        }

        return parsed;
    }
}
