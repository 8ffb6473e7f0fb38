using System;
using System.Collections.Generic;

namespace Sqlite.KvConvert;

// Command-line parsing: TryParse takes the argument list and a
// ConvertOptions, nothing else in scope.
public static class Cli
{
    /// <summary>
    /// Run means o is filled and ready. Help and Usage both stop parsing at the first argument that
    /// decides them.
    /// </summary>
    public enum Outcome { Run, Help, Usage }

    // On Run, o holds the source directory, the destination file and every
    // flag. On Usage, error carries the reason.
    public static Outcome TryParse(string[] args, ConvertOptions o, out string error)
    {
        ArgumentNullException.ThrowIfNull(args);
        ArgumentNullException.ThrowIfNull(o);
        error = null;

        // Positional arguments keep their order: the first is the source, or the destination under
        // -cleanup.
        var positional = new List<string>();
        // Flags apply in the order given, so a repeated flag keeps its last value.
        foreach (var item in args)
        {
            // -h, -help and --help ask for help.
            if (item is "-h" or "-help" or "--help")
                return Outcome.Help;

            // Anything not starting with a dash is a positional argument.
            if (!item.StartsWith('-'))
            {
                positional.Add(item);
                continue;
            }

            // A flag is -name or -name=value.
            int eq = item.IndexOf('=');
            // A flag with nothing after the dash, or starting with two dashes, gets a name that
            // matches no case and is reported as unknown.
            string name = eq < 0 ? item[1..] : item.Substring(1, eq - 1);
            string value = eq < 0 ? null : item[(eq + 1)..];

            switch (name)
            {
                // Switch flags ignore any =value they carry.
                case "noverify":
                    o.Verify = false;
                    break;
                case "allowempty":
                    o.AllowEmpty = true;
                    break;
                case "stat":
                    o.StatOnly = true;
                    break;
                case "cleanup":
                    o.Cleanup = true;
                    break;
                case "sample":
                    // With no =value, value is null and the parse fails. The out argument sets the
                    // field to 0 even when parsing fails.
                    if (!int.TryParse(value, out o.Sample))
                        return Bad(out error, "-sample needs a number");
                    break;
                case "batchmb":
                    if (!int.TryParse(value, out o.BatchMB))
                        return Bad(out error, "-batchmb needs a number");
                    break;
                case "pagesize":
                    if (!int.TryParse(value, out o.PageSize))
                        return Bad(out error, "-pagesize needs a number");
                    break;
                case "run":
                    // -run= with an empty value clears a tag set by an earlier -run.
                    o.RunTag = string.IsNullOrEmpty(value) ? null : value;
                    break;
                default:
                    return Bad(out error, $"unknown flag: {item}");
            }
        }

        // -cleanup takes a single argument and uses no source directory.
        if (o.Cleanup)
        {
            // -cleanup is checked before -stat, so giving both is reported here rather than as an
            // argument-count error.
            if (o.StatOnly)
                return Bad(out error, "-cleanup and -stat do different things; pick one");
            if (positional.Count != 1)
                return Bad(out error, "-cleanup takes exactly one argument: the destination file");

            o.Dest = positional[0];
            return Outcome.Run;
        }

        // -stat takes source; anything else takes source, dest.
        if (o.StatOnly)
        {
            if (positional.Count != 1)
                return Bad(out error, "-stat takes exactly one argument: the source directory");
            o.Source = positional[0];
            return Outcome.Run;
        }

        if (positional.Count != 2)
        {
            // For example, one argument gives the "need" message and three give "too many".
            string why = positional.Count < 2
                ? "need a source directory and a destination file"
                : "too many arguments";
            return Bad(out error, why);
        }

        o.Source = positional[0];
        o.Dest = positional[1];
        return Outcome.Run;
    }

    private static Outcome Bad(out string error, string why)
    {
        error = why;
        return Outcome.Usage;
    }
}
