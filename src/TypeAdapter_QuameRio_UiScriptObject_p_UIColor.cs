/*
 * Resolves the instance methods of UiScriptObject.UIColor that the binding exposes, each returned
 * as a one-element MethodBase array. Every operation has two accessors, method_X and
 * constmethod_X, and both look up the same target, named constmethod_X, with the same parameter
 * list, so either name reaches the identical method. Lookups search public and non-public instance
 * members and match by parameter types. string, invert and greyscale take no parameters, set_alpha
 * takes one int, and the remaining scaling, HSL and HSV operations take one double. Each call
 * repeats the reflection lookup and allocates a fresh array.
 */
using System;
using System.Runtime.CompilerServices;
using System.Reflection;
using Zendazo.Runtime;
using QuameRio;

public static class TypeAdapter_QuameRio_UiScriptObject_p_UIColor
{
    /// <summary>
    /// Maps the plain string accessor onto constmethod_string. The empty Type array restricts the
    /// match to a parameterless overload.
    /// </summary>
    public static MethodBase[] method_string()
    {
        // The array always has exactly one slot. When no method matches, GetMethod returns null,
        // and the slot holds that null rather than the array being empty.
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_string", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null);
        return methods;
    }
      
    /// <summary>
    /// Performs the same lookup as method_string, so both accessors return arrays describing the
    /// same method.
    /// </summary>
    public static MethodBase[] constmethod_string()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_string", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null);
        return methods;
    }
      
    /// <summary>
    /// Resolves the parameterless constmethod_invert. Callers can use method_invert and
    /// constmethod_invert interchangeably.
    /// </summary>
    public static MethodBase[] method_invert()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_invert", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null);
        return methods;
    }
      
    /// <summary>
    /// Duplicates the method_invert lookup under the const-prefixed name.
    /// </summary>
    public static MethodBase[] constmethod_invert()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_invert", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null);
        return methods;
    }
      
    /// <summary>
    /// Points method_greyscale at the parameterless constmethod_greyscale. An overload that takes
    /// arguments would not match the empty Type array.
    /// </summary>
    public static MethodBase[] method_greyscale()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_greyscale", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null);
        return methods;
    }
      
    /// <summary>
    /// Returns the same single-method result as method_greyscale.
    /// </summary>
    public static MethodBase[] constmethod_greyscale()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_greyscale", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null);
        return methods;
    }
      
    /// <summary>
    /// Resolves constmethod_multiply_alpha by its single double parameter.
    /// </summary>
    public static MethodBase[] method_multiply_alpha()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_multiply_alpha", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Const-named twin of method_multiply_alpha, using the identical target name and double
    /// signature.
    /// </summary>
    public static MethodBase[] constmethod_multiply_alpha()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_multiply_alpha", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// set_alpha is the only parameterised color operation here that is looked up with an int
    /// rather than a double.
    /// </summary>
    public static MethodBase[] method_set_alpha()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_set_alpha", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (int)}, null);
        return methods;
    }
      
    /// <summary>
    /// Repeats the int-parameter lookup. Changing the signature of constmethod_set_alpha therefore
    /// means updating this Type array and the one in method_set_alpha.
    /// </summary>
    public static MethodBase[] constmethod_set_alpha()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_set_alpha", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (int)}, null);
        return methods;
    }
      
    /// <summary>
    /// Resolves the HSL saturation scaling method by one double parameter.
    /// </summary>
    public static MethodBase[] method_hsl_multiply_saturation()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsl_multiply_saturation", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Identical lookup; keep its Type array in step with method_hsl_multiply_saturation.
    /// </summary>
    public static MethodBase[] constmethod_hsl_multiply_saturation()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsl_multiply_saturation", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Resolves the HSL lightness scaling method. The target is chosen by name, so it stays
    /// separate from the HSV value scaling further down.
    /// </summary>
    public static MethodBase[] method_hsl_multiply_lightness()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsl_multiply_lightness", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Same target and double signature as method_hsl_multiply_lightness.
    /// </summary>
    public static MethodBase[] constmethod_hsl_multiply_lightness()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsl_multiply_lightness", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Resolves the HSL hue shift with one double argument. Its name differs from the HSV hue shift
    /// only by the hsl prefix, so a typo here would bind the other color model.
    /// </summary>
    public static MethodBase[] method_hsl_shift_hue()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsl_shift_hue", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Const-named duplicate of the HSL hue shift lookup.
    /// </summary>
    public static MethodBase[] constmethod_hsl_shift_hue()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsl_shift_hue", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Resolves the HSL hue setter, which takes one double.
    /// </summary>
    public static MethodBase[] method_hsl_set_hue()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsl_set_hue", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Same lookup as method_hsl_set_hue; both accessors must name the same target.
    /// </summary>
    public static MethodBase[] constmethod_hsl_set_hue()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsl_set_hue", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Resolves the HSL saturation setter by one double parameter.
    /// </summary>
    public static MethodBase[] method_hsl_set_saturation()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsl_set_saturation", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Twin of method_hsl_set_saturation with an identical name and Type array.
    /// </summary>
    public static MethodBase[] constmethod_hsl_set_saturation()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsl_set_saturation", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Resolves the HSL lightness setter, again matched on a single double.
    /// </summary>
    public static MethodBase[] method_hsl_set_lightness()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsl_set_lightness", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Const-named copy of the HSL lightness setter lookup.
    /// </summary>
    public static MethodBase[] constmethod_hsl_set_lightness()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsl_set_lightness", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Resolves the HSV saturation scaling method. It is distinct from its HSL counterpart even
    /// though both take one double.
    /// </summary>
    public static MethodBase[] method_hsv_multiply_saturation()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsv_multiply_saturation", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Returns the same result as method_hsv_multiply_saturation.
    /// </summary>
    public static MethodBase[] constmethod_hsv_multiply_saturation()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsv_multiply_saturation", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Resolves the HSV value scaling method. HSV has a value channel where HSL has lightness,
    /// hence the different target name.
    /// </summary>
    public static MethodBase[] method_hsv_multiply_value()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsv_multiply_value", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Identical lookup to method_hsv_multiply_value.
    /// </summary>
    public static MethodBase[] constmethod_hsv_multiply_value()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsv_multiply_value", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Resolves the HSV hue shift by one double parameter.
    /// </summary>
    public static MethodBase[] method_hsv_shift_hue()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsv_shift_hue", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Const-named duplicate of the HSV hue shift lookup.
    /// </summary>
    public static MethodBase[] constmethod_hsv_shift_hue()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsv_shift_hue", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Resolves the HSV hue setter with a double argument.
    /// </summary>
    public static MethodBase[] method_hsv_set_hue()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsv_set_hue", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Same target and signature as method_hsv_set_hue.
    /// </summary>
    public static MethodBase[] constmethod_hsv_set_hue()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsv_set_hue", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Resolves the HSV saturation setter by one double parameter.
    /// </summary>
    public static MethodBase[] method_hsv_set_saturation()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsv_set_saturation", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Twin of method_hsv_set_saturation; keep the two Type arrays identical.
    /// </summary>
    public static MethodBase[] constmethod_hsv_set_saturation()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsv_set_saturation", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Resolves the HSV value setter, matched on a single double.
    /// </summary>
    public static MethodBase[] method_hsv_set_value()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsv_set_value", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
      
    /// <summary>
    /// Const-named copy of the HSV value setter lookup.
    /// </summary>
    public static MethodBase[] constmethod_hsv_set_value()
    {
        MethodBase[] methods = new MethodBase[1];
        methods[0] = typeof (QuameRio.UiScriptObject.UIColor).GetMethod("constmethod_hsv_set_value", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof (double)}, null);
        return methods;
    }
}
