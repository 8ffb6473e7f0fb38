/*
 * Builds the protocol fingerprint that both ends compare: a stream of tagged strings and integers,
 * hashed with SHA-1 into lowercase hex. compute_version writes the protocol number, then value
 * types, reference types and custom writers, each list sorted by formatted type name. WriteRefType
 * and the sv, ss and su writers emit a reference type's properties, methods and events, each
 * sorted by name, so input list order never changes the hash.
 */
using Microsoft.FSharp.Core;
using Base;
using Microsoft.FSharp.Collections;
using System.IO;
using static Eldelin.Broker.Remoting.Reflection;
namespace Eldelin.Broker.Remoting;

public static partial class Versioning 
{
    internal static void WriteRefType(MemoryStream stream, RefType r) {
      BinaryHelper.WriteString("reftype", stream);
      BinaryHelper.WriteString(CodegenUtils.format_cstype(r.Type), stream);
      var ps = ListModule.SortBy<Property,string>
                (FSharpFunc<Property,string>.FromConverter(p => p.FullName), r.Properties);
      foreach(var x in ps)
        sv(stream, x);
      // Methods sort by name plus formatted return type. Overloads that share a FullName get a
      // stable order when their return types differ. Methods equal in both keys keep their input
      // order, because ListModule.SortBy is stable.
      var ms = ListModule.SortBy<Method,string>
                (FSharpFunc<Method,string>.FromConverter(p => p.FullName + ":" + CodegenUtils.format_cstype(p.ReturnType)), r.Methods);
      foreach(var x in ms)
        ss(stream, x);
      var es = ListModule.SortBy<Event,string>
                (FSharpFunc<Event,string>.FromConverter(p => p.FullName), r.Events);
      foreach(var x in es)
        su(stream, x);

      // Kind tags 1, 2 and 3 map to fixed names. Any other tag, including 0, is written as
      // "generic", so two such kinds hash identically.
      string kind = r.Kind.Tag switch
      {
          1 => "datalist",
          2 => "datadictionary",
          3 => "query",
          _ => "generic"
      };
      BinaryHelper.WriteString(kind, stream);
      BinaryHelper.WriteString("end", stream);
    }
    static void sv(MemoryStream stream, Property p) {
      BinaryHelper.WriteString("property", stream);
      BinaryHelper.WriteString(p.FullName, stream);
      BinaryHelper.WriteInteger(p.Id, stream);
    }

    static void ss(MemoryStream stream, Method m) {
      BinaryHelper.WriteString("method", stream);
      BinaryHelper.WriteString(m.FullName, stream);
      BinaryHelper.WriteInteger(m.Id, stream);
      // The argument list is folded into one string by args_to_string, so a change to any argument
      // alters the hash.
      BinaryHelper.WriteString(args_to_string(m.Args), stream);
      BinaryHelper.WriteString(CodegenUtils.format_cstype(m.ReturnType), stream);
    }

    static void su(MemoryStream stream, Event e) {
      BinaryHelper.WriteString("event", stream);
      BinaryHelper.WriteString(e.FullName, stream);
      BinaryHelper.WriteInteger(e.Id, stream);
      BinaryHelper.WriteString(args_to_string(e.Args), stream);
    }

    /// <summary>
    /// The protocol version both ends compare: a SHA-1 (hex) over the protocol number, every
    /// value type, every reference type and every custom value writer's version, each list sorted
    /// by type name. Its exact layout is this rebuild's choice.
    /// </summary>
    internal static string compute_version(FSharpList<RefType> reftypes, FSharpList<ValType> valtypes, FSharpList<System.Tuple<System.Type, int>> customs, int protocol) {
      using var stream = new MemoryStream();
      BinaryHelper.WriteInteger(protocol, stream);
      foreach (var v in ListModule.SortBy(FSharpFunc<ValType, string>.FromConverter(v => CodegenUtils.format_cstype(v.Type)), valtypes)) {
        BinaryHelper.WriteString("valtype", stream);
        BinaryHelper.WriteString(CodegenUtils.format_cstype(v.Type), stream);
        foreach (var p in ListModule.SortBy(FSharpFunc<Property, string>.FromConverter(p => p.FullName), v.Properties))
          sv(stream, p);
        BinaryHelper.WriteString("end", stream);
      }
      foreach (var r in ListModule.SortBy(FSharpFunc<RefType, string>.FromConverter(r => CodegenUtils.format_cstype(r.Type)), reftypes))
        WriteRefType(stream, r);
      // Each custom entry records its type and version integer, so raising a writer's version
      // alone changes the result.
      foreach (var c in ListModule.SortBy(FSharpFunc<System.Tuple<System.Type, int>, string>.FromConverter(c => CodegenUtils.format_cstype(c.Item1)), customs)) {
        BinaryHelper.WriteString("custom", stream);
        BinaryHelper.WriteString(CodegenUtils.format_cstype(c.Item1), stream);
        BinaryHelper.WriteInteger(c.Item2, stream);
      }
      // SHA1.HashData yields 20 bytes, and ToHexString renders them as 40 uppercase hex
      // characters, lowercased here.
      return System.Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(stream.ToArray())).ToLowerInvariant();
    }
}
