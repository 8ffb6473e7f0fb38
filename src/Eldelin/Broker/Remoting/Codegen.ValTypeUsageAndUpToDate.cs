/*
 * Provides helpers for the code generator. They map a property's type to a PropertyType tag, emit
 * C# source text for the adapter and descriptor of a type sent by value, print command-line usage,
 * and compare file timestamps. gen_valtyp builds two text blocks with the shared serialize,
 * deserialize and describe helpers, then returns them together in one GenTypeResult. The small
 * sealed classes at the end hold F# curried functions, and some of them pass a single string
 * argument on to the function they hold.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.FSharp.Core;
using static Eldelin.Broker.Remoting.Reflection;

namespace Eldelin.Broker.Remoting {
  // The generator's functions that no file held, written from their callers and the files beside
  // them; and the missing halves of the curried-printer closures, which only pass arguments on.
  public static partial class Codegen {
    /// <summary>
    /// The PropertyType tag of a property: the six fixed-width scalars here, the rest down the
    /// chain that starts at primitiveFieldType (the tags follow the enum's order).
    /// </summary>
    internal static string get_proptype(Env env, Type typ) {
      // The checks run in this fixed order, and the first verify call that returns non-null
      // decides the tag. A type that matches none of the six goes to primitiveFieldType with null
      // as the third argument.
      if (CodegenUtils.verifyInt(typ) != null) return "PropertyType.Int";
      if (CodegenUtils.verifyLong(typ) != null) return "PropertyType.Long";
      if (CodegenUtils.verifyBool(typ) != null) return "PropertyType.Bool";
      if (CodegenUtils.verifyGuid(typ) != null) return "PropertyType.Guid";
      if (CodegenUtils.verifySooid(typ) != null) return "PropertyType.Sooid";
      if (CodegenUtils.verifyDouble(typ) != null) return "PropertyType.Double";
      return primitiveFieldType(env, typ, null);
    }

    /// <summary>
    /// Adapter and descriptor of a type sent by value: the receiver makes a new instance and sets
    /// its properties; it has no methods or events, so no proxy.
    /// </summary>
    public static GenTypeResult gen_valtyp(Env env, ValType valtyp) {
      var tname = CodegenUtils.format_cstype(valtyp.Type);
      // Every character that is not valid in an identifier is replaced to make the adapter class
      // name. For example, "A.B<C, D>" becomes "A_B<C, D>", then "A_B__C, D>", then "A_B__C, D__",
      // then "A_B__C__D__", and the suffix gives "A_B__C__D___Adapter".
      var adaptername = tname.Replace(".", "_").Replace("<", "__").Replace(">", "__").Replace(", ", "__") + "_Adapter";
      var a = new StringBuilder();
      // The generated adapter keeps the remoting context that it is given, but none of its
      // generated methods read it.
      CodegenUtils.bprintfn(a, "public class {0} : ITypeAdapter {{", adaptername);
      CodegenUtils.bprintfn(a, "    readonly IRemotingContext _cx;");
      CodegenUtils.bprintfn(a, "");
      CodegenUtils.bprintfn(a, "    public {0}(IRemotingContext cx) {{", adaptername);
      CodegenUtils.bprintfn(a, "        _cx = cx;");
      CodegenUtils.bprintfn(a, "    }");
      CodegenUtils.bprintfn(a, "");
      CodegenUtils.bprintfn(a, "    public object Create(long oid) {");
      // Create ignores oid and calls the parameterless constructor, so every type sent by value
      // needs a public parameterless constructor.
      CodegenUtils.bprintfn(a, "        return new {0}();", tname);
      CodegenUtils.bprintfn(a, "    }");
      CodegenUtils.bprintfn(a, "");
      CodegenUtils.bprintfn(a, "    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {");
      CodegenUtils.bprintfn(a, "        var o = ({0})obj;", tname);
      // The deserialize text reads from the generated r buffer and moves the generated pos ref
      // forward. indent(2, ...) lines it up inside the method body.
      CodegenUtils.bprintfn(a, "        {0}", CodegenUtils.indent(2, deserialize_props(env, valtyp.Properties, PropertyAccessFormatter2.Instance, "r", "pos")));
      CodegenUtils.bprintfn(a, "    }");
      CodegenUtils.bprintfn(a, "");
      CodegenUtils.bprintfn(a, "    public void Serialize(object obj, Stream stream) {");
      CodegenUtils.bprintfn(a, "        var o = ({0})obj;", tname);
      // Serialize gets the same valtyp.Properties list as Populate, written to the generated
      // stream variable.
      CodegenUtils.bprintfn(a, "        {0}", CodegenUtils.indent(2, serialize_props(env, valtyp.Properties, PropertyAccessFormatter2.Instance, "stream")));
      CodegenUtils.bprintfn(a, "    }");
      CodegenUtils.bprintfn(a, "");
      // Bind and Unbind do nothing, and Call throws for every method id. This matches the two
      // empty member arrays in the descriptor below.
      CodegenUtils.bprintfn(a, "    public void Bind(object obj) { }");
      CodegenUtils.bprintfn(a, "    public void Unbind(object obj) { }");
      CodegenUtils.bprintfn(a, "    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {");
      CodegenUtils.bprintfn(a, "        throw new Zalsabex.Broker.Remoting.MissingMethodException(\"unknown method id: \" + methodid);");
      CodegenUtils.bprintfn(a, "    }");
      CodegenUtils.bprintfn(a, "}");
      var d = new StringBuilder();
      CodegenUtils.bprintfn(d, "new TypeDescriptor(");
      // The type id is printed as it is, so the receiver and the sender must agree on the same
      // TypeId for this type.
      CodegenUtils.bprintfn(d, "    {0},                            // type id", valtyp.TypeId);
      CodegenUtils.bprintfn(d, "    RemotingStrategy.Value,        // remoting strategy");
      CodegenUtils.bprintfn(d, "    TypePersistence.Transient,     // persistence on remote end");
      CodegenUtils.bprintfn(d, "    \"{0}\", ", tname);
      CodegenUtils.bprintfn(d, "    typeof({0}), ", tname);
      CodegenUtils.bprintfn(d, "    MemberDescriptor.EmptyArray, ");
      CodegenUtils.bprintfn(d, "    MemberDescriptor.EmptyArray, ");
      // The property descriptors are indented one level so that they line up with the other
      // constructor arguments.
      CodegenUtils.bprintfn(d, "    {0}, ", CodegenUtils.indent(1, describe_props(env, valtyp.Properties)));
      // The emitted text refers to a cx variable, so cx must be in scope wherever the descriptor
      // text is placed.
      CodegenUtils.bprintfn(d, "    new {0}(cx)", adaptername);
      CodegenUtils.bprintfn(d, ")");
      // The adapter source goes in the option and the descriptor expression goes in the second
      // field. The third field is null.
      return GenTypeResult.NewGenType(FSharpOption<string>.Some(a.ToString()), d.ToString(), null);
    }

    internal static T usage<T>() {
      // The generic T lets a caller use usage wherever any value is expected. Operators.Exit ends
      // the process, so the return never hands a value back. The exit code is 0.
      Console.Error.WriteLine("usage: remoting_codegen -t THREADTYPE -o OUTPUT.dll [--arch ARCH] [--dllpath DIR] INPUT.dll...");
      return Operators.Exit<T>(0);
    }

    /// <summary>True when the output was written after the given input last changed.</summary>
    internal static bool isUpToDate(FileInfo outfileinfo, string infile) => outfileinfo.LastWriteTimeUtc >= File.GetLastWriteTimeUtc(infile);

    internal sealed partial class il {
      /// <summary>
      /// Holds a curried function of three string arguments, set only through the constructor.
      /// </summary>
      public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> clo3;
      internal il(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> clo3) { this.clo3 = clo3; }
    }

    /// <summary>
    /// Each Invoke passes its one string to clo4 and returns the curried function that is left,
    /// without changing it.
    /// </summary>
    internal sealed class ik : FSharpFunc<string, FSharpFunc<string, Unit>> {
      public FSharpFunc<string, FSharpFunc<string, Unit>> clo4;
      internal ik(FSharpFunc<string, FSharpFunc<string, Unit>> clo4) { this.clo4 = clo4; }
      public override FSharpFunc<string, Unit> Invoke(string arg40) => clo4.Invoke(arg40);
    }

    internal sealed partial class fj {
      /// <summary>
      /// Holds a curried function of three strings that produces a string.
      /// </summary>
      public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> clo1;
    }

    /// <summary>
    /// Passes its argument to clo2 and returns the function that is left, which takes one more
    /// string.
    /// </summary>
    internal sealed class fi : FSharpFunc<string, FSharpFunc<string, string>> {
      public FSharpFunc<string, FSharpFunc<string, string>> clo2;
      internal fi(FSharpFunc<string, FSharpFunc<string, string>> clo2) { this.clo2 = clo2; }
      public override FSharpFunc<string, string> Invoke(string arg20) => clo2.Invoke(arg20);
    }

    internal sealed partial class gj {
      /// <summary>
      /// Applies clo2 to the argument and passes the result to a new gi.
      /// </summary>
      public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>>> Invoke(string arg20) => new gi(clo2.Invoke(arg20));
    }

    internal sealed partial class lq {
      /// <summary>
      /// Applies clo3 to the argument and passes the result to a new lp.
      /// </summary>
      public override FSharpFunc<string, Unit> Invoke(string arg30) => new lp(clo3.Invoke(arg30));
    }

    /// <summary>
    /// The last step of a curried chain: it passes the final string to clo5 and returns its Unit.
    /// </summary>
    internal sealed class kn : FSharpFunc<string, Unit> {
      public FSharpFunc<string, Unit> clo5;
      internal kn(FSharpFunc<string, Unit> clo5) { this.clo5 = clo5; }
      public override Unit Invoke(string arg50) => clo5.Invoke(arg50);
    }

    /// <summary>
    /// Same as kn: the final string goes to clo3, and its Unit result is returned.
    /// </summary>
    internal sealed class no : FSharpFunc<string, Unit> {
      public FSharpFunc<string, Unit> clo3;
      internal no(FSharpFunc<string, Unit> clo3) { this.clo3 = clo3; }
      public override Unit Invoke(string arg30) => clo3.Invoke(arg30);
    }
  }
}
