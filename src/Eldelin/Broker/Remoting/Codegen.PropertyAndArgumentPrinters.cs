/*
 * Holds F# function objects that the Codegen partial class uses while it writes C# source text.
 * NotFlaggedEvent, FlaggedEvent and NonCallbackArgument are predicates that split events and
 * arguments into groups. PropertyAccessFormatter, PropertyAccessFormatter2 and PropertyNameMapper
 * map a property to text. ArgumentExpression turns an argument either into a plain variable
 * reference or into a multi-line callback lambda that reports its result as bytes through
 * cb_result. The remaining classes are curried closure wrappers: a printer or formatter applies
 * its stored function to the first argument and wraps the partial result in a tail object, which
 * forwards the second argument unchanged, so a call like p.Invoke(a).Invoke(b) gives the same
 * result as calling the stored function with a and then b. The predicates and property mappers
 * keep one shared object in a static readonly Instance field, while the wrappers are built per
 * call around the closure they capture.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;
using static Eldelin.Broker.Remoting.Reflection;
using Reflection = Eldelin.Broker.Remoting.Reflection;
using System.IO;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using FSharpUnit = Microsoft.FSharp.Core.Unit;

#nullable disable
namespace Eldelin.Broker.Remoting
{
  public static partial class Codegen
  {
    internal sealed partial class PropertyAccessFormatter : FSharpFunc<Property, string>
    {
      /// <summary>
      /// Builds member-access text from the property name with the format "o.%s": a property named
      /// Count yields "o.Count". The name is inserted as-is, with no escaping or validation.
      /// </summary>
      public override string Invoke(Property prop)
      {
        return PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, string>, FSharpUnit, string, string, string>("o.%s")).Invoke(prop.Name);
      }

      /// <summary>
      /// The single shared formatter, assigned once by the static constructor below before the type
      /// is first used.
      /// </summary>
      internal static readonly Codegen.PropertyAccessFormatter Instance;

      static PropertyAccessFormatter() => Codegen.PropertyAccessFormatter.Instance = new Codegen.PropertyAccessFormatter();
    }

    [Serializable]
    internal sealed class NotFlaggedEvent : FSharpFunc<Event, bool>
    {
      [DebuggerNonUserCode]
      internal NotFlaggedEvent()
      {
      }

      /// <summary>
      /// True only for events whose FireOnPopulate is false. It is the exact negation of
      /// FlaggedEvent, so filtering one event list with both predicates puts every event into
      /// exactly one of the two groups.
      /// </summary>
      public override bool Invoke(Event x) => !x.FireOnPopulate;

      /// <summary>
      /// Stateless, so one shared object serves every use.
      /// </summary>
      internal static readonly Codegen.NotFlaggedEvent Instance = new Codegen.NotFlaggedEvent();
    }

    [Serializable]
    internal sealed class FlaggedEvent : FSharpFunc<Event, bool>
    {
      [DebuggerNonUserCode]
      internal FlaggedEvent()
      {
      }

      /// <summary>
      /// True only for events whose FireOnPopulate is set, the complement of NotFlaggedEvent.
      /// </summary>
      public override bool Invoke(Event x) => x.FireOnPopulate;

      internal static readonly Codegen.FlaggedEvent Instance = new Codegen.FlaggedEvent();
    }

    [Serializable]
    internal sealed class PropertyAccessFormatter2 : FSharpFunc<Property, string>
    {
      [DebuggerNonUserCode]
      internal PropertyAccessFormatter2()
      {
      }

      /// <summary>
      /// Produces the same "o.&lt;Name&gt;" text as PropertyAccessFormatter.Invoke, so the two
      /// formatters are interchangeable in output. Unlike that class, its Instance is set by a
      /// field initializer rather than a static constructor.
      /// </summary>
      public override string Invoke(Property prop)
      {
        return PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, string>, FSharpUnit, string, string, string>("o.%s")).Invoke(prop.Name);
      }

      internal static readonly Codegen.PropertyAccessFormatter2 Instance = new Codegen.PropertyAccessFormatter2();
    }

    /// <summary>
    /// Last stage of a two-argument string printer: it holds the function left after the first
    /// argument was applied.
    /// </summary>
    [Serializable]
    internal sealed class StringPrinterTail1 : FSharpFunc<string, FSharpUnit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpUnit> clo3;

      [DebuggerNonUserCode]
      internal StringPrinterTail1(FSharpFunc<string, FSharpUnit> clo3) => this.clo3 = clo3;

      /// <summary>
      /// Forwards the second string to the captured function and returns its unit result, so any
      /// output side effect happens here.
      /// </summary>
      public override FSharpUnit Invoke(string arg30)
      {
        return this.clo3.Invoke(arg30);
      }
    }

    /// <summary>
    /// First stage of a curried printer taking two strings. Invoke applies clo2 to the first string
    /// and wraps the partial function in StringPrinterTail1. The full call only takes effect once
    /// the returned tail is invoked.
    /// </summary>
    [Serializable]
    internal sealed class StringPrinter1 : FSharpFunc<string, FSharpFunc<string, FSharpUnit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, FSharpUnit>> clo2;

      [DebuggerNonUserCode]
      internal StringPrinter1(FSharpFunc<string, FSharpFunc<string, FSharpUnit>> clo2) => this.clo2 = clo2;

      public override FSharpFunc<string, FSharpUnit> Invoke(string arg20)
      {
        // Applying the first argument here means clo2 sees it before the second string is known.
        FSharpFunc<string, FSharpUnit> fsFunc = this.clo2.Invoke(arg20);
        return new Codegen.StringPrinterTail1(fsFunc);
      }
    }

    /// <summary>
    /// Same forwarding tail as StringPrinterTail1, paired with StringPrinter2.
    /// </summary>
    [Serializable]
    internal sealed class StringPrinterTail2 : FSharpFunc<string, FSharpUnit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpUnit> clo3;

      [DebuggerNonUserCode]
      internal StringPrinterTail2(FSharpFunc<string, FSharpUnit> clo3) => this.clo3 = clo3;

      public override FSharpUnit Invoke(string arg30)
      {
        return this.clo3.Invoke(arg30);
      }
    }

    /// <summary>
    /// Same two-string curried shape as StringPrinter1, returning a StringPrinterTail2.
    /// </summary>
    [Serializable]
    internal sealed class StringPrinter2 : FSharpFunc<string, FSharpFunc<string, FSharpUnit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, FSharpUnit>> clo2;

      [DebuggerNonUserCode]
      internal StringPrinter2(FSharpFunc<string, FSharpFunc<string, FSharpUnit>> clo2) => this.clo2 = clo2;

      public override FSharpFunc<string, FSharpUnit> Invoke(string arg20)
      {
        FSharpFunc<string, FSharpUnit> fsFunc = this.clo2.Invoke(arg20);
        return new Codegen.StringPrinterTail2(fsFunc);
      }
    }

    /// <summary>
    /// Same forwarding tail shape, paired with StringPrinter3.
    /// </summary>
    [Serializable]
    internal sealed class StringPrinterTail3 : FSharpFunc<string, FSharpUnit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpUnit> clo3;

      [DebuggerNonUserCode]
      internal StringPrinterTail3(FSharpFunc<string, FSharpUnit> clo3) => this.clo3 = clo3;

      public override FSharpUnit Invoke(string arg30)
      {
        return this.clo3.Invoke(arg30);
      }
    }

    /// <summary>
    /// Same two-string curried shape, returning a StringPrinterTail3.
    /// </summary>
    [Serializable]
    internal sealed class StringPrinter3 : FSharpFunc<string, FSharpFunc<string, FSharpUnit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, FSharpUnit>> clo2;

      [DebuggerNonUserCode]
      internal StringPrinter3(FSharpFunc<string, FSharpFunc<string, FSharpUnit>> clo2) => this.clo2 = clo2;

      public override FSharpFunc<string, FSharpUnit> Invoke(string arg20)
      {
        FSharpFunc<string, FSharpUnit> fsFunc = this.clo2.Invoke(arg20);
        return new Codegen.StringPrinterTail3(fsFunc);
      }
    }

    /// <summary>
    /// Tail stage for printers whose second argument is an int instead of a string. It passes the
    /// int straight to the captured function.
    /// </summary>
    [Serializable]
    internal sealed class IntPrinterTail1 : FSharpFunc<int, FSharpUnit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpUnit> clo3;

      [DebuggerNonUserCode]
      internal IntPrinterTail1(FSharpFunc<int, FSharpUnit> clo3) => this.clo3 = clo3;

      public override FSharpUnit Invoke(int arg30)
      {
        return this.clo3.Invoke(arg30);
      }
    }

    /// <summary>
    /// Curried printer taking a string and then an int. It applies clo2 to the string and returns
    /// an IntPrinterTail1 that waits for the int.
    /// </summary>
    [Serializable]
    internal sealed class IntPrinter1 : FSharpFunc<string, FSharpFunc<int, FSharpUnit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<int, FSharpUnit>> clo2;

      [DebuggerNonUserCode]
      internal IntPrinter1(FSharpFunc<string, FSharpFunc<int, FSharpUnit>> clo2) => this.clo2 = clo2;

      public override FSharpFunc<int, FSharpUnit> Invoke(string arg20)
      {
        FSharpFunc<int, FSharpUnit> fsFunc = this.clo2.Invoke(arg20);
        return new Codegen.IntPrinterTail1(fsFunc);
      }
    }

    /// <summary>
    /// Int-forwarding tail paired with IntPrinter2, the same as IntPrinterTail1.
    /// </summary>
    [Serializable]
    internal sealed class IntPrinterTail2 : FSharpFunc<int, FSharpUnit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpUnit> clo3;

      [DebuggerNonUserCode]
      internal IntPrinterTail2(FSharpFunc<int, FSharpUnit> clo3) => this.clo3 = clo3;

      public override FSharpUnit Invoke(int arg30)
      {
        return this.clo3.Invoke(arg30);
      }
    }

    /// <summary>
    /// Same string-then-int curried shape as IntPrinter1, returning an IntPrinterTail2.
    /// </summary>
    [Serializable]
    internal sealed class IntPrinter2 : FSharpFunc<string, FSharpFunc<int, FSharpUnit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<int, FSharpUnit>> clo2;

      [DebuggerNonUserCode]
      internal IntPrinter2(FSharpFunc<string, FSharpFunc<int, FSharpUnit>> clo2) => this.clo2 = clo2;

      public override FSharpFunc<int, FSharpUnit> Invoke(string arg20)
      {
        FSharpFunc<int, FSharpUnit> fsFunc = this.clo2.Invoke(arg20);
        return new Codegen.IntPrinterTail2(fsFunc);
      }
    }

    [Serializable]
    internal sealed class NonCallbackArgument : FSharpFunc<Argument, bool>
    {
      [DebuggerNonUserCode]
      internal NonCallbackArgument()
      {
      }

      /// <summary>
      /// Selects the ordinary arguments by excluding the one marked IsResult. ArgumentExpression
      /// renders that result argument as a callback lambda rather than as an arg_ variable.
      /// </summary>
      public override bool Invoke(Argument a) => !a.IsResult;

      internal static readonly Codegen.NonCallbackArgument Instance = new Codegen.NonCallbackArgument();
    }

    /// <summary>
    /// Forwarding tail paired with StringPrinter4.
    /// </summary>
    [Serializable]
    internal sealed class StringPrinterTail4 : FSharpFunc<string, FSharpUnit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpUnit> clo3;

      [DebuggerNonUserCode]
      internal StringPrinterTail4(FSharpFunc<string, FSharpUnit> clo3) => this.clo3 = clo3;

      public override FSharpUnit Invoke(string arg30)
      {
        return this.clo3.Invoke(arg30);
      }
    }

    /// <summary>
    /// Two-string curried printer that returns a StringPrinterTail4.
    /// </summary>
    [Serializable]
    internal sealed class StringPrinter4 : FSharpFunc<string, FSharpFunc<string, FSharpUnit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, FSharpUnit>> clo2;

      [DebuggerNonUserCode]
      internal StringPrinter4(FSharpFunc<string, FSharpFunc<string, FSharpUnit>> clo2) => this.clo2 = clo2;

      public override FSharpFunc<string, FSharpUnit> Invoke(string arg20)
      {
        FSharpFunc<string, FSharpUnit> fsFunc = this.clo2.Invoke(arg20);
        return new Codegen.StringPrinterTail4(fsFunc);
      }
    }

    /// <summary>
    /// Turns one argument into the C# expression text written at a call site. A result argument
    /// becomes a lambda; any other argument becomes a variable reference.
    /// </summary>
    [Serializable]
    internal sealed class ArgumentExpression : FSharpFunc<Argument, string>
    {
      /// <summary>
      /// Passed unchanged to serialize_val whenever a result value must be serialized.
      /// </summary>
      public Env env;

      [DebuggerNonUserCode]
      internal ArgumentExpression(Env env) => this.env = env;

      public override string Invoke(Argument arg)
      {
        // The result argument does not name a variable. Instead it gets a lambda that receives a
        // result and hands cb_result a Result<byte[]>.
        if (arg.IsResult)
        {
          StringBuilder b = new StringBuilder();
          FSharpOption<Type> resultType = arg.ResultType;
          // An F# option that is None is represented as null, so this branch runs only when a
          // result type exists and its value must be serialized.
          if (resultType != null)
          {
            FSharpOption<Type> fsOption = resultType;
            Type t = fsOption.Value;
            CodegenUtils.bprintfn<FSharpUnit>(b, new Microsoft.FSharp.Core.PrintfFormat<FSharpUnit, StringBuilder, FSharpUnit, FSharpUnit, FSharpUnit>("result => {"));
            CodegenUtils.bprintfn<FSharpUnit>(b, new Microsoft.FSharp.Core.PrintfFormat<FSharpUnit, StringBuilder, FSharpUnit, FSharpUnit, FSharpUnit>("                    if (result.IsSuccess) {"));
            CodegenUtils.bprintfn<FSharpUnit>(b, new Microsoft.FSharp.Core.PrintfFormat<FSharpUnit, StringBuilder, FSharpUnit, FSharpUnit, FSharpUnit>("                        using (var ms = new MemoryStream()) {"));
            // The serialization code produced by serialize_val writes result.Value into the stream
            // ms. It is passed through CodegenUtils.indent with 6 before being inserted after the
            // line's own leading spaces. It must sit inside the using block so that ms still
            // exists when ms.ToArray() is read on the next line.
            CodegenUtils.bprintfn<FSharpFunc<string, FSharpUnit>>(b, new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, FSharpUnit>, StringBuilder, FSharpUnit, FSharpUnit, string>("                            %s")).Invoke(CodegenUtils.indent(6, Codegen.serialize_val(this.env, t, false, "result.Value", "ms")));
            // The bytes are taken only after serialization has finished, so cb_result receives the
            // complete buffer.
            CodegenUtils.bprintfn<FSharpUnit>(b, new Microsoft.FSharp.Core.PrintfFormat<FSharpUnit, StringBuilder, FSharpUnit, FSharpUnit, FSharpUnit>("                            cb_result(new Result<byte[]>(ms.ToArray()));"));
            CodegenUtils.bprintfn<FSharpUnit>(b, new Microsoft.FSharp.Core.PrintfFormat<FSharpUnit, StringBuilder, FSharpUnit, FSharpUnit, FSharpUnit>("                        }"));
            CodegenUtils.bprintfn<FSharpUnit>(b, new Microsoft.FSharp.Core.PrintfFormat<FSharpUnit, StringBuilder, FSharpUnit, FSharpUnit, FSharpUnit>("                    } else {"));
            // On failure nothing is serialized. The incoming result is wrapped in a new
            // Result<byte[]> and passed on, so the failure still reaches cb_result even though the
            // value type differs.
            CodegenUtils.bprintfn<FSharpUnit>(b, new Microsoft.FSharp.Core.PrintfFormat<FSharpUnit, StringBuilder, FSharpUnit, FSharpUnit, FSharpUnit>("                        cb_result(new Result<byte[]>(result));"));
            CodegenUtils.bprintfn<FSharpUnit>(b, new Microsoft.FSharp.Core.PrintfFormat<FSharpUnit, StringBuilder, FSharpUnit, FSharpUnit, FSharpUnit>("                    }"));
            CodegenUtils.bprintfn<FSharpUnit>(b, new Microsoft.FSharp.Core.PrintfFormat<FSharpUnit, StringBuilder, FSharpUnit, FSharpUnit, FSharpUnit>("                }"));
          }
          else
          {
            // There is no result type, so there is no value to serialize. A success reports
            // RemotingUtils.EmptyBytes, and a failure is passed on exactly as in the branch above.
            CodegenUtils.bprintfn<FSharpUnit>(b, new Microsoft.FSharp.Core.PrintfFormat<FSharpUnit, StringBuilder, FSharpUnit, FSharpUnit, FSharpUnit>("result => {"));
            CodegenUtils.bprintfn<FSharpUnit>(b, new Microsoft.FSharp.Core.PrintfFormat<FSharpUnit, StringBuilder, FSharpUnit, FSharpUnit, FSharpUnit>("                    if (result.IsSuccess) {"));
            CodegenUtils.bprintfn<FSharpUnit>(b, new Microsoft.FSharp.Core.PrintfFormat<FSharpUnit, StringBuilder, FSharpUnit, FSharpUnit, FSharpUnit>("                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));"));
            CodegenUtils.bprintfn<FSharpUnit>(b, new Microsoft.FSharp.Core.PrintfFormat<FSharpUnit, StringBuilder, FSharpUnit, FSharpUnit, FSharpUnit>("                    } else {"));
            CodegenUtils.bprintfn<FSharpUnit>(b, new Microsoft.FSharp.Core.PrintfFormat<FSharpUnit, StringBuilder, FSharpUnit, FSharpUnit, FSharpUnit>("                        cb_result(new Result<byte[]>(result));"));
            CodegenUtils.bprintfn<FSharpUnit>(b, new Microsoft.FSharp.Core.PrintfFormat<FSharpUnit, StringBuilder, FSharpUnit, FSharpUnit, FSharpUnit>("                    }"));
            CodegenUtils.bprintfn<FSharpUnit>(b, new Microsoft.FSharp.Core.PrintfFormat<FSharpUnit, StringBuilder, FSharpUnit, FSharpUnit, FSharpUnit>("                }"));
          }
          // Returns the whole lambda as one multi-line string whose first line, "result => {", has
          // no leading spaces.
          return b.ToString();
        }
        // An ordinary argument becomes a reference to a variable with the prefix arg_. For
        // example, an argument named id yields "arg_id".
        return PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, string>, FSharpUnit, string, string, string>("arg_%s")).Invoke(arg.Name);
      }
    }

    /// <summary>
    /// Forwarding tail paired with StringPrinter5.
    /// </summary>
    [Serializable]
    internal sealed class StringPrinterTail5 : FSharpFunc<string, FSharpUnit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpUnit> clo3;

      [DebuggerNonUserCode]
      internal StringPrinterTail5(FSharpFunc<string, FSharpUnit> clo3) => this.clo3 = clo3;

      public override FSharpUnit Invoke(string arg30)
      {
        return this.clo3.Invoke(arg30);
      }
    }

    /// <summary>
    /// Two-string curried printer that returns a StringPrinterTail5.
    /// </summary>
    [Serializable]
    internal sealed class StringPrinter5 : FSharpFunc<string, FSharpFunc<string, FSharpUnit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, FSharpUnit>> clo2;

      [DebuggerNonUserCode]
      internal StringPrinter5(FSharpFunc<string, FSharpFunc<string, FSharpUnit>> clo2) => this.clo2 = clo2;

      public override FSharpFunc<string, FSharpUnit> Invoke(string arg20)
      {
        FSharpFunc<string, FSharpUnit> fsFunc = this.clo2.Invoke(arg20);
        return new Codegen.StringPrinterTail5(fsFunc);
      }
    }

    /// <summary>
    /// Tail stage of a string formatter. It returns the captured function's string result instead
    /// of unit, so the text is handed back to the caller rather than written out.
    /// </summary>
    [Serializable]
    internal sealed class StringFormatterTail1 : FSharpFunc<string, string>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> clo2;

      [DebuggerNonUserCode]
      internal StringFormatterTail1(FSharpFunc<string, string> clo2) => this.clo2 = clo2;

      public override string Invoke(string arg20)
      {
        return this.clo2.Invoke(arg20);
      }
    }

    /// <summary>
    /// First stage of a curried formatter taking two strings and returning a string. It applies
    /// clo1 to the first string and wraps the rest in StringFormatterTail1.
    /// </summary>
    [Serializable]
    internal sealed class StringFormatter1 : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> clo1;

      [DebuggerNonUserCode]
      internal StringFormatter1(FSharpFunc<string, FSharpFunc<string, string>> clo1) => this.clo1 = clo1;

      public override FSharpFunc<string, string> Invoke(string arg10)
      {
        FSharpFunc<string, string> fsharpFunc = this.clo1.Invoke(arg10);
        return new Codegen.StringFormatterTail1(fsharpFunc);
      }
    }

    [Serializable]
    internal sealed class PropertyNameMapper : FSharpFunc<Property, string>
    {
      [DebuggerNonUserCode]
      internal PropertyNameMapper()
      {
      }

      /// <summary>
      /// Wraps Codegen.rn as an FSharpFunc so it can be passed wherever a Property-to-string
      /// function is expected. Its output is whatever rn returns.
      /// </summary>
      public override string Invoke(Property prop) => Codegen.rn(prop);

      internal static readonly Codegen.PropertyNameMapper Instance = new Codegen.PropertyNameMapper();
    }

    /// <summary>
    /// Forwarding tail paired with StringFormatter2, the same as StringFormatterTail1.
    /// </summary>
    [Serializable]
    internal sealed class StringFormatterTail2 : FSharpFunc<string, string>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> clo2;

      [DebuggerNonUserCode]
      internal StringFormatterTail2(FSharpFunc<string, string> clo2) => this.clo2 = clo2;

      public override string Invoke(string arg20)
      {
        return this.clo2.Invoke(arg20);
      }
    }

    /// <summary>
    /// Same two-string formatter shape as StringFormatter1, returning a StringFormatterTail2.
    /// </summary>
    [Serializable]
    internal sealed class StringFormatter2 : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> clo1;

      [DebuggerNonUserCode]
      internal StringFormatter2(FSharpFunc<string, FSharpFunc<string, string>> clo1) => this.clo1 = clo1;

      public override FSharpFunc<string, string> Invoke(string arg10)
      {
        FSharpFunc<string, string> fsharpFunc = this.clo1.Invoke(arg10);
        return new Codegen.StringFormatterTail2(fsharpFunc);
      }
    }

    /// <summary>
    /// Forwarding tail that passes its string to clo5 and returns that function's unit result.
    /// </summary>
    [Serializable]
    internal sealed class StringPrinterTail6 : FSharpFunc<string, FSharpUnit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpUnit> clo5;

      [DebuggerNonUserCode]
      internal StringPrinterTail6(FSharpFunc<string, FSharpUnit> clo5) => this.clo5 = clo5;

      public override FSharpUnit Invoke(string arg50)
      {
        return this.clo5.Invoke(arg50);
      }
    }
  }
}
