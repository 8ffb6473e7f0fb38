/*
 * Reads a broox image in two passes. The constructor walks the object table once, recording each
 * object's type and payload start and skipping the payload without building anything, then reads
 * the directory. The Get accessors build objects lazily: each checks the index and type, parses
 * from the recorded position and caches the result, so asking for one index twice gives the same
 * instance. The built objects call back into the loader to resolve the indexes they hold, so
 * building a function also builds its scope, code and strings. Module references load their
 * assembly through ResolveAssembly when first built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;

namespace Zendazo.Runtime
{
    /// <summary>
    /// Reads a broox image: the compiled script of a broo module.
    ///
    ///   broox     := "BROX" count:flex object{count} dircount:flex direntry{dircount}
    ///   object    := type:byte (BrooxObjectType) payload
    ///   String    := flex byte count, UTF-8 bytes
    ///   Scope     := count:flex (name:string-index){count}
    ///   Code      := file:string-index length:flex instructions (see Interpreter)
    ///   ModuleRef := assembly:string-index
    ///   MethodRef := as read by BrooxMethodRef
    ///   TypeRef   := as read by BrooxTypeRef
    ///   Function  := name:string-index count:flex (BrooxParam){count} scope:index code:index
    ///   direntry  := ns:string-index key:string-index object:index
    ///
    /// Every index is a flex int naming an entry of the object table. Objects are resolved on
    /// first use and kept.
    /// </summary>
    public class BrooxLoader
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("BROX");

        private readonly byte[] _bytes;
        private readonly IEnumerable<string> _asmpaths;
        private readonly int[] _positions;
        /// <summary>
        /// Parallel to _positions and _objects and indexed alike; set once in the constructor and
        /// used by PositionOf to reject an index read as the wrong kind.
        /// </summary>
        private readonly BrooxObjectType[] _types;
        /// <summary>
        /// Cache of built objects; a null slot means not built yet.
        /// </summary>
        private readonly object[] _objects;

        public BrooxLoader(byte[] brooxBytes, IEnumerable<string> asmpaths)
        {
            _bytes = brooxBytes ?? throw new ArgumentNullException(nameof(brooxBytes));
            _asmpaths = asmpaths ?? Array.Empty<string>();

            // An image shorter than the magic fails here rather than with an out-of-range read.
            if (_bytes.Length < Magic.Length || !_bytes.AsSpan(0, Magic.Length).SequenceEqual(Magic))
                throw new InvalidBrooxException("not a broox image");

            int pos = Magic.Length;
            int count = BinaryHelper.ReadFlexInt(_bytes, ref pos);
            _positions = new int[count];
            _types = new BrooxObjectType[count];
            _objects = new object[count];
            for (int i = 0; i < count; i++)
            {
                _types[i] = (BrooxObjectType)BinaryHelper.ReadByte(_bytes, ref pos);
                // The recorded position is just past the type byte, so each reader starts at the
                // payload.
                _positions[i] = pos;
                // Skip must consume exactly the payload each reader reads; if it is off by one
                // flex int, every later object's position is wrong.
                Skip(_types[i], ref pos);
            }

            // Runs after the table loop because directory entries resolve strings through
            // GetString, which needs _types and _positions filled.
            Directory = new BrooxDirectory(this, ref pos);
        }

        public byte[] BrooxBytes { get { return _bytes; } }

        public BrooxDirectory Directory { get; private set; }

        internal BrooxObjectType GetObjectType(int index)
        {
            return _types[index];
        }

        /// <summary>
        /// Advances pos past one payload without decoding strings or resolving indexes, so the
        /// first pass builds nothing and loads no assembly.
        /// </summary>
        private void Skip(BrooxObjectType type, ref int pos)
        {
            switch (type)
            {
                case BrooxObjectType.String:
                {
                    int len = BinaryHelper.ReadFlexInt(_bytes, ref pos);
                    pos += len;
                    break;
                }
                case BrooxObjectType.Scope:
                    SkipFlexInts(BinaryHelper.ReadFlexInt(_bytes, ref pos), ref pos);
                    break;
                case BrooxObjectType.Code:
                {
                    // The file's string index, then the instruction length, then that many
                    // instruction bytes, matching what BrooxCode reads.
                    SkipFlexInts(1, ref pos);
                    int len = BinaryHelper.ReadFlexInt(_bytes, ref pos);
                    pos += len;
                    break;
                }
                case BrooxObjectType.ModuleRef:
                    SkipFlexInts(1, ref pos);
                    break;
                case BrooxObjectType.MethodRef:
                case BrooxObjectType.TypeRef:
                    // tag, then either (module|type, name, count, args) or (module, token[, count, args])
                    var tag = BinaryHelper.ReadByte(_bytes, ref pos);
                    SkipFlexInts(2, ref pos);
                    // A type reference always carries a counted argument list; a method reference
                    // carries one only when its tag is 1.
                    if (type == BrooxObjectType.TypeRef || tag == 1)
                        SkipFlexInts(BinaryHelper.ReadFlexInt(_bytes, ref pos), ref pos);
                    break;
                case BrooxObjectType.Function:
                    SkipFlexInts(1, ref pos);
                    // Each parameter is skipped as two flex ints, so the layout BrooxParam reads
                    // must be exactly two. Example: three parameters give 1 + 1 + 6 + 2 = 10 flex
                    // ints for the whole function.
                    SkipFlexInts(BinaryHelper.ReadFlexInt(_bytes, ref pos) * 2, ref pos);
                    SkipFlexInts(2, ref pos);
                    break;
                default:
                    // pos here is just past the type byte of the unknown object.
                    throw new InvalidBrooxException("unknown broox object type " + (int)type + " at " + pos);
            }
        }

        private void SkipFlexInts(int n, ref int pos)
        {
            for (int i = 0; i < n; i++)
                BinaryHelper.ReadFlexInt(_bytes, ref pos);
        }

        private int PositionOf(int index, BrooxObjectType expected)
        {
            // Index and kind are checked before the cache is touched, so a bad index from the
            // image fails with InvalidBroox rather than a cast or array error.
            if (index < 0 || index >= _types.Length)
                throw new InvalidBrooxException("broox object index out of range: " + index);
            if (_types[index] != expected)
                throw new InvalidBrooxException(string.Format("broox object {0} is a {1}, not a {2}", index, _types[index], expected));
            return _positions[index];
        }

        private T Get<T>(int index, BrooxObjectType type, Func<int, T> create) where T : class
        {
            var pos = PositionOf(index, type);
            // The cast holds because PositionOf has already confirmed the kind stored at this
            // index and each kind has one creator. Example: GetString(5) twice decodes once and
            // returns the same string.
            return (T)(_objects[index] ?? (_objects[index] = create(pos)));
        }

        public string GetString(int index)
        {
            return Get(index, BrooxObjectType.String, pos =>
            {
                // The lambda's pos is its own copy, so reading here leaves the recorded position
                // unchanged for any later read.
                int len = BinaryHelper.ReadFlexInt(_bytes, ref pos);
                return Encoding.UTF8.GetString(_bytes, pos, len);
            });
        }

        public BrooxScope GetScope(int index)
        {
            return Get(index, BrooxObjectType.Scope, pos => new BrooxScope(this, pos));
        }

        public BrooxCode GetCode(int index)
        {
            return Get(index, BrooxObjectType.Code, pos => new BrooxCode(this, pos));
        }

        public BrooxModuleRef GetModuleRef(int index)
        {
            return Get(index, BrooxObjectType.ModuleRef, pos => new BrooxModuleRef(this, pos));
        }

        public BrooxMethodRef GetMethodRef(int index)
        {
            return Get(index, BrooxObjectType.MethodRef, pos => new BrooxMethodRef(this, pos));
        }

        public BrooxTypeRef GetTypeRef(int index)
        {
            return Get(index, BrooxObjectType.TypeRef, pos => new BrooxTypeRef(this, pos));
        }

        public BrooxFunction GetFunction(int index)
        {
            return Get(index, BrooxObjectType.Function, pos => new BrooxFunction(this, pos));
        }

        /// <summary>
        /// Finds an assembly by simple name: one already loaded, else the search paths of the
        /// context (names of assemblies or folders holding name.dll), else the default load.
        /// </summary>
        internal Assembly ResolveAssembly(string name)
        {
            // The first loaded assembly whose simple name matches wins; no version is compared.
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.GetName().Name == name)
                    return asm;
            }

            // Each search path is treated as a folder that may hold name.dll; paths are tried in
            // order and the first existing file is loaded.
            foreach (var path in _asmpaths)
            {
                var file = System.IO.Path.Combine(path, name + ".dll");
                if (System.IO.File.Exists(file))
                    return Assembly.LoadFrom(file);
            }

            try
            {
                // Any load failure is wrapped so callers see one exception type for a broken image
                // or a missing assembly.
                return Assembly.Load(new AssemblyName(name));
            }
            catch (Exception e)
            {
                throw new InvalidBrooxException("assembly not found: " + name, e);
            }
        }
    }

    /// <summary>
    /// The named entry points of a broox: (namespace, key) pairs naming its scopes and code blocks,
    /// e.g. ("_global", "scope") and ("_global", "code").
    /// </summary>
    public class BrooxDirectory
    {
        private readonly BrooxLoader _loader;
        /// <summary>
        /// Maps (namespace, key) to an object-table index; the kind is checked only when the entry
        /// is asked for.
        /// </summary>
        private readonly Dictionary<(string, string), int> _entries = new Dictionary<(string, string), int>();

        internal BrooxDirectory(BrooxLoader loader, ref int pos)
        {
            _loader = loader;
            var bytes = loader.BrooxBytes;
            int count = BinaryHelper.ReadFlexInt(bytes, ref pos);
            for (int i = 0; i < count; i++)
            {
                var ns = loader.GetString(BinaryHelper.ReadFlexInt(bytes, ref pos));
                var key = loader.GetString(BinaryHelper.ReadFlexInt(bytes, ref pos));
                // A repeated (namespace, key) pair keeps the last index read.
                _entries[(ns, key)] = BinaryHelper.ReadFlexInt(bytes, ref pos);
            }
        }

        public bool TryGetCode(string ns, string key, out BrooxCode code)
        {
            // Gives false both for a missing key and for an entry of another kind, so a caller
            // cannot tell the two apart.
            if (_entries.TryGetValue((ns, key), out var index) && _loader.GetObjectType(index) == BrooxObjectType.Code)
            {
                code = _loader.GetCode(index);
                return true;
            }
            code = null;
            return false;
        }

        public bool TryGetScope(string ns, string key, out BrooxScope scope)
        {
            if (_entries.TryGetValue((ns, key), out var index) && _loader.GetObjectType(index) == BrooxObjectType.Scope)
            {
                scope = _loader.GetScope(index);
                return true;
            }
            scope = null;
            return false;
        }
    }

    public class BrooxScopeEntry
    {
        public BrooxScopeEntry(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// The variables a scope declares. A runtime scope made from it holds each of them, undefined
    /// until set, so they shadow the same names in the parent scopes.
    /// </summary>
    public class BrooxScope
    {
        /// <summary>
        /// A shared scope with no entries, for code that declares no variables.
        /// </summary>
        public static readonly BrooxScope Empty = new BrooxScope();

        private BrooxScope()
        {
            Entries = Array.Empty<BrooxScopeEntry>();
        }

        internal BrooxScope(BrooxLoader loader, int pos)
        {
            var bytes = loader.BrooxBytes;
            int count = BinaryHelper.ReadFlexInt(bytes, ref pos);
            // Names are resolved through the loader's cache, so a name shared by several scopes is
            // decoded once.
            Entries = new BrooxScopeEntry[count];
            for (int i = 0; i < count; i++)
                Entries[i] = new BrooxScopeEntry(loader.GetString(BinaryHelper.ReadFlexInt(bytes, ref pos)));
        }

        public BrooxScopeEntry[] Entries { get; private set; }
    }

    /// <summary>
    /// A block of instructions and the file it was compiled from.
    /// </summary>
    public class BrooxCode
    {
        internal BrooxCode(BrooxLoader loader, int pos)
        {
            Loader = loader;
            File = loader.GetString(BinaryHelper.ReadFlexInt(loader.BrooxBytes, ref pos));
            Length = BinaryHelper.ReadFlexInt(loader.BrooxBytes, ref pos);
            // The instructions follow the length directly; Ptr and Length together mark the byte
            // range the interpreter runs.
            Ptr = pos;
        }

        public BrooxLoader Loader { get; private set; }
        public string File { get; private set; }
        /// <summary>
        /// Position of the first instruction in the broox.
        /// </summary>
        public int Ptr { get; private set; }
        /// <summary>
        /// Instruction bytes, the same count Skip steps over.
        /// </summary>
        public int Length { get; private set; }
    }

    public class BrooxModuleRef
    {
        internal BrooxModuleRef(BrooxLoader loader, int pos)
        {
            var name = loader.GetString(BinaryHelper.ReadFlexInt(loader.BrooxBytes, ref pos));
            // Resolving happens when the reference is first built, and the result is cached by the
            // loader, so each module reference loads its assembly at most once.
            Assembly = loader.ResolveAssembly(name);
            Module = Assembly.ManifestModule;
        }

        public Assembly Assembly { get; private set; }
        public Module Module { get; private set; }
    }

    /// <summary>
    /// A script function: its parameters (each with the code of its default, if any), the scope
    /// its body runs in and the body.
    /// </summary>
    public class BrooxFunction
    {
        internal BrooxFunction(BrooxLoader loader, int pos)
        {
            var bytes = loader.BrooxBytes;
            Name = loader.GetString(BinaryHelper.ReadFlexInt(bytes, ref pos));
            int count = BinaryHelper.ReadFlexInt(bytes, ref pos);
            Params = new BrooxParam[count];
            for (int i = 0; i < count; i++)
                Params[i] = new BrooxParam(loader, ref pos);
            // Scope and code are built now, not on first call, so a bad index fails when the
            // function is fetched.
            Scope = loader.GetScope(BinaryHelper.ReadFlexInt(bytes, ref pos));
            Code = loader.GetCode(BinaryHelper.ReadFlexInt(bytes, ref pos));
        }

        public string Name { get; private set; }
        public BrooxParam[] Params { get; private set; }
        public BrooxScope Scope { get; private set; }
        public BrooxCode Code { get; private set; }
    }
}
