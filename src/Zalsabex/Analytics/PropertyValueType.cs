/*
 * Names eleven value kinds: five base kinds, a _REPEATED form of each, and TINYSOOID.
 */
namespace Zalsabex.Analytics;

public enum PropertyValueType
{
    INTEGER,
    FLOAT,
    TIMESTAMP,
    BOOLEAN,
    STRING,
    INTEGER_REPEATED,
    FLOAT_REPEATED,
    TIMESTAMP_REPEATED,
    BOOLEAN_REPEATED,
    STRING_REPEATED,
    TINYSOOID,
}
