/*
 * Builds C# source text that reads one value of a given runtime Type from a buffer and stores it
 * in a named target. deserialize_val picks a branch by type. Scalars, their nullable forms, enums
 * and messages become one RemotingUtils read call. Custom types go through CustomValues. Nullable,
 * pair, tuple, dictionary, list and set types become braced blocks that call deserialize_val again
 * for each inner type. Anything else falls back to _cx.GetObject. Every emitted read passes
 * posexpr by ref, so reads must run in the emitted order to track the shared position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.FSharp.Collections;

namespace Eldelin.Broker.Remoting
{
    public static partial class Codegen
    {
        /// <summary>
        /// The three string arguments are spliced into the output unchanged. assignto must name
        /// something assignable, and posexpr must be valid as a ref argument. The result is either
        /// a single statement or a braced block, so it can be placed wherever a statement is
        /// allowed.
        /// </summary>
        public static string deserialize_val(Reflection.Env env, Type typ, string assignto, string bufexpr, string posexpr)
        {
            // Exact type matches come first. For example, int with assignto "x", bufexpr "buf" and
            // posexpr "pos" gives "x = RemotingUtils.ReadInteger(buf, ref pos);".
            if (typ == typeof(int))
                return $"{assignto} = RemotingUtils.ReadInteger({bufexpr}, ref {posexpr});";
            if (typ == typeof(long))
                return $"{assignto} = RemotingUtils.ReadLong({bufexpr}, ref {posexpr});";
            if (typ == typeof(bool))
                return $"{assignto} = RemotingUtils.ReadBoolean({bufexpr}, ref {posexpr});";
            if (typ == typeof(Guid))
                return $"{assignto} = RemotingUtils.ReadGuid({bufexpr}, ref {posexpr});";
            if (typ == typeof(Sooid))
                return $"{assignto} = RemotingUtils.ReadSooid({bufexpr}, ref {posexpr});";
            if (typ == typeof(double))
                return $"{assignto} = RemotingUtils.ReadDouble({bufexpr}, ref {posexpr});";
            if (typ == typeof(float))
                return $"{assignto} = RemotingUtils.ReadFloat({bufexpr}, ref {posexpr});";
            if (typ == typeof(char))
                return $"{assignto} = RemotingUtils.ReadChar({bufexpr}, ref {posexpr});";
            if (typ == typeof(string))
                return $"{assignto} = RemotingUtils.ReadString({bufexpr}, ref {posexpr});";
            if (typ == typeof(byte[]))
                return $"{assignto} = RemotingUtils.ReadByteArray({bufexpr}, ref {posexpr});";
            if (typ == typeof(DateTime))
                return $"{assignto} = RemotingUtils.ReadDateTime({bufexpr}, ref {posexpr});";
            // Enums are read as an integer and cast to the formatted enum type. IsEnum is false
            // for a nullable enum, so nullable enums fall through to the branch further down.
            if (typ.IsEnum)
                return $"{assignto} = ({CodegenUtils.format_cstype(typ)})RemotingUtils.ReadInteger({bufexpr}, ref {posexpr});";
            // These nullable scalars are matched before the generic Nullable<> branch. They get
            // dedicated optional readers and never the length-prefix-plus-flag layout emitted
            // there.
            if (typ == typeof(int?))
                return $"{assignto} = RemotingUtils.ReadOptionalInteger({bufexpr}, ref {posexpr});";
            if (typ == typeof(long?))
                return $"{assignto} = RemotingUtils.ReadOptionalLong({bufexpr}, ref {posexpr});";
            if (typ == typeof(bool?))
                return $"{assignto} = RemotingUtils.ReadOptionalBoolean({bufexpr}, ref {posexpr});";
            if (typ == typeof(Guid?))
                return $"{assignto} = RemotingUtils.ReadOptionalGuid({bufexpr}, ref {posexpr});";
            if (typ == typeof(Sooid?))
                return $"{assignto} = RemotingUtils.ReadOptionalSooid({bufexpr}, ref {posexpr});";
            if (typ == typeof(double?))
                return $"{assignto} = RemotingUtils.ReadOptionalDouble({bufexpr}, ref {posexpr});";
            if (typ == typeof(float?))
                return $"{assignto} = RemotingUtils.ReadOptionalFloat({bufexpr}, ref {posexpr});";
            if (typ == typeof(char?))
                return $"{assignto} = RemotingUtils.ReadOptionalChar({bufexpr}, ref {posexpr});";
            if (typ == typeof(DateTime?))
                return $"{assignto} = RemotingUtils.ReadOptionalDateTime({bufexpr}, ref {posexpr});";
            // Any type assignable to IMessage is read with ReadMessage, and the result is cast
            // back to the declared type.
            if (typeof(global::Messaging.IMessage).IsAssignableFrom(typ))
                return $"{assignto} = ({CodegenUtils.format_cstype(typ)})RemotingUtils.ReadMessage({bufexpr}, ref {posexpr});";
            // Checked before the Nullable<> and collection branches, so a type listed in env.custom_types is
            // always read through its custom value reader even when it is also generic.
            if (env.custom_types.ContainsKey(typ))
            {
                // The custom reader for typ is looked up in env.custom_types and used in the
                // emitted call.
                var sb = new StringBuilder();
                var ctyp = env.custom_types[typ];
                // The leading integer is read and discarded, so the position moves past it before
                // the custom reader starts.
                sb.bprintfn("RemotingUtils.ReadInteger({0}, ref {1});     // skip length prefix", bufexpr, posexpr);
                // The CustomValues member name comes from the formatted custom type. '.' becomes
                // '_', and '<', '>' and ", " each become "__". For example, "A.B<C, D>" becomes
                // "A_B__C__D__".
                sb.bprintfn("{0} = ((ICustomValue<{1}>)CustomValues.{2}).Read({3}, ref {4});", 
                    assignto, CodegenUtils.format_cstype(typ), CodegenUtils.format_cstype(ctyp).Replace(".", "_").Replace("<", 
                        "__").Replace(">", "__").Replace(", ", "__"), bufexpr, posexpr);
                return sb.ToString();
            }
            // A nullable enum uses the optional-integer reader with no length prefix or flag. The
            // braces keep the ival local from clashing with sibling blocks.
            if (typ.IsGenericType && typ.GetGenericTypeDefinition() == typeof(Nullable<>) && typ.GetGenericArguments()[0].IsEnum)
            {
                var sb = new StringBuilder();
                sb.bprintfn("{");
                sb.bprintfn("    var ival = ({0})RemotingUtils.ReadOptionalInteger({1}, ref {2});", CodegenUtils.format_cstype(typ), bufexpr, posexpr);
                // When no integer was present, assignto gets a null of the nullable enum type;
                // otherwise it gets the value cast to that type.
                sb.bprintfn("    {0} = ival.HasValue ? ({1})ival.Value : ({1})null;", assignto, CodegenUtils.format_cstype(typ));
                sb.Append("}");
                return sb.ToString();
            }
            // Other nullable types, such as a nullable struct, are written as a skipped length
            // integer, then a boolean flag, then the inner value only when the flag is true.
            if (typ.IsGenericType && typ.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                var sb = new StringBuilder();
                var otyp = typ.GetGenericArguments()[0];
                sb.bprintfn("{");
                sb.bprintfn("    RemotingUtils.ReadInteger({0}, ref {1}); // skip length prefix", bufexpr, posexpr);
                // The flag must be read before the inner value, because the inner read exists in
                // the stream only when the flag is true.
                sb.bprintfn("    var hasvalue = RemotingUtils.ReadBoolean({0}, ref {1});", bufexpr, posexpr);
                sb.bprintfn("    if (hasvalue) {");
                // Recursion on the inner type writes straight into assignto; an absent value is
                // stored as null.
                sb.bprintfn("        {0}", CodegenUtils.indent(2, deserialize_val(env, otyp, assignto, bufexpr, posexpr)));
                sb.bprintfn("    } else {");
                sb.bprintfn("        {0} = null;", assignto);
                sb.bprintfn("    }");
                sb.Append("}");
                return sb.ToString();
            }
            // The key is read before the value, matching their order in the stream. Both
            // temporaries are declared inside the braces, so they go out of scope after the pair
            // is built.
            if (typ.IsKeyValuePair())
            {
                var typargs = typ.GetGenericArguments();
                var kty = typargs[0];
                var vty = typargs[1];
                var sb = new StringBuilder();
                sb.bprintfn("{");
                sb.bprintfn("    RemotingUtils.ReadInteger({0}, ref {1}); // skip length prefix", bufexpr, posexpr);
                sb.bprintfn("    {0} key;", CodegenUtils.format_cstype(kty));
                sb.bprintfn("    {0} value;", CodegenUtils.format_cstype(vty));
                sb.bprintfn("    {0}", CodegenUtils.indent(1, deserialize_val(env, kty, "key", bufexpr, posexpr)));
                sb.bprintfn("    {0}", CodegenUtils.indent(1, deserialize_val(env, vty, "value", bufexpr, posexpr)));
                sb.bprintfn("    {0} = new KeyValuePair<{1},{2}>(key, value);", assignto, CodegenUtils.format_cstype(kty), CodegenUtils.format_cstype(vty));
                sb.Append("}");
                return sb.ToString();
            }
            // Only the first two generic arguments are read, as item1 then item2, and the result
            // is built with Tuple.Create.
            if (typ.IsTupleType())
            {
                var typargs = typ.GetGenericArguments();
                var kty = typargs[0];
                var vty = typargs[1];
                var sb = new StringBuilder();
                sb.bprintfn("{");
                sb.bprintfn("    RemotingUtils.ReadInteger({0}, ref {1}); // skip length prefix", bufexpr, posexpr);
                sb.bprintfn("    {0} item1;", CodegenUtils.format_cstype(kty));
                sb.bprintfn("    {0} item2;", CodegenUtils.format_cstype(vty));
                sb.bprintfn("    {0}", CodegenUtils.indent(1, deserialize_val(env, kty, "item1", bufexpr, posexpr)));
                sb.bprintfn("    {0}", CodegenUtils.indent(1, deserialize_val(env, vty, "item2", bufexpr, posexpr)));
                sb.bprintfn("    {0} = Tuple.Create(item1, item2);", assignto);
                sb.Append("}");
                return sb.ToString();
            }
            // After the skipped length prefix comes an element count, followed by that many
            // key-value pairs. A count of zero leaves assignto as an empty dictionary.
            if (typ.IsDictionaryType())
            {
                var typargs = typ.GetGenericArguments();
                var kty = typargs[0];
                var vty = typargs[1];
                var sb = new StringBuilder();
                sb.bprintfn("{");
                sb.bprintfn("    RemotingUtils.ReadInteger({0}, ref {1}); // skip length prefix", bufexpr, posexpr);
                var varx = CodegenUtils.unique_name();
                var varkey = CodegenUtils.unique_name();
                var varvalue = CodegenUtils.unique_name();
                var varlen = CodegenUtils.unique_name();
                // The count is read before the dictionary is created, so the loop bound is fixed
                // before any entry is read.
                sb.bprintfn("    var {0} = RemotingUtils.ReadInteger({1}, ref {2});", varlen, bufexpr, posexpr);
                sb.bprintfn("    {0} = new Dictionary<{1},{2}>();", assignto, CodegenUtils.format_cstype(kty), CodegenUtils.format_cstype(vty));
                // The loop variable, key and value use fresh names from unique_name, as lists and
                // sets do, so nested dictionaries do not emit clashing declarations.
                sb.bprintfn("    for (int {0} = 0; {0} < {1}; {0}++) {{", varx, varlen);
                sb.bprintfn("        {0} {1};", CodegenUtils.format_cstype(kty), varkey);
                sb.bprintfn("        {0} {1};", CodegenUtils.format_cstype(vty), varvalue);
                sb.bprintfn("        {0}", CodegenUtils.indent(2, deserialize_val(env, kty, varkey, bufexpr, posexpr)));
                sb.bprintfn("        {0}", CodegenUtils.indent(2, deserialize_val(env, vty, varvalue, bufexpr, posexpr)));
                // Entries are added with Dictionary.Add, which throws if the stream contains a
                // repeated key.
                sb.bprintfn("        {0}.Add({1}, {2});", assignto, varkey, varvalue);
                sb.bprintfn("    }");
                sb.Append("}");
                return sb.ToString();
            }
            // Lists use the same layout as dictionaries: a skipped length integer, a count, then
            // the elements, appended in stream order.
            if (typ.IsListType())
            {
                var typargs = typ.GetGenericArguments();
                var ty = typargs[0];
                var sb = new StringBuilder();
                var varx = CodegenUtils.unique_name();
                var varelem = CodegenUtils.unique_name();
                var varlen = CodegenUtils.unique_name();
                sb.bprintfn("{");
                sb.bprintfn("    RemotingUtils.ReadInteger({0}, ref {1}); // skip length prefix", bufexpr, posexpr);
                sb.bprintfn("    var {0} = RemotingUtils.ReadInteger({1}, ref {2});", varlen, bufexpr, posexpr);
                sb.bprintfn("    {0} = new List<{1}>();", assignto, CodegenUtils.format_cstype(ty));
                sb.bprintfn("    for (int {0} = 0; {0} < {1}; {0}++) {{", varx, varlen);
                sb.bprintfn("        {0} {1};", CodegenUtils.format_cstype(ty), varelem);
                sb.bprintfn("        {0}", CodegenUtils.indent(2, deserialize_val(env, ty, varelem, bufexpr, posexpr)));
                sb.bprintfn("        {0}.Add({1});", assignto, varelem);
                sb.bprintfn("    }");
                sb.Append("}");
                return sb.ToString();
            }
            // Set elements are collected into a temporary list with the same count-then-elements
            // layout.
            if (typ.IsSooSetType())
            {
                var typargs = typ.GetGenericArguments();
                var ty = typargs[0];
                var sb = new StringBuilder();
                var varx = CodegenUtils.unique_name();
                var varelem = CodegenUtils.unique_name();
                var varlen = CodegenUtils.unique_name();
                sb.bprintfn("{");
                sb.bprintfn("    RemotingUtils.ReadInteger({0}, ref {1}); // skip length prefix", bufexpr, posexpr);
                sb.bprintfn("    var {0} = RemotingUtils.ReadInteger({1}, ref {2});", varlen, bufexpr, posexpr);
                // The temporary list also gets a fresh name, so sets can nest inside sets.
                var vartmp = CodegenUtils.unique_name();
                sb.bprintfn("    var {0} = new List<{1}>();", vartmp, CodegenUtils.format_cstype(ty));
                sb.bprintfn("    for (int {0} = 0; {0} < {1}; {0}++) {{", varx, varlen);
                sb.bprintfn("        {0} {1};", CodegenUtils.format_cstype(ty), varelem);
                sb.bprintfn("        {0}", CodegenUtils.indent(2, deserialize_val(env, ty, varelem, bufexpr, posexpr)));
                sb.bprintfn("        {0}.Add({1});", vartmp, varelem);
                sb.bprintfn("    }");
                // The temporary list is assigned to assignto only after every element has been
                // read.
                sb.bprintfn("    {0} = {1};", assignto, vartmp);
                sb.Append("}");
                return sb.ToString();
            }
            // Otherwise treat it as an object
            return $"{assignto} = ({CodegenUtils.format_cstype(typ)})_cx.GetObject({bufexpr}, ref {posexpr});";
        }
    }
}
