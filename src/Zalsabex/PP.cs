/*
 * Builds the text with one recursive walk that writes straight into a StringBuilder, choosing a
 * form for each value in the order of the checks in Append. One reference-identity set is shared
 * by the whole walk and never cleared. As a result, any reference-type object already printed, not
 * only one met inside itself, prints as "..." when it is met again later in the same call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Zalsabex;

/// <summary>
/// Pretty printer for log lines: an object as "Type { Member = value, ... }" over its public
/// properties and fields, lists as "[a, b]", strings quoted. A message that prints itself
/// (IPrettyPrintMessage) does so; an object met again inside itself prints as "...".
/// </summary>
public static class PP
{
    public static string ToPrettyString(this object o)
    {
        var sb = new StringBuilder();
        Append(sb, o, new HashSet<object>(ReferenceEqualityComparer.Instance));
        return sb.ToString();
    }

    static void Append(StringBuilder sb, object o, HashSet<object> seen)
    {
        switch (o)
        {
            case null: sb.Append("null"); return;
            case string s: sb.Append('"').Append(s).Append('"'); return;
            case global::Messaging.IPrettyPrintMessage m: sb.Append(m.ToPrettyString()); return;
            // Numbers, dates and other IFormattable values print with the invariant culture, so
            // 1.5 prints as "1.5" whatever the current culture is.
            case IFormattable f: sb.Append(f.ToString(null, CultureInfo.InvariantCulture)); return;
        }
        var type = o.GetType();
        if (type.IsPrimitive || type.IsEnum || o is Type) { sb.Append(o); return; }
        if (!type.IsValueType && !seen.Add(o)) { sb.Append("..."); return; }
        if (o is IEnumerable e)
        {
            sb.Append('[');
            var first = true;
            foreach (var item in e)
            {
                if (!first) sb.Append(", ");
                first = false;
                Append(sb, item, seen);
            }
            sb.Append(']');
            return;
        }
        sb.Append(type.Name).Append(" {");
        var members = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.GetIndexParameters().Length == 0).Cast<MemberInfo>()
            .Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance));
        var any = false;
        foreach (var member in members)
        {
            object value;
            try { value = member is PropertyInfo p ? p.GetValue(o) : ((FieldInfo)member).GetValue(o); }
            catch (TargetInvocationException ex) { value = ex.InnerException?.GetType().Name; }
            sb.Append(any ? ", " : " ").Append(member.Name).Append(" = ");
            Append(sb, value, seen);
            any = true;
        }
        // An object with no public members prints as "Foo {}", and one with members as "Foo { A =
        // 1 }".
        sb.Append(any ? " }" : "}");
    }
}
