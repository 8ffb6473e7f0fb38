using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.BitsManagement {

    /// <summary>
    /// Generic read + configure surface over the process's declared bits.
    /// Backed by one manifest callback so one instance per consumer stays trivial.
    /// </summary>
    public sealed class BitsService {
        private readonly Func<IReadOnlyCollection<BitsManifestEntry>> _manifest;

        public BitsService(Func<IReadOnlyCollection<BitsManifestEntry>> manifest) {
            ArgumentNullException.ThrowIfNull(manifest);
            _manifest = manifest;
        }

        /// <summary>The declared bits, declaration order. No values here.</summary>
        public IReadOnlyCollection<BitsManifestEntry> GetManifest() => _manifest();

        /// <summary>
        /// A state reading, one entry per declared bit in declaration
        /// order, undeclared bits absent.
        /// </summary>
        public IReadOnlyList<BitState> GetState()
            => StateOf(_manifest().Select(entry => entry.Path));

        /// <summary>
        /// Per-bit state over an explicit subset of bits, in the order asked, duplicates reported once per occurrence. A path not in the current snapshot reports a null <see cref="BitState.Value"/>.
        ///
        /// Values come from the current snapshot; the override membership is read once before it.
        /// </summary>
        public IReadOnlyList<BitState> StateOf(IEnumerable<string> paths) {
            ArgumentNullException.ThrowIfNull(paths);
            // Overrides are read before the snapshot, so an override added between the two reads
            // may be reported without its value.
            HashSet<string> overridden = Bits.OverriddenNames().ToHashSet(StringComparer.Ordinal);
            // One snapshot for the whole call, so all values in the result come from the same
            // version.
            BitsSnapshot snapshot = Bits.Current;
            List<BitState> states = new();
            foreach (string path in paths) {
                object value;
                states.Add(new BitState(
                    path,
                    snapshot.TryGet(path, out value) ? value : null,
                    Bits.ProvenanceOf(path), overridden.Contains(path), Bits.LayersOf(path), Bits.RestartPending(path)));
            }
            return states;
        }

        /// <summary>
        /// Whether this deployment stores online overrides.
        /// </summary>
        public bool StoresOverrides => Bits.StoresOverrides;

        /// <summary>
        /// Store an online override, shadowing everything until reverted.
        /// </summary>
        public void SetOverride(string path, object value) {
            ArgumentException.ThrowIfNullOrEmpty(path);
            Bits.SetOverride(path, value);
        }

        /// <summary>
        /// Revert one path's override, or every override under the path when
        /// <paramref name="subtree"/> is set: returns the cleared paths.
        /// </summary>
        public IReadOnlyList<string> ClearOverride(string path, bool subtree = false) {
            ArgumentNullException.ThrowIfNull(path);
            // The single-path form returns a one-element list only when something was cleared,
            // otherwise an empty list.
            return subtree ? Bits.ClearOverridesUnder(path)
                           : (Bits.ClearOverride(path) ? new() { path } : new List<string>());
        }

        /// <summary>
        /// Watch every declared bit. Returns a disposable that must be held and
        /// disposed to detach every handler.
        /// </summary>
        public IDisposable Subscribe(Action<string> onChanged) {
            ArgumentNullException.ThrowIfNull(onChanged);
            // Materialized eagerly so every handler is attached before returning; the manifest is
            // read once and bits declared later are not watched.
            List<IDisposable> tokens = _manifest()
                .Select(entry => _SubscribeOne(entry.Path, onChanged))
                .ToList();
            return new ServiceSubscription(tokens);
        }

        /// <summary>
        /// The overridden names that are declared bits, in the order the
        /// override store reports them.
        /// </summary>
        public IReadOnlyList<string> OverriddenPaths() {
            HashSet<string> declared = _manifest().Select(e => e.Path).ToHashSet(StringComparer.Ordinal);
            // Declared set is built first so the filter is a constant-time lookup per overridden
            // name, keeping the store's order.
            return Bits.OverriddenNames().Where(declared.Contains).ToList();
        }

        // One Changed hookup; the path is the handler's own capture.
        private static IDisposable _SubscribeOne(string path, Action<string> onChanged) {
            Bit bit = Bits.Get(path);
            // Bit's event removal matches by delegate reference, so this exact instance must be
            // kept for the unsubscribe.
            Action<Bit> handler = _ => onChanged(path);
            bit.Changed += handler;
            // Each hookup detaches at most once even if the service subscription is disposed
            // repeatedly.
            return new OnceDisposable(() => bit.Changed -= handler);
        }

        private sealed class ServiceSubscription : IDisposable {
            private List<IDisposable> _tokens;
            public ServiceSubscription(List<IDisposable> tokens) => _tokens = tokens;
            public void Dispose() {
                foreach (IDisposable token in _tokens) token.Dispose();
                // Cleared so a second Dispose has nothing left to walk.
                _tokens.Clear();
            }
        }
    }

}
