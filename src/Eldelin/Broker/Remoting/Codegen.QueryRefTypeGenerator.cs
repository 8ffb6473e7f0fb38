/*
 * Builds, as a string of C# source, a TypeDescriptor constructor expression for a constructed
 * generic reference type. The expression holds the type's id and name, five methods, two events
 * and one property, plus an adapter typed by the type's first generic argument and the
 * environment's context type. Lines are appended to one StringBuilder, so their order fixes the
 * constructor's argument order. add_type takes a constructed generic type, records it as a new
 * reference or value type when its definition matches the given lists, and passes each type
 * argument to a shared callback.
 */
using Microsoft.FSharp.Core;
using System;
using System.Text;

using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Line = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>;
using IntLine = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, int>;
using StrLine = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>;
using Str2Line = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, System.Tuple<string, string>>;

namespace Eldelin.Broker.Remoting {
  /// <summary>Generates API implementations for remote objects</summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class Codegen {
    /// <summary>Generate code for a refType</summary>
    [CompilationArgumentCounts(new int[] {1, 1})]
    public static GenTypeResult gen_query_reftyp(Reflection.Env env, Reflection.RefType reftyp) {
      Type reftyp2 = reftyp.Type;
      int reftypid = reftyp.TypeId;
      // Example: "A.B<C, D>" becomes "A_B<C, D>", then "A_B__C, D>", then "A_B__C, D__", then
      // "A_B__C__D__".
      string instanceClassName = ((((CodegenUtils.format_cstype(reftyp2)).Replace(".", "_")).Replace("<", "__")).Replace(">", "__")).Replace(", ", "__");
      string instanceDescriptorName = CodegenUtils.format_cstype(reftyp2);
      string instanceClassType = CodegenUtils.format_cstype(reftyp2);
      // Index 0 throws IndexOutOfRangeException when the type has no generic arguments, so only
      // constructed generic types can be handled; this argument fills every Query<%s> below.
      Type argTyp = reftyp2.GetGenericArguments()[0];
      string argType = CodegenUtils.format_cstype(argTyp);
      StringBuilder sb = new StringBuilder();
      CodegenUtils.bprintfn(sb, new Line("new TypeDescriptor("));
      // The format yields a function over int, and the line is written once Invoke supplies the
      // id.
      CodegenUtils.bprintfn(sb, new IntLine("    %d,                            // type id")).Invoke(reftypid);
      CodegenUtils.bprintfn(sb, new Line("    RemotingStrategy.Reference,    // remoting strategy"));
      CodegenUtils.bprintfn(sb, new Line("    TypePersistence.Persistent,    // persistence on remote end"));
      CodegenUtils.bprintfn(sb, new StrLine("    \"%s\", ")).Invoke(instanceDescriptorName);
      CodegenUtils.bprintfn(sb, new StrLine("    typeof(%s), ")).Invoke(instanceClassType);
      // Methods, events and properties follow in that fixed order, each entry pairing a
      // RemoteQuery id constant with a signature that names the element type.
      CodegenUtils.bprintfn(sb, new Line("    new MemberDescriptor[] {"));
      CodegenUtils.bprintfn(sb, new StrLine("        new MemberDescriptor(Zalsabex.Broker.Api.RemoteQuery.METHODID_NUMERICINDEXOF,    \"Eldelin.Broker.Api.Query<%s>::NumericIndexOf\"),")).Invoke(argType);
      CodegenUtils.bprintfn(sb, new StrLine("        new MemberDescriptor(Zalsabex.Broker.Api.RemoteQuery.METHODID_ALPHAINDEXOF,      \"Eldelin.Broker.Api.Query<%s>::AlphaIndexOf\"),")).Invoke(argType);
      CodegenUtils.bprintfn(sb, new StrLine("        new MemberDescriptor(Zalsabex.Broker.Api.RemoteQuery.METHODID_ALPHANAVNEXTCHARS, \"Eldelin.Broker.Api.Query<%s>::AlphaNavNextChars\"),")).Invoke(argType);
      CodegenUtils.bprintfn(sb, new StrLine("        new MemberDescriptor(Zalsabex.Broker.Api.RemoteQuery.METHODID_ALPHANAVINDEXOF,   \"Eldelin.Broker.Api.Query<%s>::AlphaNavIndexOf\"),")).Invoke(argType);
      CodegenUtils.bprintfn(sb, new StrLine("        new MemberDescriptor(Zalsabex.Broker.Api.RemoteQuery.METHODID_DISPOSE,           \"Eldelin.Broker.Api.Query<%s>::Dispose\")")).Invoke(argType);
      CodegenUtils.bprintfn(sb, new Line("    },"));
      CodegenUtils.bprintfn(sb, new Line("    new MemberDescriptor[] {"));
      CodegenUtils.bprintfn(sb, new StrLine("        new MemberDescriptor(Zalsabex.Broker.Api.RemoteQuery.EVENTID_ELEMENTADDED,   \"Eldelin.Broker.Api.Query<%s>::ElementAdded\"),")).Invoke(argType);
      CodegenUtils.bprintfn(sb, new StrLine("        new MemberDescriptor(Zalsabex.Broker.Api.RemoteQuery.EVENTID_ELEMENTREMOVED, \"Eldelin.Broker.Api.Query<%s>::ElementRemoved\")")).Invoke(argType);
      CodegenUtils.bprintfn(sb, new Line("    },"));
      CodegenUtils.bprintfn(sb, new Line("    new PropertyDescriptor[] {"));
      CodegenUtils.bprintfn(sb, new StrLine("        new PropertyDescriptor(Zalsabex.Broker.Api.RemoteQuery.PROPID_COUNT,           \"int Eldelin.Broker.Api.Query<%s>::Count\", PropertyType.Int),")).Invoke(argType);
      CodegenUtils.bprintfn(sb, new Line("    },"));
      // The two-%s format gives a curried function over two strings, which is held in copyCode and
      // completed on the next line.
      FSharpFunc<string, FSharpFunc<string, Unit>> copyCode = CodegenUtils.bprintfn(sb, new Str2Line("    new Zalsabex.Broker.Api.RemoteQueryAdapter<%s,%s>(cx)"));
      // The wrapper passes argType and env.context_type as the adapter's two type arguments.
      FSharpFunc<string, string>.InvokeFast<Unit>(new Codegen.of(copyCode), argType, env.context_type);
      // Closes the opening new TypeDescriptor(, so the adapter expression is its last argument.
      CodegenUtils.bprintfn(sb, new Line(")"));
      // Only the middle field carries the generated text; the other two are null.
      return GenTypeResult.NewGenType(null, sb.ToString(), null);
    }

