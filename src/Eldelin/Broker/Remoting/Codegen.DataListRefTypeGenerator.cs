/** Generate the instrumentation for the Remoting host and proxy in C#.
 */

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Eldelin.Broker.Remoting {
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class Codegen {
        /// <summary>
        /// Builds the C# source for one list type that is remoted by reference, and returns it as
        /// three texts: the adapter class, a TypeDescriptor constructor expression, and the proxy
        /// class. The same mangled stem names both classes, so the adapter's Create and Populate,
        /// the descriptor's "new …(cx)" and the proxy's own header all refer to names made from one
        /// string. Nothing is compiled here. A name clash, a missing using, or a mismatch between
        /// serialize_val and deserialize_val only shows up when the generated text is compiled or
        /// run. env is used only for context_type and for the element serializer calls.
        /// </summary>
        [Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        public static Eldelin.Broker.Remoting.Codegen.GenTypeResult
          gen_datalist_reftyp(
             Eldelin.Broker.Remoting.Reflection.Env env,
             Eldelin.Broker.Remoting.Reflection.RefType reftyp) {
            // The generator takes the CLR type from uu and the numeric type id from uv. The id is
            // embedded verbatim in the TypeDescriptor.
            System.Type           type;
            // The type id is an int and is written into the descriptor with %d. Whatever value
            // reftyp carries therefore appears as a literal in the generated source.
            int                   id;

            // Every name and cast below comes from this one CLR type, either in readable form
            // through format_cstype or in mangled form through type_str. The element type is also
            // taken from it.
            type = reftyp.Type;
            // Read once and used only in the descriptor text. The adapter and the proxy never see
            // it.
            id   = reftyp.TypeId;

            // Builds an identifier-safe stem for the generated class names. If format_cstype
            // yields "A.DataList<B.C>", type_str is "A_DataList__B_C__". A "Dictionary<K, V>"
            // style argument list becomes "K__V" because ", " is replaced after "<" and ">". Two
            // distinct types that mangle to the same stem would produce clashing class names.
            var type_str     = CodegenUtils.format_cstype(type).Replace(".", "_").Replace("<", "__").Replace(">", "__").Replace(", ", "__");
            var full_cs_type = CodegenUtils.format_cstype(type);

            // typ goes into positions where C# needs the readable generic name, such as
            // "A.DataList<B.C>". The mangled type_str would not name a real type there.
            var typ = CodegenUtils.format_cstype(type);
            // The adapter class name is the stem with "_Adapter" appended. For the stem
            // "A_DataList__B_C__" this gives "A_DataList__B_C___Adapter", with three underscores,
            // because the stem already ends in two. The same value is used in the class header,
            // the constructor name and the descriptor's "new %s(cx)", so all three always match.
            var adapter = Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<Microsoft.FSharp.Core.FSharpFunc<string, string>>(
                          new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>("%s_Adapter")).Invoke(type_str);
            // The proxy class name is the stem with "_Proxy" appended, for example
            // "A_DataList__B_C___Proxy". It is used in the adapter's Create and its Populate cast,
            // and in the proxy's header, constructor, Copy signature and MemberwiseClone cast.
            // Renaming it in only one place would leave the generated code referring to a class
            // that does not exist.
            var proxy   = Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<Microsoft.FSharp.Core.FSharpFunc<string, string>>(
                          new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>("%s_Proxy")).Invoke(type_str);
            // The list type is assumed to be generic with its element type as the first type
            // argument. A non-generic type makes this index throw at generation time.
            var elem    = type.GetGenericArguments()[0];
            // The readable element type name, for example "B.C" or "int". It fills every List<%s>,
            // every item parameter, the indexer's type, the IEnumerator<%s> return and the local
            // _item declaration in Populate.
            var item    = CodegenUtils.format_cstype(elem);

            // The adapter text implements ITypeAdapter. Create wraps an object id in a new proxy,
            // Populate forwards to the proxy, and Serialize writes the list. Bind and Unbind do
            // nothing here.
            string x;
              {
                // Each of the three blocks uses its own fresh StringBuilder, so the adapter text,
                // the descriptor text and the proxy text never mix. Each block ends by copying its
                // builder into one local: x, by or cs.
                var sb0 = new StringBuilder();
                // The format has one %s, so bprintfn returns a function that still waits for that
                // string. Invoke supplies adapter and writes the line to sb0. Every call in this
                // block follows that pattern, and the number of Invoke calls must match the number
                // of holes.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>("public class %s : ITypeAdapter {")
                  ).Invoke(adapter);
                // The adapter stores the remoting context once and then hands it to every proxy it
                // creates. All proxies made through one adapter therefore share that context.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    readonly IRemotingContext _cx;"));
                // Blank lines exist only to lay out the generated source. Removing them changes
                // nothing a compiler sees.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(""));
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>("    public %s(IRemotingContext cx) {")
                  ).Invoke(adapter);
                // The context is stored unchanged. The adapter itself never reads it except to
                // pass it on in Create.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        _cx = cx;"));
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    }"));
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(""));
                // Create receives the long object id chosen for the remote instance. It returns a
                // new proxy bound to that id rather than a copy of the list's contents.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    public object Create(long oid) {"));
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>("        return new %s(_cx, oid);")
                  ).Invoke(proxy);
                // Closes Create. The proxy returned here is the object that the adapter's Populate
                // later casts back to the proxy type.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    }"));
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(""));
                // pos is passed by ref so that the bytes this list consumes advance the caller's
                // cursor. Whatever is read after the list in r starts at the updated position.
                // initial is forwarded unchanged and chooses between the two branches of the
                // proxy's own Populate.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {"));
                // The adapter's Populate runs on the receiving side, where obj is always a proxy
                // instance it created in Create. That is why it casts to the proxy type, while
                // Serialize casts to the real list type.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>("        var o = (%s)obj;")
                  ).Invoke(proxy);
                // The proxy's Populate does all the decoding. The adapter adds nothing but the
                // cast, which throws InvalidCastException if obj is not this proxy type.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        o.Populate(props, initial, r, ref pos);"));
                // Closes Populate. Serialize below is its mirror image on the other side of the
                // connection.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    }"));
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(""));
                // Serialize writes straight to a Stream and returns nothing. The receiver's
                // Populate reads the same bytes from a byte array, using a position it advances as
                // it goes.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    public void Serialize(object obj, Stream stream) {"));
                // Serialize runs where the real list lives, so obj is the actual full_cs_type
                // instance rather than a proxy.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>("        var o = (%s)obj;")
                  ).Invoke(full_cs_type);
                // The wire format is the element count followed by each element in enumeration
                // order. The generated Populate reads exactly this shape: ReadInteger, then count
                // deserialize_val calls. Any change here has to be mirrored there, and
                // serialize_val and deserialize_val for elem must agree.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        RemotingUtils.WriteInteger(o.Count, stream);"));
                // The enumeration variable is named _item, and that exact string is passed to
                // serialize_val as the value to write. Renaming the loop variable without changing
                // that argument would make the generated code refer to an undefined name.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        foreach (var _item in o) {"));
                // indent(3, ...) shifts the continuation lines of a multi-line snippet to the loop
                // body's depth. The leading spaces in the format string indent only its first
                // line.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>
                    ("            %s"))
                      .Invoke(CodegenUtils.indent(3, serialize_val(env, elem, false, "_item", "stream")));
                Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringBuilder<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        }"));

                // Closes Serialize.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    }"));
                // Separates Serialize from the trivial members that follow.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(""));
                // Bind has an empty body, so binding an instance of this type performs no extra
                // work in the adapter.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    public void Bind(object obj) { }"));
                // Unbind is empty as well. No state is kept per object on the adapter, so there is
                // nothing to release.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    public void Unbind(object obj) { }"));
                // A read-only list exposes no remotely callable methods, so every method id ends
                // in the broker's MissingMethodException.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {"));
                // The emitted message includes the rejected id. A call with method id 7, for
                // example, fails with the text "unknown method id: 7", and cb_result is never
                // invoked.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        throw new Zalsabex.Broker.Remoting.MissingMethodException(\"unknown method id: \" + methodid);"));
                // Closes Call.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    }"));
                // Closes the adapter class. Its text is now complete and is saved on the next
                // line.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("}"));

                // x now holds the whole adapter class as text. It is returned wrapped as Some on
                // the last line.
                x = sb0.ToString();
              }

            // This descriptor text is an expression, not a declaration. It refers to a variable
            // named cx that has to exist wherever the text is pasted.
            string by;
              { var sb0 = new StringBuilder();

                // The descriptor is built as a multi-line argument list. Each following call
                // supplies one constructor argument in the fixed order: id, strategy, persistence,
                // name, type, two member arrays, a property array, and the adapter.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("new TypeDescriptor("));
                // %d prints the int in decimal. An id of 42, for example, produces the line "
                // 42,                            // type id".
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, int>("    %d,                            // type id"
                  )).Invoke(id);
                // Lists are always remoted by reference and marked persistent on the remote end.
                // This is what makes the generated proxy carry an object id rather than a value
                // copy.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    RemotingStrategy.Reference,    // remoting strategy"));
                // This pairs with the Reference strategy on the line before, so the remote end
                // keeps the object rather than discarding it after one use.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    TypePersistence.Persistent,    // persistence on remote end"));
                // The readable type name is emitted inside double quotes as a string literal, for
                // example "A.DataList<B.C>". It is not escaped, so the name is inserted exactly as
                // format_cstype produced it.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>
                    ("    \"%s\", "))
                      .Invoke(typ);
                // typeof(...) of the real list type lets the descriptor find the actual CLR type.
                // The quoted text on the line before only carries the name.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>("    typeof(%s), ")).Invoke(full_cs_type);
                // Both member arrays and the property array are empty because the list type
                // publishes no members or properties of its own. Its contents travel through
                // Populate and Serialize instead.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    MemberDescriptor.EmptyArray, "));
                // The second empty member array. Both member slots stay empty for every list type
                // this generator handles.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    MemberDescriptor.EmptyArray, "));
                // No properties are described, and this matches the adapter's Populate, which
                // ignores the props array it is given.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    PropertyDescriptor.EmptyArray, "));
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>("    new %s(cx)")).Invoke(adapter);
                // Closes the constructor call without a trailing semicolon, so the caller decides
                // how the expression is used.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(")"));
                by = sb0.ToString();
              }

            // The proxy text derives from SharedObject and implements IReferenceTypeProxy and the
            // list type itself. Every mutating list operation throws NotSupportedException, and
            // reads go through Read.
            string cs;
              { var sb0 = new StringBuilder();
                // The four %s holes are, in order: the proxy class name, the proxy again as
                // SharedObject's first type argument, env.context_type, and the list type as an implemented
                // interface. The curried Invoke calls below must follow the same order.
                Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>>
                > bprintfn = CodegenUtils.bprintfn<
                  Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>>>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<
                    Microsoft.FSharp.Core.FSharpFunc<
                      string,
                      Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>>
                        >, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, System.Tuple<string, string, string, string>>
                          ("public class %s : SharedObject<%s,%s>, IReferenceTypeProxy, %s {"));
                // Fills the four holes in the order shown: proxy, proxy, env.context_type, typ.
                // With the example names this yields "public class A_DataList__B_C___Proxy :
                // SharedObject<A_DataList__B_C___Proxy,Ctx>, IReferenceTypeProxy, A.DataList<B.C>
                // {". Ctx here stands for whatever context_type holds.
                bprintfn.Invoke(proxy).Invoke(proxy).Invoke(env.context_type).Invoke(typ);

                // The same context that the adapter passed to the constructor. It is returned
                // through IReferenceTypeProxy.Context.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    readonly IRemotingContext _cx;"));
                // The remote object id. It is set once in the constructor and shared by clones
                // made in Copy.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    readonly long _oid;"));
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(""));

                // This format has two %s holes, so the curried function needs two Invoke calls
                // before it writes anything.
                Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>> bprintfn0 = 
                  CodegenUtils.bprintfn<
                    Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>>(
                    sb0,
                    new Microsoft.FSharp.Core.PrintfFormat<
                      Microsoft.FSharp.Core.FSharpFunc<
                        string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>
                          >, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, System.Tuple<string, string>>
                           ("    List<%s> _backing = new List<%s>();"));
                // Both holes receive the element type name. For int this gives "    List<int>
                // _backing = new List<int>();". A freshly created proxy therefore has Count 0
                // until its first Populate.
                bprintfn0.Invoke(item).Invoke(item);

                // Separates the fields from the constructor.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(""));
                // The constructor is internal, so proxies are expected to come from the adapter's
                // Create rather than from user code.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>
                    ("    internal %s(IRemotingContext cx, long oid) {"
                    )).Invoke(proxy);
                // Stores the context given by the adapter's Create.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        _cx  = cx;"));
                // Stores the object id. Nothing in the generated class changes _oid after this
                // line.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        _oid = oid;"));
                // Closes the constructor. It does not touch _backing, so the field initialiser's
                // empty list stays in place.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    }"));
                // Separates the constructor from Copy.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(""));

                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>
                    ("    protected override %s Copy() {"
                    )).Invoke(proxy);
                // MemberwiseClone gives the copy the same _cx and _oid, so the copy still refers
                // to the same remote object identity.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>
                    ("        var ret = (%s)MemberwiseClone();"
                    )).Invoke(proxy);
                // This line assigns to the current instance's _backing, not to ret's. After it
                // runs, the clone keeps the list object the two shared after MemberwiseClone, and
                // this instance moves to a new list with the same elements. From then on the two
                // never hold the same list reference.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>
                    ("        _backing = new List<%s>(_backing);"
                    )).Invoke(item);
                // Returns the clone, which has the same _cx and _oid.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        return ret;"));
                // Closes Copy.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    }"));
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(""));
                // Explicit implementation, so Context is reachable only through an
                // IReferenceTypeProxy reference and not through the list interface.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    IRemotingContext IReferenceTypeProxy.Context  { get { return _cx;  } }"));
                // Explicit implementation as well. It exposes the id that Create passed in.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    long             IReferenceTypeProxy.ObjectId { get { return _oid; } }"));
                // Separates the proxy's identity members from Populate.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(""));
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {"));
                // The count prefix written by Serialize is read first, and pos is moved past it
                // before any element is decoded.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        int count = RemotingUtils.ReadInteger(r, ref pos);"));
                // The generated Populate builds a complete new list before touching _backing.
                // Readers going through Read therefore see either the old list or the new one,
                // never a half-filled list. The initial capacity is capped at the bytes left in r,
                // so a large count read from the buffer cannot by itself force a huge up-front
                // allocation.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>
                                              ("        var backing = new List<%s>(System.Math.Min(count, r.Length - pos));")).Invoke(item);
                // The loop runs exactly count times. A count of 0 skips it and installs an empty
                // list, which clears the proxy.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        for (int i = 0; i < count; i++) {"));
                // _item is declared inside the loop body, so each iteration has its own local. The
                // deserializer snippet assigns to that name.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>
                                              ("            %s _item;")).Invoke(item);
                // deserialize_val is expected to emit code that assigns _item from r at pos and
                // advances pos. It is indented like the serializer snippet so continuation lines
                // line up with the loop body.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>
                    ("            %s")).Invoke(CodegenUtils.indent(3, deserialize_val(env, elem, "_item", "r", "pos")));
                // Each decoded element is appended in wire order, so the proxy's index order
                // matches the sender's enumeration order.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("           backing.Add(_item);"));
                // Closes the decode loop. The new list is complete before either branch below
                // installs it.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        }"));
                // On the first population there is no earlier state to guard and no subscriber to
                // tell, so the list is simply installed. On later updates WriteBarrier runs before
                // the swap, and the Changed event fires only after _backing holds the new list.
                // Handlers calling back into Count or the indexer therefore observe the updated
                // contents. Moving FireEvent above the assignment would show them stale data.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        if (initial) {"));
                // On the initial load no barrier is called and no Changed handlers are invoked.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("            _backing = backing;"));
                // The else branch covers every update after the first.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        } else {"));
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("            WriteBarrier();"));
                // The whole list is replaced in one assignment. The old list object is left
                // untouched for any reader or enumerator still holding it.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("            _backing = backing;"));
                // The lambda passes the proxy itself to each handler, so subscribers receive the
                // updated list as their argument.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("            FireEvent(ChangedEvent, h => h(this));"));
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        }"));
                // Closes the proxy's Populate.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    }"));
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(""));

                // No events are declared for a list, so any event id coming from the remote side
                // is rejected with MissingEventException.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {"));
                // The emitted message carries the rejected id. For eid 3 the text is "unknown
                // event id: 3", and r and pos are left unread.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        throw new Zalsabex.Broker.Remoting.MissingEventException(\"unknown event id: \" + eid);"));
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    }"));
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(""));

                // These three lines emit a comment banner into the generated proxy source. They
                // produce no code.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    //"));
                // The banner always says DataList<...> with the element name filled in, for
                // example "    // DataList<int> implementation", whatever the outer type is
                // actually called.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>
                    ("    // DataList<%s> implementation")).Invoke(item);
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    //"));

                // ChangedEvent is static, so one instance serves every proxy of this list type. It
                // is used only as the key handed to AddHandler, RemoveHandler and FireEvent.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();"));
                // An explicit event implementation, so Changed can be subscribed to only through
                // an IDataSource reference.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    event DataSourceChangedDelegate IDataSource.Changed {"));
                // Subscriptions are stored by SharedObject under the static ChangedEvent key, not
                // in a field of this class.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
                      ("        add    { AddHandler   (ChangedEvent, value); }"));
                // Removal uses the same key, so it affects the handlers that AddHandler registered
                // for this proxy.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        remove { RemoveHandler(ChangedEvent, value); }"));
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    }"));
                // A proxy list is populated synchronously by Populate, so it never reports itself
                // as loading.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    public bool IsLoading { get { return false; } }"));
                // Every mutating member throws NotSupportedException. Code holding the proxy
                // through the list interface can read it but never change it locally. Local
                // contents change only through Populate.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>
                    ("    public void Insert(int index, %s item)          { throw new NotSupportedException(); }"))
                      .Invoke(item);
                // RemoveAt throws before it checks the index, so even an out-of-range index yields
                // NotSupportedException rather than ArgumentOutOfRangeException.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    public void RemoveAt(int index)                 { throw new NotSupportedException(); }"));
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>
                    ("    public void Add(%s item)                        { throw new NotSupportedException(); }"))
                      .Invoke(item);
                // Clear throws even when the list is already empty.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    public void Clear()                             { throw new NotSupportedException(); }"));
                // Remove throws instead of returning false, even when the item is not in the list.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>
                    ("    public bool Remove(%s item)                     { throw new NotSupportedException(); }"))
                      .Invoke(item);
                // Copies from whichever list is current at the time of the call. List.CopyTo
                // throws ArgumentNullException for a null array and ArgumentException when the
                // elements do not fit after arrayIndex. For example, copying 5 elements into a
                // 4-slot array at index 0 throws.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>
                    ("    public void CopyTo(%s[] array, int arrayIndex)  { Read(self => self._backing).CopyTo(array, arrayIndex); }"))
                      .Invoke(item);
                // Count is read through Read, so it reports the list that was current at that
                // moment. Two successive calls can differ if an update lands in between.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
                    ("    public int Count                                { get { return Read(self => self._backing.Count); } }"));
                // IsReadOnly reports true, which agrees with the mutators throwing.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
                    ("    public bool IsReadOnly                          { get { return true; } }"));
                // item is captured by the lambda. List.IndexOf uses the default equality comparer
                // and returns -1 when there is no match.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>
                    ("    public int IndexOf(%s item)                     { return Read (self => self._backing.IndexOf(item)); }"))
                      .Invoke(item);
                // The indexer is typed with the element type, matching the list interface's own
                // indexer.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>
                    ("    public %s this[int index] {"))
                      .Invoke(item);
                // The element is read from the current list. On a 3-element list, index 3 or -1
                // throws ArgumentOutOfRangeException from List.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        get { return Read(self => self._backing[index]); }"));
                // Assigning through the indexer always throws, like the other mutators.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        set { throw new NotSupportedException(); }"));
                // Closes the indexer.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    }"));

                // Contains uses List's default equality comparer on the current list.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>
                    ("    public bool Contains(%s item)                   { return Read(self => self._backing.Contains(item)); }"))
                      .Invoke(item);
                // Each enumeration, CopyTo and IDataSource index captures whichever list Read
                // returns at that moment. Populate and Copy replace _backing rather than mutating
                // it, so an enumerator already running keeps walking the list it started on and
                // does not fail when an update arrives.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>
                    ("    public IEnumerator<%s> GetEnumerator()          { return Read(self => self._backing).GetEnumerator(); }"))
                      .Invoke(item);
                // Non-generic enumeration goes through the same Read call. Casting to IEnumerable
                // picks List's non-generic GetEnumerator.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {"));
                // The cast is needed because List's public GetEnumerator returns a struct
                // enumerator, and this method must return System.Collections.IEnumerator.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        return ((System.Collections.IEnumerable)Read(self => self._backing)).GetEnumerator();"));
                // Closes the non-generic GetEnumerator.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    }"));

                // Returns the element as object, boxing value types. An out-of-range index throws
                // from List, unlike subscript_get, which returns null.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(
                  sb0,
                  new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
                    ("    object IDataSource.this[int index]              { get { return Read(self => self._backing)[index]; } }"));

                // property_count mirrors Count, so the count it reports goes through the same Read
                // path.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    public int property_count                       { get { return Count; } }"));
                // Unlike the indexer, which lets List throw for a bad index, subscript_get returns
                // null for any index below zero or at or past Count. The bounds check and the
                // element access share one Read call, so both see the same list.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    public object subscript_get(int idx)            {"));
                // The explicit <object> lets the lambda return both null and the element. Without
                // it, an element type such as int would have no common type with null and the
                // generated code would not compile. The element is boxed on return.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        return Read<object>(self => {"));
                // Example with three elements: idx -1 and idx 3 both return null, while idx 2
                // returns the last element.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("            if (idx < 0 || idx >= self._backing.Count) return null;"));
                // The index was checked against the same self._backing inside this lambda, so it
                // is in range here.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("            return self._backing[idx];"));
                // Closes the Read lambda.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("        });"));
                // Closes subscript_get.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("    }"));

                // Closes the proxy class. Nothing follows it in cs.
                CodegenUtils.bprintfn<Microsoft.FSharp.Core.Unit>(sb0, new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("}"));

                // cs holds the full proxy class text and is returned as the third part of the
                // result.
                cs = sb0.ToString();
              }

            // The adapter and proxy sources are both returned as present, while the descriptor is
            // returned as plain text.
            return Eldelin.Broker.Remoting.Codegen.GenTypeResult.NewGenType(Microsoft.FSharp.Core.FSharpOption<string>.Some(x), by, Microsoft.FSharp.Core.FSharpOption<string>.Some(cs));
          }
    }
}
