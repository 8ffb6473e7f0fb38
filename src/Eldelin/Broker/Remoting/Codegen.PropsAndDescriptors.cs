/*
 * Generates C# source text for remoting: code that writes an object's properties to a stream,
 * resets them, and reads them back, plus descriptor array literals and derived member names. The
 * writer and reader share one wire format of id/value pairs ended by a zero id. Only properties
 * whose value differs from their type's default are written. The reader dispatches each id through
 * a `props` table and skips any it has no case for. Callers pass getpropexpr to map each Property
 * to the C# expression for its storage, so one generator serves different targets.
 */
using System;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Eldelin.Broker.Remoting.Reflection;

namespace Eldelin.Broker.Remoting {

public static partial class Codegen
{
  // buf_expr = expr that evaluates to the buffer (usually can be just `buf`).
  // pos_expr = expr that evaluates to a mutable integer (a ref param typically)
  //            telling where we are deserializing out of the buffer.
  public static string serialize_props(Env env, FSharpList<Property> props, FSharpFunc<Property, string> getpropexpr, string streamexpr)
  {
    // Emits one guarded block per property, in list order, followed by a zero terminator, so a
    // default-valued property costs nothing on the wire.
    var __buffer = new StringBuilder();

    foreach (var item in props)
    {
      var propexpr = getpropexpr.Invoke(item);
      // The generated guard compares against default_val of the property type, so a property left
      // at its default is omitted and the reader keeps whatever value it already holds.
      CodegenUtils.bprintfn<FSharpFunc<string, FSharpFunc<string, Unit>>>(__buffer, new PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, StringBuilder, Unit, Unit, Tuple<string, string>>("if (%s != %s) {")).Invoke(propexpr).Invoke(CodegenUtils.default_val(item.Type));
      // The id goes first so the reader can choose a case before reading the value; an Id of 0
      // would be taken as the end marker.
      CodegenUtils.bprintfn<FSharpFunc<int, Unit>>(__buffer, new PrintfFormat<FSharpFunc<int, Unit>, StringBuilder, Unit, Unit, int>("    RemotingUtils.WriteFlexInt(%d, stream);")).Invoke(item.Id);
      // The value code is indented one level so it lines up inside the `if` block opened above.
      CodegenUtils.bprintfn<FSharpFunc<string, Unit>>(__buffer, new PrintfFormat<FSharpFunc<string, Unit>, StringBuilder, Unit, Unit, string>("    %s")).Invoke(CodegenUtils.indent(1, serialize_val(env, item.Type, item.Inline, propexpr, "stream")));
      CodegenUtils.bprintfn<Unit>(__buffer, new PrintfFormat<Unit, StringBuilder, Unit, Unit, Unit>("}"));
    }

    // The terminator is written without a trailing newline, so the snippet can be spliced into
    // surrounding code as it stands.
    PrintfModule.PrintFormatToStringBuilder<Unit>(__buffer, new PrintfFormat<Unit, StringBuilder, Unit, Unit>("RemotingUtils.WriteFlexInt(0, stream);"));

    return __buffer.ToString();
  }

  /// <summary>
  /// Emits one `expr = default;` line per property, using the same defaults that serialize_props
  /// skips. An empty list yields an empty string.
  /// </summary>
  public static string reset_props(FSharpList<Property> props, FSharpFunc<Property,string> getpropexpr)
  {
    var __buffer = new StringBuilder();

    foreach (var item in props)
    {
      string s = getpropexpr.Invoke(item);
      CodegenUtils.bprintfn<FSharpFunc<string, FSharpFunc<string, Unit>>>(__buffer, new PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, StringBuilder, Unit, Unit, Tuple<string, string>>("%s = %s;")).Invoke(s).Invoke(CodegenUtils.default_val(item.Type));
    }

    return __buffer.ToString();
  }

