using System;
using System.Collections.Generic;
using System.Threading;

namespace Eldelin
{
    /// <summary>
    /// The Quill API's startup gate, as a set of pure functions so it can be unit-tested
    /// without a bits connection.
    /// </summary>
    public static class QuillApiGate
    {
        /// <summary>
        /// The API's zalsabex.client.* kill-switch bit.
        /// </summary>
        public const string EnableBitName = "zalsabex.client.quillapi";

        /// <summary>
        /// The local setting that lets the API listen beyond loopback.
        /// </summary>
        public const string LanAllowedSettingName = "quill_api_lan_allowed";

        public const string ClientBitsPrefix = "zalsabex.client.";

        /// <summary>
        /// The shortest token that opens LAN access.
        /// </summary>
        public const int MinLanTokenLength = 16;

        public static bool CliApiFlag => Zalsabex.CommandLine.Get("api") != null;

        public static bool CliHeadlessFlag => Zalsabex.CommandLine.Get("headless") != null;

        /// <summary>
        /// Registers the given prefixes plus the zalsabex.client.* prefix and fetches the bits
        /// once, so later reads use the fetched values rather than defaults.
        /// </summary>
        public static void FetchStartupBits(params string[] otherPrefixes)
        {
            _startupFetch.Run(otherPrefixes);
        }

        public static bool SettingEnabled
        {
            get { return new EldelinSettings("quill_api_enabled").String == "1"; }
        }

        /// <summary>
        /// The kill-switch bit, read after the startup fetch has run.
        /// </summary>
        public static bool EnableBitOn
        {
            get { return _startupFetch.ReadAfter(() => Zalsabex.BitsManagement.Bits.Get(EnableBitName).GetBool(false)); }
        }

        /// <summary>
        /// The LAN-allowed setting, read from this process's local settings store.
        /// </summary>
        public static bool LanAllowedSetting
        {
            get { return new EldelinSettings(LanAllowedSettingName).String == "1"; }
        }

        /// <summary>
        /// A -api or -headless flag, or a windowless start, asks for the API.
        /// </summary>
        public static bool CliOverride(bool cliApi, bool cliHeadless, bool windowless)
        {
            return cliApi | cliHeadless | windowless;
        }

        /// <summary>
        /// Convenience over the parsed CLI flags.
        /// </summary>
        public static bool CliOverride(bool windowless)
        {
            return CliOverride(CliApiFlag, CliHeadlessFlag, windowless);
        }

        /// <summary>
        /// Should this process bring the Quill API up at startup? A CLI override always
        /// does; otherwise both the enable bit and the persisted setting must be on.
        /// </summary>
        public static bool ShouldStart(bool cliApi, bool cliHeadless, bool windowless,
            bool enableBitOn, bool settingEnabled)
        {
            // The non-short-circuit & reads both values. When the override is set, neither the bit
            // nor the setting matters.
            return CliOverride(cliApi, cliHeadless, windowless) || (enableBitOn & settingEnabled);
        }

        /// <summary>
        /// Convenience over the parsed CLI flags, the bit and the setting.
        /// </summary>
        public static bool ShouldStart(bool windowless)
        {
            // All five arguments are evaluated before the call, so this reads the enable bit, and
            // with it triggers the one-time bits fetch, even when a CLI flag already decides the
            // answer.
            return ShouldStart(CliApiFlag, CliHeadlessFlag, windowless, EnableBitOn, SettingEnabled);
        }

        /// <summary>
        /// A user-supplied, non-empty token of at least <see cref="MinLanTokenLength"/> characters.
        /// </summary>
        public static bool HasStrongUserToken(string token, bool tokenWasSupplied)
        {
            // The negated less-than makes the bound inclusive: a length of 16 passes and 15 fails.
            // A token that is present but was not user-supplied never counts.
            return tokenWasSupplied && !string.IsNullOrEmpty(token) && !(token.Length < MinLanTokenLength);
        }

