/*
 * Turns the configured extra SOOD scan targets into a checked, bounded list, and then paces the
 * periodic lookup of hostnames among them. Parse collects raw entries from a bit value and a
 * command-line value, drops duplicates, classifies each entry as an IPv4 address, a hostname or a
 * rejected entry with a reason, and caps the accepted ones. Signature feeds
 * SoodSeedResolve.NoteConfiguration once per pass, and the resolver then expects TryBeginResolve,
 * the lookups bounded by the pass budget, CompleteResolve and EndResolve in that order. Every
 * reason text is meant to be shown, so the exact wording of each rejection matters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Eldelin.SOOD {

   // The set of machines a Core reaches for that the LAN broadcast alone will not find, read from
   // a bit and from the command line.
   public sealed class SoodScanSeed {
      public const string BitPrefix = "zalsabex.sood.";
      public const string BitName = "zalsabex.sood.extra_scan_addresses";
      public const string CommandLineName = "soodextraaddresses";

      // What a command-line flag given with no value reads as. Not an address.
      private const string VALUELESS_FLAG = "1";

      // Bounds a misconfigured Core: every seeded target is scanned on every discovery pass and is
      // never removed, so an unbounded list would only grow.
      public const int MaxTargets = 32;

      // An address is dotted numbers and a hostname is letters, digits, hyphens and dots. Neither
      // contains these, so they are separators and spaces between entries cost nothing.
      private static readonly char[] SEPARATORS = { ',', ';', ' ', '\t', '\r', '\n' };

      private SoodScanSeed(
         List<string> bit_entries, List<string> commandline_entries,
         List<IPAddress> addresses, List<string> hostnames, List<string> problems
      )
      {
         // The lists are kept as passed, not copied, and are exposed only through read-only views.
         BitEntries         = bit_entries;
         CommandLineEntries = commandline_entries;
         Addresses          = addresses;
         Hostnames          = hostnames;
         Problems           = problems;
      }

      /// <summary>
      /// A shared instance with every list empty, so IsConfigured is false and Describe still names
      /// both sources.
      /// </summary>
      public readonly static SoodScanSeed Empty =
         new SoodScanSeed(new List<string>(), new List<string>(), new List<IPAddress>(), new List<string>(), new List<string>());

      public IReadOnlyList<string> BitEntries { get; }
      public IReadOnlyList<string> CommandLineEntries { get; }
      public IReadOnlyList<IPAddress> Addresses { get; }
      public IReadOnlyList<string> Hostnames { get; }
      public IReadOnlyList<string> Problems { get; }

      /// <summary>
      /// True even when every entry was rejected, because it counts raw entries and not accepted
      /// targets.
      /// </summary>
      public bool IsConfigured { get { return BitEntries.Count > 0 || CommandLineEntries.Count > 0; } }

      // The raw entries of both sources, so a change to either is detected.
      public string Signature
      {
         get
         {
            // For example, bit ["a", "b"] and a command line of "c" give "a,b|c", and nothing at
            // all gives "|". Splitting removes every comma, so the comma join cannot run two
            // entries together. The result is never null, which the resolver relies on to see its
            // first configuration as a change.
            var sb = new StringBuilder();
            sb.Append(string.Join(",", BitEntries));
            sb.Append('|');
            sb.Append(string.Join(",", CommandLineEntries));
            return sb.ToString();
         }
      }

      // ------------------------------------------------------------------
      // Startup banner
      // ------------------------------------------------------------------

      // Names every source and every outcome, even when nothing is configured.
      public string Describe()
      {
         // Names both sources even when they are empty, so the banner always shows what was read
         // as well as what came of it.
         return $"extra scan targets: bit {BitName}=[{string.Join(", ", BitEntries)}], " +
            $"-{CommandLineName}=[{string.Join(", ", CommandLineEntries)}] -> {Addresses.Count} address(es) " +
            $"[{string.Join(", ", Addresses.Select(a => a.ToString()))}], {Hostnames.Count} hostname(s) " +
            $"[{string.Join(", ", Hostnames)}], {Problems.Count} rejected";
      }

      // ------------------------------------------------------------------
      // Parsing
      // ------------------------------------------------------------------

      public static SoodScanSeed Parse(object bitvalue, string commandline)
      {
         // One list is shared by both sources and by classification, so the order of problems
         // follows the order of the entries.
         var problems = new List<string>();

         List<string> bit_entries = _Collect(bitvalue, "bit " + BitName, problems);
         List<string> commandline_entries = _Collect(commandline, "-" + CommandLineName, problems);

         var addresses = new List<IPAddress>();
         var hostnames = new List<string>();
         // Case-insensitive, so "CoreHost" and "corehost" count as one target.
         var seen      = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

         int dropped = 0;

         // An entry named by both sources is scanned once; each source's raw entries are still
         // kept apart.
         foreach (string entry in bit_entries.Concat(commandline_entries)) {
            // The duplicate check runs before classification, so a repeated bad entry is reported
            // only once.
            if (!seen.Add(_DedupKey(entry)))
               continue;

            _Classify(entry, out IPAddress address, out string hostname, out string problem);

            // Only a rejected entry leaves both out values null, and in that case problem is set.
            if (address == null && hostname == null) {
               problems.Add(problem);
               continue;
            }

            // Only accepted targets count toward the cap, and rejected entries do not. With 40
            // valid unique entries, the first 32 in bit-then-command-line order are kept and
            // dropped ends at 8.
            if (addresses.Count + hostnames.Count >= MaxTargets) {
               ++dropped;
               continue;
            }

            if (address != null)
               addresses.Add(address);
            else
               hostnames.Add(hostname);
         }

         // One summary line is added instead of one line per dropped entry.
         if (dropped > 0)
            problems.Add($"{dropped} target(s) past the first {MaxTargets} were DROPPED. Every seeded target is scanned on " +
               "every discovery pass and is never removed, so the list is capped; name the machines you actually need");

         return new SoodScanSeed(bit_entries, commandline_entries, addresses, hostnames, problems);
      }

      // A string is split into entries; a list contributes each of its string elements.
      private static List<string> _Collect(object raw, string source, List<string> problems)
      {
         var entries = new List<string>();
         if (raw == null)
            return entries;

         if (raw is string s) {
            // Only the command-line source starts with '-'. A bit value of "1" is still split, and
            // it is later reported as an invalid address.
            if (source[0] == '-' && s == VALUELESS_FLAG)
               problems.Add($"{source} was given with no value, so it was IGNORED. Expected {source}=<addr>[,<addr>...]");
            else
               _Split(s, entries);
            return entries;
         }

         // A string is also IEnumerable, so the string case has to be tested first, or a string
         // would be walked character by character.
         if (raw is System.Collections.IEnumerable e) {
            foreach (object item in e) {
               // Null elements are skipped without a report, while a non-string element gets a
               // problem line that names its type.
               if (item == null)
                  continue;
               if (!(item is string entry)) {
                  problems.Add($"{source} contains a {item.GetType().Name} where a string was expected, so that entry was SKIPPED: {item}");
                  continue;
               }
               _Split(entry, entries);
            }
            return entries;
         }

         // A number, a boolean or any other non-enumerable value contributes no entries.
         problems.Add($"{source} is a {raw.GetType().Name}, so it was IGNORED. " +
            "Expected a string, or a list of strings, e.g. [\"10.0.2.2\"]");
         return entries;
      }

      // Strips the brackets off a bracketed IPv6 literal so "[::1]" and "::1" do not scan one
      // target twice.
      private static string _DedupKey(string entry)
      {
         // Entries from _Split are already trimmed, so Trim matters only for a caller that passes
         // an untrimmed string.
         string s = entry.Trim();
         // "[]" has length 2 and keeps its brackets, so an empty bracket pair never becomes an
         // empty key.
         if (s.Length > 2 && s[0] == '[' && s[s.Length - 1] == ']')
            s = s.Substring(1, s.Length - 2);
         return s;
      }

      private static void _Split(string s, List<string> into)
      {
         foreach (string part in s.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries)) {
            // Trim also removes whitespace that is not in SEPARATORS, and an entry made only of
            // such whitespace is dropped here.
            string t = part.Trim();
            if (t.Length > 0)
               into.Add(t);
         }
      }

      // IPv6 multicast, and IPv4 224.0.0.0 through 239.255.255.255.
      private static bool _IsMulticast(IPAddress ip)
      {
         if (ip.IsIPv6Multicast)
            return true;
         if (ip.AddressFamily != AddressFamily.InterNetwork)
            return false;

         byte[] b = ip.GetAddressBytes();
         return b[0] >= 224 && b[0] <= 239;
      }

      // Whether an address can be scanned at all, and if not, why.
      public static bool IsUsableTarget(IPAddress ip, out string reason)
      {
         // Checks run in a fixed order, so each address gets the first matching reason. An IPv6
         // multicast address is reported as multicast, not as non-IPv4.
         reason = null;
         if (ip == null) {
            reason = "no address";
            return false;
         }
         // The reason strings are placed into other messages, such as the "refused" notes in
         // SoodSeedResolve.ClassifyAnswer.
         if (ip.Equals(IPAddress.Any) || ip.Equals(IPAddress.IPv6Any) || ip.Equals(IPAddress.None)) {
            reason = "not a destination";
            return false;
         }
         if (_IsMulticast(ip)) {
            reason = "a multicast group, not a Core address";
            return false;
         }
         if (ip.AddressFamily != AddressFamily.InterNetwork) {
            reason = "not IPv4, and every SOOD receive socket binds IPv4";
            return false;
         }
         return true;
      }

      // Classifies one entry as an address, a hostname, or neither. Exactly one of the three
      // out parameters is set on every path, and a URL, a subnet and a port each get a line of
      // their own.
      private static void _Classify(string entry, out IPAddress ip, out string hostname, out string problem)
      {
         ip = null;
         hostname = null;
         problem = null;

         if (entry.IndexOf("://", StringComparison.Ordinal) >= 0) {
            problem = $"'{entry}' looks like a URL, not an address, so it was SKIPPED. " +
               "Expected a bare host or IP, e.g. 10.0.2.2";
            return;
         }

         // A short all-digit tail after a slash reads as a subnet prefix, anything else with a
         // slash as a URL. Ranges are never scanned.
         int slash = entry.IndexOf('/');
         if (slash >= 0) {
            string tail = entry.Substring(slash + 1);
            bool looks_like_prefix =
               tail.Length > 0 && tail.Length <= 2 &&
               tail.All(c => c >= '0' && c <= '9');
            problem = looks_like_prefix
               ? $"'{entry}' looks like a subnet, not a single address, so it was SKIPPED. " +
                  "Ranges are not scanned — name the machine running the Core, e.g. 10.0.2.2"
               : $"'{entry}' looks like a URL, not an address, so it was SKIPPED. " +
                  "Expected a bare host or IP, e.g. 10.0.2.2";
            return;
         }

         string candidate = entry;
         // Mirrors _DedupKey, so "[::1]" is parsed as "::1" and an accepted hostname is stored
         // without brackets.
         if (candidate.Length > 2 && candidate[0] == '[' && candidate[candidate.Length - 1] == ']')
            candidate = candidate.Substring(1, candidate.Length - 2);

         bool numeric = _LooksNumeric(candidate);

         // An all-numeric entry must be a dotted quad, so a mistyped address is reported as one
         // rather than tried as a hostname.
         if (numeric && !_IsDottedQuad(candidate)) {
            problem = $"'{entry}' is not a valid IP address, so it was SKIPPED. " +
               "An IPv4 address is four numbers 0-255, e.g. 10.0.2.2";
            return;
         }

         // Anything with a colon goes through address parsing, so "myhost:9003" never reaches the
         // hostname check, which would reject it anyway.
         if (numeric || candidate.IndexOf(':') >= 0) {
            if (IPAddress.TryParse(candidate, out IPAddress parsed)) {
               // These checks repeat IsUsableTarget inline, so that each case gets its own wording
               // with the entry quoted.
               if (parsed.Equals(IPAddress.Any) || parsed.Equals(IPAddress.IPv6Any) || parsed.Equals(IPAddress.None)) {
                  problem = $"'{entry}' is not a destination, so it was SKIPPED. Name the address of the machine running the Core";
                  return;
               }
               if (_IsMulticast(parsed)) {
                  problem = $"'{entry}' is a multicast group, not a Core address, so it was SKIPPED. " +
                     "Name the machine running the Core";
                  return;
               }
               if (parsed.AddressFamily != AddressFamily.InterNetwork) {
                  // Every SOOD receive socket binds IPv4, so an IPv6 target has nothing to answer
                  // to. An IPv4-mapped one is pointed at its plain form.
                  bool mapped = parsed.IsIPv4MappedToIPv6;
                  string mapped_reason = null;
                  IPAddress unmapped = mapped ? parsed.MapToIPv4() : null;
                  bool mapped_usable = unmapped != null && IsUsableTarget(unmapped, out mapped_reason);

                  problem = mapped_usable
                     ? $"'{entry}' is an IPv4 address written in IPv6-mapped form, and discovery " +
                        $"only accepts the plain form, so it was SKIPPED. Write it as {unmapped}"
                     : unmapped != null
                        ? $"'{entry}' is an IPv4-mapped address and its IPv4 half ({unmapped}) is {mapped_reason}, so it was SKIPPED. " +
                           "Name the machine running the Core"
                        : $"'{entry}' is an IPv6 address, and nothing is listening on IPv6 for it to answer " +
                           "from — every SOOD receive socket binds IPv4 — so it was SKIPPED. Use the machine's IPv4 address";
                  return;
               }
               ip = parsed;
               return;
            }

            // "host:port": a single colon followed by digits only.
            int colon = candidate.IndexOf(':');
            // The colon must not be first or last, and must be the only one, so IPv6 text that
            // failed to parse is not mistaken for host:port.
            if (colon > 0 && colon == candidate.LastIndexOf(':') && colon < candidate.Length - 1) {
               bool only_digits = candidate.Substring(colon + 1).All(char.IsDigit);
               if (only_digits) {
                  string host = candidate.Substring(0, colon);

                  // The port advice is given only when the host half would itself be accepted.
                  problem = _WouldAcceptAsTyped(host)
                     ? $"'{entry}' has a port on it, so it was SKIPPED. SOOD is always port 9003 — write just '{host}'"
                     : $"'{entry}' is not a valid IP address, so it was SKIPPED. " +
                        "An IPv4 address is four numbers 0-255, e.g. 10.0.2.2";
                  return;
               }
            }

            // Reached by colon-bearing text that failed to parse and is not host:port, for example
            // "a:b:c" or "host:".
            problem = $"'{entry}' is not a valid IP address, so it was SKIPPED";
            return;
         }

         // Only entries with no slash, no "://" and no colon, and not made only of digits and
         // dots, get this far.
         if (_IsPlausibleHostname(candidate)) {
            hostname = candidate;
            return;
         }

         // For example, "my host" never gets here, because the space splits it into two entries.
         // "my_host!" does get here, for the '!'.
         problem = $"'{entry}' is not a valid address or hostname, so it was SKIPPED";
      }

      // Digits and dots only, so an all-numeric string is treated as an IP address rather than
      // as a hostname.
      private static bool _LooksNumeric(string s)
      {
         // "." and "..." count as numeric, so they are reported as invalid addresses rather than
         // tried as hostnames.
         return s.Length > 0 && s.All(c => (c >= '0' && c <= '9') || c == '.');
      }

      // Whether the host half of a "host:port" entry would be accepted on its own.
      private static bool _WouldAcceptAsTyped(string candidate)
      {
         // Uses the same rules as _Classify: a numeric host must be a dotted quad and a usable
         // target.
         if (_LooksNumeric(candidate))
            return _IsDottedQuad(candidate) &&
               IPAddress.TryParse(candidate, out IPAddress parsed) &&
               IsUsableTarget(parsed, out _);

         // A host taken from a host:port split has no colon, so this matters only for other
         // callers.
         if (candidate.IndexOf(':') >= 0)
            return false;

         return _IsPlausibleHostname(candidate);
      }

      // Four dot-separated numbers in 0-255, with no leading zero on any of them, so "010.0.0.1"
      // is rejected rather than read as octal.
      private static bool _IsDottedQuad(string s)
      {
         string[] parts = s.Split('.');
         // "1.2.3" and "1.2.3.4.5" fail here, and "1..2.3" fails next on its empty part.
         if (parts.Length != 4)
            return false;

         foreach (string part in parts) {
            if (part.Length < 1 || part.Length > 3)
               return false;
            if (part.Length > 1 && part[0] == '0')
               return false;

            int value = 0;
            foreach (char c in part) {
               if (c < '0' || c > '9')
                  return false;
               // At most three digits, so the value never exceeds 999 and cannot overflow before
               // the 255 check.
               value = value * 10 + (c - '0');
            }
            if (value > 255)
               return false;
         }
         return true;
      }

      // An LDH hostname with RFC 1123 rules: each label 1-63 characters, at most 253 altogether,
      // hyphen only in the interior of a label.
      private static bool _IsPlausibleHostname(string s)
      {
         // The length limit is checked before the trailing dot is removed, so a 254-character name
         // ending in a dot is rejected.
         if (s.Length == 0 || s.Length > 253)
            return false;

         if (s.EndsWith(".", StringComparison.Ordinal))
            s = s.Substring(0, s.Length - 1);   // a single trailing root dot is valid and common
         // A lone "." becomes empty here and is rejected.
         if (s.Length == 0)
            return false;

         // Empty labels, as in "a..b", fail, and so do labels of digits only, which are allowed
         // here.
         foreach (string label in s.Split('.')) {
            if (label.Length == 0 || label.Length > 63)
               return false;
            if (label[0] == '-' || label[label.Length - 1] == '-')
               return false;
            foreach (char c in label) {
               // '_' is allowed although RFC 1123 forbids it.
               if (!((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_'))
                  return false;
            }
         }
         return true;
      }
   }

   // Schedules the lookup of the configured hostnames and tracks, under one lock, which
   // configuration a finished lookup belongs to, so a lookup that was superseded writes nothing.
   public sealed class SoodSeedResolve {
      /// <summary>
      /// Returned by NoteConfiguration. Generation is the value to hand back to CompleteResolve
      /// once the lookups started under it have finished.
      /// </summary>
      public readonly struct Configuration {
         public Configuration(bool changed, int generation)
         {
            Changed    = changed;
            Generation = generation;
         }
         public bool Changed { get; }
         public int Generation { get; }
      }

      public enum Disposition
      {
         Superseded,   // the configuration moved on while resolving; write nothing
         Report,       // something about the outcome changed since it was last written
         Unchanged,    // same outcome, already written
      }

      /// <summary>
      /// The lists and the outcome text are built by ClassifyAnswer. Usable is the shared empty
      /// array whenever nothing was usable.
      /// </summary>
      public sealed class HostResult {
         public HostResult(IReadOnlyList<IPAddress> usable, IReadOnlyList<string> refused, string outcome)
         {
            Usable  = usable;
            Refused = refused;
            Outcome = outcome;
         }
         public IReadOnlyList<IPAddress> Usable { get; }
         public IReadOnlyList<string> Refused { get; }
         public string Outcome { get; }
      }

      // How often a configured hostname is looked up.
      public const long ResolveIntervalMs = 60_000;

      // The longest a single hostname's lookup may take.
      public const int ResolveTimeoutMs = 5_000;

      // An upper bound on ONE PASS's total resolve time, not a per-host figure: every hostname's
      // lookup is capped at what is left of this.
      public const int ResolvePassBudgetMs = 3 * ResolveTimeoutMs;

      // The signature, the outcome, whether a lookup is in flight, the generation, and the last
      // read failure, all guarded by _lock.
      private string _signature;
      private string _outcome;
      private string _read_failure;
      private bool _resolving;
      private long _resolved_at_ms;
      /// <summary>
      /// Bumped on every change of signature. A lookup started under an earlier value is superseded
      /// when it completes.
      /// </summary>
      private int _generation;
      private readonly object _lock = new object();

      public SoodSeedResolve(long now_ms)
      {
         // Resolve on the first pass rather than one interval in.
         _resolved_at_ms = now_ms - ResolveIntervalMs;
      }

      // Remembers a failure to read the settings. Returns whether the failure differs from the
      // last one.
      public bool NoteReadFailed(string message)
      {
         lock (_lock) {
            // NoteReadSucceeded clears the stored message, so the same failure after a good read
            // counts as a change again.
            bool changed = message != _read_failure;
            _read_failure = message;
            return changed;
         }
      }

      public void NoteReadSucceeded()
      {
         lock (_lock) _read_failure = null;
      }

      // Called once per discovery pass with the signature of the seed it just read. A routine
      // re-read that finds the same entries leaves the generation untouched.
      public Configuration NoteConfiguration(string signature, long now_ms)
      {
         lock (_lock) {
            // _signature starts null and a signature is never null, so the first call always
            // counts as a change and yields generation 1.
            if (signature == _signature)
               return new Configuration(false, _generation);

            _signature = signature;

            // A new configuration is resolved on the next pass, and a lookup still running
            // against the old one is superseded.
            _resolved_at_ms = now_ms - ResolveIntervalMs;
            // Clearing the outcome makes the first completion under the new generation report,
            // even when its text matches what the old configuration wrote.
            _outcome = null;
            _generation++;

            return new Configuration(true, _generation);
         }
      }

      // Claims the single resolve for a pass if one is due and none is in flight.
      public bool TryBeginResolve(long now_ms)
      {
         lock (_lock) {
            if (_resolving)
               return false;
            // With the 60 000 ms interval, a resolve completed at 100 000 allows the next one from
            // 160 000 onward.
            if (now_ms - _resolved_at_ms < ResolveIntervalMs)
               return false;
            // While this flag is set no other resolve can begin, so every true result must be
            // followed by EndResolve, whatever the outcome of the lookups.
            _resolving = true;
            return true;
         }
      }

      public void EndResolve()
      {
         lock (_lock) _resolving = false;
      }

      // Claims the write for a finished lookup, comparing the outcome to what was last written so
      // a steady-state resolve stays silent. On a supersede it writes nothing.
      public Disposition CompleteResolve(int generation, string text, long now_ms)
      {
         lock (_lock) {
            // A superseded completion leaves _resolved_at_ms at the value NoteConfiguration reset,
            // so the new configuration still resolves on the next pass.
            if (generation != _generation)
               return Disposition.Superseded;
            // The interval is counted from completion, not from the start of the lookup.
            _resolved_at_ms = now_ms;

            bool changed = text != _outcome;
            _outcome = text;
            return changed ? Disposition.Report : Disposition.Unchanged;
         }
      }

      // The deadline of a pass that started at started_at_ms.
      public static long PassDeadline(long started_at_ms)
      {
         return started_at_ms + ResolvePassBudgetMs;
      }

      // What is left of a pass's budget, saturating at int.MaxValue.
      public static int MsLeftInPass(long deadline_ms, long now_ms)
      {
         long left = deadline_ms - now_ms;
         // For example, deadline 15 000 and now 12 000 give 3 000, and now 20 000 gives 0.
         if (left <= 0) return 0;
         return left > int.MaxValue ? int.MaxValue : (int)left;
      }

      // A host never gets more than the pass has left.
      public static int HostTimeoutMs(int ms_left_in_pass)
      {
         // With 3 000 ms left this gives 3 000, with 10 000 left it gives 5 000, and with 0 left
         // it gives 0.
         return Math.Min(ResolveTimeoutMs, ms_left_in_pass);
      }

      private readonly static IPAddress[] NONE = Array.Empty<IPAddress>();

      // Sorts a lookup's answer into usable targets and refused IPv4 addresses, and describes
      // the outcome: no addresses, no usable address, or the usable ones with what was skipped.
      public static HostResult ClassifyAnswer(string host, IReadOnlyList<IPAddress> answered)
      {
         // Null and empty answers give the same outcome text.
         if (answered == null || answered.Count == 0)
            return new HostResult(NONE, Array.Empty<string>(), $"{host} -> (no addresses)");

         var usable  = new List<IPAddress>();
         var refused = new List<string>();
         foreach (IPAddress result in answered) {
            // Only IPv4 rejects are listed as refused. Everything else that is not usable is only
            // counted in the filtered figure below.
            if (SoodScanSeed.IsUsableTarget(result, out string bad_reason))
               usable.Add(result);
            else if (result != null && result.AddressFamily == AddressFamily.InterNetwork)
               refused.Add(result + " (" + bad_reason + ")");
         }

         if (usable.Count == 0) {
            return new HostResult(NONE, refused, $"{host} -> (no usable IPv4 address" +
               (refused.Count > 0 ? $"; refused {string.Join(", ", refused)}" : "") + ")");
         }

         string addresses = host + " -> " + string.Join("/", usable.Select(a => a.ToString()));
         if (usable.Count != answered.Count) {
            var notes = new List<string>();
            if (refused.Count > 0)
               notes.Add("refused " + string.Join(", ", refused));

            int filtered = answered.Count - usable.Count - refused.Count;
            if (filtered > 0)
               notes.Add(filtered + " non-IPv4 result(s)");

            if (notes.Count > 0) addresses += " (skipped: " + string.Join("; ", notes) + ")";
         }
         return new HostResult(usable, refused, addresses);
      }

      // Names what happened to a host that was never given the chance to resolve, and what
      // happened to one whose own attempt failed.
      public static string NotAttempted(string host)
      {
         return host + " -> (not attempted; resolve budget spent)";
      }

      public static string Failed(string host, string message)
      {
         return host + " -> FAILED: " + message;
      }
   }
}
