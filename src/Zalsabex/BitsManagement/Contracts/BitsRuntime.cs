using Base;
using Zalsabex.JSONExtensions;

namespace Zalsabex.BitsManagement.Contracts
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Reads, subscribes to and overrides the declared bits.
    /// </summary>
    public static class BitsRuntime
    {
        private const string UsingTheNearestBound = "using the nearest bound";
        private const string UsingTheDefault = "using the default";

        /// <summary>
        /// The paths this service declared.
        /// </summary>
        public static IReadOnlyCollection<string> DeclaredPaths => Bits.DeclaredPaths();

        /// <summary>
        /// What this service declared, wire-shaped. Built once from the source-generated
        /// table rather than per request.
        /// </summary>
        private static IReadOnlyCollection<BitsManifestEntry> _manifestEntries;

        /// <summary>
        /// Paths listed here cannot be given on the command line.
        /// </summary>
        public static void RefuseCommandLine(IReadOnlyCollection<string> paths) => Bits.RefuseCommandLine(paths);

        /// <summary>Marks these bits as taking effect only after the next restart.</summary>
        public static void RequireRestart(IReadOnlyCollection<string> paths) => Bits.RequireRestart(paths);

        /// <summary>
        /// Whether this path has a restart pending.
        /// </summary>
        public static bool RestartPending(string path) => Bits.RestartPending(path);

        /// <summary>
        /// Null throws here, before the set reaches Bits.
        /// </summary>
        public static void RegisterDeclaredPaths(IReadOnlyCollection<string> paths)
        {
            ArgumentNullException.ThrowIfNull(paths);
            Bits.RegisterDeclaredPaths(paths);
        }

        public static bool GetBool(string path, bool declaredDefault) => Bits.Get(path).GetBool(declaredDefault);
        public static int GetInt(string path, int declaredDefault) => Bits.Get(path).GetInt(declaredDefault);

        /// <summary>
        /// A value that must stay inside <paramref name="min"/>..<paramref name="max"/>.
        /// </summary>
        public static int GetIntClamped(string path, int declaredDefault, int min, int max)
            => GetIntClamped(path, declaredDefault, min, max, sentinel: null);

        public static int GetIntClamped(string path, int declaredDefault, int min, int max, int? sentinel)
        {
            // Checked before reading, so a bad bound throws even when the stored value would need
            // no clamp.
            if (min > max) throw new ArgumentOutOfRangeException(nameof(min), "min must not exceed max");
            var bit = Bits.Get(path);
            var value = bit.GetInt(declaredDefault);
            // Example: min 1, max 10, sentinel -1: stored -1 reads as -1, stored 50 reads as 10
            // with a warning.
            return sentinel is not null && value == sentinel.Value ? value : Clamp(bit, value, min, max);
        }

        /// <summary>
        /// Out of the range, the declared default; inside it, clamped when clamp bounds are given.
        /// A value equal to <paramref name="sentinel"/> is returned as it is.
        /// </summary>
        public static int GetIntChecked(string path, int declaredDefault, int rangeMin, int rangeMax,
            int? clampMin, int? clampMax, int? sentinel)
        {
            if (rangeMin > rangeMax) throw new ArgumentOutOfRangeException(nameof(rangeMin), "rangeMin must not exceed rangeMax");
            if ((clampMin is null) != (clampMax is null))
                throw new ArgumentException("a clamp needs both bounds", nameof(clampMin));
            if (clampMin > clampMax) throw new ArgumentOutOfRangeException(nameof(clampMin), "clampMin must not exceed clampMax");

            var bit = Bits.Get(path);
            var value = bit.GetInt(declaredDefault);
            // The sentinel is tested before the range, so it may lie outside both range and clamp.
            if (sentinel is not null && value == sentinel.Value) return value;
            // Example: range 0..100, clamp 10..50, default 20: 200 gives 20, 5 gives 10, 30 gives
            // 30.
            if (value < rangeMin || value > rangeMax)
            {
                bit.WarnOutOfRange(value, rangeMin, rangeMax, UsingTheDefault);
                return declaredDefault;
            }
            // Both clamp bounds are null or both set, checked above, so testing clampMin alone is
            // enough.
            return clampMin is null ? value : Clamp(bit, value, clampMin.Value, clampMax.Value);
        }

        private static int Clamp(Bit bit, int value, int min, int max)
        {
            // Math.Clamp throws if min exceeds max; callers check that first.
            var clamped = Math.Clamp(value, min, max);
            if (clamped != value) bit.WarnOutOfRange(value, min, max, UsingTheNearestBound);
            return clamped;
        }

        private static double Clamp(Bit bit, double value, double min, double max)
        {
            var clamped = Math.Clamp(value, min, max);
            // Equals rather than != so that the comparison of NaN with itself counts as equal.
            if (!clamped.Equals(value)) bit.WarnOutOfRange(value, min, max, UsingTheNearestBound);
            return clamped;
        }

        public static double GetDouble(string path, double declaredDefault) => ReadDouble(path, declaredDefault);

        private static double ReadDouble(string path, double declaredDefault)
        {
            // GetDouble reports failure as NaN, so a non-numeric reading falls back to the default.
            var value = Bits.Get(path).GetDouble(declaredDefault);
            return double.IsNaN(value) ? declaredDefault : value;
        }

        /// <summary>
        /// A value clamped into <paramref name="min"/>..<paramref name="max"/>; a non-numeric
        /// reading falls back to the declared default.
        /// </summary>
        public static double GetDoubleClamped(string path, double declaredDefault, double min, double max)
            => GetDoubleClamped(path, declaredDefault, min, max, sentinel: null);

        /// <summary>
        /// As above, but a value equal to <paramref name="sentinel"/> reads back unclamped.
        /// </summary>
        public static double GetDoubleClamped(string path, double declaredDefault, double min, double max, double? sentinel)
        {
            if (min > max) throw new ArgumentOutOfRangeException(nameof(min), "min must not exceed max");
            var bit = Bits.Get(path);
            var value = bit.GetDouble(declaredDefault);
            // A non-numeric reading falls back to the default, not to a bound, since no bound is
            // nearer than another.
            if (double.IsNaN(value))
            {
                bit.WarnOutOfRange(value, min, max, UsingTheDefault);
                return declaredDefault;
            }
            // Equals treats NaN as equal to NaN, but NaN has already returned above.
            return sentinel is not null && value.Equals(sentinel.Value)
                ? value
                : Clamp(bit, value, min, max);
        }

        /// <summary>
        /// Out of the range, the declared default; inside it, clamped when clamp bounds are given.
        /// A value equal to <paramref name="sentinel"/> is returned as it is.
        /// </summary>
        public static double GetDoubleChecked(string path, double declaredDefault, double rangeMin, double rangeMax,
            double? clampMin, double? clampMax, double? sentinel)
        {
            if (rangeMin > rangeMax) throw new ArgumentOutOfRangeException(nameof(rangeMin), "rangeMin must not exceed rangeMax");
            if ((clampMin is null) != (clampMax is null))
                throw new ArgumentException("a clamp needs both bounds", nameof(clampMin));
            // Comparing two nullables is false when either is null, so this only fires with both
            // bounds set.
            if (clampMin > clampMax) throw new ArgumentOutOfRangeException(nameof(clampMin), "clampMin must not exceed clampMax");

            var bit = Bits.Get(path);
            var value = bit.GetDouble(declaredDefault);
            // Equals lets a NaN sentinel match a NaN reading, which == would not.
            if (sentinel is not null && value.Equals(sentinel.Value)) return value;
            // Written so that NaN fails the range check and falls back to the default.
            if (!(value >= rangeMin && value <= rangeMax))
            {
                bit.WarnOutOfRange(value, rangeMin, rangeMax, UsingTheDefault);
                return declaredDefault;
            }
            return clampMin is null ? value : Clamp(bit, value, clampMin.Value, clampMax.Value);
        }

        public static string GetString(string path, string declaredDefault) => Bits.Get(path).GetString(declaredDefault);

        /// <summary>
        /// A bit read as an object; falls back to <c>declaredDefault</c>.
        /// </summary>
        public static object GetObject(string path, object declaredDefault) => Bits.Get(path).GetObject(declaredDefault);

        // The decode is a pure function of an immutable declaration, so a default never moves
        // and can be worked out once and shared. No lock: a race recomputes an equal value and
        // ConcurrentDictionary keeps one, which is the whole of that cost.
        private static readonly ConcurrentDictionary<string, object> _jsonDefaults = new();

        public static object JsonDefault(string json)
        {
            ArgumentNullException.ThrowIfNull(json);
            // The same text always maps to one shared object, so callers must not change what they
            // get back.
            return _jsonDefaults.GetOrAdd(json, static text => JSON.JsonDecode(text));
        }

        /// <summary>
        /// An enumeration bit: the enum constant whose name matches the stored text,
        /// case-insensitively, or <paramref name="declaredDefault"/> when nothing matches.
        /// </summary>
        public static TEnum GetEnum<TEnum>(string path, TEnum declaredDefault) where TEnum : struct, Enum
        {
            // Null default, so an absent bit and a blank one both reach the declared default.
            var raw = Bits.Get(path).GetString(null)?.Trim();
            if (string.IsNullOrEmpty(raw)) return declaredDefault;
            foreach (var name in Enum.GetNames<TEnum>())
            {
                if (string.Equals(name, raw, StringComparison.OrdinalIgnoreCase))
                    return Enum.Parse<TEnum>(name);
            }
            return declaredDefault;
        }

        /// <summary>
        /// Calls <paramref name="onChanged"/> whenever the bit at <paramref name="path"/> changes,
        /// posted to <paramref name="context"/> when one is given. Disposing the result unsubscribes.
        /// </summary>
        public static IDisposable SubscribeRaw(string path, SynchronizationContext context, Action onChanged)
        {
            ArgumentException.ThrowIfNullOrEmpty(path);
            ArgumentNullException.ThrowIfNull(onChanged);
            var bit = Bits.Get(path);
            // Without a context the callback runs on the thread that raised the change and its
            // exceptions are not caught here.
            Action<Bit> handler;
            if (context is null)
                handler = _ => onChanged();
            else
                handler = _ => context.Post(_ => Safely(path, onChanged), null);
            bit.AddSubscriber(handler, null);
            // Disposing more than once removes the handler only once.
            return new OnceDisposable(() => bit.Changed -= handler);
        }

        private static void Safely(string path, Action onChanged)
        {
            try
            {
                onChanged();
            }
            catch (Exception ex)
            {
                // Logged and swallowed so one failing subscriber does not stop the context.
                Log.WriteError("[bits] subscriber for {0} threw: {1}", path, ex);
            }
        }

        /// <summary>
        /// What this service declared, wire-shaped. Cached on first access, like the
        /// underlying source-generated table it derives from.
        /// </summary>
        public static IReadOnlyCollection<BitsManifestEntry> ManifestEntries() =>
            _manifestEntries ??= BitsManifest.Entries.Select(e => new BitsManifestEntry(
                e.Path, e.Type, e.Description, e.Unit, e.DefaultJson,
                e.Older.Count == 0 ? null : e.Older
                    .Select(g => new BitGeneration(g.Path, Tag: g.Tag, Reason: g.Reason)).ToArray(),
                e.RangeMin, e.RangeMax, e.ClampMin, e.ClampMax, e.Step, e.ClampSentinel, e.Values,
                e.RestartRequired)).ToArray();

        /// <summary>
        /// Filled lazily without a lock; a race may build it twice and keep either.
        /// </summary>
        private static BuiltInPresets.Result _builtInPresets;

        /// <summary>
        /// The overrides the assembly carries about its own bits. Read once.
        /// </summary>
        public static BuiltInPresets.Result BuiltIn() =>
            _builtInPresets ??= BuiltInPresets.From(typeof(BitsRuntime).Assembly);

        /// <summary>
        /// Lets a caller wait for the read to finish - or fail.
        /// </summary>
        public static Task RefreshAsync() => Bits.Update();

        /// <summary>
        /// Sets an override at <paramref name="path"/> to <paramref name="value"/>.
        /// </summary>
        public static void SetOverride(string path, object value) => Bits.SetOverride(path, value);

        /// <summary>
        /// Clears the override at <paramref name="path"/>. With <paramref name="subtree"/> set,
        /// every override under <paramref name="path"/> instead. Returns the paths cleared.
        /// </summary>
        public static IReadOnlyList<string> ClearOverrides(string path, bool subtree = false) =>
            subtree ? Bits.ClearOverridesUnder(path) : Bits.ClearOverride(path) ? new List<string> { path } : new List<string>();

        /// <summary>
        /// The paths that currently carry an override.
        /// </summary>
        public static IReadOnlyCollection<string> OverriddenPaths() => Bits.OverriddenNames();

        /// <summary>
        /// Where the current value of <paramref name="path"/> was last settled.
        /// </summary>
        public static BitProvenance ProvenanceOf(string path) => Bits.ProvenanceOf(path);
    }
}
