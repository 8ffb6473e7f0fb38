/*
 * Generates C# source text for one remoted reference type and returns three pieces: a type adapter
 * class, a TypeDescriptor constructor expression and a proxy class. The adapter casts objects to
 * the real type or to the proxy. It serializes properties, subscribes to server-side events and
 * dispatches method calls by id. The proxy holds a context and object id, caches property values
 * that Populate reads from byte buffers, and raises events from NotifyEvent. It implements
 * asynchronous interface methods by serializing arguments and calling CallMethod. All text is
 * built by appending formatted lines to StringBuilders, so emission order is the order of the
 * generated code.
 */
namespace Eldelin.Broker.Remoting;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System.IO;
using System.Text;
using System;
using System.Linq;
using static Eldelin.Broker.Remoting.Reflection;
using Line      = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>;
using LineS     = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string>;
using LineD     = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.Unit>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, int>;
using LineSD    = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.Unit>>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, System.Tuple<string, int>>;
using LineSS    = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, System.Tuple<string, string>>;
using LineSSS   = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, System.Tuple<string, string, string>>;
using LineSSSS  = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>>>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, System.Tuple<string, string, string, string>>;
using LineSSSSS = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>>>>, System.Text.StringBuilder, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, System.Tuple<string, string, string, string, string>>;
using Text      = Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>;

//-----------------------------------------------------------------------------
//
//  Generation of proxy and type adapter code for reference types.
//
//-----------------------------------------------------------------------------

