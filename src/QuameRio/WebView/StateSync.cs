using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Zendazo;

namespace QuameRio.WebView;

/// <summary>
/// Turns the shell's state tree into the next push for a WebView page: a delta holding the
/// nodes that changed since the last push, with unchanged subtrees sent as references.
/// </summary>
/// <remarks>
/// A node's identity is exactly <see cref="IStateCollection.Identity"/> for a collection and the
/// node itself for an element — so an unchanged collection keeps the same identity, an unchanged
/// element the same one, and "same identity" means "nothing in here changed".
///
/// There is no version number anywhere: the delta's monotonic seq is the cross-check, and a
/// detected gap (dropped message) makes the page request a full snapshot.
/// </remarks>
public sealed class StateSync
{
    // Per-type reflection caches, shared by every instance.
    private static readonly Dictionary<Type, PropertyInfo?> _keyCache = new();
    /// <summary>
    /// Shared across instances and threads, so every read and write goes through a lock on the
    /// dictionary itself.
    /// </summary>
    private static readonly Dictionary<Type, PropertyInfo[]> _propCache = new();
    /// <summary>
    /// Keyed by property, so a throwing getter is logged once per process, not once per encode.
    /// </summary>
    private static readonly HashSet<PropertyInfo> _warnedThrowingProps = new();

    // node identity -> stable wire id, weakly keyed (nodes die with their tree)
    private readonly ConditionalWeakTable<object, object> _ids = new();
    /// <summary>
    /// Ids start at 1 and are never reused, so a page can never confuse a new node with an evicted
    /// one.
    /// </summary>
    private long _nextId = 1;
    private long _seq;
    /// <summary>
    /// Null makes the next encode treat every node as new, because no old node exists to compare
    /// against.
    /// </summary>
    private object? _lastRootObj; // the old root node, or null for a full snapshot

    /// <summary>
    /// The first sight of an identity assigns it the next id; later calls return that same id for
    /// as long as the identity is alive.
    /// </summary>
    private long IdFor(object identity)
    {
        if (_ids.TryGetValue(identity, out var id)) return (long)id;
        id = _nextId++;
        _ids.Add(identity, id);
        return (long)id;
    }

    /// <summary>
    /// Looks up without assigning, so a walk over the tree never hands out new ids.
    /// </summary>
    private bool HasId(object identity, out long id)
    {
        if (_ids.TryGetValue(identity, out var idObj)) { id = (long)idObj; return true; }
        id = 0;
        return false;
    }

    /// <summary>Build the next delta against what was last sent.</summary>
    public DeltaMessage Encode(object newRoot)
    {
        // Capture which ids the old state reaches before encoding newRoot: an id still
        // reachable from newRoot stays, and an id reachable only from the old root is evicted.
        var oldRootIds = new HashSet<long>();
        // This must run before EncodeNode, while the old root is still the last state the page
        // saw.
        CollectReachableIds(_lastRootObj, oldRootIds);

        // Seq goes up by one per message, so the page can spot a gap and ask for a full snapshot.
        var msg = new DeltaMessage { seq = ++_seq };
        msg.root = EncodeNode(newRoot, _lastRootObj, msg);

        var newRootIds = new HashSet<long>();
        CollectReachableIds(newRoot, newRootIds);
        // Whatever is left was reachable only from the old root; the page may drop those ids.
        oldRootIds.ExceptWith(newRootIds);
        if (oldRootIds.Count > 0) msg.evict.AddRange(oldRootIds);

        _lastRootObj = newRoot;
        return msg;
    }

    /// <summary>A full snapshot: every node added and the delta flagged as a reset. For reconnect / first push.</summary>
    public DeltaMessage FullSnapshot(object root)
    {
        // Cleared first so EncodeNode diffs against nothing and adds every node.
        _lastRootObj = null;
        var msg = new DeltaMessage { seq = ++_seq, reset = true };
        msg.root = EncodeNode(root, oldNode: null, msg);
        _lastRootObj = root;
        return msg;
    }

