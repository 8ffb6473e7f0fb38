/*
 * Exposes an instance of Zendazo.Lib.MathLibrary to the runtime's binding layer through static
 * entry points that take the instance as an untyped target. The pi property is read live from the
 * instance and wrapped through Binding.MakeDynamic. The math operations are not invoked here: each
 * accessor instead returns reflection handles that the binding layer can use to find and call the
 * real instance method. Nothing is cached, so every accessor call repeats its reflection lookup,
 * and the class keeps no state between calls.
 */
using System;
using System.Reflection;
using Zendazo.Lib;

/// <summary>
/// Each method_X and constmethod_X pair returns a new one-element MethodBase array, and both
/// members of a pair look up the same constmethod_X name on MathLibrary. The lookup accepts public
/// and non-public instance methods but needs an exact parameter list: one double for the trig, abs,
/// sqrt, round, ceil, floor, exp, log and log10 operations, and two doubles for min, max, pow and
/// logn. Clamp takes three doubles, new_random and random_range take one int, and random takes
/// none. If no method matches, GetMethod yields null, so that array's only element is null.
/// </summary>
public static class TypeAdapter_Zendazo_Lib_MathLibrary
{
    // Member property
    public static Zendazo.Runtime.Value property_get_pi(Zendazo.Runtime.Binding binding, object target)
    {
        // The cast throws InvalidCastException when target is another type. A null target passes
        // the cast and then fails at the property read below with NullReferenceException.
        var targetValue = (Zendazo.Lib.MathLibrary)target;
        // pi is read from the instance on each call rather than cached, and is wrapped through
        // MakeDynamic as the tuple adapter does with its results.
        return binding.MakeDynamic(targetValue.property_pi);
    }

    // Member method
    public static MethodBase[] method_atan() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_atan", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_atan() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_atan", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Member method
    public static MethodBase[] method_acos() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_acos", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_acos() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_acos", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Member method
    public static MethodBase[] method_asin() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_asin", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_asin() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_asin", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Member method
    public static MethodBase[] method_tan() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_tan", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_tan() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_tan", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Member method
    public static MethodBase[] method_cos() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_cos", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_cos() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_cos", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Member method
    public static MethodBase[] method_sin() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_sin", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_sin() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_sin", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Member method
    public static MethodBase[] method_new_random() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_new_random", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(int) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_new_random() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_new_random", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(int) }, null),
    };

    // Member method
    public static MethodBase[] method_random_range() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_random_range", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(int) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_random_range() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_random_range", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(int) }, null),
    };

    // Member method
    public static MethodBase[] method_random() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_random", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_random() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_random", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null),
    };

    // Member method
    public static MethodBase[] method_clamp() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_clamp", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double), typeof(double), typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_clamp() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_clamp", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double), typeof(double), typeof(double) }, null),
    };

    // Member method
    public static MethodBase[] method_min() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_min", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double), typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_min() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_min", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double), typeof(double) }, null),
    };

    // Member method
    public static MethodBase[] method_max() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_max", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double), typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_max() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_max", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double), typeof(double) }, null),
    };

    // Member method
    public static MethodBase[] method_abs() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_abs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_abs() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_abs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Member method
    public static MethodBase[] method_sqrt() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_sqrt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_sqrt() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_sqrt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Member method
    public static MethodBase[] method_round() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_round", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_round() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_round", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Member method
    public static MethodBase[] method_ceil() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_ceil", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_ceil() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_ceil", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Member method
    public static MethodBase[] method_floor() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_floor", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_floor() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_floor", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Member method
    public static MethodBase[] method_logn() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_logn", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double), typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_logn() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_logn", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double), typeof(double) }, null),
    };

    // Member method
    public static MethodBase[] method_exp() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_exp", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_exp() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_exp", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Member method
    public static MethodBase[] method_log10() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_log10", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_log10() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_log10", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Member method
    public static MethodBase[] method_pow() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_pow", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double), typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_pow() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_pow", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double), typeof(double) }, null),
    };

    // Member method
    public static MethodBase[] method_log() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_log", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };

    // Constant member method
    public static MethodBase[] constmethod_log() => new MethodBase[]
    {
        typeof(MathLibrary).GetMethod("constmethod_log", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(double) }, null),
    };
}
