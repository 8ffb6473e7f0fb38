/*
 * Converts System.Text.Json elements into JDictionary and JList trees, with ConvertValue choosing
 * the form of each value and recursing into nested objects and arrays.
 */
using System.Linq;

namespace Base
{
    using System.Text.Json;

    public static class SystemTextJsonExtensions
    {
        public static JDictionary ToJDictionary(this JsonElement je)
        {
            JDictionary ret = new JDictionary();
            foreach (var val in je.EnumerateObject())
                ret.AddValueIf(val.Value.ValueKind != JsonValueKind.Undefined, val.Name, ConvertValue(val.Value));
            return ret;
        }

        public static JList ToJList(this JsonElement je)
        {
            return new JList(je.EnumerateArray().Select(x =>
                {
                    return ConvertValue(x);
                }
            ));
        }

        static object ConvertValue(JsonElement val)
        {
            switch (val.ValueKind)
            {
                case JsonValueKind.Object:
                    return ToJDictionary(val);
                case JsonValueKind.Array:
                    return ToJList(val);
                case JsonValueKind.String:
                    return val.GetString();
                case JsonValueKind.Number:
                    // Every number becomes a double, so 9007199254740993 comes back as
                    // 9007199254740992.
                    return val.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                case JsonValueKind.Null:
                    return null;
            }
            // Undefined, the one kind not handled above, also yields null.
            return null;
        }
    }

}
