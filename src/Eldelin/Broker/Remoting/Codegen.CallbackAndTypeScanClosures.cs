/*
 * Holds small serializable function objects that F# library calls such as SeqModule.Iterate can
 * invoke. One group adapts curried string functions of two or four arguments: each outer object
 * applies its wrapped function to one string and passes the partial result to the next object in
 * the chain, until the last string reaches the wrapped function. Another group loads an assembly
 * from a path, lists its types and tests types by attribute, by open generic parameters or by
 * equality. The last group passes types, or the types of properties, to make_valtype, make_reftype
 * or add_type, together with an environment, lists, a set and two mutable ref cells that every
 * such closure shares.
 */
namespace Eldelin.Broker.Remoting {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Reflection;
  using Microsoft.CodeAnalysis;
  using Microsoft.CodeAnalysis.CSharp;
  using Microsoft.CodeAnalysis.CSharp.Syntax;
  using Microsoft.FSharp.Collections;
  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Core.CompilerServices;
  using static Eldelin.Broker.Remoting.Reflection;
  public static partial class Codegen {
    /// <summary>
    /// Takes the first string of a two-string curried function held in clo2 and hands the partial
    /// result, wrapped in a new no object, back to the caller.
    /// </summary>
    [Serializable]
    internal sealed class np : FSharpFunc<string, FSharpFunc<string, Unit>> {
      [DebuggerNonUserCode]
      internal np(FSharpFunc<string, FSharpFunc<string, Unit>> clo2) {
        this.clo2 = clo2;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, Unit>> clo2;
      public override FSharpFunc<string, Unit> Invoke(string arg20) {
        FSharpFunc<string, Unit> clo3 = clo2.Invoke(arg20);
        return new no(clo3);
      }
    }
    /// <summary>
    /// Final step of the nr chain: forwards the second string to the partial function from nr and
    /// returns its Unit result unchanged, so nr followed by nq behaves like clo2 called with both
    /// strings in order.
    /// </summary>
    [Serializable]
    internal sealed class nq : FSharpFunc<string, Unit> {
      [DebuggerNonUserCode]
      internal nq(FSharpFunc<string, Unit> clo3) {
        this.clo3 = clo3;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, Unit> clo3;
      public override Unit Invoke(string arg30) {
        return clo3.Invoke(arg30);
      }
    }
    /// <summary>
    /// First step of a two-string chain: applies clo2 to the first string and wraps the partial
    /// function in nq, which takes the second.
    /// </summary>
    [Serializable]
    internal sealed class nr : FSharpFunc<string, FSharpFunc<string, Unit>> {
      [DebuggerNonUserCode]
      internal nr(FSharpFunc<string, FSharpFunc<string, Unit>> clo2) {
        this.clo2 = clo2;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, Unit>> clo2;
      public override FSharpFunc<string, Unit> Invoke(string arg20) {
        FSharpFunc<string, Unit> clo3 = clo2.Invoke(arg20);
        return new nq(clo3);
      }
    }
    /// <summary>
    /// Passes the last string straight to the partial function that nt built and returns the
    /// wrapped function's Unit result.
    /// </summary>
    [Serializable]
    internal sealed class ns : FSharpFunc<string, Unit> {
      [DebuggerNonUserCode]
      internal ns(FSharpFunc<string, Unit> clo3) {
        this.clo3 = clo3;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, Unit> clo3;
      public override Unit Invoke(string arg30) {
        return clo3.Invoke(arg30);
      }
    }
    /// <summary>
    /// Applies clo2 to the first string and returns an ns around the partial result, so the caller
    /// still supplies one more string.
    /// </summary>
    [Serializable]
    internal sealed class nt : FSharpFunc<string, FSharpFunc<string, Unit>> {
      [DebuggerNonUserCode]
      internal nt(FSharpFunc<string, FSharpFunc<string, Unit>> clo2) {
        this.clo2 = clo2;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, Unit>> clo2;
      public override FSharpFunc<string, Unit> Invoke(string arg20) {
        FSharpFunc<string, Unit> clo3 = clo2.Invoke(arg20);
        return new ns(clo3);
      }
    }
    /// <summary>
    /// Ends the nv chain by handing the second string to the stored partial function.
    /// </summary>
    [Serializable]
    internal sealed class nu : FSharpFunc<string, Unit> {
      [DebuggerNonUserCode]
      internal nu(FSharpFunc<string, Unit> clo3) {
        this.clo3 = clo3;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, Unit> clo3;
      public override Unit Invoke(string arg30) {
        return clo3.Invoke(arg30);
      }
    }
    /// <summary>
    /// Splits clo2 into two single-string calls: this object takes the first string and nu takes
    /// the second.
    /// </summary>
    [Serializable]
    internal sealed class nv : FSharpFunc<string, FSharpFunc<string, Unit>> {
      [DebuggerNonUserCode]
      internal nv(FSharpFunc<string, FSharpFunc<string, Unit>> clo2) {
        this.clo2 = clo2;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, Unit>> clo2;
      public override FSharpFunc<string, Unit> Invoke(string arg20) {
        FSharpFunc<string, Unit> clo3 = clo2.Invoke(arg20);
        return new nu(clo3);
      }
    }
    /// <summary>
    /// Innermost step of the four-string chain started by nz: forwards the fourth string to clo5
    /// and returns its result.
    /// </summary>
    [Serializable]
    internal sealed class nw : FSharpFunc<string, Unit> {
      [DebuggerNonUserCode]
      internal nw(FSharpFunc<string, Unit> clo5) {
        this.clo5 = clo5;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, Unit> clo5;
      public override Unit Invoke(string arg50) {
        return clo5.Invoke(arg50);
      }
    }
    /// <summary>
    /// Third step of the four-string chain: applies the third string and wraps what is left in nw.
    /// </summary>
    [Serializable]
    internal sealed class nx : FSharpFunc<string, FSharpFunc<string, Unit>> {
      [DebuggerNonUserCode]
      internal nx(FSharpFunc<string, FSharpFunc<string, Unit>> clo4) {
        this.clo4 = clo4;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, Unit>> clo4;
      public override FSharpFunc<string, Unit> Invoke(string arg40) {
        FSharpFunc<string, Unit> clo5 = clo4.Invoke(arg40);
        return new nw(clo5);
      }
    }
    /// <summary>
    /// Second step of the four-string chain: applies the second string to clo3 and passes the
    /// remaining two-string function on to nx.
    /// </summary>
    [Serializable]
    internal sealed class ny : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> {
      [DebuggerNonUserCode]
      internal ny(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> clo3) {
        this.clo3 = clo3;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> clo3;
      public override FSharpFunc<string, FSharpFunc<string, Unit>> Invoke(string arg30) {
        FSharpFunc<string, FSharpFunc<string, Unit>> clo4 = clo3.Invoke(arg30);
        return new nx(clo4);
      }
    }
    /// <summary>
    /// Entry of a four-string chain. For a function f, nz.Invoke("a") yields ny over f "a"; its
    /// Invoke("b") yields nx over f "a" "b"; then Invoke("c") yields nw over f "a" "b" "c";
    /// Invoke("d") finally runs f "a" "b" "c" "d", keeping the argument order.
    /// </summary>
    [Serializable]
    internal sealed class nz : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>>> {
      [DebuggerNonUserCode]
      internal nz(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>>> clo2) {
        this.clo2 = clo2;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>>> clo2;
      public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> Invoke(string arg20) {
        FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> clo3 = clo2.Invoke(arg20);
        return new ny(clo3);
      }
    }
    /// <summary>
    /// Completes the ob chain by forwarding the second string to the partial function and returning
    /// its Unit result.
    /// </summary>
    [Serializable]
    internal sealed class oa : FSharpFunc<string, Unit> {
      [DebuggerNonUserCode]
      internal oa(FSharpFunc<string, Unit> clo3) {
        this.clo3 = clo3;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, Unit> clo3;
      public override Unit Invoke(string arg30) {
        return clo3.Invoke(arg30);
      }
    }
    /// <summary>
    /// Takes the first of two strings for clo2 and returns an oa holding the partial function.
    /// </summary>
    [Serializable]
    internal sealed class ob : FSharpFunc<string, FSharpFunc<string, Unit>> {
      [DebuggerNonUserCode]
      internal ob(FSharpFunc<string, FSharpFunc<string, Unit>> clo2) {
        this.clo2 = clo2;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, Unit>> clo2;
      public override FSharpFunc<string, Unit> Invoke(string arg20) {
        FSharpFunc<string, Unit> clo3 = clo2.Invoke(arg20);
        return new oa(clo3);
      }
    }
    /// <summary>
    /// Hands the second string to the partial function that od built.
    /// </summary>
    [Serializable]
    internal sealed class oc : FSharpFunc<string, Unit> {
      [DebuggerNonUserCode]
      internal oc(FSharpFunc<string, Unit> clo3) {
        this.clo3 = clo3;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, Unit> clo3;
      public override Unit Invoke(string arg30) {
        return clo3.Invoke(arg30);
      }
    }
    /// <summary>
    /// Applies clo2 to the first string and wraps what remains in oc for the second string.
    /// </summary>
    [Serializable]
    internal sealed class od : FSharpFunc<string, FSharpFunc<string, Unit>> {
      [DebuggerNonUserCode]
      internal od(FSharpFunc<string, FSharpFunc<string, Unit>> clo2) {
        this.clo2 = clo2;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, Unit>> clo2;
      public override FSharpFunc<string, Unit> Invoke(string arg20) {
        FSharpFunc<string, Unit> clo3 = clo2.Invoke(arg20);
        return new oc(clo3);
      }
    }
    /// <summary>
    /// Last step of the of chain: forwards the second string and returns the wrapped function's
    /// result.
    /// </summary>
    [Serializable]
    internal sealed class oe : FSharpFunc<string, Unit> {
      [DebuggerNonUserCode]
      internal oe(FSharpFunc<string, Unit> clo3) {
        this.clo3 = clo3;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, Unit> clo3;
      public override Unit Invoke(string arg30) {
        return clo3.Invoke(arg30);
      }
    }
    /// <summary>
    /// Applies the first string to clo2 and returns an oe holding the partial function.
    /// </summary>
    [Serializable]
    internal sealed class of : FSharpFunc<string, FSharpFunc<string, Unit>> {
      [DebuggerNonUserCode]
      internal of(FSharpFunc<string, FSharpFunc<string, Unit>> clo2) {
        this.clo2 = clo2;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, Unit>> clo2;
      public override FSharpFunc<string, Unit> Invoke(string arg20) {
        FSharpFunc<string, Unit> clo3 = clo2.Invoke(arg20);
        return new oe(clo3);
      }
    }
    /// <summary>
    /// Loads an assembly from the file path given as the argument; if Assembly.LoadFrom fails, for
    /// example on a missing file, its exception leaves Invoke unchanged. sj is one shared instance,
    /// which is enough because the object keeps no state.
    /// </summary>
    [Serializable]
    internal sealed class og : FSharpFunc<string, Assembly> {
      [DebuggerNonUserCode]
      internal og() {
      }
      internal static readonly og sj = new og();
      public override Assembly Invoke(string arg00) {
        return Assembly.LoadFrom(arg00);
      }
    }
    /// <summary>
    /// Lists the types defined in an assembly; GetTypes throws ReflectionTypeLoadException when any
    /// of them can't be loaded, so one bad type stops the whole call.
    /// </summary>
    [Serializable]
    internal sealed class oh : FSharpFunc<Assembly, Type[]> {
      [DebuggerNonUserCode]
      internal oh() {
      }
      internal static readonly oh sk = new oh();
      public override Type[] Invoke(Assembly x) {
        return x.GetTypes();
      }
    }
    /// <summary>
    /// Tests whether a type carries at least one attribute of att_typ; passing false to
    /// GetCustomAttributes means attributes that appear only on base classes don't count.
    /// </summary>
    [Serializable]
    internal sealed class oi : FSharpFunc<Type, bool> {
      [DebuggerNonUserCode]
      internal oi(Type att_typ) {
        this.att_typ = att_typ;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Type att_typ;
      public override bool Invoke(Type typ) {
        // Example: a type with one matching attribute gives Length 1, so Length == 0 is false and
        // the comparison with false yields true; with no matching attribute the result is false.
        return false == ((((MemberInfo)(object)typ)).GetCustomAttributes(att_typ, false).Length == 0);
      }
    }
    /// <summary>
    /// Same attribute test as oi, held as a separate object with its own att_typ.
    /// </summary>
    [Serializable]
    internal sealed class oj : FSharpFunc<Type, bool> {
      [DebuggerNonUserCode]
      internal oj(Type att_typ) {
        this.att_typ = att_typ;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Type att_typ;
      public override bool Invoke(Type typ) {
        return false == ((((MemberInfo)(object)typ)).GetCustomAttributes(att_typ, false).Length == 0);
      }
    }
    /// <summary>
    /// True for types that still have unbound generic parameters, such as List&lt;&gt; or a
    /// List&lt;T&gt; whose T is open; false for a closed type such as List&lt;int&gt;.
    /// </summary>
    [Serializable]
    internal sealed class ok : FSharpFunc<Type, bool> {
      [DebuggerNonUserCode]
      internal ok() {
      }
      internal static readonly ok sl = new ok();
      public override bool Invoke(Type t) {
        return t.ContainsGenericParameters ? true : false;
      }
    }
    /// <summary>
    /// Same open-generic test as ok, returning ContainsGenericParameters directly.
    /// </summary>
    [Serializable]
    internal sealed class ol : FSharpFunc<Type, bool> {
      [DebuggerNonUserCode]
      internal ol() {
      }
      internal static readonly ol sm = new ol();
      public override bool Invoke(Type t) {
        return t.ContainsGenericParameters;
      }
    }
    /// <summary>
    /// Maps each type to a ValType through make_valtype, using the env captured when the closure
    /// was built.
    /// </summary>
    [Serializable]
    internal sealed class om : FSharpFunc<Type, ValType> {
      [DebuggerNonUserCode]
      internal om(Env env) {
        this.env = env;
      }
      public Env env;
      public override ValType Invoke(Type typ) {
        return make_valtype(env, typ);
      }
    }
    /// <summary>
    /// Maps each type to a RefType through make_reftype with the captured env.
    /// </summary>
    [Serializable]
    internal sealed class oo : FSharpFunc<Type, RefType> {
      [DebuggerNonUserCode]
      internal oo(Env env) {
        this.env = env;
      }
      public Env env;
      public override RefType Invoke(Type typ) {
        return make_reftype(env, typ);
      }
    }
    /// <summary>
    /// Runs add_type on each type it is given. All the arguments are captured references, so
    /// closures built from the same set and ref cells share them, and whatever add_type stores
    /// through them builds up across calls and stays visible to the code that created the closure.
    /// </summary>
    [Serializable]
    internal sealed class op : FSharpFunc<Type, Unit> {
      [DebuggerNonUserCode]
      internal op(Env env, FSharpList<Type> genericreftyps, FSharpList<Type> genericvaltyps, HashSet<Type> gentypes, FSharpRef<FSharpList<RefType>> new_reftyps, FSharpRef<FSharpList<ValType>> new_valtyps) {
        this.env = env;
        this.genericreftyps = genericreftyps;
        this.genericvaltyps = genericvaltyps;
        this.gentypes = gentypes;
        this.new_reftyps = new_reftyps;
        this.new_valtyps = new_valtyps;
      }
      public Env env;
      public FSharpList<Type> genericreftyps;
      public FSharpList<Type> genericvaltyps;
      public HashSet<Type> gentypes;
      public FSharpRef<FSharpList<RefType>> new_reftyps;
      public FSharpRef<FSharpList<ValType>> new_valtyps;
      public override Unit Invoke(Type typ) {
        add_type(env, genericreftyps, genericvaltyps, gentypes, new_reftyps, new_valtyps, typ);
        // F# represents the unit value as null, so null is the correct Unit result here.
        return null;
      }
    }
    /// <summary>
    /// Matches only a type equal to gentypedef. If gentypedef is a generic definition, a
    /// constructed type such as List&lt;int&gt; isn't equal to List&lt;&gt;, so it doesn't match.
    /// </summary>
    [Serializable]
    internal sealed class oq : FSharpFunc<Type, bool> {
      [DebuggerNonUserCode]
      internal oq(Type gentypedef) {
        this.gentypedef = gentypedef;
      }
      public Type gentypedef;
      public override bool Invoke(Type t) {
        return t.Equals(gentypedef);
      }
    }
    /// <summary>
    /// Same equality test against gentypedef as oq, as a separate object.
    /// </summary>
    [Serializable]
    internal sealed class os : FSharpFunc<Type, bool> {
      [DebuggerNonUserCode]
      internal os(Type gentypedef) {
        this.gentypedef = gentypedef;
      }
      public Type gentypedef;
      public override bool Invoke(Type t) {
        return t.Equals(gentypedef);
      }
    }
    /// <summary>
    /// Runs add_type on the declared type of each property it is given, using the same shared state
    /// as op.
    /// </summary>
    [Serializable]
    internal sealed class ot : FSharpFunc<Property, Unit> {
      [DebuggerNonUserCode]
      internal ot(Env env, FSharpList<Type> genericreftyps, FSharpList<Type> genericvaltyps, HashSet<Type> gentypes, FSharpRef<FSharpList<RefType>> new_reftyps, FSharpRef<FSharpList<ValType>> new_valtyps) {
        this.env = env;
        this.genericreftyps = genericreftyps;
        this.genericvaltyps = genericvaltyps;
        this.gentypes = gentypes;
        this.new_reftyps = new_reftyps;
        this.new_valtyps = new_valtyps;
      }
      public Env env;
      public FSharpList<Type> genericreftyps;
      public FSharpList<Type> genericvaltyps;
      public HashSet<Type> gentypes;
      public FSharpRef<FSharpList<RefType>> new_reftyps;
      public FSharpRef<FSharpList<ValType>> new_valtyps;
      public override Unit Invoke(Property prop) {
        add_type(env, genericreftyps, genericvaltyps, gentypes, new_reftyps, new_valtyps, prop.Type);
        return null;
      }
    }
    /// <summary>
    /// For each RefType it is given, runs add_type on the type of every one of its properties; a
    /// RefType with an empty Properties list adds nothing.
    /// </summary>
    [Serializable]
    internal sealed class ou : FSharpFunc<RefType, Unit> {
      [DebuggerNonUserCode]
      internal ou(Env env, FSharpList<Type> genericreftyps, FSharpList<Type> genericvaltyps, HashSet<Type> gentypes, FSharpRef<FSharpList<RefType>> new_reftyps, FSharpRef<FSharpList<ValType>> new_valtyps) {
        this.env = env;
        this.genericreftyps = genericreftyps;
        this.genericvaltyps = genericvaltyps;
        this.gentypes = gentypes;
        this.new_reftyps = new_reftyps;
        this.new_valtyps = new_valtyps;
      }
      public Env env;
      public FSharpList<Type> genericreftyps;
      public FSharpList<Type> genericvaltyps;
      public HashSet<Type> gentypes;
      public FSharpRef<FSharpList<RefType>> new_reftyps;
      public FSharpRef<FSharpList<ValType>> new_valtyps;
      public override Unit Invoke(RefType reftyp) {
        FSharpList<Property> props = reftyp.Properties;
        // Each call builds a new ot, but it passes along the same set and ref cells, so entries
        // added for one RefType stay in place for the next.
        SeqModule.Iterate(new ot(env, genericreftyps, genericvaltyps, gentypes, new_reftyps, new_valtyps), props);
        return null;
      }
    }
  }
}
