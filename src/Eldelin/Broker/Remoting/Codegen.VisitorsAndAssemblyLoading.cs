/*
 * Collects the types reachable from reflected remoting types and maps custom value types to their
 * implementations, using F# function objects so F# sequence helpers can drive them. A RefType is
 * walked through its events and methods, and a ValType through its properties. Every leaf type
 * found (argument, return or property type) goes to add_type with the same env, generic type
 * lists, gentypes set and two ref cells, so all visitors built from one set of arguments add to
 * the same collections. The rest are small function objects for registering custom values,
 * currying string callbacks, pairing types with versions, loading and resolving assemblies and
 * checking output files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using sc = Microsoft.CodeAnalysis.CSharp.Syntax;
using sc_csharp = Microsoft.CodeAnalysis.CSharp;
using sc_common = Microsoft.CodeAnalysis;

using Zalsabex;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Remoting {
    public static partial class Codegen {
    /// <summary>
    /// Hands the type of one event argument to add_type; it is the innermost step under
    /// RefTypeEventsVisitor and EventVisitor.
    /// </summary>
    internal sealed class EventArgumentVisitor : FSharpFunc<Reflection.Argument, Microsoft.FSharp.Core.Unit> {
        /// <summary>
        /// These six values are passed unchanged down each nesting level to add_type, and the two
        /// FSharpRef cells are shared by reference, so anything add_type writes to them is seen by
        /// every visitor built from the same cells.
        /// </summary>
        public Reflection.Env env;
        public FSharpList<Type> genericreftyps;
        public FSharpList<Type> genericvaltyps;
        public HashSet<Type> gentypes;
        public FSharpRef<FSharpList<Reflection.RefType>> new_reftyps;
        public FSharpRef<FSharpList<Reflection.ValType>> new_valtyps;
        internal EventArgumentVisitor(Reflection.Env env, FSharpList<Type> genericreftyps, FSharpList<Type> genericvaltyps, HashSet<Type> gentypes, FSharpRef<FSharpList<Reflection.RefType>> new_reftyps, FSharpRef<FSharpList<Reflection.ValType>> new_valtyps) {
          this.env = env;
          this.genericreftyps = genericreftyps;
          this.genericvaltyps = genericvaltyps;
          this.gentypes = gentypes;
          this.new_reftyps = new_reftyps;
          this.new_valtyps = new_valtyps;
        }
        public override Unit Invoke(Reflection.Argument arg) {
          add_type(env, genericreftyps, genericvaltyps, gentypes, new_reftyps, new_valtyps, arg.Type);
          // F# represents the unit value as null in compiled code, so null is the only return
          // value.
          return null;
        }
  }
        /// <summary>
        /// Middle level of the event walk: one event becomes a walk over its arguments.
        /// </summary>
        internal sealed class EventVisitor : FSharpFunc<Reflection.Event, Microsoft.FSharp.Core.Unit> {
            public Reflection.Env env;
            public FSharpList<Type> genericreftyps;
            public FSharpList<Type> genericvaltyps;
            public HashSet<Type> gentypes;
            public FSharpRef<FSharpList<Reflection.RefType>> new_reftyps;
            public FSharpRef<FSharpList<Reflection.ValType>> new_valtyps;
            internal EventVisitor(Reflection.Env env, FSharpList<Type> genericreftyps, FSharpList<Type> genericvaltyps, HashSet<Type> gentypes, FSharpRef<FSharpList<Reflection.RefType>> new_reftyps, FSharpRef<FSharpList<Reflection.ValType>> new_valtyps) {
                this.env = env;
                this.genericreftyps = genericreftyps;
                this.genericvaltyps = genericvaltyps;
                this.gentypes = gentypes;
                this.new_reftyps = new_reftyps;
                this.new_valtyps = new_valtyps;
            }
            public override Unit Invoke(Reflection.Event ev) {
                var args = ev.Args;
                // A new EventArgumentVisitor is built for each event, but it holds the same
                // references, so no state is lost between events.
                Microsoft.FSharp.Collections.SeqModule.Iterate<Reflection.Argument>((FSharpFunc<Reflection.Argument, Microsoft.FSharp.Core.Unit>)new EventArgumentVisitor(env, genericreftyps, genericvaltyps, gentypes, new_reftyps, new_valtyps), (IEnumerable<Reflection.Argument>)args);
                return null;
            }
        }
        /// <summary>
        /// Top level of the event walk over a reference type; pairs with RefTypeMethodsVisitor,
        /// which covers the same type's methods.
        /// </summary>
        internal sealed class RefTypeEventsVisitor : FSharpFunc<Reflection.RefType, Microsoft.FSharp.Core.Unit> {
            public Reflection.Env env;
            public FSharpList<Type> genericreftyps;
            public FSharpList<Type> genericvaltyps;
            public HashSet<Type> gentypes;
            public FSharpRef<FSharpList<Reflection.RefType>> new_reftyps;
            public FSharpRef<FSharpList<Reflection.ValType>> new_valtyps;
            internal RefTypeEventsVisitor(Reflection.Env env, FSharpList<Type> genericreftyps, FSharpList<Type> genericvaltyps, HashSet<Type> gentypes, FSharpRef<FSharpList<Reflection.RefType>> new_reftyps, FSharpRef<FSharpList<Reflection.ValType>> new_valtyps) {
                this.env = env;
                this.genericreftyps = genericreftyps;
                this.genericvaltyps = genericvaltyps;
                this.gentypes = gentypes;
                this.new_reftyps = new_reftyps;
                this.new_valtyps = new_valtyps;
            }
            public override Unit Invoke(Reflection.RefType reftyp) {
                var events = reftyp.Events;
                // Events are visited in the order the Events sequence yields them; an empty
                // sequence adds nothing.
                SeqModule.Iterate<Reflection.Event>((FSharpFunc<Reflection.Event, Microsoft.FSharp.Core.Unit>)new EventVisitor(env, genericreftyps, genericvaltyps, gentypes, new_reftyps, new_valtyps), (IEnumerable<Reflection.Event>)events);
                return null;
            }
        }
        /// <summary>
        /// Same body as EventArgumentVisitor but used for method arguments under MethodVisitor.
        /// </summary>
        internal sealed class MethodArgumentVisitor : FSharpFunc<Reflection.Argument, Microsoft.FSharp.Core.Unit> {
            public Reflection.Env env;
            public FSharpList<Type> genericreftyps;
            public FSharpList<Type> genericvaltyps;
            public HashSet<Type> gentypes;
            public FSharpRef<FSharpList<Reflection.RefType>> new_reftyps;
            public FSharpRef<FSharpList<Reflection.ValType>> new_valtyps;
            internal MethodArgumentVisitor(Reflection.Env env, FSharpList<Type> genericreftyps, FSharpList<Type> genericvaltyps, HashSet<Type> gentypes, FSharpRef<FSharpList<Reflection.RefType>> new_reftyps, FSharpRef<FSharpList<Reflection.ValType>> new_valtyps) {
                this.env = env;
                this.genericreftyps = genericreftyps;
                this.genericvaltyps = genericvaltyps;
                this.gentypes = gentypes;
                this.new_reftyps = new_reftyps;
                this.new_valtyps = new_valtyps;
            }
            public override Unit Invoke(Reflection.Argument arg) {
                add_type(env, genericreftyps, genericvaltyps, gentypes, new_reftyps, new_valtyps, arg.Type);
                return null;
            }
        }
        /// <summary>
        /// Visits one method by passing meth.ReturnType to rp and then each entry of meth.Args.
        /// </summary>
        internal sealed class MethodVisitor : FSharpFunc<Reflection.Method, Microsoft.FSharp.Core.Unit> {
            /// <summary>
            /// Shared with the other visitors and forwarded unchanged to add_type through
            /// MethodArgumentVisitor.
            /// </summary>
            public Reflection.Env env;
            public FSharpList<Type> genericreftyps;
            public FSharpList<Type> genericvaltyps;
            public HashSet<Type> gentypes;
            public FSharpRef<FSharpList<Reflection.RefType>> new_reftyps;
            public FSharpRef<FSharpList<Reflection.ValType>> new_valtyps;
            internal MethodVisitor(Reflection.Env env, FSharpList<Type> genericreftyps, FSharpList<Type> genericvaltyps, HashSet<Type> gentypes, FSharpRef<FSharpList<Reflection.RefType>> new_reftyps, FSharpRef<FSharpList<Reflection.ValType>> new_valtyps) {
                this.env = env;
                this.genericreftyps = genericreftyps;
                this.genericvaltyps = genericvaltyps;
                this.gentypes = gentypes;
                this.new_reftyps = new_reftyps;
                this.new_valtyps = new_valtyps;
            }
            /// <summary>
            /// meth.ReturnType goes through rp before the arguments, so anything rp records for it is added
            /// first.
            /// </summary>
            public override Unit Invoke(Reflection.Method meth) {
                add_type(env, genericreftyps, genericvaltyps, gentypes, new_reftyps, new_valtyps, meth.ReturnType);
                var args = meth.Args;
                // After the return type, each argument goes to add_type in declaration order
                // through a MethodArgumentVisitor holding the same shared references.
                SeqModule.Iterate<Reflection.Argument>((FSharpFunc<Reflection.Argument, Microsoft.FSharp.Core.Unit>)new MethodArgumentVisitor(env, genericreftyps, genericvaltyps, gentypes, new_reftyps, new_valtyps), (IEnumerable<Reflection.Argument>)args);
                return null;
            }
        }
        /// <summary>
        /// Top level of the method walk over a reference type: each method in reftyp.Methods goes
        /// to a MethodVisitor.
        /// </summary>
        internal sealed class RefTypeMethodsVisitor : FSharpFunc<Reflection.RefType, Microsoft.FSharp.Core.Unit> {
            public Reflection.Env env;
            public FSharpList<Type> genericreftyps;
            public FSharpList<Type> genericvaltyps;
            public HashSet<Type> gentypes;
            public FSharpRef<FSharpList<Reflection.RefType>> new_reftyps;
            public FSharpRef<FSharpList<Reflection.ValType>> new_valtyps;
            internal RefTypeMethodsVisitor(Reflection.Env env, FSharpList<Type> genericreftyps, FSharpList<Type> genericvaltyps, HashSet<Type> gentypes, FSharpRef<FSharpList<Reflection.RefType>> new_reftyps, FSharpRef<FSharpList<Reflection.ValType>> new_valtyps) {
                this.env = env;
                this.genericreftyps = genericreftyps;
                this.genericvaltyps = genericvaltyps;
                this.gentypes = gentypes;
                this.new_reftyps = new_reftyps;
                this.new_valtyps = new_valtyps;
            }
            public override Unit Invoke(Reflection.RefType reftyp) {
                var methods = reftyp.Methods;
                SeqModule.Iterate<Reflection.Method>((FSharpFunc<Reflection.Method, Microsoft.FSharp.Core.Unit>)new MethodVisitor(env, genericreftyps, genericvaltyps, gentypes, new_reftyps, new_valtyps), (IEnumerable<Reflection.Method>)methods);
                return null;
            }
        }
        /// <summary>
        /// Hands the declared type of one value type property to add_type.
        /// </summary>
        internal sealed class PropertyVisitor : FSharpFunc<Reflection.Property, Microsoft.FSharp.Core.Unit> {
            public Reflection.Env env;
            public FSharpList<Type> genericreftyps;
            public FSharpList<Type> genericvaltyps;
            public HashSet<Type> gentypes;
            public FSharpRef<FSharpList<Reflection.RefType>> new_reftyps;
            public FSharpRef<FSharpList<Reflection.ValType>> new_valtyps;
            internal PropertyVisitor(Reflection.Env env, FSharpList<Type> genericreftyps, FSharpList<Type> genericvaltyps, HashSet<Type> gentypes, FSharpRef<FSharpList<Reflection.RefType>> new_reftyps, FSharpRef<FSharpList<Reflection.ValType>> new_valtyps) {
                this.env = env;
                this.genericreftyps = genericreftyps;
                this.genericvaltyps = genericvaltyps;
                this.gentypes = gentypes;
                this.new_reftyps = new_reftyps;
                this.new_valtyps = new_valtyps;
            }
            public override Unit Invoke(Reflection.Property prop) {
                add_type(env, genericreftyps, genericvaltyps, gentypes, new_reftyps, new_valtyps, prop.Type);
                return null;
            }
        }
        /// <summary>
        /// Walk over a ValType: only its Properties are visited, since value types here have no
        /// event or method walk.
        /// </summary>
        internal sealed class ValTypePropertiesVisitor : FSharpFunc<Reflection.ValType, Microsoft.FSharp.Core.Unit> {
            public Reflection.Env env;
            public FSharpList<Type> genericreftyps;
            public FSharpList<Type> genericvaltyps;
            public HashSet<Type> gentypes;
            public FSharpRef<FSharpList<Reflection.RefType>> new_reftyps;
            public FSharpRef<FSharpList<Reflection.ValType>> new_valtyps;
            internal ValTypePropertiesVisitor(Reflection.Env env, FSharpList<Type> genericreftyps, FSharpList<Type> genericvaltyps, HashSet<Type> gentypes, FSharpRef<FSharpList<Reflection.RefType>> new_reftyps, FSharpRef<FSharpList<Reflection.ValType>> new_valtyps) {
                this.env = env;
                this.genericreftyps = genericreftyps;
                this.genericvaltyps = genericvaltyps;
                this.gentypes = gentypes;
                this.new_reftyps = new_reftyps;
                this.new_valtyps = new_valtyps;
            }
            public override Unit Invoke(Reflection.ValType valtyp) {
                var props = valtyp.Properties;
                // With no properties the iteration does nothing and nothing is added to the shared
                // cells.
                SeqModule.Iterate<Reflection.Property>((FSharpFunc<Reflection.Property, Microsoft.FSharp.Core.Unit>)new PropertyVisitor(env, genericreftyps, genericvaltyps, gentypes, new_reftyps, new_valtyps), (IEnumerable<Reflection.Property>)props);
                return null;
            }
        }

    /// <summary>
    /// Maps the first type argument of a matching interface to the type that implements it. For a
    /// class C implementing ICustomValue&lt;Foo&gt;, env.custom_types[Foo] becomes C.
    /// </summary>
    internal sealed class CustomValueRegistrar : FSharpFunc<Type, Microsoft.FSharp.Core.Unit> {
      /// <summary>
      /// env receives the mappings; typ is the implementing type that every matched interface maps
      /// to.
      /// </summary>
      public Reflection.Env env;
      public Type typ;
      internal CustomValueRegistrar(Reflection.Env env, Type typ) {
        this.env = env;
        this.typ = typ;
      }
      public override Unit Invoke(Type t) {
        // The indexer overwrites, so if two scanned types implement the interface for the same
        // argument, the one registered last wins. A type implementing it for two arguments A and B
        // gets two entries, A to typ and B to typ.
        env.custom_types[t.GetGenericArguments()[0]] = typ;
        return null;
      }
    }
    /// <summary>
    /// Predicate telling whether an interface type is any closed form of the generic ICustomValue
    /// definition.
    /// </summary>
    internal sealed class IsCustomValueInterface : FSharpFunc<Type, bool> {
      internal IsCustomValueInterface() {
      }
      public override bool Invoke(Type t) {
        // Non-generic types return false at once; calling GetGenericTypeDefinition on them would
        // throw InvalidOperationException.
        if (t.IsGenericType) {
          // ICustomValue<object> is used only to reach the open generic definition; the object
          // argument plays no part in the comparison.
          var customValueType = typeof(ICustomValue<object>);
          Type t_name;
          if (customValueType.IsGenericType) {
            t_name = customValueType.GetGenericTypeDefinition();
          } else {
            t_name = customValueType;
          }
          // Compares open definitions, so ICustomValue<int> and ICustomValue<string> both match.
          return t_name.Equals(t.GetGenericTypeDefinition());
        }
        return false;
      }
      /// <summary>
      /// The predicate has no state, so one shared instance serves every call.
      /// </summary>
      internal static readonly IsCustomValueInterface Instance =
        new IsCustomValueInterface();
    }
    /// <summary>
    /// For one type, registers it in env.custom_types under the type argument of each matching
    /// interface it implements.
    /// </summary>
    internal sealed class CustomValueInterfaceScanner : FSharpFunc<Type, Unit> {
      public Reflection.Env env;
      internal CustomValueInterfaceScanner(Reflection.Env env) {
        this.env = env;
      }
      public override Unit Invoke(Type typ) {
        var register = new CustomValueRegistrar(env, typ);
        var interfaces = typ.GetInterfaces();
        // GetInterfaces also returns interfaces inherited from base types, so a subclass whose
        // base implements the interface is registered under the same argument and can overwrite
        // the base's entry.
        SeqModule.Iterate<Type>((FSharpFunc<Type, Microsoft.FSharp.Core.Unit>)register, (IEnumerable<Type>)SeqModule.Filter<Type>((FSharpFunc<Type, bool>)IsCustomValueInterface.Instance, (IEnumerable<Type>)interfaces));
        return null;
      }
    }
    /// <summary>
    /// Last link of a curried three-string chain: passes the final string to the wrapped function
    /// and returns its result.
    /// </summary>
    internal sealed class CurriedFormat1 : FSharpFunc<string, Unit> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, Unit> inner;
      internal CurriedFormat1(FSharpFunc<string, Unit> inner) {
        this.inner = inner;
      }
      public override Unit Invoke(string value) {
        return inner.Invoke(value);
      }
    }
    /// <summary>
    /// Middle link: applies the wrapped function to one string and wraps the partial result in
    /// CurriedFormat1.
    /// </summary>
    internal sealed class CurriedFormat2 : FSharpFunc<string, FSharpFunc<string, Unit>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, Unit>> inner;
      internal CurriedFormat2(FSharpFunc<string, FSharpFunc<string, Unit>> inner) {
        this.inner = inner;
      }
      public override FSharpFunc<string, Unit> Invoke(string value) {
        var next = this.inner.Invoke(value);
        return new CurriedFormat1(next);
      }
    }
    /// <summary>
    /// Entry link: new CurriedFormat3(f).Invoke(a).Invoke(b).Invoke(c) calls f with a, then b, then
    /// c, one string per level.
    /// </summary>
    internal sealed class CurriedFormat3 : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> inner;
      internal CurriedFormat3(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> inner) {
        this.inner = inner;
      }
      public override FSharpFunc<string, FSharpFunc<string, Unit>> Invoke(string value) {
        var next = this.inner.Invoke(value);
        return new CurriedFormat2(next);
      }
    }

    /// <summary>
    /// Turns a dictionary entry into a pair of the key and the version that
    /// Reflection.get_type_version reports for the value type.
    /// </summary>
    internal sealed class TypeVersionSelector : FSharpFunc<KeyValuePair<Type, Type>, Tuple<Type, int>> {
      internal TypeVersionSelector() {
      }
      public override Tuple<Type, int> Invoke(KeyValuePair<Type, Type> x) {
        // The version is read from the value, not the key; for an entry Foo to C the result is
        // (Foo, version of C).
        return new Tuple<Type, int>(x.Key, Reflection.get_type_version(x.Value));
      }
      internal static readonly TypeVersionSelector Instance =
        new TypeVersionSelector();
    }

    /// <summary>
    /// Projection from a loaded assembly to its file path.
    /// </summary>
    internal sealed class AssemblyLocation : FSharpFunc<System.Reflection.Assembly, string> {
      internal AssemblyLocation() {
      }
      public override string Invoke(System.Reflection.Assembly a) {
        // Assembly.Location is an empty string for assemblies loaded from a byte array rather than
        // from a file.
        return a.Location;
      }
      internal static readonly AssemblyLocation Instance =
        new AssemblyLocation();
    }

    /// <summary>
    /// Loads an assembly by display name through the default probing rules; a name that cannot be
    /// found throws rather than returning null.
    /// </summary>
    internal sealed class AssemblyLoader : FSharpFunc<string, System.Reflection.Assembly> {
      internal AssemblyLoader() {
      }
      public override System.Reflection.Assembly Invoke(string assemblyName) {
        return System.Reflection.Assembly.Load(assemblyName);
      }
      internal static readonly AssemblyLoader Instance =
        new AssemblyLoader();
    }
    /// <summary>
    /// Marked Serializable so an instance, and a delegate bound to its Invoke, can be serialized
    /// together.
    /// </summary>
    [Serializable]
    internal sealed class AssemblyResolver {
      /// <summary>
      /// Directory searched for dependencies that normal probing did not find.
      /// </summary>
      public string path;
      public AssemblyResolver(string path) {
        this.path = path;
      }
      /// <summary>
      /// Handler signature matches ResolveEventHandler, so it can be attached to
      /// AppDomain.AssemblyResolve.
      /// </summary>
      internal Assembly Invoke(object sender,
                               ResolveEventArgs args) {
        var candidate = System.IO.Path.Combine(path, new AssemblyName(args.Name).Name + ".dll");
        if (File.Exists(candidate)) {
          // LoadFrom loads by file path, so dependencies of the loaded assembly can also be found
          // in the same directory.
          return Assembly.LoadFrom(candidate);
        }
        // Returning null means this handler does not supply the assembly, and the load fails
        // unless another handler supplies it.
        return null;
      }
    }

    /// <summary>
    /// Predicate matching a path string against the output file name.
    /// </summary>
    internal sealed class OutfileMatcher : FSharpFunc<string, bool> {
      public string outfile;
      internal OutfileMatcher(string outfile) {
        this.outfile = outfile;
      }
      public override bool Invoke(string x) {
        // Ordinal, case-sensitive comparison of the raw strings, so two spellings of the same
        // path, such as different casing or relative and absolute forms, do not match.
        return System.String.Equals(x, outfile);
      }
    }
    /// <summary>
    /// Predicate applying isUpToDate to each input path against one fixed output FileInfo.
    /// </summary>
    internal sealed class InputFileCheck : FSharpFunc<string, bool> {
      public FileInfo outfileinfo;
      internal InputFileCheck(FileInfo outfileinfo) {
        this.outfileinfo = outfileinfo;
      }
      public override bool Invoke(string infile) {
        // The FileInfo is created once and reused for every input file rather than rebuilt on each
        // call.
        return isUpToDate(outfileinfo, infile);
      }
    }
  }
}
