/*
 * Builds and compiles a remoting assembly from the types in a set of input assemblies. gen loads
 * each input and picks the types marked ByVal or ByRef, then splits each group with a predicate.
 * It runs visitors over the reference and value types repeatedly, appending newly instantiated
 * types until a pass adds nothing to a shared set. Each resulting type becomes code fragments,
 * which are stitched into one C# source: fixed usings, a CustomValues class with one instance per
 * entry in env.custom_types, the per-type code, and a TypeDirectory with a computed protocol
 * version and the type descriptors. That source is written to remoting_debug.cs and compiled
 * against the inputs plus a fixed list of named assemblies, and the result is false if any type
 * could not be generated or compilation failed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Reflection;
using System.Linq;
using Zalsabex.Broker.Remoting;
using static Eldelin.Broker.Remoting.Reflection;

namespace Eldelin.Broker.Remoting {
    public static partial class Codegen {
        /// <summary>
        /// Returns true only if every type produced code and compile_csharp reported success. A
        /// type that fails is reported on standard error but does not stop generation, so one run
        /// lists all bad types. Exceptions from loading assemblies or reading their types propagate
        /// out instead of giving false.
        /// </summary>
        public static Boolean gen(Env env, FSharpList<string> inasmfiles, string outfile, FSharpOption<string> arch) {
            // LoadFrom loads into the default context, so an input the generator itself is built on
            // (the core library) is the copy already loaded and its types carry the attributes tested below.
            var asms = ListModule.Map<string, Assembly>(FSharpFunc<string, Assembly>.FromConverter(a => Assembly.LoadFrom(new FileInfo(a).FullName)), inasmfiles);
            // Assembly.GetTypes throws ReflectionTypeLoadException if any type in an input cannot
            // be loaded, so one bad input aborts the whole run.
            var alltypes = SeqModule.ToList<Type>(SeqModule.Concat<Type[], Type>(ListModule.Map<Assembly, Type[]>(FSharpFunc<Assembly, Type[]>.FromConverter(ass => ass.GetTypes()), asms)));
            // Select all types with ByVal in metadata
            var vals = SeqModule.ToList<Type>(SeqModule.Filter<Type>(FSharpFunc<Type, bool>.FromConverter(t => t.GetCustomAttributes(typeof(ByValAttribute), true).Any(a => a is ByValAttribute)), alltypes));
            // Select all types with ByRef in metadata. Add extra for IChanged<T>.
            var refs = FSharpList<Type>.Cons(typeof(IChanged<int>).GetGenericTypeDefinition(), SeqModule.ToList<Type>(SeqModule.Filter<Type>(FSharpFunc<Type, bool>.FromConverter(t => t.GetCustomAttributes(typeof(ByRefAttribute), true).Any(a => a is ByRefAttribute)), alltypes)));
            var frag = new System.Text.StringBuilder();
            // partition interfaces and regular types
            var reg_ = ListModule.Partition<Type>(ok.sl, refs);
            var regs = reg_.Item2;
            var ifaces = reg_.Item1;
            // Same split for value types: those satisfying ol.sm stay as Type in uvals and are
            // only passed to the visitors, while the rest are converted to ValType and generated.
            var val_ = ListModule.Partition<Type>(ol.sm, vals);
            var sys = val_.Item2;
            var uvals = val_.Item1;
            // Convert Sys.Type to ValType
            var usys = ListModule.Map<Type, ValType>(new om(env), sys);
            var ifaces2 = ListModule.Map<Type, RefType>(new oo(env), regs);
            // state_inst_ok lives across all passes of the loop below, and its size is the only
            // signal the loop uses to decide whether another pass is needed.
            var state_inst_ok = new HashSet<Type>();
            Boolean stable = true;
            // stable holds true while the last pass grew state_inst_ok, so the visitors repeat
            // until a pass leaves the set's size unchanged. Each pass revisits every type,
            // including ones appended earlier, so newly instantiated types are scanned too. Types
            // appended during the final pass are still generated below.
            while (stable) {
                var elen = state_inst_ok.Count;
                // Fresh collectors per pass. New types are appended only after all four visitors
                // finish, so every visitor in a pass sees the same lists.
                var state_inst_new = new FSharpRef<FSharpList<RefType>>(FSharpList<RefType>.Empty);
                var state_inst_newuvals = new FSharpRef<FSharpList<ValType>>(FSharpList<ValType>.Empty);
                SeqModule.Iterate<RefType>(new ou(env, ifaces, uvals, state_inst_ok, state_inst_new, state_inst_newuvals), ifaces2);
                SeqModule.Iterate<RefType>(new RefTypeMethodsVisitor(env, ifaces, uvals, state_inst_ok, state_inst_new, state_inst_newuvals), ifaces2);
                SeqModule.Iterate<RefType>(new RefTypeEventsVisitor(env, ifaces, uvals, state_inst_ok, state_inst_new, state_inst_newuvals), ifaces2);
                SeqModule.Iterate<ValType>(new ValTypePropertiesVisitor(env, ifaces, uvals, state_inst_ok, state_inst_new, state_inst_newuvals), usys);
                // update our list of instantiated types
                ifaces2 = Operators.op_Append<RefType>(ifaces2, state_inst_new.contents);
                usys = Operators.op_Append<ValType>(usys, state_inst_newuvals.contents);
                stable = !(elen == state_inst_ok.Count);
            }
            // Runs once, after the loop, over every loaded type rather than only the attributed
            // ones. It runs before env.custom_types is read for CustomValues and the version.
            SeqModule.Iterate<Type>(new CustomValueInterfaceScanner(env), alltypes);
            // Starts true and is set false on any failure; it is the return value, so true means
            // success.
            var errors2 = true;
            var voffset = FSharpList<string>.Empty;
            var vstart = FSharpList<string>.Empty;
            var vend = FSharpList<string>.Empty;
            // Each list is built with Cons, so fragments end up in reverse order of collection.
            // For example, generating value type A and then reference type B gives vend = [B; A],
            // so the TypeDirectory array lists B first. Item2, the descriptor, is always present,
            // while Item1 and Item3 are options where null means none.
            void collect(GenTypeResult result, Type typ) {
                if (result is GenTypeResult.GenType generated) {
                    vend = FSharpList<string>.Cons(generated.Item2, vend);
                    if (generated.Item1 != null) {
                        voffset = FSharpList<string>.Cons(generated.Item1.Value, voffset);
                    }
                    if (generated.Item3 != null) {
                        vstart = FSharpList<string>.Cons(generated.Item3.Value, vstart);
                    }
                } else {
                    // Any other result is reported with its C# type name and marks the run as
                    // failed, but the loops continue and the source is still assembled and
                    // compiled.
                    PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Error, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("Invalid type: %s")).Invoke(CodegenUtils.format_cstype(typ));
                    errors2 = false;
                }
            }
            foreach (var valtype in usys) {
                collect(gen_valtyp(env, valtype), valtype.Type);
            }
            // Reference types are dispatched on Kind in this order, and anything that is not a
            // data list, data dictionary or query goes to gen_reftyp.
            foreach (var reftype in ifaces2) {
                GenTypeResult result;
                if (reftype.Kind.IsDataList) {
                    result = gen_datalist_reftyp(env, reftype);
                } else if (reftype.Kind.IsDataDictionary) {
                    result = gen_datadictionary_reftyp(env, reftype);
                } else if (reftype.Kind.IsQuery) {
                    result = gen_query_reftyp(env, reftype);
                } else {
                    result = gen_reftyp(env, reftype);
                }
                collect(result, reftype.Type);
            }
            static PrintfFormat<Unit, StringBuilder, Unit, Unit, Unit> text(string s) => new PrintfFormat<Unit, StringBuilder, Unit, Unit, Unit>(s);
            static PrintfFormat<FSharpFunc<string, Unit>, StringBuilder, Unit, Unit, string> text1(string s) => new PrintfFormat<FSharpFunc<string, Unit>, StringBuilder, Unit, Unit, string>(s);
            CodegenUtils.bprintfn<Unit>(frag, text("using System;"));
            CodegenUtils.bprintfn<Unit>(frag, text("using System.Linq;"));
            CodegenUtils.bprintfn<Unit>(frag, text("using System.IO;"));
            CodegenUtils.bprintfn<Unit>(frag, text("using System.Collections.Generic;"));
            CodegenUtils.bprintfn<Unit>(frag, text(""));
            CodegenUtils.bprintfn<Unit>(frag, text("using Base;"));
            CodegenUtils.bprintfn<Unit>(frag, text("using Eldelin;"));
            CodegenUtils.bprintfn<Unit>(frag, text("using Eldelin.Concurrency;"));
            CodegenUtils.bprintfn<Unit>(frag, text("using Zalsabex.Broker.Remoting;"));
            CodegenUtils.bprintfn<Unit>(frag, text(""));
            // 0414 and 0219 are the compiler warnings for a private field or a local that is
            // assigned but never read, silenced for the generated code.
            CodegenUtils.bprintfn<Unit>(frag, text("#pragma warning disable 0414"));
            CodegenUtils.bprintfn<Unit>(frag, text("#pragma warning disable 0219"));
            CodegenUtils.bprintfn<Unit>(frag, text(""));
            CodegenUtils.bprintfn<Unit>(frag, text("public static class BrokerApiRemoting {"));
            CodegenUtils.bprintfn<Unit>(frag, text("    public static void Init() { Console.WriteLine(\"Remoting Api Initialized\"); }"));
            CodegenUtils.bprintfn<Unit>(frag, text("}"));
            CodegenUtils.bprintfn<Unit>(frag, text("static class CustomValues {"));
            foreach (var t in env.custom_types.Values) {
                // The field name is the formatted type with '.' turned into '_', and '<', '>' and
                // ", " each into "__". For example, Ns.Box<Ns.Item> gives field Ns_Box__Ns_Item__
                // holding new Ns.Box<Ns.Item>().
                FSharpFunc<string, string>.InvokeFast<string, Unit>(CodegenUtils.bprintfn<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>>>(frag, new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>>, StringBuilder, Unit, Unit, Tuple<string, string, string>>("    public static readonly %s %s = new %s();")), CodegenUtils.format_cstype(t), CodegenUtils.format_cstype(t).Replace(".", "_").Replace("<", "__").Replace(">", "__").Replace(", ", "__"), CodegenUtils.format_cstype(t));
            }
            CodegenUtils.bprintfn<Unit>(frag, text("}"));
            CodegenUtils.bprintfn<Unit>(frag, text(""));
            // Computed after the loop so it covers every instantiated type, then printed to
            // standard error and embedded as TypeDirectory.Version.
            var protocolversion = Versioning.compute_version(ifaces2, usys, ListModule.Map<KeyValuePair<Type, Type>, Tuple<Type, int>>(TypeVersionSelector.Instance, SeqModule.ToList<KeyValuePair<Type, Type>>(env.custom_types)), 2);
            PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Error, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("remoting protocol version: %s")).Invoke(protocolversion);
            string nm;
            // Item1 fragments from all types come first, then all Item3 fragments, each followed
            // by a blank line, and only then the directory class.
            for (var rest = voffset; !rest.IsEmpty; rest = rest.TailOrNull) {
                nm = rest.HeadOrDefault;
                CodegenUtils.bprintfn<FSharpFunc<string, Unit>>(frag, text1("%s")).Invoke(nm);
                CodegenUtils.bprintfn<Unit>(frag, text(""));
            }
            for (var rest = vstart; !rest.IsEmpty; rest = rest.TailOrNull) {
                nm = rest.HeadOrDefault;
                CodegenUtils.bprintfn<FSharpFunc<string, Unit>>(frag, text1("%s")).Invoke(nm);
                CodegenUtils.bprintfn<Unit>(frag, text(""));
            }
            CodegenUtils.bprintfn<Unit>(frag, text("public static class TypeDirectory {"));
            CodegenUtils.bprintfn<FSharpFunc<string, Unit>>(frag, text1("    public const string Version = \"%s\";")).Invoke(protocolversion);
            CodegenUtils.bprintfn<Unit>(frag, text("    public static TypeDescriptor[] GetTypes(IRemotingContext cx) { "));
            CodegenUtils.bprintfn<Unit>(frag, text("        return new TypeDescriptor[] {"));
            for (var rest = vend; !rest.IsEmpty; rest = rest.TailOrNull) {
                nm = rest.HeadOrDefault;
                // C# allows a trailing comma in an array initializer, so every element, the last
                // included, is written with one.
                CodegenUtils.bprintfn<FSharpFunc<string, Unit>>(frag, text1("            %s,")).Invoke(CodegenUtils.indent(3, nm));
            }
            CodegenUtils.bprintfn<Unit>(frag, text("        };"));
            CodegenUtils.bprintfn<Unit>(frag, text("    }"));
            CodegenUtils.bprintfn<Unit>(frag, text("}"));
            var orgtext = frag.ToString();
            var location = FSharpFunc<Assembly, string>.FromConverter(inarg => inarg.Location);
            // The compile references are the input assemblies' paths plus six assemblies loaded by
            // name. Assembly.Load throws if one cannot be resolved, and that exception escapes gen
            // rather than returning false.
            var extraasms = ListModule.Map<Assembly, string>(location, ListModule.Map<string, Assembly>(FSharpFunc<string, Assembly>.FromConverter(x => Assembly.Load(x)), FSharpList<string>.Cons("Base", FSharpList<string>.Cons("Messaging", FSharpList<string>.Cons("DalriVik", FSharpList<string>.Cons("CalriRio", FSharpList<string>.Cons("Zalsabex.Broker.Concurrency", FSharpList<string>.Cons("Zalsabex.Broker.Remoting", FSharpList<string>.Empty))))))));
            var extra = Operators.op_Append<string>(ListModule.Map<Assembly, string>(location, asms), extraasms);
            // Written to the current directory before compiling, so the full source can be
            // inspected when compilation fails; each run overwrites it.
            System.IO.File.WriteAllText("remoting_debug.cs", orgtext);
            // arch is passed through unchanged, and a false result from the compiler marks the run
            // as failed even if every type generated.
            if (!CodegenUtils.compile_csharp(orgtext, extra, outfile, arch)) {
                errors2 = false;
            }
            return errors2;
        }
    }
}