        /// <summary>
        /// LAN access needs the enable bit, the LAN setting and a strong user token;
        /// there is no unauthenticated network API.
        /// </summary>
        public static bool ShouldAllowLan(bool enableBitOn, bool lanAllowed,
            string token, bool tokenWasSupplied)
        {
            // LAN needs all three conditions together. The CLI override that can start the API
            // does not open LAN.
            return (enableBitOn & lanAllowed) && HasStrongUserToken(token, tokenWasSupplied);
        }

        /// <summary>
        /// Production overload: the enable bit and the local LAN-allowed setting.
        /// </summary>
        public static bool ShouldAllowLan(string token, bool tokenWasSupplied)
        {
            return ShouldAllowLan(EnableBitOn, LanAllowedSetting, token, tokenWasSupplied);
        }

        /// <summary>
        /// Why LAN access is refused, for the startup record. Null when LAN is not wanted
        /// or will come up; otherwise the reason, in the order the gate checks them.
        /// </summary>
        public static string LanRefusalReason(bool enableBitOn, bool lanAllowed,
            string token, bool tokenWasSupplied)
        {
            // Null means nothing to report when LAN was never requested. The checks run in the
            // same order as ShouldAllowLan, so the first failing condition is the one reported.
            if (!lanAllowed)
                return null;
            if (!enableBitOn)
                return "the Quill API is disabled";
            if (!tokenWasSupplied || string.IsNullOrEmpty(token))
                return "set a token to enable LAN access";
            // With MinLanTokenLength 16, a 15-character token gets this message, and a
            // 16-character token passes.
            if (token.Length < MinLanTokenLength)
                return $"LAN access needs a token of at least {MinLanTokenLength} characters";
            return null;
        }

        /// <summary>
        /// The wait is capped at 1000 ms, so a slow bits service delays startup by at most a
        /// second. After that timeout, reads fall back to cached or default values.
        /// </summary>
        private static readonly StartupBitsFetch _startupFetch = new StartupBitsFetch(
            Zalsabex.BitsManagement.Bits.AddRequestPrefix,
            () => Zalsabex.BitsManagement.Bits.UpdateIfUncached().Wait(1000));
    }

    /// <summary>
    /// The "add prefixes, then fetch exactly once" seam.
    /// </summary>
    public sealed class StartupBitsFetch
    {
        public StartupBitsFetch(Action<string> addPrefix, Action fetchIfUncached)
        {
            _addPrefix = addPrefix;
            _fetchIfUncached = fetchIfUncached;
        }

        public void Run(params string[] otherPrefixes)
        {
            foreach (string prefix in otherPrefixes)
                _addPrefix(prefix);
            _addPrefix(QuillApiGate.ClientBitsPrefix);

            // Once only.
            if (Interlocked.Exchange(ref _fetched, 1) != 0)
                return;

            // _fetched is already 1 here, so a fetch that throws is never retried. Reads then
            // return whatever the cache holds, or their defaults.
            try
            {
                _fetchIfUncached();
            }
            catch
            {
                // Keep the cache's current answers rather than failing startup.
            }
        }

        /// <summary>
        /// Fetch (once, if nothing already has), then read.
        /// </summary>
        public T ReadAfter<T>(Func<T> read)
        {
            // Runs with no extra prefixes, so only zalsabex.client.* is registered. A reader that
            // races the first Run may read before its fetch has completed.
            if (Volatile.Read(ref _fetched) == 0)
                Run();
            return read();
        }

        private readonly Action<string> _addPrefix;
        private readonly Action _fetchIfUncached;
        private int _fetched;
    }

    public static class QuillLaunchArgs
    {
        public static bool MayAcceptFrom(bool launchWasBrowsable, bool launchWasRestored,
            bool isDebuggableBuild, string launcher)
        {
            // Any one refusal wins. Only a debuggable build launched by exactly the shell package
            // is accepted. The ordinal comparison is case-sensitive, and the caller-supplied and
            // probe-failed markers never match.
            if (launchWasBrowsable) return false;
            if (launchWasRestored) return false;
            if (!isDebuggableBuild) return false;
            return string.Equals(launcher, AdbShellPackage, StringComparison.Ordinal);
        }