    /// <summary>Encode one node into the delta and return a ref to it. oldNode is the node's
    /// previous value (or null if new / at the root's first push).</summary>
    private long EncodeNode(object node, object? oldNode, DeltaMessage msg)
    {
        // For a collection this is its Identity, so a rebuilt wrapper with the same Identity still
        // counts as unchanged.
        var identity = Identity(node);
        var oldIdentity = oldNode == null ? null : Identity(oldNode);

        // UNCHANGED: same identity as before -> the page already holds it.
        if (oldIdentity != null && identity == oldIdentity)
            return IdFor(identity);

        // This must come after the unchanged check, because a changed node keeps its old id when
        // its identity is unchanged.
        long id = IdFor(identity);
        // Already shipped this delta (aliased elsewhere in the tree) -> reuse the ref.
        if (msg.add.ContainsKey(id.ToString())) return id;

        // Every added node carries a "$t" type tag, for example "Song[]" for a collection of Song.
        var d = new Dictionary<string, object?>
        {
            ["$t"] = TypeTag(node),
        };
        // Registered before the children, so a cycle back to this node is caught by the
        // ContainsKey check above.
        msg.add[id.ToString()] = d;

        if (ItemsOf(node) is IEnumerable col)
        {
            var oldCol = oldNode == null ? null : ItemsOf(oldNode);
            // Records may compare equal by value, so matching uses references; two equal records
            // stay two separate nodes.
            var oldItems = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Dictionary<object, object>? oldByKey = null;
            if (oldCol != null)
            {
                foreach (var oi in oldCol)
                {
                    if (oi == null || !IsNode(oi)) continue;
                    oldItems[Identity(oi)] = oi;
                    var key = KeyOf(oi);
                    // If two items share a key, the later one wins the key index.
                    if (key != null) (oldByKey ??= new Dictionary<object, object>())[key] = oi;
                }
            }

            var refs = new List<object?>();
            foreach (var item in col)
            {
                // Scalars and nulls go in the array inline, not as refs.
                if (item == null || !IsNode(item)) { refs.Add(item); continue; }

                var itemIdentity = Identity(item);
                object? oldItem = null;
                // Identity match comes first; the key is a fallback for an item that was replaced
                // but keeps the same [Key] value.
                if (!oldItems.TryGetValue(itemIdentity, out oldItem))
                {
                    var key = KeyOf(item);
                    if (key != null) oldByKey?.TryGetValue(key, out oldItem);
                }

                refs.Add(Ref(EncodeNode(item, oldItem, msg)));
            }
            d["items"] = refs;
        }
        else
        {
            foreach (var p in NodeProps(node.GetType()))
            {
                var val = SafeGet(p, node);

                // The old value of the same property gives the child its diff baseline.
                object? oldVal = oldNode == null ? null : SafeGet(p, oldNode);

                string wireName = WebViewWireName.Camel(p.Name);

                if (val != null && IsNode(val))
                    d[wireName] = Ref(EncodeNode(val, oldVal != null && IsNode(oldVal) ? oldVal : null, msg));
                else
                    d[wireName] = val;
            }
        }

        return id;
    }

    // ---------- eviction ----------

    /// <summary>Walk <paramref name="node"/>'s self + reachable descendants (via IStateCollection.Items
    /// and node-valued properties) into <paramref name="into"/>.</summary>
    private void CollectReachableIds(object? node, HashSet<long> into)
    {
        if (node == null || !IsNode(node)) return;
        var identity = Identity(node);
        // Stops on an id already collected, so cycles and shared subtrees are walked once. Nodes
        // with no id are still walked.
        if (HasId(identity, out long id) && !into.Add(id)) return;

        if (ItemsOf(node) is IEnumerable col)
        {
            foreach (var item in col)
                CollectReachableIds(item, into);
        }
        else
        {
            foreach (var p in NodeProps(node.GetType()))
            {
                var val = SafeGet(p, node);
                if (val != null && IsNode(val)) CollectReachableIds(val, into);
            }
        }
    }

    private static object Ref(long id) => new Dictionary<string, object?> { ["$ref"] = id };

