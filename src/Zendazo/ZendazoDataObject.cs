namespace Zendazo;

/// <summary>
/// The data a template instance or item context holds: setting it again to the same reference, or
/// to an equal boxed primitive or string, is no change and raises no notification.
/// </summary>
public static class ZendazoDataObject
{
    public static bool ReferenceOrPrimitiveEquals(object a, object b)
    {
        if (ReferenceEquals(a, b)) return true;
        if (a == null || b == null) return false;
        if (a.GetType().IsPrimitive || a is string) return a.Equals(b);
        return false;
    }
}
