/*
 * Builds broox byte images for tests. Each Str, Scope, Code or Function call serialises one object
 * into its own buffer and returns that object's position in the object list, which other objects
 * and directory entries use as a reference. Strings are interned, so each distinct text is stored
 * once. Asm emits the opcode bytes of a code body and resolves names through the owning Broox, so
 * strings a body uses are added before its code object. Build writes a BROX tag, the object count,
 * the objects in creation order, and then the directory triples.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zalsabex.Broker.Remoting;
using Zendazo.Runtime;

namespace Zalsabex.Tests.ZendazoRuntime
{
    /// <summary>
    /// Writes broox images for the tests, in the layout BrooxLoader reads.
    /// </summary>
    class Broox
    {
        /// <summary>
        /// Objects already serialised, each starting with its type byte; an entry's list index is
        /// the id other objects use to refer to it.
        /// </summary>
        readonly List<byte[]> _objects = new List<byte[]>();
        /// <summary>
        /// Maps text to the id of its string object, so repeated names share one id.
        /// </summary>
        readonly Dictionary<string, int> _strings = new Dictionary<string, int>();
        readonly List<(int, int, int)> _dir = new List<(int, int, int)>();

        /// <summary>
        /// Writes the type byte, lets payload append the body, and stores the bytes; the returned
        /// id is the list count before adding, so the first object is 0.
        /// </summary>
        int Add(BrooxObjectType type, Action<Stream> payload)
        {
            var ms = new MemoryStream();
            ms.WriteByte((byte)type);
            payload(ms);
            _objects.Add(ms.ToArray());
            return _objects.Count - 1;
        }

        public int Str(string s)
        {
            if (_strings.TryGetValue(s, out var i))
                return i;
            var b = Encoding.UTF8.GetBytes(s);
            return _strings[s] = Add(BrooxObjectType.String, ms => { RemotingUtils.WriteFlexInt(b.Length, ms); ms.Write(b); });
        }

        public int Scope(params string[] names)
        {
            var ids = Array.ConvertAll(names, Str);
            return Add(BrooxObjectType.Scope, ms => { RemotingUtils.WriteFlexInt(ids.Length, ms); foreach (var i in ids) RemotingUtils.WriteFlexInt(i, ms); });
        }

        public int Code(Action<Asm> body)
        {
            var asm = new Asm(this);
            body(asm);
            // The file name is interned after the body runs, so on first use it gets a higher id
            // than the strings the body introduced.
            var file = Str("test.brx");
            var b = asm.Bytes;
            return Add(BrooxObjectType.Code, ms => { RemotingUtils.WriteFlexInt(file, ms); RemotingUtils.WriteFlexInt(b.Length, ms); ms.Write(b); });
        }

        /// <summary>
        /// A function of the named parameters (none with a default) and the body.
        /// </summary>
        public int Function(string name, string[] args, Action<Asm> body)
        {
            // The scope, the body code and a shared empty code object are all added first, so the
            // function object only refers to ids lower than its own.
            int n = Str(name), scope = Scope(args), code = Code(body), none = Code(a => { });
            var ids = Array.ConvertAll(args, Str);
            return Add(BrooxObjectType.Function, ms =>
            {
                RemotingUtils.WriteFlexInt(n, ms);
                RemotingUtils.WriteFlexInt(ids.Length, ms);
                // Every parameter is paired with the same empty code object id.
                foreach (var i in ids) { RemotingUtils.WriteFlexInt(i, ms); RemotingUtils.WriteFlexInt(none, ms); }
                RemotingUtils.WriteFlexInt(scope, ms);
                RemotingUtils.WriteFlexInt(code, ms);
            });
        }

        public void Dir(string ns, string key, int obj)
        {
            _dir.Add((Str(ns), Str(key), obj));
        }

        public byte[] Build()
        {
            var ms = new MemoryStream();
            ms.Write(Encoding.ASCII.GetBytes("BROX"));
            RemotingUtils.WriteFlexInt(_objects.Count, ms);
            foreach (var o in _objects)
                ms.Write(o);
            RemotingUtils.WriteFlexInt(_dir.Count, ms);
            foreach (var (ns, key, obj) in _dir)
            {
                RemotingUtils.WriteFlexInt(ns, ms);
                RemotingUtils.WriteFlexInt(key, ms);
                RemotingUtils.WriteFlexInt(obj, ms);
            }
            return ms.ToArray();
        }

        public class Asm
        {
            readonly Broox _b;
            readonly MemoryStream _ms = new MemoryStream();

            public Asm(Broox b) { _b = b; }

            public byte[] Bytes => _ms.ToArray();

            public Asm Op(OpCode op, params int[] operands)
            {
                _ms.WriteByte((byte)op);
                foreach (var i in operands)
                    RemotingUtils.WriteFlexInt(i, _ms);
                return this;
            }

            public Asm Load(string name) => Op(OpCode.Load, _b.Str(name));
            public Asm Store(string name) => Op(OpCode.Store, _b.Str(name));
            public Asm Member(string name) => Op(OpCode.GetMember, _b.Str(name));
            /// <summary>
            /// The double is written as eight raw BitConverter bytes in machine byte order, not as
            /// a flex int.
            /// </summary>
            public Asm Number(double d) { _ms.WriteByte((byte)OpCode.PushNumber); _ms.Write(BitConverter.GetBytes(d)); return this; }
            public Asm String(string s) => Op(OpCode.PushString, _b.Str(s));
            /// <summary>
            /// The operator goes in as a single raw byte rather than a flex int.
            /// </summary>
            public Asm Binary(BinaryOp op) { _ms.WriteByte((byte)OpCode.Binary); _ms.WriteByte((byte)op); return this; }
        }
    }
}
