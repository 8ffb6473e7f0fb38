using System.Collections.Generic;

namespace Zalsabex.BitsManagement;

/// <summary>
/// A preset: a named, ordered, human-editable map from bit path to value. The
/// file deliberately points at paths rather than at positions, so a preset
/// written before the build grew a bit keeps meaning what it meant.
/// </summary>
/// <param name="Name">
/// The preset's name.
/// </param>
/// <param name="Entries">
/// What to apply, in file order. A null value clears the path rather than
/// naming a value, which is the only way a preset can return a path to its
/// default.
/// </param>
public sealed record Preset(string Name, IReadOnlyList<PresetEntry> Entries);

/// <summary>
/// A single path and what to do for it. It sits in a list rather than in a
/// dictionary because the order the entries were written in is the order in
/// which they are applied.
/// </summary>
/// <param name="Path">An absolute bit path.</param>
/// <param name="Value">
/// The value to override the path with, or <c>null</c> to clear the override.
/// </param>
public readonly record struct PresetEntry(string Path, object? Value);

/// <summary>
/// What applying a preset found and did. Reporting the unrecognised paths is
/// not a nicety: a preset written for a newer build is the ordinary case rather
/// than an error.
/// </summary>
/// <param name="Applied">The paths that were set to a value.</param>
/// <param name="Cleared">The paths whose override was cleared.</param>
/// <param name="Undeclared">The paths the build does not declare, skipped.</param>
public sealed record PresetResult(
    IReadOnlyList<string> Applied,
    IReadOnlyList<string> Cleared,
    IReadOnlyList<string> Undeclared)
{
    public string Summary
    {
        get
        {
            // Set and cleared paths both count as done; undeclared paths count only toward the
            // total considered.
            var done = Applied.Count + Cleared.Count;
            var considered = done + Undeclared.Count;
            // For example 3 applied, 1 cleared and 2 undeclared gives "applied 4 of 6 (1 cleared);
            // 2 path(s) are not declared in this build".
            var text = $"applied {done} of {considered}";
            if (Cleared.Count > 0)
            {
                text += $" ({Cleared.Count} cleared)";
            }

            if (Undeclared.Count > 0)
            {
                text += $"; {Undeclared.Count} path(s) are not declared in this build";
            }

            return text;
        }
    }
}
