/*
 * Generates C# source text for the remoting support of a reflected two-argument dictionary type. A
 * single static method builds three strings: an adapter class that creates, fills and serializes
 * proxies, a TypeDescriptor expression that registers the type by reference, and a read-only proxy
 * class that keeps a local copy of the remote entries. The adapter's Serialize writes a count and
 * then key/value pairs, and the proxy's Populate reads them back in the same order. So the two
 * must stay in step whenever the wire layout changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections;
using System.Reflection;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Reflection;
using Microsoft.FSharp.Linq;
using Microsoft.FSharp.Control;
using Base;

namespace Eldelin.Broker.Remoting {
    public static partial class Codegen {
        /// <summary>
        /// Requires reftyp.Type to have at least two generic arguments, because arguments 0 and 1
        /// are read as key and value types. With fewer, the array index throws before any text is
        /// produced.
        /// </summary>
        public static GenTypeResult gen_datadictionary_reftyp(Reflection.Env env, Reflection.RefType reftyp) {
            var t = reftyp.Type;
            var typeid = reftyp.TypeId;

            // Turns the formatted type name into an identifier for the generated class names. If
            // format_cstype returned "DataDictionary<int, string>", the replacements give
            // "DataDictionary__int__string__". That would become
            // "DataDictionary__int__string___Proxy" and "DataDictionary__int__string___Adapter".
            var tname = CodegenUtils.format_cstype(t).Replace(".", "_").Replace("<", "__").Replace(">", "__").Replace(", ", "__");
            var tname_full = CodegenUtils.format_cstype(t);
            var tname_full2 = CodegenUtils.format_cstype(t);
            var proxyname = $"{tname}_Proxy";
            var adaptername = $"{tname}_Adapter";
            var keytype = t.GetGenericArguments()[0];
            var keytype_s = CodegenUtils.format_cstype(keytype);
            var valtype = t.GetGenericArguments()[1];
            var valtype_s = CodegenUtils.format_cstype(valtype);
            var adaptercs = new StringBuilder();
            // In the format strings, doubled braces produce single literal braces in the output,
            // while {0} is filled from the argument.
            CodegenUtils.bprintfn(adaptercs, "public class {0} : ITypeAdapter {{", adaptername);
            CodegenUtils.bprintfn(adaptercs, "    readonly IRemotingContext _cx;");
            CodegenUtils.bprintfn(adaptercs, "");
            CodegenUtils.bprintfn(adaptercs, "    public {0}(IRemotingContext cx) {{", adaptername);
            CodegenUtils.bprintfn(adaptercs, "        _cx = cx;");
            CodegenUtils.bprintfn(adaptercs, "    }");
            CodegenUtils.bprintfn(adaptercs, "");
            CodegenUtils.bprintfn(adaptercs, "    public object Create(long oid) {");
            // The adapter holds no per-object state. Create always builds a fresh proxy bound to
            // the adapter's context and the given object id.
            CodegenUtils.bprintfn(adaptercs, "        return new {0}(_cx, oid);", proxyname);
            CodegenUtils.bprintfn(adaptercs, "    }");
            CodegenUtils.bprintfn(adaptercs, "");
            // The props argument is passed through to the proxy but is not used there. The
            // descriptor below lists no properties.
            CodegenUtils.bprintfn(adaptercs, "    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {");
            CodegenUtils.bprintfn(adaptercs, "        var o = ({0})obj;", proxyname);
            CodegenUtils.bprintfn(adaptercs, "        o.Populate(props, initial, r, ref pos);");
            CodegenUtils.bprintfn(adaptercs, "    }");
            CodegenUtils.bprintfn(adaptercs, "");
            CodegenUtils.bprintfn(adaptercs, "    public void Serialize(object obj, Stream stream) {");
            CodegenUtils.bprintfn(adaptercs, "        var o = ({0})obj;", tname_full);
            // Wire layout: an integer count, then for each entry the key and then the value.
            // Populate in the proxy reads exactly this sequence, so reordering one side breaks the
            // other.
            CodegenUtils.bprintfn(adaptercs, "        RemotingUtils.WriteInteger(o.Count, stream);");
            CodegenUtils.bprintfn(adaptercs, "        foreach (var _item in o) {");
            // The key snippet from serialize_val may span several lines. It is passed through
            // CodegenUtils.indent with depth 3 so it sits inside the generated foreach body.
            CodegenUtils.bprintfn(adaptercs, "            {0}", CodegenUtils.indent(3, serialize_val(env, keytype, false, "_item.Key", "stream")));
            CodegenUtils.bprintfn(adaptercs, "            {0}", CodegenUtils.indent(3, serialize_val(env, valtype, false, "_item.Value", "stream")));
            // AppendFormat turns "}}" into one brace without adding a line break, so the method's
            // closing brace emitted next lands on the same generated line.
            adaptercs.AppendFormat("        }}");
            CodegenUtils.bprintfn(adaptercs, "    }");
            CodegenUtils.bprintfn(adaptercs, "");
            // Bind and Unbind do nothing for this type.
            CodegenUtils.bprintfn(adaptercs, "    public void Bind(object obj) { }");
            CodegenUtils.bprintfn(adaptercs, "    public void Unbind(object obj) { }");
            CodegenUtils.bprintfn(adaptercs, "    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {");
            // No remote methods are described for this type, so any method id reaching Call
            // produces an exception.
            CodegenUtils.bprintfn(adaptercs, "        throw new Zalsabex.Broker.Remoting.MissingMethodException(\"unknown method id: \" + methodid);");
            CodegenUtils.bprintfn(adaptercs, "    }");
            CodegenUtils.bprintfn(adaptercs, "}");

            var adaptercode = adaptercs.ToString();

            var typedesc = new StringBuilder();
            CodegenUtils.bprintfn(typedesc, "new TypeDescriptor(");
            // The numeric type id from the reflected type is embedded literally, so the generated
            // descriptor matches the id used by Reflection.Env.
            CodegenUtils.bprintfn(typedesc, "    {0},                            // type id", typeid);
            CodegenUtils.bprintfn(typedesc, "    RemotingStrategy.Reference,    // remoting strategy");
            CodegenUtils.bprintfn(typedesc, "    TypePersistence.Persistent,    // persistence on remote end");
            CodegenUtils.bprintfn(typedesc, "    \"{0}\", ", tname_full);
            CodegenUtils.bprintfn(typedesc, "    typeof({0}), ", tname_full2);
            // These empty arrays mean the descriptor advertises no members and no properties.
            CodegenUtils.bprintfn(typedesc, "    MemberDescriptor.EmptyArray, ");
            CodegenUtils.bprintfn(typedesc, "    MemberDescriptor.EmptyArray, ");
            CodegenUtils.bprintfn(typedesc, "    PropertyDescriptor.EmptyArray, ");
            // The descriptor constructs its own adapter instance from the cx variable in scope
            // where this expression is pasted.
            CodegenUtils.bprintfn(typedesc, "    new {0}(cx)", adaptername);
            CodegenUtils.bprintfn(typedesc, ")");
            var typedescstr = typedesc.ToString();

            var cs = new StringBuilder();
            // The proxy derives from SharedObject, parameterized by itself and the environment's
            // context type. It also implements the reflected dictionary type, so callers can use
            // it wherever that type is expected.
            CodegenUtils.bprintfn(cs, "public class {0} : SharedObject<{1},{2}>, IReferenceTypeProxy, {3} {{", proxyname, proxyname, env.context_type, tname_full2);
            CodegenUtils.bprintfn(cs, "    readonly IRemotingContext _cx;");
            CodegenUtils.bprintfn(cs, "    readonly long _oid;");
            CodegenUtils.bprintfn(cs, "");

            // _backing holds the current local copy of the remote entries. Populate replaces it as
            // a whole rather than editing it in place.
            CodegenUtils.bprintfn(cs, "    Dictionary<{0},{1}> _backing = new Dictionary<{0},{1}>();", keytype_s, valtype_s);

            CodegenUtils.bprintfn(cs, "");
            // The constructor is internal and only stores the context and object id. Entries
            // arrive later through Populate.
            CodegenUtils.bprintfn(cs, "    internal {0}(IRemotingContext cx, long oid) {{", proxyname);
            CodegenUtils.bprintfn(cs, "        _cx  = cx;");
            CodegenUtils.bprintfn(cs, "        _oid = oid;");
            CodegenUtils.bprintfn(cs, "    }");
            CodegenUtils.bprintfn(cs, "");

            CodegenUtils.bprintfn(cs, "    protected override {0} Copy() {{", proxyname);
            // MemberwiseClone gives the copy the same field values, including the same _backing
            // reference, before the next line assigns a new dictionary built from the current
            // entries.
            CodegenUtils.bprintfn(cs, "        var ret = ({0})MemberwiseClone();", proxyname);
            CodegenUtils.bprintfn(cs, "        _backing = new Dictionary<{0},{1}>(_backing);", keytype_s, valtype_s);
            CodegenUtils.bprintfn(cs, "        return ret;");
            CodegenUtils.bprintfn(cs, "    }");
            CodegenUtils.bprintfn(cs, "");

            CodegenUtils.bprintfn(cs, "    IRemotingContext IReferenceTypeProxy.Context  { get { return _cx;  } }");
            CodegenUtils.bprintfn(cs, "    long             IReferenceTypeProxy.ObjectId { get { return _oid; } }");
            CodegenUtils.bprintfn(cs, "");

            CodegenUtils.bprintfn(cs, "    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {");
            // Entries are decoded into a new local dictionary first, and _backing is only replaced
            // once every pair has been read. backing.Add throws if the stream carries the same key
            // twice.
            CodegenUtils.bprintfn(cs, "        var backing = new Dictionary<{0},{1}>();", keytype_s, valtype_s);
            CodegenUtils.bprintfn(cs, "        int count = RemotingUtils.ReadInteger(r, ref pos);");
            CodegenUtils.bprintfn(cs, "        for (int i = 0; i < count; i++) {");
            // The key and value locals are declared per iteration so the deserialize_val snippets
            // can assign into them by name.
            CodegenUtils.bprintfn(cs, "            {0} _key;" , keytype_s);
            CodegenUtils.bprintfn(cs, "            {0} _val;" , valtype_s);
            CodegenUtils.bprintfn(cs, "            {0}", CodegenUtils.indent(3, deserialize_val(env, keytype, "_key", "r", "pos")));
            CodegenUtils.bprintfn(cs, "            {0}", CodegenUtils.indent(3, deserialize_val(env, valtype, "_val", "r", "pos")));
            CodegenUtils.bprintfn(cs, "            backing.Add(_key, _val);");
            CodegenUtils.bprintfn(cs, "        }");
            // On the initial fill the new dictionary is assigned directly and no event is raised.
            // On later updates WriteBarrier is called before the swap and Changed fires afterwards
            // with the proxy as argument.
            CodegenUtils.bprintfn(cs, "        if (initial) {");
            CodegenUtils.bprintfn(cs, "            _backing = backing;");
            CodegenUtils.bprintfn(cs, "        } else {");
            CodegenUtils.bprintfn(cs, "            WriteBarrier();");
            CodegenUtils.bprintfn(cs, "            _backing = backing;");
            CodegenUtils.bprintfn(cs, "            FireEvent(ChangedEvent, h => h(this));");
            CodegenUtils.bprintfn(cs, "        }");
            CodegenUtils.bprintfn(cs, "    }");
            CodegenUtils.bprintfn(cs, "");

            CodegenUtils.bprintfn(cs, "    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {");
            // Because no events are described for this type, every event id received here ends in
            // an exception.
            CodegenUtils.bprintfn(cs, "        throw new Zalsabex.Broker.Remoting.MissingEventException(\"unknown event id: \" + eid);");
            CodegenUtils.bprintfn(cs, "    }");
            CodegenUtils.bprintfn(cs, "");

            // methods defined by DataDictionary<__,__>

            CodegenUtils.bprintfn(cs, "    //");
            CodegenUtils.bprintfn(cs, "    // DataDictionary<{0},{1}> implementation", keytype_s, valtype_s);
            CodegenUtils.bprintfn(cs, "    //");

            // ChangedEvent is a static field, so each generated proxy class shares one Event
            // object across its instances. The add and remove accessors pass handlers to the base
            // class's AddHandler and RemoveHandler.
            CodegenUtils.bprintfn(cs, "    static Event<Action<{0}>> ChangedEvent = new Event<Action<{0}>>();", tname_full);
            CodegenUtils.bprintfn(cs, "    public event Action<{0}> Changed {{", tname_full);
            CodegenUtils.bprintfn(cs, "        add    { AddHandler   (ChangedEvent, value); }");
            CodegenUtils.bprintfn(cs, "        remove { RemoveHandler(ChangedEvent, value); }");
            CodegenUtils.bprintfn(cs, "    }");

            // IsLoading is hard-coded to false.
            CodegenUtils.bprintfn(cs, "    public bool IsLoading { get { return false; } }");

            // Every mutating member of the proxy throws NotSupportedException. Contents change
            // only through Populate.
            CodegenUtils.bprintfn(cs, "    public void Add(" + keytype_s + " k, " + valtype_s + " v) { throw new NotSupportedException(); }");
            CodegenUtils.bprintfn(cs, "    public bool Remove(" + keytype_s + " key) { throw new NotSupportedException(); }");
            CodegenUtils.bprintfn(cs, "    public void Add(KeyValuePair<" + keytype_s + ", " + valtype_s + "> item) { throw new NotSupportedException(); }");

            // Keys and Values return new lists built inside Read, so a later Populate that swaps
            // _backing does not change a list already handed out.
            CodegenUtils.bprintfn(cs, "    public ICollection<" + keytype_s + "> Keys   { get { return Read(self => self._backing.Keys.ToList());   } }");
            CodegenUtils.bprintfn(cs, "    public ICollection<" + valtype_s + "> Values { get { return Read(self => self._backing.Values.ToList()); } }");
            CodegenUtils.bprintfn(cs, "    public int Count { get { return Read(self => self._backing.Count); } }");
            CodegenUtils.bprintfn(cs, "    public bool ContainsKey(" + keytype_s + " key) { return Read(self => self._backing.ContainsKey(key)); }");
            CodegenUtils.bprintfn(cs, "    public bool Contains(KeyValuePair<" + keytype_s + ", " + valtype_s + "> item) { return Read(self => self._backing.Contains(item)); }");
            CodegenUtils.bprintfn(cs, "    public void CopyTo(KeyValuePair<" + keytype_s + ", " + valtype_s + ">[] array, int arrayIndex) {");
            // The entries are copied to an array inside Read before being copied into the caller's
            // array. The bounds checks of Array.CopyTo apply to array and arrayIndex.
            CodegenUtils.bprintfn(cs, "        var snapshot = Read(self => _backing.ToArray());");
            CodegenUtils.bprintfn(cs, "        snapshot.CopyTo(array, arrayIndex);");
            CodegenUtils.bprintfn(cs, "    }");

            CodegenUtils.bprintfn(cs, "    public bool TryGetValue(" + keytype_s + " key, out " + valtype_s + " value) {");
            // A lambda cannot assign to an out parameter, so the value found inside Read goes
            // through the captured local outval and is copied to value afterwards. When the key is
            // missing, value ends up as the default of the value type.
            CodegenUtils.bprintfn(cs, "        {0} outval = default(" + valtype_s + ");", valtype_s);
            CodegenUtils.bprintfn(cs, "        var ret = Read(self => {");
            CodegenUtils.bprintfn(cs, "            " + valtype_s + " outval2;");
            CodegenUtils.bprintfn(cs, "            var found = self._backing.TryGetValue(key, out outval2);");
            CodegenUtils.bprintfn(cs, "            outval = outval2;");
            CodegenUtils.bprintfn(cs, "            return found;");
            CodegenUtils.bprintfn(cs, "        });");
            CodegenUtils.bprintfn(cs, "        value = outval;");
            CodegenUtils.bprintfn(cs, "        return ret;");
            CodegenUtils.bprintfn(cs, "    }");
            CodegenUtils.bprintfn(cs, "    public bool IsReadOnly { get { return false; } } ");
            CodegenUtils.bprintfn(cs, "    public bool Remove(KeyValuePair<" + keytype_s + ", " + valtype_s + "> item) { throw new NotSupportedException(); }");
            CodegenUtils.bprintfn(cs, "    public void Clear() { throw new NotSupportedException(); }");

            CodegenUtils.bprintfn(cs, "    public {0} this[{1} k] {{", valtype_s, keytype_s);
            // The getter indexes the backing Dictionary directly, so a missing key throws
            // KeyNotFoundException rather than returning a default.
            CodegenUtils.bprintfn(cs, "        get { return Read(self => self._backing[k]); }");
            CodegenUtils.bprintfn(cs, "        set { throw new NotSupportedException(); }");
            CodegenUtils.bprintfn(cs, "    }");

            CodegenUtils.bprintfn(cs, "    bool System.Collections.IDictionary.IsFixedSize { get { return false; } }");
            CodegenUtils.bprintfn(cs, "    object System.Collections.IDictionary.this[object k] {");
            // The non-generic indexer and the Add, Remove and Contains members below cast their
            // object arguments to the key and value types. A wrong type throws
            // InvalidCastException before the generic member runs, and the setter and Add then
            // reach members that throw NotSupportedException.
            CodegenUtils.bprintfn(cs, "        get { return this[(" + keytype_s + ")k]; } ");
            CodegenUtils.bprintfn(cs, "        set { this[(" + keytype_s + ")k] = (" + valtype_s + ")value; }");
            CodegenUtils.bprintfn(cs, "    }");
            CodegenUtils.bprintfn(cs, "    System.Collections.ICollection System.Collections.IDictionary.Keys   { get { return Read(self => self._backing.Keys.ToList());   } }");
            CodegenUtils.bprintfn(cs, "    System.Collections.ICollection System.Collections.IDictionary.Values { get { return Read(self => self._backing.Values.ToList()); } }");
            CodegenUtils.bprintfn(cs, "    void System.Collections.IDictionary.Add(object k, object v) { Add((" + keytype_s + ")k, (" + valtype_s + ")v); }");
            CodegenUtils.bprintfn(cs, "    void System.Collections.IDictionary.Remove(object k) { Remove((" + keytype_s + ")k); }");
            CodegenUtils.bprintfn(cs, "    bool System.Collections.IDictionary.Contains(object k) { return ContainsKey((" + keytype_s + ")k); }");

            // SyncRoot is the proxy itself, and IsSynchronized reports false.
            CodegenUtils.bprintfn(cs, "    object System.Collections.ICollection.SyncRoot { get { return this; } }");
            CodegenUtils.bprintfn(cs, "    bool System.Collections.ICollection.IsSynchronized { get { return false; } }");
            CodegenUtils.bprintfn(cs, "    void System.Collections.ICollection.CopyTo(System.Array array, int arrayIndex) {");
            CodegenUtils.bprintfn(cs, "        var snapshot = Read(self => _backing.ToArray());");
            CodegenUtils.bprintfn(cs, "        snapshot.CopyTo(array, arrayIndex);");
            CodegenUtils.bprintfn(cs, "    }");

            CodegenUtils.bprintfn(cs, "    System.Collections.IDictionaryEnumerator System.Collections.IDictionary.GetEnumerator()       {");
            // The non-generic enumerator copies all entries into a Hashtable and enumerates that.
            // Entry order can therefore differ from the generic enumerator's order.
            CodegenUtils.bprintfn(cs, "        var ht = new System.Collections.Hashtable();");
            CodegenUtils.bprintfn(cs, "        foreach (var kv in (IEnumerable<KeyValuePair<" + keytype_s + "," + valtype_s + ">>)this) ht.Add(kv.Key, kv.Value);");
            CodegenUtils.bprintfn(cs, "        return ((System.Collections.IDictionary)ht).GetEnumerator();");
            CodegenUtils.bprintfn(cs, "    }");
            CodegenUtils.bprintfn(cs, "    IEnumerator<KeyValuePair<{0},{1}>> IEnumerable<KeyValuePair<{0},{1}>>.GetEnumerator()         {{", keytype_s, valtype_s);
            // Enumeration works on a list copied inside Read, so an update arriving during a
            // foreach does not affect the entries being walked.
            CodegenUtils.bprintfn(cs, "        var arr = Read(self => self._backing.ToList());");
            CodegenUtils.bprintfn(cs, "        return arr.GetEnumerator();");
            CodegenUtils.bprintfn(cs, "    }");
            CodegenUtils.bprintfn(cs, "    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {");
            CodegenUtils.bprintfn(cs, "        var arr = Read(self => self._backing.ToList());");
            CodegenUtils.bprintfn(cs, "        return ((System.Collections.IEnumerable)arr).GetEnumerator();");
            CodegenUtils.bprintfn(cs, "    }");

            CodegenUtils.bprintfn(cs, "    public IEnumerator<KeyValuePair<{0},{1}>> GetEnumerator() {{", keytype_s, valtype_s);
            // The public GetEnumerator forwards to the explicit IEnumerable implementation, so
            // both use the same snapshot logic.
            CodegenUtils.bprintfn(cs, "        return ((IEnumerable<KeyValuePair<{0},{1}>>)this).GetEnumerator();", keytype_s, valtype_s);
            CodegenUtils.bprintfn(cs, "    }");
            
            CodegenUtils.bprintfn(cs, "}");
            var proxycode = cs.ToString();

            // All three pieces are returned together: the adapter source and proxy source wrapped
            // as Some, and the descriptor expression as plain text.
            return GenTypeResult.NewGenType(FSharpOption<string>.Some(adaptercode), typedescstr, FSharpOption<string>.Some(proxycode));
        }
    }
}
