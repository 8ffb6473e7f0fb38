using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Eldelin.Broker.Remoting {
  /// <summary>
  /// The generator's text helpers and type tests, written from their callers: line printing, C#
  /// type names, indenting, fresh local names, default values, the wire-type tests the
  /// serializers pick their branch by, and compiling the generated source.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class CodegenUtils {
    /// <summary>bprintf followed by a newline: returns the curried printer for the format's holes.</summary>
    public static T bprintfn<T>(StringBuilder sb, PrintfFormat<T, StringBuilder, Unit, Unit> format) =>
      PrintfModule.PrintFormatToStringBuilderThen(FSharpFunc<Unit, Unit>.FromConverter(_ => { sb.AppendLine(); return null; }), sb, format);

    /// <summary>One line; with arguments the text is a string.Format pattern ("{{" for a brace), without it is taken as it is.</summary>
    public static void bprintfn(this StringBuilder sb, string format, params object[] args) =>
      sb.AppendLine(args.Length == 0 ? format : string.Format(format, args));

    static readonly Dictionary<Type, string> keywords = new Dictionary<Type, string> {
      [typeof(void)] = "void", [typeof(object)] = "object", [typeof(string)] = "string", [typeof(bool)] = "bool",
      [typeof(byte)] = "byte", [typeof(sbyte)] = "sbyte", [typeof(short)] = "short", [typeof(ushort)] = "ushort",
      [typeof(int)] = "int", [typeof(uint)] = "uint", [typeof(long)] = "long", [typeof(ulong)] = "ulong",
      [typeof(float)] = "float", [typeof(double)] = "double", [typeof(decimal)] = "decimal", [typeof(char)] = "char",
    };

    /// <summary>The C# name of a type: "Ns.Name&lt;A, B&gt;", keywords for the built-in types.</summary>
    public static string format_cstype(Type t) {
      if (t.IsGenericParameter) return t.Name;
      if (t.IsArray) return format_cstype(t.GetElementType()) + "[]";
      if (keywords.TryGetValue(t, out var kw)) return kw;
      string name = t.Name;
      int tick = name.IndexOf('`');
      if (tick >= 0) name = name.Substring(0, tick);
      string outer = t.IsNested ? format_cstype(t.DeclaringType) : t.Namespace;
      if (outer != null) name = outer + "." + name;
      if (t.IsGenericType) name += "<" + string.Join(", ", t.GetGenericArguments().Select(format_cstype)) + ">";
      return name;
    }

    /// <summary>Indents every line but the first by n levels (four spaces each).</summary>
    public static string indent(int n, string s) => s.Replace("\n", "\n" + new string(' ', 4 * n));

    static int unique_counter;

    /// <summary>A local name no other generated block uses.</summary>
    public static string unique_name() => "_u" + (++unique_counter);

    /// <summary>The C# text of a type's default value.</summary>
    public static string default_val(Type t) => t.IsValueType ? "default(" + format_cstype(t) + ")" : "null";

    /// <summary>Compiles the generated source into outfile against the given assemblies; errors go to stderr.</summary>
    public static bool compile_csharp(string source, FSharpList<string> refs, string outfile, FSharpOption<string> arch) {
      var platform = arch == null ? Platform.AnyCpu : arch.Value switch { "x86" => Platform.X86, "x64" => Platform.X64, "arm64" => Platform.Arm64, _ => Platform.AnyCpu };
      var runtime = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries);
      var compilation = CSharpCompilation.Create(Path.GetFileNameWithoutExtension(outfile),
        new[] { CSharpSyntaxTree.ParseText(source) },
        runtime.Concat(refs).Distinct().Select(r => MetadataReference.CreateFromFile(r)),
        new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, platform: platform));
      var result = compilation.Emit(outfile);
      foreach (var d in result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error))
        Console.Error.WriteLine(d.ToString());
      return result.Success;
    }

    static FSharpOption<T> when<T>(bool b, T v) => b ? FSharpOption<T>.Some(v) : null;

    static bool is_generic(Type t, params Type[] defs) => t.IsGenericType && defs.Contains(t.GetGenericTypeDefinition());

    public static FSharpOption<Type> verifyNullable(Type t) => when(is_generic(t, typeof(Nullable<>)), t.IsGenericType ? t.GetGenericArguments()[0] : null);
    public static FSharpOption<T> verifyInt<T>(T t) where T : Type => when(t == typeof(int), t);
    public static FSharpOption<T> verifyLong<T>(T t) where T : Type => when(t == typeof(long), t);
    public static FSharpOption<T> verifyBool<T>(T t) where T : Type => when(t == typeof(bool), t);
    public static FSharpOption<T> verifyGuid<T>(T t) where T : Type => when(t == typeof(Guid), t);
    public static FSharpOption<T> verifySooid<T>(T t) where T : Type => when(t == typeof(Sooid), t);
    public static FSharpOption<T> verifyDouble<T>(T t) where T : Type => when(t == typeof(double), t);
    public static FSharpOption<T> verifyFloat<T>(T t) where T : Type => when(t == typeof(float), t);
    public static FSharpOption<T> verifyChar<T>(T t) where T : Type => when(t == typeof(char), t);
    public static FSharpOption<T> verifyString<T>(T t) where T : Type => when(t == typeof(string), t);
    public static FSharpOption<T> verifyByteArray<T>(T t) where T : Type => when(t == typeof(byte[]), t);
    public static FSharpOption<T> verifyDateTime<T>(T t) where T : Type => when(t == typeof(DateTime), t);

    static FSharpOption<Tuple<Type, Type>> pair(bool b, Type t) => b ? FSharpOption<Tuple<Type, Type>>.Some(Tuple.Create(t.GetGenericArguments()[0], t.GetGenericArguments()[1])) : null;
    public static FSharpOption<Tuple<Type, Type>> verifyKeyValueType(Type t) => pair(t.IsKeyValuePair(), t);
    public static FSharpOption<Tuple<Type, Type>> verifyTupleType(Type t) => pair(t.IsTupleType(), t);
    /// <summary>Dictionary: key and value types.</summary>
    public static FSharpOption<Tuple<Type, Type>> vj(Type t) => pair(t.IsDictionaryType(), t);
    /// <summary>A bare sequence (written with its LINQ count): element type.</summary>
    public static FSharpOption<Type> vh(Type t) => when(t.IsSooSetType(), t.IsGenericType ? t.GetGenericArguments()[0] : null);
    /// <summary>A list or collection (written with its Count): element type.</summary>
    public static FSharpOption<Type> vi(Type t) => when(t.IsListType(), t.IsGenericType ? t.GetGenericArguments()[0] : null);

    public static FSharpOption<Type[]> verifyFSharpChoiceType(Type t) =>
      when(t.IsGenericType && t.GetGenericTypeDefinition().FullName.StartsWith("Microsoft.FSharp.Core.FSharpChoice`"), t.IsGenericType ? t.GetGenericArguments() : null);
    public static FSharpOption<Type[]> verifyFSharpChoiceOfTupleType(Type t) {
      var cases = verifyFSharpChoiceType(t);
      return when(cases != null && cases.Value.All(c => c.IsTupleType()), cases?.Value);
    }
    public static FSharpOption<Type[]> verifyFSharpResultType(Type t) => when(is_generic(t, typeof(FSharpResult<,>)), t.IsGenericType ? t.GetGenericArguments() : null);

    public static bool IsKeyValuePair(this Type t) => is_generic(t, typeof(KeyValuePair<,>));
    public static bool IsTupleType(this Type t) => is_generic(t, typeof(Tuple<,>));
    public static bool IsDictionaryType(this Type t) => is_generic(t, typeof(Dictionary<,>), typeof(IDictionary<,>), typeof(IReadOnlyDictionary<,>));
    public static bool IsListType(this Type t) => is_generic(t, typeof(List<>), typeof(IList<>), typeof(ICollection<>), typeof(IReadOnlyList<>), typeof(IReadOnlyCollection<>));
    public static bool IsSooSetType(this Type t) => is_generic(t, typeof(IEnumerable<>));
  }
}