        /// <summary>
        /// Parses a launch argument string into the allowed flags; every other switch is
        /// reported in <paramref name="rejected"/>. A value flag counts only when given
        /// with "=".
        /// </summary>
        public static List<Flag> Parse(string argstring, out List<string> rejected)
        {
            var result = new List<Flag>();
            rejected = new List<string>();
            // Null or empty input yields an empty result and an empty rejected list, never null.
            if (string.IsNullOrEmpty(argstring)) return result;

            var args = Zalsabex.CommandLine.Split(argstring);
            foreach (KeyValuePair<string, string> raw in Zalsabex.CommandLine.Parse(args))
            {
                // Unknown switches are reported rather than dropped silently, so the caller can
                // log them.
                if (Array.IndexOf(Allowed, raw.Key) < 0)
                {
                    rejected.Add(raw.Key);
                    continue;
                }
                string value = raw.Value;
                // The value is taken from the raw args, not the combined parse. A value switch
                // written without "=" is skipped here, and WarnValueSwitchesWithoutEquals reports
                // it.
                if (Array.IndexOf(ValueFlags, raw.Key) >= 0)
                {
                    value = ValueGivenWithEquals(args, raw.Key);
                    if (value == null) continue;
                }
                result.Add(new Flag { Name = raw.Key, Value = value });
            }
            return result;
        }

        public const string IntentExtra = "roonargs";
        public const string ApiFlag = "api";
        public const string PortFlag = "api-port";
        public const string TokenFlag = "api-token";
        /// <summary>
        /// The SQLite-canary flag.
        /// </summary>
        public const string SqliteCanaryFaultFlag = "sqlitecanaryfault";
        /// <summary>
        /// The Android shell's package name.
        /// </summary>
        public const string AdbShellPackage = "com.android.shell";
        public const string CallerSuppliedLauncher = "(caller-supplied)";
        public const string ProbeFailedLauncher = "(probe-failed)";

        /// <summary>
        /// The api flag takes no value. The other three are read only when given with "=".
        /// </summary>
        public static readonly string[] Allowed = { ApiFlag, PortFlag, TokenFlag, SqliteCanaryFaultFlag };

        private static readonly string[] ValueFlags = { PortFlag, TokenFlag, SqliteCanaryFaultFlag };

        /// <summary>
        /// The value of the last switch named <paramref name="name"/> that was given
        /// with "="; null when there is none.
        /// </summary>
        public static string ValueGivenWithEquals(IEnumerable<string> args, string name)
        {
            string result = null;
            if (args == null) return result;
            foreach (string arg in args)
            {
                if (arg == null) continue;
                // Each arg is parsed alone so that "=" can be checked on the same token. Later
                // matches overwrite earlier ones: for -api-port=1 -api-port=2 the result is "2".
                foreach (KeyValuePair<string, string> parsed in Zalsabex.CommandLine.Parse(new[] { arg }))
                    if (parsed.Key == name && arg.Contains('='))
                        result = parsed.Value;
            }
            return result;
        }

        /// <summary>
        /// Which value switches were given without "=", each named once.
        /// </summary>
        public static List<string> ValueSwitchesWithoutEquals(IEnumerable<string> args)
        {
            var names = new List<string>();
            if (args == null) return names;
            foreach (string arg in args)
            {
                // An arg with "=" anywhere in it is treated as having a value and is skipped.
                if (arg == null || arg.Contains('=')) continue;
                foreach (string name in Zalsabex.CommandLine.Parse(new[] { arg }).Keys)
                    if (Array.IndexOf(ValueFlags, name) >= 0 && !names.Contains(name))
                        names.Add(name);
            }
            return names;
        }

        public static void WarnValueSwitchesWithoutEquals(IEnumerable<string> args, Action<string> warn)
        {
            // One warning per switch name, for example "-api-token was given without a value, so
            // it is ignored. Write -api-token=VALUE."
            foreach (string name in ValueSwitchesWithoutEquals(args))
                warn($"[client/quill-api] -{name} was given without a value, so it is ignored. "
                    + $"Write -{name}=VALUE.");
        }

        public sealed class Flag
        {
            public string Name;
            public string Value;
        }
    }
}
