using Microsoft.FSharp.Core;
using Eldelin;
using Microsoft.FSharp.Collections;
using System.IO;
using Reflection;
namespace Eldelin.Broker.Remoting;

public static partial class Versioning 
{
    /// <summary>
    /// Writes one type's fingerprint record; the field order and the literal tags form the version
    /// format, so any change here alters every fingerprint.
    /// </summary>
    internal static void WriteRefType(MemoryStream stream, RefType r) {
      BinaryHelper.WriteString("reftype", stream);
      BinaryHelper.WriteString(CodegenUtils.format_cstype(r.uu), stream);
      // Members are sorted first so declaration order never changes the stream.
      var ps = ListModule.SortBy<Property,string>
                (FSharpFunc<Property,string>.FromConverter(p => p.tv), r.uw);
      foreach(var x in ps)
        sv(stream, x);
      // Methods are keyed by name plus formatted type, so same-named overloads still sort
      // deterministically.
      var ms = ListModule.SortBy<Method,string>
                (FSharpFunc<Method,string>.FromConverter(p => p.uo + ":" + CodegenUtils.format_cstype(p.uk)), r.ux);
      foreach(var x in ms)
        ss(stream, x);
      var es = ListModule.SortBy<Event,string>
                (FSharpFunc<Event,string>.FromConverter(p => p.uh), r.uy);
      foreach(var x in es)
        su(stream, x);

      // Tags other than 1, 2 and 3 all map to "generic".
      string kind = r.uz.Tag switch
      {
          1 => "datalist",
          2 => "datadictionary",
          3 => "query",
          _ => "generic"
      };
      BinaryHelper.WriteString(kind, stream);
      BinaryHelper.WriteString("end", stream);
    }
}
