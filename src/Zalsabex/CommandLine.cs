using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

#nullable enable

namespace Zalsabex;

/// <summary>
/// Process command-line parsing, read lazily so that arguments installed
/// through Seed reach the readers that ask afterwards.
///
/// The flag grammar is a leading '-' with one or two dashes, with no key
/// folding and no numeric grammar (callers apply their own).
/// </summary>
public static class CommandLine {

    // The arguments the process was started with, argv[0] elided, unless seeded.
    static string[]? _args;

    public static string[] Args {
        get {
            var cached = Volatile.Read(ref _args);
            if (cached != null)
                return cached;
            string[] ret;
            try {
                var split = Split(Environment.CommandLine ?? "");
                // The first element is the command to run and is, by definition,
                // an argument and not an option.
                ret = split.Length == 0 ? Array.Empty<string>() : split[1..];
            }
            // Split hasn't been tested against every possible command line string
            catch {
                ret = Array.Empty<string>();
            }
            // A concurrent Seed or read may have stored its arguments first; those win.
            return Interlocked.CompareExchange(ref _args, ret, null) ?? ret;
        }
    }

    // Options keyed by their dash-stripped name (see Parse); injected values
    // are added through Inject.
    static ConcurrentDictionary<string, string>? _options;

    /// <summary>Every option on the line, plus injected ones.</summary>
    public static IReadOnlyDictionary<string, string> Options {
        get => EnsureOptions();
    }

    /// <summary>
    /// Install the arguments to parse instead of Environment.CommandLine's
    /// tail. Rebinds Args and re-derives Options, so a Seed after a read wins
    /// over the lazily captured line — though readers that ran in between
    /// keep what they read, which Seed warns about.
    /// </summary>
    public static void Seed(string[]? args) {
        if (args == null)
            return;
        // Exchange makes a later Seed replace a line that was captured or seeded earlier.
        if (Interlocked.Exchange(ref _args, args) != null)
            Base.Log.WriteWarning("Zalsabex.CommandLine.Seed called after Args was already read; earlier readers saw un-seeded arguments");
        // Clearing the options makes the next read re-parse the newly seeded arguments.
        Volatile.Write(ref _options, null);
    }

    public static string? Get(string name)
        => EnsureOptions().TryGetValue(name, out var v) ? v : null;

    /// <summary>Absent reads false; "1", "true" and any non-zero integer read true.</summary>
    public static bool GetBool(string name) {
        var v = Get(name);
        // Values such as "0" or "false" read false, and so does any unparsable text.
        return v != null && (string.Equals(v, "true", StringComparison.OrdinalIgnoreCase)
                          || (int.TryParse(v, NumberStyles.Number, CultureInfo.InvariantCulture, out var n) && n != 0));
    }

    /// <summary>
    /// A missing option gives null, because int.TryParse fails on a null string.
    /// </summary>
    public static int? GetInt(string name)
        => int.TryParse(Get(name), NumberStyles.Number, CultureInfo.InvariantCulture, out var n) ? n : null;

    /// <summary>
    /// Inject an option not passed at the command line, to be seen by any code that queries command-line options later.
    /// Null removes a previously injected value.
    /// </summary>
    public static void Inject(string name, string? value) {
        if(value == null)
            EnsureOptions().TryRemove(name, out _);
        else EnsureOptions()[name] = value;
    }

    static ConcurrentDictionary<string, string> EnsureOptions() {
        var cached = Volatile.Read(ref _options);
        if(cached != null)
            return cached;
        // Values injected before a Seed are lost, since Seed clears this cache and it is rebuilt
        // from Args alone.
        ConcurrentDictionary<string, string> parsed = new(Parse(Args));
        return Interlocked.CompareExchange(ref _options, parsed, null) ?? parsed;
    }

