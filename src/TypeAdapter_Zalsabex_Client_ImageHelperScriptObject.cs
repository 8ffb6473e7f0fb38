/*
 * Publishes two image-spec helpers of the image helper object to the script binding as reflected
 * MethodBase arrays. Each helper can be reached under a method_ name and a constmethod_ name. Both
 * names look up the same constmethod_ target, so the two arrays resolve to the same method.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_ImageHelperScriptObject
{
    /// <summary>
    /// Matches one string followed by three floats. The parameter order must equal the target's
    /// exactly, or GetMethod returns null.
    /// </summary>
    public static MethodBase[] method_get_file_imagespec ()
    {
        return new MethodBase[] { typeof (Zalsabex.Client.ImageHelperScriptObject).GetMethod ("constmethod_get_file_imagespec", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof (string), typeof (float), typeof (float), typeof (float) }, null) };
    }

    public static MethodBase[] constmethod_get_file_imagespec ()
    {
        return new MethodBase[] { typeof (Zalsabex.Client.ImageHelperScriptObject).GetMethod ("constmethod_get_file_imagespec", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof (string), typeof (float), typeof (float), typeof (float) }, null) };
    }

    /// <summary>
    /// Matches two ints followed by a string, so this target differs from the file variant in both
    /// parameter count and parameter types.
    /// </summary>
    public static MethodBase[] method_get_default_imagespec ()
    {
        return new MethodBase[] { typeof (Zalsabex.Client.ImageHelperScriptObject).GetMethod ("constmethod_get_default_imagespec", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof (int), typeof (int), typeof (string) }, null) };
    }

    public static MethodBase[] constmethod_get_default_imagespec ()
    {
        return new MethodBase[] { typeof (Zalsabex.Client.ImageHelperScriptObject).GetMethod ("constmethod_get_default_imagespec", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof (int), typeof (int), typeof (string) }, null) };
    }
}
