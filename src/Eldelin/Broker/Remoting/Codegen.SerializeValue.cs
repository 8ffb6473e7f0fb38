/*
 * Builds C# source text that writes one value of a given .NET type to a stream, for the writer
 * side of generated remoting code. serialize_val receives the value and the stream as expression
 * strings and tests the type against an ordered chain of checks. The first check that matches
 * returns the code, so the order of the branches decides which encoding a type gets. Simple types
 * map to a single RemotingUtils call. Pairs, tuples, nullables, custom values and sequences become
 * a braced block inside BeginLengthPrefix/EndLengthPrefix and recurse on their parts. Any type no
 * branch claims falls back to a PutObject call on _cx.
 */
using System;
using System.Text;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

using Format1 = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>;
using Format2 = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>, Microsoft.FSharp.Core.Unit, string, string, System.Tuple<string, string>>;
using Format3 = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>>, Microsoft.FSharp.Core.Unit, string, string, System.Tuple<string, string, string>>;
using BuilderFormat0 = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>;
using BuilderFormat1 = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>;
using BuilderFormat2 = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, System.Tuple<string, string>>;
using BuilderFormat4 = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>>>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, System.Tuple<string, string, string, string>>;

namespace Eldelin.Broker.Remoting {
public static partial class Codegen {
    /* Call from the writer side. */

    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1 })]
    public static string serialize_val(
        Reflection.Env env, Type typ, bool inlineval,
        string valexpr, string streamexpr)
    {
        // Each verify helper returns an F# option, and None arrives in C# as null, so a non-null
        // result means the type matched. For example, an int with valexpr "msg.Id" and streamexpr
        // "w" returns the single statement "RemotingUtils.WriteInteger(msg.Id, w);".
        if (CodegenUtils.verifyInt(typ) != null) {
            // PrintFormatToStringThen with a two-hole format returns a curried function, and each
            // Invoke fills the next %s from left to right. The value expression must therefore be
            // supplied before the stream expression.
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteInteger(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        if (CodegenUtils.verifyLong(typ) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteLong(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        if (CodegenUtils.verifyBool(typ) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteBoolean(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        if (CodegenUtils.verifyGuid(typ) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteGuid(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        if (CodegenUtils.verifySooid(typ) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteSooid(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        if (CodegenUtils.verifyDouble(typ) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteDouble(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        if (CodegenUtils.verifyFloat(typ) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteFloat(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        if (CodegenUtils.verifyChar(typ) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteChar(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        if (CodegenUtils.verifyString(typ) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteString(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        // Byte arrays are claimed here, ahead of every sequence branch further down, so they are
        // always written by one WriteByteArray call rather than element by element.
        if (CodegenUtils.verifyByteArray(typ) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteByteArray(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        if (CodegenUtils.verifyDateTime(typ) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteDateTime(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        // An enum is written as its value cast to int, so on the wire it is indistinguishable from
        // a plain integer. An enum whose values do not fit in int would depend on the cast's
        // behaviour.
        if (typ.IsEnum) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteInteger((int)%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }

        // Each of the following nullable checks calls verifyNullable again on the same type and
        // tests the inner type against one primitive. A Nullable whose inner type matches none of
        // these eight kinds or an enum skips to the generic nullable block further down.
        FSharpOption<Type> optionalInteger = CodegenUtils.verifyNullable(typ);
        if (optionalInteger != null && CodegenUtils.verifyInt(optionalInteger.Value) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteOptionalInteger(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        FSharpOption<Type> optionalLong = CodegenUtils.verifyNullable(typ);
        if (optionalLong != null && CodegenUtils.verifyLong(optionalLong.Value) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteOptionalLong(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        FSharpOption<Type> optionalBoolean = CodegenUtils.verifyNullable(typ);
        if (optionalBoolean != null && CodegenUtils.verifyBool(optionalBoolean.Value) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteOptionalBoolean(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        FSharpOption<Type> optionalGuid = CodegenUtils.verifyNullable(typ);
        if (optionalGuid != null && CodegenUtils.verifyGuid(optionalGuid.Value) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteOptionalGuid(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        FSharpOption<Type> optionalSooid = CodegenUtils.verifyNullable(typ);
        if (optionalSooid != null && CodegenUtils.verifySooid(optionalSooid.Value) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteOptionalSooid(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        FSharpOption<Type> optionalDouble = CodegenUtils.verifyNullable(typ);
        if (optionalDouble != null && CodegenUtils.verifyDouble(optionalDouble.Value) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteOptionalDouble(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        FSharpOption<Type> optionalFloat = CodegenUtils.verifyNullable(typ);
        if (optionalFloat != null && CodegenUtils.verifyFloat(optionalFloat.Value) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteOptionalFloat(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        FSharpOption<Type> optionalChar = CodegenUtils.verifyNullable(typ);
        if (optionalChar != null && CodegenUtils.verifyChar(optionalChar.Value) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteOptionalChar(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        FSharpOption<Type> optionalDateTime = CodegenUtils.verifyNullable(typ);
        if (optionalDateTime != null && CodegenUtils.verifyDateTime(optionalDateTime.Value) != null) {
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteOptionalDateTime(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }
        // A nullable enum cannot be handed to WriteOptionalInteger directly, so the generated
        // expression converts it to int? first. The value expression is inserted twice. For
        // example, valexpr "x.Color" and stream "s" give
        // "RemotingUtils.WriteOptionalInteger(x.Color.HasValue ? (int?)x.Color.Value : (int?)null,
        // s);".
        FSharpOption<Type> optionalEnum = CodegenUtils.verifyNullable(typ);
        if (optionalEnum != null && optionalEnum.Value.IsEnum) {
            return PrintfModule.PrintFormatToStringThen(new Format3("RemotingUtils.WriteOptionalInteger(%s.HasValue ? (int?)%s.Value : (int?)null, %s);")).Invoke(valexpr).Invoke(valexpr).Invoke(streamexpr);
        }

        // Messages are matched before the custom value table, so a message type listed in env.custom_types
        // still uses WriteMessage.
        if (typeof(global::Messaging.IMessage).IsAssignableFrom(typ)) {
            // IsAssignableFrom is true for IMessage itself and for any class or interface that
            // implements it, so all of them take this single call.
            return PrintfModule.PrintFormatToStringThen(new Format2("RemotingUtils.WriteMessage(%s, %s);")).Invoke(valexpr).Invoke(streamexpr);
        }

        // The lookup needs the exact type as the key; a subtype of a listed type does not match.
        // The table maps the value type to a second type whose name picks the CustomValues member
        // that does the writing.
        if (env.custom_types.ContainsKey(typ)) {
            StringBuilder sb = new StringBuilder();
            // The generated block declares a local to hold what BeginLengthPrefix returns. A fresh
            // name keeps this local distinct from any other length variable in an enclosing
            // generated block. C# rejects a nested local that reuses an enclosing local's name.
            string lengthVar = CodegenUtils.unique_name();
            CodegenUtils.bprintfn(sb, new BuilderFormat0("{"));
            // BeginLengthPrefix and EndLengthPrefix must stay paired around the body. The same
            // variable is passed to both, so removing either breaks the framing the reader relies
            // on.
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    var %s = RemotingUtils.BeginLengthPrefix(%s);")).Invoke(lengthVar).Invoke(streamexpr);
            string valueTypeName = CodegenUtils.format_cstype(typ);
            Type customType = env.custom_types[typ];
            // The custom type's C# name is turned into an identifier by replacing "." with "_" and
            // "<", ">" and ", " with "__". If format_cstype gives "Foo.Bar<int, string>", the
            // member becomes CustomValues.Foo_Bar__int__string__. The generated code compiles only
            // if CustomValues has a member of exactly that name.
            CodegenUtils.bprintfn(sb, new BuilderFormat4("    ((ICustomValue<%s>)CustomValues.%s).WriteTo(%s, %s);"))
                .Invoke(valueTypeName)
                .Invoke(CodegenUtils.format_cstype(customType).Replace(".", "_").Replace("<", "__").Replace(">", "__").Replace(", ", "__"))
                .Invoke(valexpr)
                .Invoke(streamexpr);
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    RemotingUtils.EndLengthPrefix(%s, %s);")).Invoke(streamexpr).Invoke(lengthVar);
            CodegenUtils.bprintfn(sb, new BuilderFormat0("}"));
            return sb.ToString();
        }

        // This branch writes the key and then the value inside one length prefix and adds no
        // count. Recursive calls pass inlineval as false, so only the outermost value's flag ever
        // reaches a PutObject fallback.
        FSharpOption<Tuple<Type, Type>> keyValueTypes = CodegenUtils.verifyKeyValueType(typ);
        if (keyValueTypes != null) {
            Type keyType = keyValueTypes.Value.Item1;
            Type valueType = keyValueTypes.Value.Item2;
            StringBuilder sb = new StringBuilder();
            string lengthVar = CodegenUtils.unique_name();
            CodegenUtils.bprintfn(sb, new BuilderFormat0("{"));
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    var %s = RemotingUtils.BeginLengthPrefix(%s);")).Invoke(lengthVar).Invoke(streamexpr);
            // The nested call's output is placed after four spaces but is not run through indent.
            // Multi-line nested code therefore keeps only its own line breaks.
            CodegenUtils.bprintfn(sb, new BuilderFormat1("    %s")).Invoke(serialize_val(env, keyType, false, PrintfModule.PrintFormatToStringThen(new Format1("%s.Key")).Invoke(valexpr), streamexpr));
            CodegenUtils.bprintfn(sb, new BuilderFormat1("    %s")).Invoke(serialize_val(env, valueType, false, PrintfModule.PrintFormatToStringThen(new Format1("%s.Value")).Invoke(valexpr), streamexpr));
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    RemotingUtils.EndLengthPrefix(%s, %s);")).Invoke(streamexpr).Invoke(lengthVar);
            CodegenUtils.bprintfn(sb, new BuilderFormat0("}"));
            return sb.ToString();
        }

        // Only Item1 and Item2 are written, in that order, so this branch handles exactly the two
        // types that verifyTupleType returns.
        FSharpOption<Tuple<Type, Type>> tupleTypes = CodegenUtils.verifyTupleType(typ);
        if (tupleTypes != null) {
            Type firstType = tupleTypes.Value.Item1;
            Type secondType = tupleTypes.Value.Item2;
            StringBuilder sb = new StringBuilder();
            string lengthVar = CodegenUtils.unique_name();
            CodegenUtils.bprintfn(sb, new BuilderFormat0("{"));
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    var %s = RemotingUtils.BeginLengthPrefix(%s);")).Invoke(lengthVar).Invoke(streamexpr);
            CodegenUtils.bprintfn(sb, new BuilderFormat1("    %s")).Invoke(serialize_val(env, firstType, false, PrintfModule.PrintFormatToStringThen(new Format1("%s.Item1")).Invoke(valexpr), streamexpr));
            CodegenUtils.bprintfn(sb, new BuilderFormat1("    %s")).Invoke(serialize_val(env, secondType, false, PrintfModule.PrintFormatToStringThen(new Format1("%s.Item2")).Invoke(valexpr), streamexpr));
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    RemotingUtils.EndLengthPrefix(%s, %s);")).Invoke(streamexpr).Invoke(lengthVar);
            CodegenUtils.bprintfn(sb, new BuilderFormat0("}"));
            return sb.ToString();
        }

        // This generic nullable form is reached only for inner types that the earlier Optional
        // writers did not claim. It writes a boolean presence flag and writes the inner value only
        // when the flag is true, all inside a length prefix.
        FSharpOption<Type> nullableType = CodegenUtils.verifyNullable(typ);
        if (nullableType != null) {
            Type innerType = nullableType.Value;
            StringBuilder sb = new StringBuilder();
            string lengthVar = CodegenUtils.unique_name();
            CodegenUtils.bprintfn(sb, new BuilderFormat0("{"));
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    var %s = RemotingUtils.BeginLengthPrefix(%s);")).Invoke(lengthVar).Invoke(streamexpr);
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    RemotingUtils.WriteBoolean(%s.HasValue, %s);")).Invoke(valexpr).Invoke(streamexpr);
            CodegenUtils.bprintfn(sb, new BuilderFormat1("    if (%s.HasValue) {")).Invoke(valexpr);
            // indent(1, ...) shifts the nested code's continuation lines one level. The format's
            // leading spaces indent only its first line.
            CodegenUtils.bprintfn(sb, new BuilderFormat1("        %s")).Invoke(CodegenUtils.indent(1, serialize_val(env, innerType, false, PrintfModule.PrintFormatToStringThen(new Format1("%s.Value")).Invoke(valexpr), streamexpr)));
            // This and the other closing braces are appended with PrintFormatToStringBuilder,
            // which adds no line break, unlike bprintfn.
            PrintfModule.PrintFormatToStringBuilder(sb, new BuilderFormat0("    }"));
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    RemotingUtils.EndLengthPrefix(%s, %s);")).Invoke(streamexpr).Invoke(lengthVar);
            PrintfModule.PrintFormatToStringBuilder(sb, new BuilderFormat0("}"));
            return sb.ToString();
        }

        // The generated code reads valexpr.Count as a property and then loops over valexpr,
        // writing each element's Key and Value. The type found by the check must therefore expose
        // Count and yield items with Key and Value members.
        FSharpOption<Tuple<Type, Type>> dictionaryTypes = CodegenUtils.vj(typ);
        if (dictionaryTypes != null) {
            Type keyType = dictionaryTypes.Value.Item1;
            Type valueType = dictionaryTypes.Value.Item2;
            StringBuilder sb = new StringBuilder();
            string lengthVar = CodegenUtils.unique_name();
            CodegenUtils.bprintfn(sb, new BuilderFormat0("{"));
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    var %s = RemotingUtils.BeginLengthPrefix(%s);")).Invoke(lengthVar).Invoke(streamexpr);
            // The element count is written before the elements, so the reader knows how many key
            // and value pairs follow. A value whose Count disagrees with what enumeration yields
            // would desynchronise that count.
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    RemotingUtils.WriteInteger(%s.Count, %s);")).Invoke(valexpr).Invoke(streamexpr);
            string kvVar = CodegenUtils.unique_name();
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    foreach (var %s in %s) {")).Invoke(kvVar).Invoke(valexpr);
            // The loop variable gets a generated name, so the key and value expressions are built
            // from it rather than from valexpr.
            CodegenUtils.bprintfn(sb, new BuilderFormat1("        %s")).Invoke(CodegenUtils.indent(1, serialize_val(env, keyType, false, PrintfModule.PrintFormatToStringThen(new Format1("%s.Key")).Invoke(kvVar), streamexpr)));
            CodegenUtils.bprintfn(sb, new BuilderFormat1("        %s")).Invoke(CodegenUtils.indent(1, serialize_val(env, valueType, false, PrintfModule.PrintFormatToStringThen(new Format1("%s.Value")).Invoke(kvVar), streamexpr)));
            PrintfModule.PrintFormatToStringBuilder(sb, new BuilderFormat0("    }"));
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    RemotingUtils.EndLengthPrefix(%s, %s);")).Invoke(streamexpr).Invoke(lengthVar);
            PrintfModule.PrintFormatToStringBuilder(sb, new BuilderFormat0("}"));
            return sb.ToString();
        }

        // This sequence form counts with a Count() method call rather than a property. If the
        // value's type has no Count method of its own, the generated file compiles only with the
        // System.Linq extension in scope. The count is taken before the foreach, so the sequence
        // is walked for counting and again for writing.
        FSharpOption<Type> enumerableType = CodegenUtils.vh(typ);
        if (enumerableType != null) {
            Type elementType = enumerableType.Value;
            StringBuilder sb = new StringBuilder();
            string lengthVar = CodegenUtils.unique_name();
            // As in the dictionary branch, the element variable gets a generated name, so nested
            // collections do not shadow each other's loop variables.
            string itemVar = CodegenUtils.unique_name();
            CodegenUtils.bprintfn(sb, new BuilderFormat0("{"));
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    var %s = RemotingUtils.BeginLengthPrefix(%s);")).Invoke(lengthVar).Invoke(streamexpr);
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    RemotingUtils.WriteInteger(%s.Count(), %s);")).Invoke(valexpr).Invoke(streamexpr);
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    foreach (var %s in %s) {")).Invoke(itemVar).Invoke(valexpr);
            // The loop variable's generated name is passed as the element's value expression, so
            // each element is serialised by a recursive call for elementType.
            CodegenUtils.bprintfn(sb, new BuilderFormat1("        %s")).Invoke(CodegenUtils.indent(1, serialize_val(env, elementType, false, itemVar, streamexpr)));
            PrintfModule.PrintFormatToStringBuilder(sb, new BuilderFormat0("    }"));
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    RemotingUtils.EndLengthPrefix(%s, %s);")).Invoke(streamexpr).Invoke(lengthVar);
            PrintfModule.PrintFormatToStringBuilder(sb, new BuilderFormat0("}"));
            return sb.ToString();
        }

        // This branch emits the same layout as the previous one but reads Count as a property.
        // When a type would satisfy both checks, the earlier branch is the one that applies.
        FSharpOption<Type> collectionType = CodegenUtils.vi(typ);
        if (collectionType != null) {
            Type elementType = collectionType.Value;
            StringBuilder sb = new StringBuilder();
            string lengthVar = CodegenUtils.unique_name();
            string itemVar = CodegenUtils.unique_name();
            CodegenUtils.bprintfn(sb, new BuilderFormat0("{"));
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    var %s = RemotingUtils.BeginLengthPrefix(%s);")).Invoke(lengthVar).Invoke(streamexpr);
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    RemotingUtils.WriteInteger(%s.Count, %s);")).Invoke(valexpr).Invoke(streamexpr);
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    foreach (var %s in %s) {")).Invoke(itemVar).Invoke(valexpr);
            CodegenUtils.bprintfn(sb, new BuilderFormat1("        %s")).Invoke(CodegenUtils.indent(1, serialize_val(env, elementType, false, itemVar, streamexpr)));
            PrintfModule.PrintFormatToStringBuilder(sb, new BuilderFormat0("    }"));
            CodegenUtils.bprintfn(sb, new BuilderFormat2("    RemotingUtils.EndLengthPrefix(%s, %s);")).Invoke(streamexpr).Invoke(lengthVar);
            PrintfModule.PrintFormatToStringBuilder(sb, new BuilderFormat0("}"));
            return sb.ToString();
        }

        // This is reached only when no branch above matched. inlineval becomes the literal true or
        // false in the generated call. For example, valexpr "v", stream "s" and inlineval true
        // give "_cx.PutObject(v, s, true);".
        return PrintfModule.PrintFormatToStringThen(new Format3("_cx.PutObject(%s, %s, %s);")).Invoke(valexpr).Invoke(streamexpr).Invoke(inlineval ? ("true") : ("false"));
    }

} // Codegen
} // Eldelin.Broker.Remoting