    /// <summary>
    /// Flag-and-value options, dash-stripped: "--lsb" and "-lsb" both key as
    /// "lsb", and a flag with no "=value" keys as "1" (Parse's only opinion).
    /// A token with no leading dash is ignored outright, positional values
    /// included — so a value joined by a space parses as nothing at all.
    /// </summary>
    public static Dictionary<string, string> Parse(IEnumerable<string> args) {
        Dictionary<string, string> ret = new();
        foreach(var arg in args) {
            string name;
            if(arg.StartsWith("--", StringComparison.Ordinal))
                name = arg.Substring(2);
            else {
                if(!(arg.Length > 0 && arg[0] == '-'))
                    continue;
                name = arg.Substring(1);
            }
            // Only the first '=' splits, so "-a=b=c" keys "a" with the value "b=c"; a repeated key
            // keeps its last value.
            var v = name.Split(new char[] {'='}, 2);
            ret[v[0]] = v.Length == 1 ? "1" : v[1];
        }
        return ret;
    }

    /// <summary>Argument parser: spaces delimit, single and double quotes group, backslash escapes the next character.</summary>
    public static string[] Split(string text) {
        List<string> ret = new List<string>();
        StringBuilder current = new StringBuilder();
        var mode = 0;
        // A trailing space ensures the final unquoted token is flushed by the whitespace branch.
        text += " ";
        for(var idx = 0; idx < text.Length; idx++) {
            var c = text[idx];
            switch(mode) {
                case 0:
                    if (!char.IsWhiteSpace(c)) {
                        current.Clear();
                        if (c == '\'') mode = 2;
                        else if (c == '\"') mode = 3;
                        else {
                            mode = 1;
                            // The character is stepped back so that mode 1 handles it, including a
                            // leading backslash.
                            idx -= 1;
                        }
                    }
                    break;
                case 1:
                    if (c == '\\') {
                        idx += 1;
                        if (idx == text.Length)
                            throw new FormatException("incomplete escape sequence");
                        current.Append(text[idx]);
                    }
                    else if (char.IsWhiteSpace(c)) {
                        ret.Add(current.ToString());
                        mode = 0;
                    }
                    else if (c == '\'') mode = 2;
                    else if (c == '\"') mode = 3;
                    else
                        current.Append(c);
                    break;
                // Single quotes are literal: no escapes inside, and the quote closes back to mode
                // 1, so adjacent pieces join into one token.
                case 2:
                    if (c == '\'') mode = 1;
                    else
                        current.Append(c);
                    break;
                case 3:
                    if (c == '\\') {
                        idx += 1;
                        if (idx == text.Length)
                            throw new FormatException("incomplete escape sequence");
                        current.Append(text[idx]);
                    }
                    else if (c == '\"')
                        mode = 1;
                    else
                        current.Append(c);
                    break;
                default:
                    throw new InvalidOperationException("internal parser error: unknown parse mode "+mode.ToString());
            }
        }
        // An unterminated quote still emits its partial token instead of throwing.
        if(mode != 0)
            ret.Add(current.ToString());
        return ret.ToArray();
    }

    // Whitespace separates arguments, quotes group them and backslash escapes, so an argv
    // element holding any of these cannot be embedded bare in a command line.
    static readonly char[] QuoteChars = new char[] {' ', '\t', '\'', '"', '\\'};

    /// <summary>
    /// Command-line assembly, the inverse of Split: arguments at and after
    /// index offset joined with single spaces, any argument holding a space,
    /// tab, quote or backslash wrapped in single quotes with interior single quotes
    /// escaped as '\''.
    /// </summary>
    public static string Join(IList<string> args, int offset) {
        var ret = new StringBuilder();
        for(; offset < args.Count; offset++) {
            if(ret.Length > 0)
                ret.Append(' ');
            var arg = args[offset];
            // For example, "it's x" becomes 'it'\''s x'; arguments without a space, tab, quote or
            // backslash pass through unquoted.
            ret.Append(arg.IndexOfAny(QuoteChars) < 0
                ? arg
                : "'"+arg.Replace("'", "'\\''")+"'");
        }
        return ret.ToString();
    }
}
