using System.Linq.Expressions;

namespace Zalsabex.Core.OrderedCache;

/// <summary>
/// Non-generic step definition for runtime extraction + composition.
/// Used by the builder to produce extractors, comparers, and descriptions.
/// </summary>
internal abstract class CompareStepDef
{
    public abstract Type KeyType { get; }
    public abstract string Description { get; }
    /// <summary>
    /// Builds the expression that reads this step's key from the given parameter, of type KeyType.
    /// </summary>
    public abstract Expression Extract(Expression param);
    /// <summary>
    /// Builds an expression comparing two already extracted keys, so extraction and comparison can
    /// be composed in separate stages.
    /// </summary>
    public abstract Expression BuildCompare(Expression a, Expression b);
    /// <summary>
    /// Defaults to false and is overridden by steps that use a caller-supplied comparison.
    /// </summary>
    public virtual bool IsCustom => false;
}

/// <summary>
/// Builder for sort comparisons where the compared type and the
/// comparison type are the same.
/// Each constructor overload defines the first level of comparison
/// from an accessor expression.
/// </summary>
public class ComparerBuilder<C> : ComparerBuilder<C, C>
    where C : class
{
    /// <summary>
    /// Creates an empty builder.
    /// </summary>
    public ComparerBuilder() { }
    public ComparerBuilder(Expression<Func<C, int>> accessor, bool descending = false)
        : base(accessor, descending)
    {
    }

    public ComparerBuilder(Expression<Func<C, long>> accessor, bool descending = false)
        : base(accessor, descending)
    {
    }

    public ComparerBuilder(Expression<Func<C, string>> accessor, bool descending = false)
        : base(accessor, descending)
    {
    }

    /// <summary>
    /// The supplied delegate orders the string keys in place of the default string comparison.
    /// </summary>
    public ComparerBuilder(Expression<Func<C, string>> accessor, Func<string, string, int> compare, bool descending = false)
        : base(accessor, compare, descending)
    {
    }

    public ComparerBuilder(Expression<Func<C, double>> accessor, bool descending = false)
        : base(accessor, descending)
    {
    }

    public ComparerBuilder(Expression<Func<C, ulong>> accessor, bool descending = false)
        : base(accessor, descending)
    {
    }

    // Internal constructor — takes steps directly
    internal ComparerBuilder(List<CompareStepDef> steps) : base(steps)
    {
    }
}

/// <summary>
/// Static factory methods for creating ComparerBuilder instances with inferred types.
/// </summary>
public static class ComparerBuilderFactory<C>
{
    /// <summary>
    /// T is given explicitly while C is fixed by the class, so the accessor is written against C
    /// and the builder targets the derived T.
    /// </summary>
    public static ComparerBuilder<T, C> For<T>(Expression<Func<C, int>> accessor, bool descending = false)
        where T : class, C
    {
        return new ComparerBuilder<T, C>(accessor, descending);
    }

    public static ComparerBuilder<T, C> For<T>(Expression<Func<C, long>> accessor, bool descending = false)
        where T : class, C
    {
        return new ComparerBuilder<T, C>(accessor, descending);
    }

    public static ComparerBuilder<T, C> For<T>(Expression<Func<C, ulong>> accessor, bool descending = false)
        where T : class, C
    {
        return new ComparerBuilder<T, C>(accessor, descending);
    }

    public static ComparerBuilder<T, C> For<T>(Expression<Func<C, double>> accessor, bool descending = false)
        where T : class, C
    {
        return new ComparerBuilder<T, C>(accessor, descending);
    }

    public static ComparerBuilder<T, C> For<T>(Expression<Func<C, string>> accessor, bool descending = false)
        where T : class, C
    {
        return new ComparerBuilder<T, C>(accessor, descending);
    }

    /// <summary>
    /// Same as the string overload, but ordering by the supplied comparison delegate.
    /// </summary>
    public static ComparerBuilder<T, C> For<T>(Expression<Func<C, string>> accessor, Func<string, string, int> compare, bool descending = false)
        where T : class, C
    {
        return new ComparerBuilder<T, C>(accessor, compare, descending);
    }

    /// <summary>
    /// Starts with no comparison steps.
    /// </summary>
    public static ComparerBuilder<T, C> For<T>() where T : class, C =>
        new ComparerBuilder<T, C>();
}
