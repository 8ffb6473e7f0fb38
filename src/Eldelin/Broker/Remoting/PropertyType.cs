/*
 * Wire type codes for properties, starting at 0. Each value type has a Nullable counterpart
 * exactly ten positions later, e.g. Int 0 and NullableInt 10.
 */
using System;

namespace Eldelin.Broker.Remoting
{
  [CLSCompliant(false)]
  public enum PropertyType : int
  {
    Int = 0,
    Long,
    Bool,
    Guid,
    Sooid,
    Double,
    Float,
    Char,
    DateTime,
    Enum,

    NullableInt,
    NullableLong,
    NullableBool,
    NullableGuid,
    NullableSooid,
    NullableDouble,
    NullableFloat,
    NullableChar,
    NullableDateTime,
    NullableEnum,

    /// <summary>
    /// The reference-like codes follow the nullable block, so String is 20 and LengthPrefixed is
    /// 24.
    /// </summary>
    String,
    ByteArray,
    Message,
    Object,
    LengthPrefixed,
  }
}
