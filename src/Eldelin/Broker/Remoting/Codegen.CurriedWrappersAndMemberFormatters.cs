/*
 * Wraps curried string functions one argument at a time, and turns reflected properties, methods
 * and events into descriptor-constructor text. Each wrapper stores a curried function. Applying
 * the wrapper to one argument applies the stored function and hands the partial result to the next
 * wrapper in its chain: iu leads to it, ir and iq; im leads to il; jf leads to je and jd; and
 * two-step pairs such as ip and io end in a class that just forwards. The formatters jg, jj and jn
 * build a printf-style format, wrap it in such a chain and feed it the member's id and name in one
 * InvokeFast call. jk reads a method's IsAsync flag, and each stateless class exposes one shared
 * instance.
 */
using Microsoft.FSharp.Core;
using System;
using System.Diagnostics;

namespace Eldelin.Broker.Remoting {
  public static partial class Codegen {
    internal sealed partial class il : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> {
      /// <summary>
      /// Applies the function in clo3 to its first string and returns the remaining two-stage
      /// function wrapped in ik. The final Unit-returning stage does not run here; it runs only
      /// after the caller supplies the last two strings.
      /// </summary>
      public override FSharpFunc<string, FSharpFunc<string, Unit>> Invoke(string arg30) {
        var tailcallInvoke = clo3.Invoke(arg30);
        return new Codegen.ik(tailcallInvoke);
      }
    }

    /// <summary>
    /// Serializing an instance also serializes the function held in clo2, so that function's own
    /// type must be serializable for the whole object to serialize.
    /// </summary>
    [Serializable]
    internal sealed class im : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>>> {
      /// <summary>
      /// Hidden from debugger variable views; the wrapped function is still reached through Invoke.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>>> clo2;

      /// <summary>
      /// Stored as given with no null check, so a null clo2 fails only when Invoke is first called,
      /// with a NullReferenceException.
      /// </summary>
      [DebuggerNonUserCode]
      internal im(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>>> clo2) {
        this.clo2 = clo2;
      }

      /// <summary>
      /// Consumes the first of four strings and returns il around the three-stage remainder. After
      /// im.Invoke(a).Invoke(b), the wrapped function has seen a and b; Unit is produced only once
      /// all four strings have arrived.
      /// </summary>
      public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> Invoke(string arg20) {
        var tailcallInvoke = clo2.Invoke(arg20);
        return new Codegen.il(tailcallInvoke);
      }
    }

    [Serializable]
    internal sealed class io : FSharpFunc<string, Unit> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, Unit> clo3;

      [DebuggerNonUserCode]
      internal io(FSharpFunc<string, Unit> clo3) {
        this.clo3 = clo3;
      }

      /// <summary>
      /// Last stage of the ip chain: forwards the final string and returns the wrapped function's
      /// Unit, so any side effect happens inside that function.
      /// </summary>
      public override Unit Invoke(string arg30) {
        return clo3.Invoke(arg30);
      }
    }

    [Serializable]
    internal sealed class ip : FSharpFunc<string, FSharpFunc<string, Unit>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, Unit>> clo2;

      [DebuggerNonUserCode]
      internal ip(FSharpFunc<string, FSharpFunc<string, Unit>> clo2) {
        this.clo2 = clo2;
      }

