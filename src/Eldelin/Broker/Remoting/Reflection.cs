using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Base;
using Zalsabex.Broker.Api;

namespace Eldelin.Broker.Remoting {
  /// <summary>
  /// What the generator reads from the API assemblies: each remoted type with its properties,
  /// methods and events, and the ids they get on the wire. Written from the generator's callers;
  /// the id numbering (one counter each for types, methods and events, properties 1.. per type) is
  /// this rebuild's choice, since the generator writes both ends.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class Reflection {
    public sealed class Env {
      public string context_type;                       // the thread type that proxies run on
      public Dictionary<Type, Type> custom_types;       // value type -> its ICustomValue<> writer
      public int next_type_id;
      public int next_method_id;
      public int next_event_id;

      public Env(string context_type, Dictionary<Type, Type> custom_types, int next_type_id, int next_method_id, int next_event_id) {
        this.context_type = context_type;
        this.custom_types = custom_types;
        this.next_type_id = next_type_id;
        this.next_method_id = next_method_id;
        this.next_event_id = next_event_id;
      }
    }

    public sealed class Property {
      public Type Type;
      public bool Inline;          // [Inline]: the value is written in place, not by reference
      public int Id;
      public string Name;
      public string FullName;      // "type Declaring::Name", as the descriptors name it
      public bool CanRead;
      public bool CanWrite;
      public Type InterfaceType;   // the declaring type
    }

    public sealed class Argument {
      public Type Type;
      public string Name;
      public bool IsResult;        // a ResultCallback the callee answers through

      public FSharpOption<Type> ResultType =>
        Type.IsGenericType && Type.GetGenericTypeDefinition() == typeof(ResultCallback<>) ? FSharpOption<Type>.Some(Type.GetGenericArguments()[0]) : null;
    }

    public sealed class Event {
      public FSharpList<Argument> Args;
      public Type DelegateType;
      public int Id;
      public string Name;
      public string FullName;
      public Type InterfaceType;
      public bool FireOnPopulate;  // a Changed event: the proxy raises it itself after an update

      public Argument Sender => Args.Head;
      public bool IsOneWay => DelegateType.GetMethod("Invoke").ReturnType == typeof(void);  // no answer awaited
    }

    public sealed class Method {
      public Type ReturnType;
      public FSharpList<Argument> Args;
      public int Id;
      public string Name;
      public string FullName;
      public Type InterfaceType;
      public bool IsAsync;         // returns nothing: callable remotely, answering through a callback
    }

    public sealed class ValType {
      public Type Type;
      public int TypeId;
      public FSharpList<Property> Properties;
    }

    public sealed class RefKind {
      public readonly int Tag;
      RefKind(int tag) { Tag = tag; }
      public static readonly RefKind Generic = new RefKind(0), DataList = new RefKind(1), DataDictionary = new RefKind(2), Query = new RefKind(3);
      public bool IsDataList => Tag == 1;
      public bool IsDataDictionary => Tag == 2;
      public bool IsQuery => Tag == 3;
    }

    public sealed class RefType {
      public Type Type;
      public int TypeId;
      public FSharpList<Property> Properties;
      public FSharpList<Method> Methods;
      public FSharpList<Event> Events;
      public RefKind Kind;
    }

    static Property make_property(PropertyInfo p, int id) => new Property {
      Type = p.PropertyType, Inline = p.IsDefined(typeof(Zalsabex.Broker.Remoting.InlineAttribute), false), Id = id, Name = p.Name,
      FullName = CodegenUtils.format_cstype(p.PropertyType) + " " + CodegenUtils.format_cstype(p.DeclaringType) + "::" + p.Name,
      CanRead = p.CanRead, CanWrite = p.CanWrite, InterfaceType = p.DeclaringType };

    static Argument make_argument(ParameterInfo p) => new Argument {
      Type = p.ParameterType, Name = p.Name,
      IsResult = p.ParameterType == typeof(ResultCallback) || p.ParameterType.IsGenericType && p.ParameterType.GetGenericTypeDefinition() == typeof(ResultCallback<>) };

    public static string arg_to_string(Argument a) => CodegenUtils.format_cstype(a.Type) + " " + a.Name;

    public static string args_to_string(FSharpList<Argument> args) => string.Join(", ", args.Select(arg_to_string));

    public static RefType make_reftype(Env env, Type typ) {
      // An interface inherits no members through reflection, so every interface it extends is read too.
      var decls = new[] { typ }.Concat(typ.IsInterface ? typ.GetInterfaces() : Type.EmptyTypes).ToList();
      const BindingFlags members = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
      int propid = 0;
      var props = decls.SelectMany(d => d.GetProperties(members)).Where(p => p.GetIndexParameters().Length == 0).Select(p => make_property(p, ++propid)).ToList();
      var methods = decls.SelectMany(d => d.GetMethods(members)).Where(m => !m.IsSpecialName).Select(m => new Method {
        ReturnType = m.ReturnType, Args = ListModule.OfSeq(m.GetParameters().Select(make_argument)), Id = ++env.next_method_id, Name = m.Name,
        FullName = CodegenUtils.format_cstype(m.DeclaringType) + "::" + m.Name, InterfaceType = m.DeclaringType, IsAsync = m.ReturnType == typeof(void) }).ToList();
      var events = decls.SelectMany(d => d.GetEvents(members)).Select(e => new Event {
        Args = ListModule.OfSeq(e.EventHandlerType.GetMethod("Invoke").GetParameters().Select(make_argument)), DelegateType = e.EventHandlerType,
        Id = ++env.next_event_id, Name = e.Name, FullName = CodegenUtils.format_cstype(e.DeclaringType) + "::" + e.Name, InterfaceType = e.DeclaringType,
        FireOnPopulate = e.Name == "Changed" }).ToList();
      Type def = typ.IsGenericType ? typ.GetGenericTypeDefinition() : null;
      var kind = def == typeof(DataList<>) ? RefKind.DataList : def == typeof(DataDictionary<,>) ? RefKind.DataDictionary : def == typeof(Query<>) ? RefKind.Query : RefKind.Generic;
      return new RefType { Type = typ, TypeId = ++env.next_type_id, Properties = ListModule.OfSeq(props), Methods = ListModule.OfSeq(methods), Events = ListModule.OfSeq(events), Kind = kind };
    }

    public static ValType make_valtype(Env env, Type typ) {
      int propid = 0;
      // A value travels by its settable properties: one computed from them (a link's Source) is not sent.
      var props = typ.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0 && p.CanWrite).Select(p => make_property(p, ++propid));
      return new ValType { Type = typ, TypeId = ++env.next_type_id, Properties = ListModule.OfSeq(props) };
    }

    /// <summary>The Version constant an ICustomValue writer declares (0 when it has none).</summary>
    public static int get_type_version(Type typ) => typ.GetField("Version", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) is int v ? v : 0;
  }
}