  /// <summary>
  /// The generated code relies on a `props` variable in scope at the insertion point, indexable by
  /// the id read from the wire.
  /// </summary>
  public static string deserialize_props(Env env, FSharpList<Property> props, FSharpFunc<Property, string> getpropexpr, string bufexpr, string posexpr)
  {
    var __buffer = new StringBuilder();

    CodegenUtils.bprintfn<Unit>(__buffer, new PrintfFormat<Unit, StringBuilder, Unit, Unit, Unit>("int remotepropid;"));
    // Reads ids until the zero written by serialize_props. bufexpr and posexpr are pasted in, so
    // posexpr must name something passable by ref.
    CodegenUtils.bprintfn<FSharpFunc<string, FSharpFunc<string, Unit>>>(__buffer, new PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, StringBuilder, Unit, Unit, Tuple<string, string>>("while ((remotepropid = RemotingUtils.ReadFlexInt(%s, ref %s)) != 0) {")).Invoke(bufexpr).Invoke(posexpr);
    CodegenUtils.bprintfn<Unit>(__buffer, new PrintfFormat<Unit, StringBuilder, Unit, Unit, Unit>("    var prop = props[remotepropid];"));
    // Switching on LocalId rather than the wire id lets the `props` table map remote ids to this
    // side's ids, which the case labels below use.
    CodegenUtils.bprintfn<Unit>(__buffer, new PrintfFormat<Unit, StringBuilder, Unit, Unit, Unit>("    switch (prop.LocalId) {"));

    FSharpList<Property> xs = props;

    // Walks the F# list head to tail, keeping declaration order for the case labels.
    while (!xs.IsEmpty)
    {
      Property property = xs.HeadOrDefault;
      string text = getpropexpr.Invoke(property);
      CodegenUtils.bprintfn<FSharpFunc<int, Unit>>(__buffer, new PrintfFormat<FSharpFunc<int, Unit>, StringBuilder, Unit, Unit, int>("        case %d:")).Invoke(property.Id);
      // Indented three levels to sit under the case label inside the while and switch blocks.
      CodegenUtils.bprintfn<FSharpFunc<string, Unit>>(__buffer, new PrintfFormat<FSharpFunc<string, Unit>, StringBuilder, Unit, Unit, string>("            %s")).Invoke(CodegenUtils.indent(3, deserialize_val(env, property.Type, text, bufexpr, posexpr)));
      CodegenUtils.bprintfn<Unit>(__buffer, new PrintfFormat<Unit, StringBuilder, Unit, Unit, Unit>("            break;"));
      xs = xs.TailOrNull;
    }

    CodegenUtils.bprintfn<Unit>(__buffer, new PrintfFormat<Unit, StringBuilder, Unit, Unit, Unit>("        default: "));
    // Ids with no matching case still have their payload consumed through the descriptor's Skip,
    // keeping the position aligned for the next id.
    CodegenUtils.bprintfn<FSharpFunc<string, FSharpFunc<string, Unit>>>(__buffer, new PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, StringBuilder, Unit, Unit, Tuple<string, string>>("            prop.Skip(%s, ref %s);")).Invoke(bufexpr).Invoke(posexpr);
    CodegenUtils.bprintfn<Unit>(__buffer, new PrintfFormat<Unit, StringBuilder, Unit, Unit, Unit>("            break;"));
    CodegenUtils.bprintfn<Unit>(__buffer, new PrintfFormat<Unit, StringBuilder, Unit, Unit, Unit>("    }"));
    PrintfModule.PrintFormatToStringBuilder<Unit>(__buffer, new PrintfFormat<Unit, StringBuilder, Unit, Unit>("}"));

    return __buffer.ToString();
  }

  /// <summary>
  /// Builds an array-initializer literal from one entry per property. An empty list yields an
  /// initializer with no elements.
  /// </summary>
  public static string describe_props(Env env, FSharpList<Property> props)
  {
    FSharpFunc<Property, string> mapping = new jg(env);
    FSharpList<string> source = ListModule.Map(mapping, props);
    // Entries are joined with a comma, newline and four spaces, matching the indent of the first
    // entry in the template below.
    string text = string.Join(", \n    ", SeqModule.ToArray(source));
    return PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("new PropertyDescriptor[] {\n    %s\n}")).Invoke(text);
  }

  public static string describe_methods(FSharpList<Method> methods)
  {
    FSharpFunc<Method, string> mapping = jj.rt;
    // Methods are filtered before mapping, so the array may hold fewer entries than the input
    // list.
    FSharpList<Method> list = ListModule.Filter(jk.ru, methods);
    FSharpList<string> source = ListModule.Map(mapping, list);
    string text = string.Join(", \n    ", SeqModule.ToArray(source));
    return PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("new MemberDescriptor[] {\n    %s\n}")).Invoke(text);
  }

  public static string describe_events(FSharpList<Event> events)
  {
    FSharpFunc<Event, string> mapping = jn.rv;
    FSharpList<string> source = ListModule.Map(mapping, events);
    string text = string.Join(", \n    ", SeqModule.ToArray(source));
    return PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("new MemberDescriptor[] {\n    %s\n}")).Invoke(text);
  }

  /// <summary>
  /// Builds a backing-field name from the interface type and the lowercased property name. For
  /// example, if format_cstype yields "Foo.IBar&lt;int&gt;" and the name is "Count", the result is
  /// "_backing__Foo_IBar__int___count".
  /// </summary>
  internal static string rn(Property prop)
  {
    FSharpFunc<string, FSharpFunc<string, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("_backing__%s_%s"));
    var csname = CodegenUtils.format_cstype(prop.InterfaceType);
    // Dots become "_", and angle brackets and ", " become "__", so generic type names form valid
    // identifier parts.
    return FSharpFunc<string, string>.InvokeFast<string>(format, csname.Replace(".", "_").Replace("<", "__").Replace(">", "__").Replace(", ", "__"), prop.Name.ToLowerInvariant());
  }

  /// <summary>
  /// Like rn, but keeps the event name's case and appends "Event". For example,
  /// "Dictionary&lt;string, int&gt;" with name "Changed" gives
  /// "Dictionary__string__int___ChangedEvent".
  /// </summary>
  internal static string ro(Event ev)
  {
    FSharpFunc<string, FSharpFunc<string, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("%s_%sEvent"));
    var csname = CodegenUtils.format_cstype(ev.InterfaceType);
    return FSharpFunc<string, string>.InvokeFast<string>(format, csname.Replace(".", "_").Replace("<", "__").Replace(">", "__").Replace(", ", "__"), ev.Name);
  }
}
}