      /// <summary>
      /// Takes the first of two strings and wraps the partial result in io, so
      /// ip.Invoke(x).Invoke(y) ends up calling the wrapped function with x, then y.
      /// </summary>
      public override FSharpFunc<string, Unit> Invoke(string arg20) {
        var tailcallInvoke = clo2.Invoke(arg20);
        return new Codegen.io(tailcallInvoke);
      }
    }

    [Serializable]
    internal sealed class iq : FSharpFunc<string, string> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> clo4;

      [DebuggerNonUserCode]
      internal iq(FSharpFunc<string, string> clo4) {
        this.clo4 = clo4;
      }

      /// <summary>
      /// Final stage of the iu, it, ir chain; returns the wrapped function's string unchanged.
      /// </summary>
      public override string Invoke(string arg40) {
        return clo4.Invoke(arg40);
      }
    }

    [Serializable]
    internal sealed class ir : FSharpFunc<string, FSharpFunc<string, string>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> clo3;

      [DebuggerNonUserCode]
      internal ir(FSharpFunc<string, FSharpFunc<string, string>> clo3) {
        this.clo3 = clo3;
      }

      /// <summary>
      /// Third of four string arguments; the one-string remainder goes into iq.
      /// </summary>
      public override FSharpFunc<string, string> Invoke(string arg30) {
        var tailcallInvoke = clo3.Invoke(arg30);
        return new Codegen.iq(tailcallInvoke);
      }
    }

    [Serializable]
    internal sealed class it : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> clo2;

      [DebuggerNonUserCode]
      internal it(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> clo2) {
        this.clo2 = clo2;
      }

      /// <summary>
      /// Second of four string arguments; the remainder goes into ir.
      /// </summary>
      public override FSharpFunc<string, FSharpFunc<string, string>> Invoke(string arg20) {
        var tailcallInvoke = clo2.Invoke(arg20);
        return new Codegen.ir(tailcallInvoke);
      }
    }

    [Serializable]
    internal sealed class iu : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> clo1;

      [DebuggerNonUserCode]
      internal iu(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> clo1) {
        this.clo1 = clo1;
      }

      /// <summary>
      /// Entry to a four-string chain that returns a string.
      /// iu.Invoke(a).Invoke(b).Invoke(c).Invoke(d) passes a, b, c and d, in that order, to clo1
      /// and returns its string, allocating a new wrapper at each of the first three steps.
      /// </summary>
      public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> Invoke(string arg10) {
        var tailcallInvoke = clo1.Invoke(arg10);
        return new Codegen.it(tailcallInvoke);
      }
    }

    [Serializable]
    internal sealed class iv : FSharpFunc<string, Unit> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, Unit> clo3;

      [DebuggerNonUserCode]
      internal iv(FSharpFunc<string, Unit> clo3) {
        this.clo3 = clo3;
      }

      public override Unit Invoke(string arg30) {
        return clo3.Invoke(arg30);
      }
    }

    [Serializable]
    internal sealed class iw : FSharpFunc<string, FSharpFunc<string, Unit>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, Unit>> clo2;

      [DebuggerNonUserCode]
      internal iw(FSharpFunc<string, FSharpFunc<string, Unit>> clo2) {
        this.clo2 = clo2;
      }

      /// <summary>
      /// Same two-string shape as ip, but the partial result is wrapped in iv instead of io.
      /// </summary>
      public override FSharpFunc<string, Unit> Invoke(string arg20) {
        var tailcallInvoke = clo2.Invoke(arg20);
        return new Codegen.iv(tailcallInvoke);
      }
    }

    [Serializable]
    internal sealed class ix : FSharpFunc<string, Unit> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, Unit> clo3;

      [DebuggerNonUserCode]
      internal ix(FSharpFunc<string, Unit> clo3) {
        this.clo3 = clo3;
      }

      public override Unit Invoke(string arg30) {
        return clo3.Invoke(arg30);
      }
    }

    [Serializable]
    internal sealed class iy : FSharpFunc<string, FSharpFunc<string, Unit>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, Unit>> clo2;

      [DebuggerNonUserCode]
      internal iy(FSharpFunc<string, FSharpFunc<string, Unit>> clo2) {
        this.clo2 = clo2;
      }

      /// <summary>
      /// Same two-string shape again; the one-string remainder is wrapped in ix.
      /// </summary>
      public override FSharpFunc<string, Unit> Invoke(string arg20) {
        var tailcallInvoke = clo2.Invoke(arg20);
        return new Codegen.ix(tailcallInvoke);
      }
    }

    [Serializable]
    internal sealed class iz : FSharpFunc<string, Unit> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, Unit> clo3;

      [DebuggerNonUserCode]
      internal iz(FSharpFunc<string, Unit> clo3) {
        this.clo3 = clo3;
      }

      public override Unit Invoke(string arg30) {
        return clo3.Invoke(arg30);
      }
    }

    [Serializable]
    internal sealed class ja : FSharpFunc<string, FSharpFunc<string, Unit>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, Unit>> clo2;

      [DebuggerNonUserCode]
      internal ja(FSharpFunc<string, FSharpFunc<string, Unit>> clo2) {
        this.clo2 = clo2;
      }

      /// <summary>
      /// Two-string chain whose second stage is iz.
      /// </summary>
      public override FSharpFunc<string, Unit> Invoke(string arg20) {
        var tailcallInvoke = clo2.Invoke(arg20);
        return new Codegen.iz(tailcallInvoke);
      }
    }

    [Serializable]
    internal sealed class jb : FSharpFunc<string, Unit> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, Unit> clo3;

      [DebuggerNonUserCode]
      internal jb(FSharpFunc<string, Unit> clo3) {
        this.clo3 = clo3;
      }

      public override Unit Invoke(string arg30) {
        return clo3.Invoke(arg30);
      }
    }

    [Serializable]
    internal sealed class jc : FSharpFunc<string, FSharpFunc<string, Unit>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, Unit>> clo2;

      [DebuggerNonUserCode]
      internal jc(FSharpFunc<string, FSharpFunc<string, Unit>> clo2) {
        this.clo2 = clo2;
      }

      /// <summary>
      /// Two-string chain whose second stage is jb.
      /// </summary>
      public override FSharpFunc<string, Unit> Invoke(string arg20) {
        var tailcallInvoke = clo2.Invoke(arg20);
        return new Codegen.jb(tailcallInvoke);
      }
    }

    [Serializable]
    internal sealed class jd : FSharpFunc<string, string> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> clo3;

      [DebuggerNonUserCode]
      internal jd(FSharpFunc<string, string> clo3) {
        this.clo3 = clo3;
      }

      /// <summary>
      /// Last stage of the jf chain; in jg's use it receives the rendered property type and returns
      /// the finished descriptor text.
      /// </summary>
      public override string Invoke(string arg30) {
        return clo3.Invoke(arg30);
      }
    }

    [Serializable]
    internal sealed class je : FSharpFunc<string, FSharpFunc<string, string>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> clo2;

      [DebuggerNonUserCode]
      internal je(FSharpFunc<string, FSharpFunc<string, string>> clo2) {
        this.clo2 = clo2;
      }

      /// <summary>
      /// Middle stage of the jf chain; in jg's use it consumes the property's full name and wraps
      /// the rest in jd.
      /// </summary>
      public override FSharpFunc<string, string> Invoke(string arg20) {
        var tailcallInvoke = clo2.Invoke(arg20);
        return new Codegen.jd(tailcallInvoke);
      }
    }

    [Serializable]
    internal sealed class jf : FSharpFunc<int, FSharpFunc<string, FSharpFunc<string, string>>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpFunc<string, FSharpFunc<string, string>>> clo1;

      [DebuggerNonUserCode]
      internal jf(FSharpFunc<int, FSharpFunc<string, FSharpFunc<string, string>>> clo1) {
        this.clo1 = clo1;
      }

      /// <summary>
      /// The first argument is an int, which is why this chain starts with FSharpFunc&lt;int,
      /// ...&gt; while its later stages take strings.
      /// </summary>
      public override FSharpFunc<string, FSharpFunc<string, string>> Invoke(int arg10) {
        var tailcallInvoke = clo1.Invoke(arg10);
        return new Codegen.je(tailcallInvoke);
      }
    }

    /// <summary>
    /// Formats one reflected property as constructor text, using the environment captured at
    /// construction to render the property's type.
    /// </summary>
    [Serializable]
    internal sealed class jg : FSharpFunc<Reflection.Property, string> {
      /// <summary>
      /// Left visible to the debugger, unlike the wrapped functions in the other classes; it is
      /// passed unchanged to get_proptype for each property.
      /// </summary>
      public Reflection.Env env;

      [DebuggerNonUserCode]
      internal jg(Reflection.Env env) {
        this.env = env;
      }

      public override string Invoke(Reflection.Property prop) {
        // Builds a new curried printer on every call. Its three placeholders take an int and two
        // strings in that order, matching the parameter types of jf, je and jd.
        var format = PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, FSharpFunc<string, string>>>>
         (new PrintfFormat<FSharpFunc<int, FSharpFunc<string, FSharpFunc<string, string>>>, Unit, string, string, Tuple<int, string, string>>("new PropertyDescriptor(%d, \"%s\", %s)"));
        // InvokeFast supplies id, name and type text together; because jf is a plain FSharpFunc,
        // they are still applied one stage at a time. Example: Id 3, FullName Name and type text T
        // give new PropertyDescriptor(3, "Name", T). The name is placed between literal quotes as
        // is, while the type text is inserted bare.
        return FSharpFunc<int, string>.InvokeFast<string, string>(new Codegen.jf(format), prop.Id, prop.FullName, Codegen.get_proptype(this.env, prop.Type));
      }
    }

    [Serializable]
    internal sealed class jh : FSharpFunc<string, string> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> clo2;

      [DebuggerNonUserCode]
      internal jh(FSharpFunc<string, string> clo2) {
        this.clo2 = clo2;
      }

      public override string Invoke(string arg20) {
        return clo2.Invoke(arg20);
      }
    }

    [Serializable]
    internal sealed class ji : FSharpFunc<int, FSharpFunc<string, string>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpFunc<string, string>> clo1;

      [DebuggerNonUserCode]
      internal ji(FSharpFunc<int, FSharpFunc<string, string>> clo1) {
        this.clo1 = clo1;
      }

      /// <summary>
      /// Int-then-string chain used by jj; the int stage wraps the remainder in jh.
      /// </summary>
      public override FSharpFunc<string, string> Invoke(int arg10) {
        var tailcallInvoke = clo1.Invoke(arg10);
        return new Codegen.jh(tailcallInvoke);
      }
    }

    /// <summary>
    /// Formats a method from its id and full name only. Unlike jg it needs no environment, so it
    /// holds no fields.
    /// </summary>
    [Serializable]
    internal sealed class jj : FSharpFunc<Reflection.Method, string> {
      [DebuggerNonUserCode]
      internal jj() {
      }

      public override string Invoke(Reflection.Method meth) {
        var format = PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, string>>>
          (new PrintfFormat<FSharpFunc<int, FSharpFunc<string, string>>, Unit, string, string, Tuple<int, string>>("new MemberDescriptor(%d, \"%s\")"));
        // Example: a method with Id 7 and FullName Run yields new MemberDescriptor(7, "Run"); the
        // method's async flag plays no part in this text.
        return FSharpFunc<int, string>.InvokeFast<string>(new Codegen.ji(format), meth.Id, meth.FullName);
      }

      /// <summary>
      /// One shared instance; the class holds no state, so every caller can reuse it.
      /// </summary>
      internal static readonly Codegen.jj rt = new Codegen.jj();
    }

    [Serializable]
    internal sealed class jk : FSharpFunc<Reflection.Method, bool> {
      [DebuggerNonUserCode]
      internal jk() {
      }

      /// <summary>
      /// True exactly when the method reports IsAsync; usable wherever a Method-to-bool function is
      /// expected.
      /// </summary>
      public override bool Invoke(Reflection.Method m) {
        return m.IsAsync;
      }

      /// <summary>
      /// Shared instance of the stateless predicate.
      /// </summary>
      internal static readonly Codegen.jk ru = new Codegen.jk();
    }

    [Serializable]
    internal sealed class jl : FSharpFunc<string, string> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> clo2;

      [DebuggerNonUserCode]
      internal jl(FSharpFunc<string, string> clo2) {
        this.clo2 = clo2;
      }

      public override string Invoke(string arg20) {
        return clo2.Invoke(arg20);
      }
    }

    [Serializable]
    internal sealed class jm : FSharpFunc<int, FSharpFunc<string, string>> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpFunc<string, string>> clo1;

      [DebuggerNonUserCode]
      internal jm(FSharpFunc<int, FSharpFunc<string, string>> clo1) {
        this.clo1 = clo1;
      }

      /// <summary>
      /// Same int-then-string shape as ji and jh, used by jn; the remainder is wrapped in jl.
      /// </summary>
      public override FSharpFunc<string, string> Invoke(int arg10) {
        var tailcallInvoke = clo1.Invoke(arg10);
        return new Codegen.jl(tailcallInvoke);
      }
    }

    /// <summary>
    /// Formats events with the same MemberDescriptor text as jj, so a method and an event with
    /// equal id and name produce identical strings.
    /// </summary>
    [Serializable]
    internal sealed class jn : FSharpFunc<Reflection.Event, string> {
      [DebuggerNonUserCode]
      internal jn() {
      }

      public override string Invoke(Reflection.Event ev) {
        var format = PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, string>>>
          (new PrintfFormat<FSharpFunc<int, FSharpFunc<string, string>>, Unit, string, string, Tuple<int, string>>("new MemberDescriptor(%d, \"%s\")"));
        // Id fills %d and FullName fills %s; an event with Id 12 and FullName Changed gives new
        // MemberDescriptor(12, "Changed").
        return FSharpFunc<int, string>.InvokeFast<string>(new Codegen.jm(format), ev.Id, ev.FullName);
      }

      /// <summary>
      /// Single shared instance, created when the class is initialised.
      /// </summary>
      internal static readonly Codegen.jn rv = new Codegen.jn();
    }

    [Serializable]
    internal sealed partial class PropertyAccessFormatter : FSharpFunc<Reflection.Property, string> {
      /// <summary>
      /// Takes no arguments and stores nothing, so any two instances behave the same.
      /// </summary>
      [DebuggerNonUserCode]
      internal PropertyAccessFormatter() {
      }
    }
  }
}
