using Base;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Zalsabex.BitsManagement {

/// <summary>
/// A named flag handle: typed reads from the current snapshot with defaults, first-read tracking,
/// and change subscribers.
/// </summary>
public class Bit {
    // One bit's first read: whether it was set, its value, and the snapshot
    // version it was read from.
    internal sealed class First {
        public readonly bool   Has;
        public readonly object Value;     // Has==false => null
        public readonly long   Version;
        public First(bool has, object value, long version) {
            Has = has; Value = value; Version = version;
        }
    }
    // Per-bit warning memory for one out-of-range offender, on this class: no
    // separate dictionary to tear down, and GC frees both together.
    // A different offender gets a fresh box, so a re-imported bad value warns
    // again.
    private sealed class OutOfRangeWarnings {
        public readonly object Value; // the clamped offender this box is for
        private readonly HashSet<(object min, object max, string outcome)>
            _logged = new();
        public OutOfRangeWarnings(object value) => Value = value;
        // One warn per (min, max, outcome) for this offender: the outcome is
        // part of the key.
        public bool Add(object min, object max, string outcome) {
            lock (_logged)
                return _logged.Add((min, max, outcome));
        }
    }
    private readonly string _name;
    private First _first;
    private OutOfRangeWarnings _clampwarned;

    public override string ToString() =>
        $"Bit[name={_name}, value={(Bits.TryRead(_name, out object v) ? v : null)}]"; // observational, no first-read
    // copy-on-write array under a lock the dispatch path never takes; the
    // captured context rides along with the handler; volatile publish so the
    // lock-free invoke walk sees a fully built array.
    private readonly object _subscriber_lock = new object();
    private volatile KeyValuePair<Action<Bit>, object>[] _subscribers
        = Array.Empty<KeyValuePair<Action<Bit>, object>>();
    internal Bit(string name) => _name = name;

    // First-read accessors for the read path.
    internal First FirstRead => Volatile.Read(ref _first);
    // Forget this bit's first contact with the data.
    internal void ForgetFirstRead() => Volatile.Write(ref _first, null);

    // Live read from the current snapshot; records the bit's first read.
    private bool _Read(out object value) {
        BitsSnapshot snapshot = Bits.Current;
        bool has = snapshot.TryGet(_name, out value);
        RecordFirstRead(has, value, snapshot.Version);
        return has;
    }

    // Lock-free CAS, blocking on nothing: a recorded read from the same or an
    // earlier snapshot version wins and this read's result is discarded.
    internal void RecordFirstRead(bool has, object value, long version) {
        First proposed = null;
        while (true) {
            First observed = Volatile.Read(ref _first);
            // A recorded read at the same or an earlier version stands, so a later snapshot never
            // replaces the first read; a newer reader can only lose, and an older one replaces the
            // recorded read and retries if the CAS lost.
            if (observed is not null && observed.Version <= version) return; // an earlier read won
            // Allocated once per call and reused across CAS retries, since its fields never depend
            // on what was observed.
            proposed ??= new First(has, value, version);
            if (Interlocked.CompareExchange(ref _first, proposed, observed) == observed) return;
        }
    }

    // Dispatches to each subscriber through its captured context.
    internal void OnChanged() {
        // The array reference is read once, so a handler added or removed during dispatch takes
        // effect on the next change, not this one.
        foreach (var pair in _subscribers)
            Bits.PostToContext(pair.Value, pair.Key, this);
    }

    public string Name => _name;
    // The bit is set.
    public bool IsSet => _Read(out _);
    public object GetObject(object default_value) => _Read(out object v) ? v : default_value;
    public bool   GetBool(bool default_value = false) =>
        _Read(out object v) ? (v is bool vb ? vb : WarnOut(default_value, "a bool"))  // else: set wrong type
                            : default_value;
    public int    GetInt(int default_value) =>
        TryGetInt32(out int v) ? v : default_value;
    public double GetDouble(double default_value) =>
        TryGetDouble(out double v) ? v : default_value;

    public int GetInt(int default_value, int min, int max = int.MaxValue) {
        if (min > max) throw new ArgumentOutOfRangeException(nameof(min), min, "min is greater than max");
        int value = GetInt(default_value);
        int clamped = Math.Clamp(value, min, max);
        // Example: a bit set to 250 read with min 0, max 100 returns 100 and warns once for (250,
        // 0, 100).
        if (clamped != value) _WarnOutOfRange(value, min, max);
        return clamped;
    }

    public double GetDouble(double default_value, double min, double max = double.MaxValue) {
        // Written as !(min <= max) so a NaN bound is rejected too, which min > max would let
        // through.
        if (!(min <= max)) throw new ArgumentOutOfRangeException(nameof(min), min, "min is greater than max");
        double value = GetDouble(default_value);
        // NaN compares false with both bounds, so Math.Clamp would pass it through; mapping it to
        // min keeps the result inside [min, max].
        double clamped = double.IsNaN(value) ? min : Math.Clamp(value, min, max);
        // Equals rather than == so a NaN input, now replaced by min, still counts as changed and
        // warns.
        if (!clamped.Equals(value)) _WarnOutOfRange(value, min, max);
        return clamped;
    }

    // The scalar getters clamp to the nearest bound; warns once per
    // (offending value, min, max, outcome) for this bit.
    private void _WarnOutOfRange(object value, object min, object max) =>
        WarnOutOfRange(value, min, max, "using the nearest bound");
    // The outcome is part of the key, not just of the text.
    internal void WarnOutOfRange(object value, object min, object max, string outcome) {
        // Per-offender message memory on the bit: a new offender allocates a
        // fresh box (the clamped offender is its key), which also retires the
        // previous offender's warnings.
        OutOfRangeWarnings warnings = Volatile.Read(ref _clampwarned);
        // Offender identity uses Equals on the boxed value, so an int 5 and a double 5.0 are
        // different offenders and each get their own box.
        if (warnings is null || !Equals(warnings.Value, value)) {
            OutOfRangeWarnings proposed = new(value);
            OutOfRangeWarnings observed = Interlocked.CompareExchange(ref _clampwarned, proposed, warnings);
            // A racing reader may have installed the same offender's box;
            // share it so the one-warn-per-key contract holds.
            warnings = ReferenceEquals(observed, warnings) || !Equals(observed?.Value, value) ? proposed : observed;
        }
        if (!warnings.Add(min, max, outcome)) return;
        Log.WriteWarning($"bit {_name} is {value}, outside [{min}, {max}]; {outcome}");
    }

    // null when set to JSON null; default_value when unset or of the wrong type
    public string GetString(string default_value = null) =>
        _Read(out object v) ? (v is null ? null : (v is string vs ? vs : WarnOut(default_value, "a string"))) : default_value;
    public JList GetJList(JList default_value) =>
        _Read(out object v) ? (v is null ? null : (v is JList vl ? vl : WarnOut(default_value, "a JList"))) : default_value;
    public JDictionary GetJDictionary(JDictionary default_value) =>
        _Read(out object v) ? (v is null ? null : (v is JDictionary vd ? vd : WarnOut(default_value, "a JDictionary"))) : default_value;
    // Try* forms, the C# code style: out value element cleared before reading
    // and assigned in every branch; bool reports whether the read happened.
    // Same first-read path as the Get* forms.
    public bool TryGetObject(out object value) {
        value = null;
        if (!_Read(out object v)) return false;
        value = v; return true;
    }
    public bool TryGetBool(out bool value) {
        value = false;
        if (!_Read(out object v)) return false;
        if (v is bool vb) { value = vb; return true; }
        // Passes the cleared out value only to reuse the logging; the return value is discarded.
        WarnOut(value, "a bool");
        return false;
    }
    // int, or double/float truncated toward zero; NaN reads as 0 and
    // out-of-range values saturate at the int bounds.
    public bool TryGetInt32(out int value) {
        value = 0;
        if (!_Read(out object v)) return false;
        if (v is int vi) { value = vi; return true; }
        // Example: 3.9 reads as 3 and -3.9 as -3; 1e12 saturates to int.MaxValue.
        if (v is double vd) { value = ToInt32(vd); return true; }
        if (v is float vf) { value = ToInt32(vf); return true; }
        WarnOut(value, "an int");
        return false;
    }
    private static int ToInt32(double value) =>
        double.IsNaN(value) ? 0
        : value >= (double)int.MaxValue ? int.MaxValue
        : value <= int.MinValue ? int.MinValue
        : (int)value;
    public bool TryGetDouble(out double value) {
        value = 0.0;
        if (!_Read(out object v)) return false;
        if (v is double vd)  { value = vd; return true; }
        // float and int widen to double exactly
        if (v is float vf) { value = vf; return true; }
        if (v is int vi)  { value = vi; return true; }
        WarnOut(value, "a double");
        return false;
    }
    // JSON string null reads back as a null string, a tri-state like the
    // Get* above: not set / set to null / string value.
    public bool TryGetString(out string value) {
        value = null;
        if (!_Read(out object v)) return false;
        if (v is null)   { value = null; return true; }
        if (v is string vs) { value = vs; return true; }
        WarnOut(value, "a string");
        return false;
    }
    // null when set to JSON null, out=null reads as exactly that, the
    // same tri-state as TryGetString, not as "not set".
    public bool TryGetJList(out JList value) {
        value = null;
        if (!_Read(out object v)) return false;
        if (v is null)   { value = null; return true; }
        if (v is JList vl) { value = vl; return true; }
        WarnOut(value, "a JList");
        return false;
    }
    public bool TryGetJDictionary(out JDictionary value) {
        value = null;
        if (!_Read(out object v)) return false;
        if (v is null)   { value = null; return true; }
        if (v is JDictionary vd) { value = vd; return true; }
        WarnOut(value, "a JDictionary");
        return false;
    }

    // Logs a wrong-type read and returns the default to substitute. `type` is
    // the expected word for the message ("a bool").
    private T WarnOut<T>(T default_value, string type) {
        Log.WriteWarning($"bit {_name} is not {type}");
        return default_value;
    }

    // Both accessors do the same copy under the one writer lock, so the
    // lock-free reader walk never sees a half-edited array.
    public event Action<Bit> Changed {
        // The subscriber's context is captured at subscription time, on the subscribing thread, so
        // later changes post back to it.
        add    { if (value is not null) AddSubscriber(value, Bits.CaptureContext()); }
        remove {
            if (value is null) return;
            lock (_subscriber_lock) {
                // last match, like delegate removal
                int index = Array.FindLastIndex(_subscribers, pair => pair.Key == value);
                if (index < 0) return;
                // Building a new array instead of editing in place keeps dispatch walking a stable
                // copy.
                var next = new KeyValuePair<Action<Bit>, object>[_subscribers.Length - 1];
                Array.Copy(_subscribers, 0, next, 0, index);
                Array.Copy(_subscribers, index + 1, next, index, _subscribers.Length - index - 1);
                _subscribers = next;
            }
        }
    }
    internal void AddSubscriber(Action<Bit> handler, object context) {
        if (handler is null) throw new ArgumentNullException(nameof(handler));
        lock (_subscriber_lock) {
            var next = new KeyValuePair<Action<Bit>, object>[_subscribers.Length + 1];
            Array.Copy(_subscribers, next, _subscribers.Length);
            next[_subscribers.Length] = new KeyValuePair<Action<Bit>, object>(handler, context);
            _subscribers = next;
        }
    }
}

}
