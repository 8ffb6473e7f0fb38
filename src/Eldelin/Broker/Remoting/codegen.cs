using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Immutable;
using Messaging;

namespace Eldelin.Broker.Remoting {
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class Codegen {
    /// <summary>
    /// unitVar is never read; callers pass null.
    /// </summary>
    internal static string fieldType(Reflection.Env env, Type typ, Unit unitVar) {
      // Case order matters: the nullable enum check must come before the general nullable case,
      // which would otherwise tag an enum? as LengthPrefixed.
      switch (typ)
      {
        // nullable enums
        case var t when CodegenUtils.verifyNullable(t) is { Value: { IsEnum: true } }: return "PropertyType.NullableEnum";
        // messages
        case var t when typeof(IMessage).IsAssignableFrom(t): return "PropertyType.Message";
        // Types listed in env.custom_types are written as length-prefixed data, not as
        // single messages.
        case var t when env.custom_types.ContainsKey(t): return "PropertyType.LengthPrefixed";
        // tuples
        case var t when CodegenUtils.verifyTupleType(t) != null: return "PropertyType.LengthPrefixed";
        // tuples in FSharpChoice
        case var t when CodegenUtils.verifyFSharpChoiceOfTupleType(t) != null: return "PropertyType.LengthPrefixed";
        // other nullable types
        case var t when CodegenUtils.verifyNullable(t) != null: return "PropertyType.LengthPrefixed";
        // Key/value types, like tuples and unions, are tagged LengthPrefixed; their contents are
        // encoded separately.
        case var t when CodegenUtils.verifyKeyValueType(t) != null: return "PropertyType.LengthPrefixed";
        // FSharpChoice
        case var t when CodegenUtils.verifyFSharpChoiceType(t) != null: return "PropertyType.LengthPrefixed";
        // FSharpResult
        case var t when CodegenUtils.verifyFSharpResultType(t) != null: return "PropertyType.LengthPrefixed";
        // Unrecognized object types
        default: return "PropertyType.Object";
      }
    }

    /// <summary>
    /// Only nullable Guid, Sooid, double, float, char and DateTime get their own tags here. Other
    /// nullable types fall through to fieldType, where nullable enums become NullableEnum and the
    /// rest become LengthPrefixed.
    /// </summary>
    internal static string nullableFieldType(Reflection.Env env, Type typ, Unit unitVar) {
      switch (typ)
      {
        // Guid?
        case var v when CodegenUtils.verifyNullable(v) is { } n && CodegenUtils.verifyGuid<Type>(n.Value) != null: return "PropertyType.NullableGuid";
        // Sooid?
        case var v when CodegenUtils.verifyNullable(v) is { } n && CodegenUtils.verifySooid<Type>(n.Value) != null: return "PropertyType.NullableSooid";
        // Double?
        case var v when CodegenUtils.verifyNullable(v) is { } n && CodegenUtils.verifyDouble<Type>(n.Value) != null: return "PropertyType.NullableDouble";
        // Float?
        case var v when CodegenUtils.verifyNullable(v) is { } n && CodegenUtils.verifyFloat<Type>(n.Value) != null: return "PropertyType.NullableFloat";
        // Char?
        case var v when CodegenUtils.verifyNullable(v) is { } n && CodegenUtils.verifyChar<Type>(n.Value) != null: return "PropertyType.NullableChar";
        // DateTime?
        case var v when CodegenUtils.verifyNullable(v) is { } n && CodegenUtils.verifyDateTime<Type>(n.Value) != null: return "PropertyType.NullableDateTime";
        // No match, just call fieldType
        default: return fieldType(env, typ, null);
      }
    }

    /// <summary>
    /// Entry point of a three-step chain: primitive tags first, then nullable value tags in
    /// nullableFieldType, then fieldType, which ends in PropertyType.Object. A type gets the tag of
    /// the first case that matches, so a new case must sit above any broader case that would also
    /// take it.
    /// </summary>
    internal static string primitiveFieldType(Reflection.Env env, Type typ, Unit unitVar) {
      switch (typ)
      {
        // Float
        case var v when CodegenUtils.verifyFloat<Type>(v) != null: return "PropertyType.Float";
        // Char
        case var v when CodegenUtils.verifyChar<Type>(v) != null: return "PropertyType.Char";
        // string
        case var v when CodegenUtils.verifyString<Type>(v) != null: return "PropertyType.String";
        // byte[]
        case var v when CodegenUtils.verifyByteArray<Type>(v) != null: return "PropertyType.ByteArray";
        // DateTime
        case var v when CodegenUtils.verifyDateTime<Type>(v) != null: return "PropertyType.DateTime";
        // enums
        case var v when v.IsEnum: return "PropertyType.Enum";
        // int?
        case var v when CodegenUtils.verifyNullable(v) is { } n && CodegenUtils.verifyInt<Type>(n.Value) != null: return "PropertyType.NullableInt";
        // long?
        case var v when CodegenUtils.verifyNullable(v) is { } n && CodegenUtils.verifyLong<Type>(n.Value) != null: return "PropertyType.NullableLong";
        // bool?
        case var v when CodegenUtils.verifyNullable(v) is { } n && CodegenUtils.verifyBool<Type>(n.Value) != null: return "PropertyType.NullableBool";
        // delegate to `nullableFieldType`
        default: return nullableFieldType(env, typ, null);
      }
    }
  }
}