    internal static void add_type(Reflection.Env env, FSharpList<Type> genericreftyps, FSharpList<Type> genericvaltyps, HashSet<Type> gentypes, FSharpRef<FSharpList<Reflection.RefType>> new_reftyps, FSharpRef<FSharpList<Reflection.ValType>> new_valtyps, Type typ) {
      // The same callback is later applied to every generic argument, so it shares this call's
      // lists, set and ref cells.
      FSharpFunc<Type, Unit> procType = new Codegen.op(env, genericreftyps, genericvaltyps, gentypes, new_reftyps, new_valtyps);
      if (typ.IsGenericType) {
        Type gensym = typ.GetGenericTypeDefinition();
        // Because of &&, gentypes.Add runs only after a match, and it returns false for a type
        // already seen, so a repeat is never added twice.
        if (ListModule.Exists<Type>((FSharpFunc<Type, bool>)(new Codegen.oq(gensym)), genericreftyps) && gentypes.Add(typ)) {
          // Cons prepends, so the newest type heads the list; writing contents makes it visible
          // through the caller's ref cell.
          new_reftyps.contents = FSharpList<Reflection.RefType>.Cons(Reflection.make_reftype(env, typ), new_reftyps.contents);
        }
        else if (ListModule.Exists<Type>((FSharpFunc<Type, bool>)(new Codegen.os(gensym)), genericvaltyps) && gentypes.Add(typ)) {
          new_valtyps.contents = FSharpList<Reflection.ValType>.Cons(Reflection.make_valtype(env, typ), new_valtyps.contents);
        }
        // Non-generic types do nothing; for Dictionary<int,string>, both int and string go to
        // procType, after the type itself.
        Type[] targs = typ.GetGenericArguments();
        SeqModule.Iterate<Type>(procType, (System.Collections.Generic.IEnumerable<Type>)targs);
      }
    }
  }
}