public static partial class Codegen
{
    /// <summary>
    /// Builds the whole output in three independent passes, one StringBuilder each, and wraps them
    /// in GenTypeResult. The adapter and descriptor refer to the proxy and adapter only by the
    /// names derived here, so those names must stay consistent across all three passes.
    /// </summary>
    public static GenTypeResult
    gen_reftyp(Env env, RefType reftyp) {
        Type t    = reftyp.Type;
        int  tyid = reftyp.TypeId;
        // Makes an identifier-safe form of the C# type name. If format_cstype returned "A.B<C,
        // D>", the replacements give "A_B<C, D>", then "A_B__C, D>", then "A_B__C, D__", then
        // "A_B__C__D__".
        var ty_id = CodegenUtils.format_cstype(t).Replace(".", "_").Replace("<", "__").Replace(">", "__").Replace(", ", "__");
        var ty_nm = CodegenUtils.format_cstype(t);
        var ty_var= CodegenUtils.format_cstype(t);
        // With ty_id "A_B" these give "A_B_Adapter" and "A_B_Proxy"; the descriptor and the
        // adapter's Create rely on exactly these names.
        var typadptnm = PrintfModule.PrintFormatToStringThen(new Text("%s_Adapter")).Invoke(ty_id);
        var proxynm   = PrintfModule.PrintFormatToStringThen(new Text("%s_Proxy" )).Invoke(ty_id);
        var props     = reftyp.Properties;
        var methods   = reftyp.Methods;
        var events    = reftyp.Events;
        // Only events kept by NotFlaggedEvent get adapter handlers, Bind/Unbind wiring, descriptor
        // entries and NotifyEvent cases. The full events list is still used for the proxy's event
        // fields and Populate.
        var server_side_events = ListModule.Filter(NotFlaggedEvent.Instance, events);

        string cs;
        StringBuilder csb = new StringBuilder();
        // gen feeds serialize_props for the adapter, while PropertyNameMapper (func, below) feeds
        // the proxy's reset and deserialize code.
        FSharpFunc<Property, string> gen = PropertyAccessFormatter.Instance;
        CodegenUtils.bprintfn(csb, new LineS("public class %s : ITypeAdapter {")).Invoke(typadptnm);
        CodegenUtils.bprintfn(csb, new Line("    readonly IRemotingContext _cx;"));
        CodegenUtils.bprintfn(csb, new Line(""));
        CodegenUtils.bprintfn(csb, new LineS("    public %s(IRemotingContext cx) {")).Invoke(typadptnm);
        CodegenUtils.bprintfn(csb, new Line("        _cx = cx;"));
        CodegenUtils.bprintfn(csb, new Line("    }"));
        CodegenUtils.bprintfn(csb, new Line(""));
        // The generated Create builds a proxy from the adapter's stored context and the given
        // object id.
        CodegenUtils.bprintfn(csb, new Line("    public object Create(long oid) {"));
        CodegenUtils.bprintfn(csb, new LineS("        return new %s(_cx, oid);")).Invoke(proxynm);
        CodegenUtils.bprintfn(csb, new Line("    }"));
        CodegenUtils.bprintfn(csb, new Line(""));
        // Populate casts to the proxy type, not the real type, because property values are read
        // into proxy fields.
        CodegenUtils.bprintfn(csb, new Line("    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {"));
        CodegenUtils.bprintfn(csb, new LineS("        var o = (%s)obj;")).Invoke(proxynm);
        CodegenUtils.bprintfn(csb, new Line("        o.Populate(props, initial, r, ref pos);"));
        CodegenUtils.bprintfn(csb, new Line("    }"));
        CodegenUtils.bprintfn(csb, new Line(""));
        // Serialize casts to the real type and writes its properties to the stream in the order
        // serialize_props produces. The proxy's deserialize_props must read them in that same
        // order.
        CodegenUtils.bprintfn(csb, new Line("    public void Serialize(object obj, Stream stream) {"));
        CodegenUtils.bprintfn(csb, new LineS("        var o = (%s)obj;")).Invoke(ty_nm);
        CodegenUtils.bprintfn(csb, new LineS("        %s")).Invoke(CodegenUtils.indent(2, serialize_props(env, props, gen, "stream")));
        CodegenUtils.bprintfn(csb, new Line("    }"));
        CodegenUtils.bprintfn(csb, new Line(""));
        CodegenUtils.bprintfn(csb, new Line("    public void Bind(object obj) {"));
        // The cast variable is declared only when at least one event line will use it; with no
        // server-side events, Bind has an empty body.
        if (!server_side_events.IsEmpty) {
            CodegenUtils.bprintfn(csb, new LineS("        var o = (%s)obj;")).Invoke(ty_nm);
        }
        // Each server-side event is subscribed to the adapter's ev_<Name> method generated further
        // down.
        foreach (Event we in server_side_events) {
            var fmt = CodegenUtils.bprintfn(csb, new LineSS("        o.%s += ev_%s;"));
            FSharpFunc<string, string>.InvokeFast(fmt, we.Name, we.Name);
        }
        CodegenUtils.bprintfn(csb, new Line("    }"));
        CodegenUtils.bprintfn(csb, new Line(""));
        CodegenUtils.bprintfn(csb, new Line("    public void Unbind(object obj) {"));
        if (!server_side_events.IsEmpty) {
            CodegenUtils.bprintfn(csb, new LineS("        var o = (%s)obj;")).Invoke(ty_nm);
        }
        // Unbind removes exactly the handlers Bind added, using the same filtered list, so the two
        // stay symmetric.
        foreach (Event we in server_side_events) {
            var fmt = CodegenUtils.bprintfn(csb, new LineSS("        o.%s -= ev_%s;"));
            FSharpFunc<string, string>.InvokeFast(fmt, we.Name, we.Name);
        }
        CodegenUtils.bprintfn(csb, new Line("    }"));
        CodegenUtils.bprintfn(csb, new Line(""));
        // One handler per server-side event, taking all its arguments. Only the arguments after
        // the first are serialized. we.Sender.Name and we.Id are passed to NotifyEvent as the
        // object and event id.
        foreach (Event we in server_side_events) {
            var fmt = CodegenUtils.bprintfn(csb, new LineSS("    public void ev_%s(%s) {"));
            FSharpFunc<string, string>.InvokeFast(fmt, we.Name, Reflection.args_to_string(we.Args));
            // ListModule.Tail throws on an empty list, so every event reaching here must have at
            // least one argument.
            FSharpList<Argument> atail = ListModule.Tail(we.Args);
            // With no further arguments the handler sends RemotingUtils.EmptyBytes instead of
            // opening a MemoryStream.
            if (atail.IsEmpty) {
                var fmt0 = CodegenUtils.bprintfn(csb, new LineSD("        _cx.NotifyEvent(%s, %d, RemotingUtils.EmptyBytes);"));
                FSharpFunc<string, int>.InvokeFast(fmt0, we.Sender.Name, we.Id);
            }
            else {
                CodegenUtils.bprintfn(csb, new Line("        using (var ms = new MemoryStream()) {"));
                // Arguments are written in declaration order; the proxy's NotifyEvent case for the
                // same id reads them back in that order.
                foreach (Argument arg in atail) {
                    CodegenUtils.bprintfn(csb, new LineS("            %s")).Invoke(CodegenUtils.indent(2, serialize_val(env, arg.Type, false, arg.Name, "ms")));
                }
                var fmt0 = CodegenUtils.bprintfn(csb, new LineSD("            _cx.NotifyEvent(%s, %d, ms.ToArray());"));
                FSharpFunc<string, int>.InvokeFast(fmt0, we.Sender.Name, we.Id);
                CodegenUtils.bprintfn(csb, new Line("        }"));
            }
            CodegenUtils.bprintfn(csb, new Line("    }"));
            CodegenUtils.bprintfn(csb, new Line(""));
        }
        // Call reads arguments from r starting at pos and invokes the method whose Id matches
        // methodid.
        CodegenUtils.bprintfn(csb, new Line("    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {"));
        CodegenUtils.bprintfn(csb, new LineS("        var o = (%s)obj;")).Invoke(ty_nm);
        CodegenUtils.bprintfn(csb, new Line("        switch (methodid) {"));
        foreach (Method wh in methods) {
            CodegenUtils.bprintfn(csb, new LineD("            case %d: {")).Invoke(wh.Id);
            // Only arguments kept by NonCallbackArgument are declared and deserialized as
            // arg_<Name> locals, in wh.Args order. The proxy writes every non-IsResult argument in
            // that same order, so both sides must keep matching order.
            FSharpList<Argument> atail = ListModule.Filter(NonCallbackArgument.Instance, wh.Args);
            foreach (Argument arg in atail) {
                var fmt = CodegenUtils.bprintfn(csb, new LineSS("                %s %s;"));
                FSharpFunc<string, string>.InvokeFast(fmt, CodegenUtils.format_cstype(arg.Type), PrintfModule.PrintFormatToStringThen(new Text("arg_%s")).Invoke(arg.Name));
                CodegenUtils.bprintfn(csb, new LineS("                %s")).Invoke(CodegenUtils.indent(4, deserialize_val(env, arg.Type, PrintfModule.PrintFormatToStringThen(new Text("arg_%s")).Invoke(arg.Name), "r", "pos")));
            }
            // The call's argument list is built from all of wh.Args, including those filtered out
            // above; ArgumentExpression decides each one's expression text.
            FSharpFunc<Argument, string> to_arg = new ArgumentExpression(env);
            FSharpList<string> argnms = ListModule.Map(to_arg, wh.Args);
            string argsnm = string.Join(", ", argnms.ToArray());
            var callfmt = CodegenUtils.bprintfn(csb, new LineSS("                o.%s(%s);"));
            FSharpFunc<string, string>.InvokeFast(callfmt, wh.Name, argsnm);
            CodegenUtils.bprintfn(csb, new Line("            } break;"));
        }
        // Any id not emitted above falls through to the default branch, so a method id mismatch
        // between the two ends surfaces as this exception.
        CodegenUtils.bprintfn(csb, new Line("            default: throw new Zalsabex.Broker.Remoting.MissingMethodException(\"unknown method id: \" + methodid);"));
        CodegenUtils.bprintfn(csb, new Line("        }"));
        CodegenUtils.bprintfn(csb, new Line("    }"));
        CodegenUtils.bprintfn(csb, new Line("}"));
        cs = csb.ToString();

        // The descriptor is emitted as a constructor expression whose positional arguments must
        // stay in this order: id, strategy, persistence, name, type, methods, events, properties,
        // adapter. It refers to a variable named cx that must exist wherever the text is placed.
        StringBuilder tdb = new StringBuilder();
        CodegenUtils.bprintfn(tdb, new Line("new TypeDescriptor("));
        CodegenUtils.bprintfn(tdb, new LineD("    %d,                            // type id")).Invoke(tyid);
        CodegenUtils.bprintfn(tdb, new Line("    RemotingStrategy.Reference,    // remoting strategy"));
        CodegenUtils.bprintfn(tdb, new Line("    TypePersistence.Persistent,    // persistence on remote end"));
        CodegenUtils.bprintfn(tdb, new LineS("    \"%s\", ")).Invoke(ty_nm);
        CodegenUtils.bprintfn(tdb, new LineS("    typeof(%s), ")).Invoke(ty_var);
        CodegenUtils.bprintfn(tdb, new LineS("    %s, ")).Invoke(CodegenUtils.indent(1, describe_methods(methods)));
        CodegenUtils.bprintfn(tdb, new LineS("    %s, ")).Invoke(CodegenUtils.indent(1, describe_events(server_side_events)));
        CodegenUtils.bprintfn(tdb, new LineS("    %s, ")).Invoke(CodegenUtils.indent(1, describe_props(env, props)));
        CodegenUtils.bprintfn(tdb, new LineS("    new %s(cx)")).Invoke(typadptnm);
        CodegenUtils.bprintfn(tdb, new Line(")"));
        var ty_desc = tdb.ToString();

        FSharpFunc<Property, string> func = PropertyNameMapper.Instance;
        StringBuilder sbp = new StringBuilder();
        // The proxy inherits SharedObject parameterized on itself and env.context_type, and it
        // also implements the remoted interface type.
        var header = CodegenUtils.bprintfn(sbp, new LineSSSS("public class %s : SharedObject<%s,%s>, IReferenceTypeProxy, %s {"));
        // proxynm is passed twice: once as the proxy's own name and once as SharedObject's first
        // type argument.
        FSharpFunc<string, string>.InvokeFast(header, proxynm, proxynm, env.context_type, ty_nm);
        CodegenUtils.bprintfn(sbp, new Line("    readonly IRemotingContext _cx;"));
        CodegenUtils.bprintfn(sbp, new Line("    readonly long _oid;"));
        CodegenUtils.bprintfn(sbp, new Line(""));
        // One private backing field per property, named by rn(prop); the getters and Populate work
        // with these fields.
        foreach (Property prop in props) {
            var fmt = CodegenUtils.bprintfn(sbp, new LineSS("    %s %s;"));
            FSharpFunc<string, string>.InvokeFast(fmt, CodegenUtils.format_cstype(prop.Type), rn(prop));
        }
        CodegenUtils.bprintfn(sbp, new Line(""));
        CodegenUtils.bprintfn(sbp, new LineS("    internal %s(IRemotingContext cx, long oid) {")).Invoke(proxynm);
        CodegenUtils.bprintfn(sbp, new Line("        _cx  = cx;"));
        CodegenUtils.bprintfn(sbp, new Line("        _oid = oid;"));
        CodegenUtils.bprintfn(sbp, new Line("    }"));
        CodegenUtils.bprintfn(sbp, new Line(""));
        // Copy returns a MemberwiseClone, a shallow copy, so reference-typed field values are
        // shared with the original.
        CodegenUtils.bprintfn(sbp, new LineS("    protected override %s Copy() {")).Invoke(proxynm);
        CodegenUtils.bprintfn(sbp, new LineS("        var ret = (%s)MemberwiseClone();")).Invoke(proxynm);
        CodegenUtils.bprintfn(sbp, new Line("        return ret;"));
        CodegenUtils.bprintfn(sbp, new Line("    }"));
        CodegenUtils.bprintfn(sbp, new Line(""));
        CodegenUtils.bprintfn(sbp, new Line("    IRemotingContext IReferenceTypeProxy.Context  { get { return _cx;  } }"));
        CodegenUtils.bprintfn(sbp, new Line("    long             IReferenceTypeProxy.ObjectId { get { return _oid; } }"));
        CodegenUtils.bprintfn(sbp, new Line(""));
        CodegenUtils.bprintfn(sbp, new Line("    internal void Reset() {"));
        CodegenUtils.bprintfn(sbp, new LineS("        %s")).Invoke(CodegenUtils.indent(2, reset_props(props, func)));
        CodegenUtils.bprintfn(sbp, new Line("    }"));
        CodegenUtils.bprintfn(sbp, new Line(""));
        // On a non-initial populate the generated code calls WriteBarrier and then Reset before
        // reading new values. After reading, it raises the FlaggedEvent events. An initial
        // populate only reads.
        CodegenUtils.bprintfn(sbp, new Line("    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {"));
        CodegenUtils.bprintfn(sbp, new Line("        if (!initial) {"));
        CodegenUtils.bprintfn(sbp, new Line("            WriteBarrier();"));
        CodegenUtils.bprintfn(sbp, new Line("            Reset();"));
        CodegenUtils.bprintfn(sbp, new Line("        }"));
        CodegenUtils.bprintfn(sbp, new LineS("        %s")).Invoke(CodegenUtils.indent(2, deserialize_props(env, props, func, "r", "pos")));
        CodegenUtils.bprintfn(sbp, new Line("        if (!initial) {"));
        // Each event kept by FlaggedEvent is fired with just the proxy as argument, and only when
        // initial is false.
        foreach (Event we in ListModule.Filter(FlaggedEvent.Instance, events)) {
            string esender = ro(we);
            CodegenUtils.bprintfn(sbp, new LineS("            FireEvent(%s, h => h(this));")).Invoke(esender);
        }
        CodegenUtils.bprintfn(sbp, new Line("        }"));
        CodegenUtils.bprintfn(sbp, new Line("    }"));
        CodegenUtils.bprintfn(sbp, new Line(""));
        // NotifyEvent mirrors the adapter's ev_<Name> handlers: for each server-side event id it
        // reads the same trailing arguments from r, then fires the event.
        CodegenUtils.bprintfn(sbp, new Line("    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {"));
        CodegenUtils.bprintfn(sbp, new Line("        switch (eid) {"));
        foreach (Event we in server_side_events) {
            CodegenUtils.bprintfn(sbp, new LineD("            case %d: {")).Invoke(we.Id);
            FSharpFunc<Argument, string> to_arg = ku.sd;
            FSharpList<Argument> atail = ListModule.Tail(we.Args);
            string esender = ro(we);
            foreach (Argument arg in atail) {
                var fmt = CodegenUtils.bprintfn(sbp, new LineSS("                %s %s;"));
                FSharpFunc<string, string>.InvokeFast(fmt, CodegenUtils.format_cstype(arg.Type), PrintfModule.PrintFormatToStringThen(new Text("arg_%s")).Invoke(arg.Name));
                CodegenUtils.bprintfn(sbp, new LineS("                %s")).Invoke(CodegenUtils.indent(4, deserialize_val(env, arg.Type, PrintfModule.PrintFormatToStringThen(new Text("arg_%s")).Invoke(arg.Name), "r", "pos")));
            }
            FSharpList<string> argnms = ListModule.Map(to_arg, atail);
            string argsnm = string.Join(", ", argnms.ToArray());
            // An event with only one argument is fired with the proxy alone; otherwise the
            // deserialized arguments follow the proxy.
            if (atail.Length == 0) {
                CodegenUtils.bprintfn(sbp, new LineS("            FireEvent(%s, h => h(this));")).Invoke(esender);
            }
            else {
                var firefmt = CodegenUtils.bprintfn(sbp, new LineSS("            FireEvent(%s, h => h(this, %s));"));
                FSharpFunc<string, string>.InvokeFast(firefmt, esender, argsnm);
            }
            CodegenUtils.bprintfn(sbp, new Line("            } break;"));
        }
        CodegenUtils.bprintfn(sbp, new Line("            default: throw new Zalsabex.Broker.Remoting.MissingEventException(\"unknown event id: \" + eid);"));
        CodegenUtils.bprintfn(sbp, new Line("        }"));
        CodegenUtils.bprintfn(sbp, new Line("    }"));
        // Every event, not just server-side ones, gets a static Event field named by ro(e). It
        // also gets an explicit interface implementation whose add and remove go through
        // AddHandler and RemoveHandler on that field.
        foreach (Event e in events) {
            string edty = CodegenUtils.format_cstype(e.DelegateType);
            string evnm = ro(e);
            var fmt = CodegenUtils.bprintfn(sbp, new LineSSS("    static Event<%s> %s = new Event<%s>();"));
            FSharpFunc<string, string>.InvokeFast(fmt, edty, evnm, edty);
            fmt = CodegenUtils.bprintfn(sbp, new LineSSS("    event %s %s.%s {"));
            FSharpFunc<string, string>.InvokeFast(fmt, edty, CodegenUtils.format_cstype(e.InterfaceType), e.Name);
            CodegenUtils.bprintfn(sbp, new LineS("        add    { AddHandler   (%s, value); }")).Invoke(evnm);
            CodegenUtils.bprintfn(sbp, new LineS("        remove { RemoveHandler(%s, value); }")).Invoke(evnm);
            CodegenUtils.bprintfn(sbp, new Line("    }"));
        }
        // Async methods become real remote calls; all others become stubs that throw.
        foreach (Method wh in methods) {
            // The generated body runs inside Post and gets a clientcx. It serializes every
            // non-IsResult argument into a MemoryStream and sends it with the method id through
            // CallMethod.
            if (wh.IsAsync) {
                FSharpList<string> paramnms = ListModule.Map(lf.se, wh.Args);
                string param_list = string.Join(", ", paramnms.ToArray());
                FSharpOption<Argument> result_arg_p = ListModule.TryFind(lh.sg, wh.Args);
                var fmt = CodegenUtils.bprintfn(sbp, new LineSSS("    void %s.%s(%s) {"));
                FSharpFunc<string, string>.InvokeFast(fmt, CodegenUtils.format_cstype(wh.InterfaceType), wh.Name, param_list);
                CodegenUtils.bprintfn(sbp, new Line("        Post(clientcx => {"));
                CodegenUtils.bprintfn(sbp, new Line("            using (var ms = new MemoryStream()) {"));
                foreach (Argument arg in wh.Args) {
                    if (!arg.IsResult) {
                        CodegenUtils.bprintfn(sbp, new LineS("                %s")).Invoke(CodegenUtils.indent(2, serialize_val(env, arg.Type, false, arg.Name, "ms")));
                    }
                }
                // TryFind yields None, which is null at runtime, when no argument satisfies lh.sg;
                // the call is then sent without a callback.
                if (result_arg_p == null) {
                    CodegenUtils.bprintfn(sbp, new LineD("                _cx.CallMethod(_oid, %d, ms.ToArray());")).Invoke(wh.Id);
                }
                else {
                    Argument result_arg = result_arg_p.Value;
                    FSharpOption<Type> result_ty_p = result_arg.ResultType;
                    // A null ResultType means the callback gets an untyped Result built from the
                    // raw result. Otherwise the success payload is deserialized into ret starting
                    // at pos 0.
                    if (result_ty_p != null) {
                        Type result_ty = result_ty_p.Value;
                        string result_tynm = CodegenUtils.format_cstype(result_ty);
                        CodegenUtils.bprintfn(sbp, new LineD("                _cx.CallMethod(_oid, %d, ms.ToArray(), result => {")).Invoke(wh.Id);
                        CodegenUtils.bprintfn(sbp, new Line("                    if (result.IsSuccess) {"));
                        CodegenUtils.bprintfn(sbp, new Line("                        int    pos = 0;"));
                        CodegenUtils.bprintfn(sbp, new Line("                        byte[] r   = result.Value;"));
                        CodegenUtils.bprintfn(sbp, new LineS("                        %s ret;")).Invoke(result_tynm);
                        CodegenUtils.bprintfn(sbp, new LineS("                        %s")).Invoke(CodegenUtils.indent(6, deserialize_val(env, result_ty, "ret", "r", "pos")));
                        // The callback is invoked through clientcx.Post and skipped when the
                        // caller passed null. On failure the raw result is handed to the Result<T>
                        // constructor instead of a value.
                        var fmt0 = CodegenUtils.bprintfn(sbp, new LineSSS("                        if (%s != null) clientcx.Post(() => %s(new Result<%s>(ret)));"));
                        FSharpFunc<string, string>.InvokeFast(fmt0, result_arg.Name, result_arg.Name, result_tynm);
                        CodegenUtils.bprintfn(sbp, new Line("                    } else {"));
                        fmt0 = CodegenUtils.bprintfn(sbp, new LineSSS("                        if (%s != null) clientcx.Post(() => %s(new Result<%s>(result)));"));
                        FSharpFunc<string, string>.InvokeFast(fmt0, result_arg.Name, result_arg.Name, result_tynm);
                        CodegenUtils.bprintfn(sbp, new Line("                    }"));
                        CodegenUtils.bprintfn(sbp, new Line("                });"));
                    }
                    else {
                        CodegenUtils.bprintfn(sbp, new LineD("                _cx.CallMethod(_oid, %d, ms.ToArray(), result => {")).Invoke(wh.Id);
                        var fmt0 = CodegenUtils.bprintfn(sbp, new LineSS("                    if (%s != null) clientcx.Post(() => %s(new Result(result)));"));
                        FSharpFunc<string, string>.InvokeFast(fmt0, result_arg.Name, result_arg.Name);
                        CodegenUtils.bprintfn(sbp, new Line("                });"));
                    }
                }
                CodegenUtils.bprintfn(sbp, new Line("            }"));
                CodegenUtils.bprintfn(sbp, new Line("        });"));
                CodegenUtils.bprintfn(sbp, new Line("    }"));
            }
            else {
                // Non-async methods still need an implementation for the interface, so a method
                // with the interface's return type is emitted whose body always throws
                // RemotingException.
                FSharpList<string> paramnms = ListModule.Map(lf.se, wh.Args);
                string param_list = string.Join(", ", paramnms.ToArray());
                var fmt = CodegenUtils.bprintfn(sbp, new LineSSSS("    %s %s.%s(%s) {"));
                FSharpFunc<string, string>.InvokeFast(fmt, CodegenUtils.format_cstype(wh.ReturnType), CodegenUtils.format_cstype(wh.InterfaceType), wh.Name, param_list);
                CodegenUtils.bprintfn(sbp, new Line("        throw new RemotingException(\"Not Supported.  Methods that return values are not allowed, this API must be asynchronous using result callbacks\");"));
                CodegenUtils.bprintfn(sbp, new Line("    }"));
            }
        }
        // Readable properties return the cached field through Read. Writable ones get a setter
        // that always throws. Each part carries its own trailing space, so a read-only property
        // yields "{ get { ... } }" and a property with neither yields "{ }".
        foreach (Property prop in props) {
            string get;
            if (prop.CanRead) {
                get = PrintfModule.PrintFormatToStringThen(new Text("get { return Read(self => self.%s); } ")).Invoke(rn(prop));
            }
            else {
                get = "";
            }
            string set;
            if (prop.CanWrite) {
                set = "set { throw new RemotingException(\"Not Supported\"); } ";
            }
            else {
                set = "";
            }
            var fmt = CodegenUtils.bprintfn(sbp, new LineSSSSS("    %s %s.%s { %s%s}"));
            FSharpFunc<string, string>.InvokeFast(fmt, CodegenUtils.format_cstype(prop.Type), CodegenUtils.format_cstype(prop.InterfaceType), prop.Name, get, set);
        }
        CodegenUtils.bprintfn(sbp, new Line("}"));
        string impl = sbp.ToString();
        // Adapter and proxy are returned as Some; the descriptor is a plain string.
        return GenTypeResult.NewGenType(FSharpOption<string>.Some(cs), ty_desc, FSharpOption<string>.Some(impl));
    }
}