    private static IEnumerable? ItemsOf(object node) =>
        node is IStateCollection c ? c.Items : node is IEnumerable e && node is not string ? e : null;

    private static object Identity(object node) =>
        node is IStateCollection c ? c.Identity : node;

    public static bool IsNode(object? v)
    {
        if (v == null) return false;
        if (v is IStateCollection) return true;
        // Anything that is not a scalar is treated as a node, including arrays and lists (encoded
        // by their items) and other non-state reference types.
        return !IsScalarType(v.GetType());
    }

    private static bool IsScalarType(Type t)
    {
        t = Nullable.GetUnderlyingType(t) ?? t;
        return t.IsPrimitive || t.IsEnum || t == typeof(string)
            || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(DateTimeOffset)
            || t == typeof(TimeSpan) || t == typeof(Guid);
    }

    private static string TypeTag(object node)
    {
        var t = node.GetType();
        // Assumes the collection's first generic argument is its element type.
        if (t.IsGenericType && ItemsOf(node) != null)
        {
            var elem = t.GetGenericArguments()[0];
            return elem.Name + "[]"; // $t: "Song[]" — element type + collection flag
        }
        return t.Name;
    }

    // ---------- keys ----------

    /// <summary>The [Key] value of a node, or null if the type declares none. Computed
    /// per node at diff time — the key is data on the node, not a wrapper field.</summary>
    private static object? KeyOf(object node)
    {
        var p = KeyProp(node.GetType());
        return p == null ? null : SafeGet(p, node);
    }

    /// <summary>The first [Key]-flagged property on a node type, or null. Cached per type.</summary>
    private static PropertyInfo? KeyProp(Type t)
    {
        lock (_keyCache)
        {
            if (_keyCache.TryGetValue(t, out var cached)) return cached;

            PropertyInfo? key = null;
            foreach (var p in NodeProps(t))
            {
                // Only the first [Key] property counts, in reflection order.
                if (p.IsDefined(typeof(KeyAttribute), inherit: true)) { key = p; break; }
            }

            _keyCache[t] = key;
            return key;
        }
    }

    // ---------- reflection ----------

    /// <summary>The public instance properties of a node type, cached per type.</summary>
    private static PropertyInfo[] NodeProps(Type t)
    {
        lock (_propCache)
        {
            if (_propCache.TryGetValue(t, out var cached)) return cached;

            var props = new List<PropertyInfo>();

            foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetIndexParameters().Length > 0) continue; // indexer, not data
                if (p.GetMethod == null) continue;               // write-only
                // Records expose EqualityContract as a public instance property; shipping it would
                // add a Type value to every node.
                if (p.Name == "EqualityContract") continue;      // record plumbing, not state
                props.Add(p);
            }

            var result = props.ToArray();
            _propCache[t] = result;
            return result;
        }
    }

    private static object? SafeGet(PropertyInfo p, object obj)
    {
        if (obj == null) return null;
        // A property from another type yields null instead of throwing on GetValue.
        if (obj.GetType() != p.DeclaringType && !p.DeclaringType!.IsAssignableFrom(obj.GetType()))
            return null;
        try
        {
            return p.GetValue(obj);
        }
        catch (Exception ex)
        {
            // A getter that throws ships null for that property rather than failing the whole
            // encode; each such property is warned about once.
            var inner = ex is TargetInvocationException tie && tie.InnerException is { } ie ? ie : ex;
            if (_warnedThrowingProps.Add(p))
            {
                Base.Log.WriteWarning(
                    "[WebView] state property {0}.{1} threw ({2}) — shipping null. A [Derived] getter must be total over every reachable state.",
                    p.DeclaringType?.Name, p.Name, inner.Message);
            }
            return null;
        }
    }

    /// <summary>Reference-equality comparer for the old-item index. Record Equals is
    /// value-based and would break identity matching.</summary>
    private sealed class ReferenceEqualityComparer : IEqualityComparer<object>
    {
        public static readonly ReferenceEqualityComparer Instance = new();
        bool IEqualityComparer<object>.Equals(object? a, object? b) => ReferenceEquals(a, b);
        public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
    }
}
