using System;

namespace Base;

public static partial class Utils
{
    /// <summary>
    /// The member of enum T with the given name.
    /// </summary>
    public static T Parse<T>(string s) where T : struct, Enum
    {
        return Enum.Parse<T>(s);
    }

    /// <summary>
    /// The member of enum T named as the given member of another enum.
    /// </summary>
    public static T Parse<T>(Enum e) where T : struct, Enum
    {
        return Enum.Parse<T>(e.ToString());
    }
}
