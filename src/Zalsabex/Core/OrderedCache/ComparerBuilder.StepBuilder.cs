using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Zalsabex.Core.OrderedCache;

/// <summary>
/// Builds a MutationAwareComparer from composable, type-safe sort specifications.
///
/// Example:
///     var comparer = new ComparerBuilder&lt;Track, ITrack&gt;(t =&gt; t.zone_id)
///         .ThenBy(t =&gt; t.track_kind)
///         .ThenBy(t =&gt; t.disc_index)
///         .ThenBy(t =&gt; t.track_index)
///         .Compile();
/// </summary>
public class ComparerBuilder<T, C>
    where T : class, C
{
    private readonly List<CompareStepDef> _steps = new();

    // ========================= Constructors =========================

    /// <summary>Create with primary sort key of type int.</summary>
    public ComparerBuilder(Expression<Func<C, int>> accessor, bool descending = false)
    {
        _steps.Add(new ValueStepDef<int>(accessor, descending));
    }

    /// <summary>Create with primary sort key of type long.</summary>
    public ComparerBuilder(Expression<Func<C, long>> accessor, bool descending = false)
    {
        _steps.Add(new ValueStepDef<long>(accessor, descending));
    }

    /// <summary>Create with primary sort key of type string (ordinal comparison).</summary>
    public ComparerBuilder(Expression<Func<C, string>> accessor, bool descending = false)
    {
        _steps.Add(new ValueStepDef<string>(accessor, descending));
    }

    /// <summary>Create with primary sort key of type string with a custom comparison delegate.</summary>
    public ComparerBuilder(Expression<Func<C, string>> accessor, Func<string, string, int> compare, bool descending = false)
    {
        _steps.Add(new StringStepDef(accessor, compare, descending));
    }

    /// <summary>Create with primary sort key of type double.</summary>
    public ComparerBuilder(Expression<Func<C, double>> accessor, bool descending = false)
    {
        _steps.Add(new ValueStepDef<double>(accessor, descending));
    }

    /// <summary>Create with primary sort key of type ulong.</summary>
    public ComparerBuilder(Expression<Func<C, ulong>> accessor, bool descending = false)
    {
        _steps.Add(new ValueStepDef<ulong>(accessor, descending));
    }

    /// <summary>Internal constructor used by Fallback with a fresh step list.</summary>
    internal ComparerBuilder(List<CompareStepDef> steps)
    {
        _steps = steps;
    }

    /// <summary>Create with no primary key. Use ThenBy to add steps.</summary>
    public ComparerBuilder() { }

    // ========================= ThenBy overloads =========================

    /// <summary>Add a secondary int sort key.</summary>
    public ComparerBuilder<T, C> ThenBy(Expression<Func<C, int>> accessor, bool descending = false)
    {
        _steps.Add(new ValueStepDef<int>(accessor, descending));
        return this;
    }

    /// <summary>Add a secondary long sort key.</summary>
    public ComparerBuilder<T, C> ThenBy(Expression<Func<C, long>> accessor, bool descending = false)
    {
        _steps.Add(new ValueStepDef<long>(accessor, descending));
        return this;
    }

    /// <summary>Add a secondary ulong sort key.</summary>
    public ComparerBuilder<T, C> ThenBy(Expression<Func<C, ulong>> accessor, bool descending = false)
    {
        _steps.Add(new ValueStepDef<ulong>(accessor, descending));
        return this;
    }

    /// <summary>Add a secondary double sort key.</summary>
    public ComparerBuilder<T, C> ThenBy(Expression<Func<C, double>> accessor, bool descending = false)
    {
        _steps.Add(new ValueStepDef<double>(accessor, descending));
        return this;
    }

    /// <summary>Add a secondary sort key of any comparable type; strings compare ordinally.</summary>
    public ComparerBuilder<T, C> ThenBy<TKey>(Expression<Func<C, TKey>> accessor, bool descending = false)
        where TKey : IComparable<TKey>
    {
        _steps.Add(new ValueStepDef<TKey>(accessor, descending));
        return this;
    }

    /// <summary>Add a nullable int sort key. Null handling defaults to nullLast (Last); override with nullLast parameter.</summary>
    public ComparerBuilder<T, C> ThenBy(Expression<Func<C, int?>> accessor, bool descending = false, bool nullLast = true)
    {
        _steps.Add(new NullableValueStepDef<int>(accessor, descending, nullLast));
        return this;
    }

    /// <summary>Add a nullable long sort key. Null handling defaults to nullLast (Last); override with nullLast parameter.</summary>
    public ComparerBuilder<T, C> ThenBy(Expression<Func<C, long?>> accessor, bool descending = false, bool nullLast = true)
    {
        _steps.Add(new NullableValueStepDef<long>(accessor, descending, nullLast));
        return this;
    }

    /// <summary>Add a nullable double sort key. Null handling defaults to nullLast (Last); override with nullLast parameter.</summary>
    public ComparerBuilder<T, C> ThenBy(Expression<Func<C, double?>> accessor, bool descending = false, bool nullLast = true)
    {
        _steps.Add(new NullableValueStepDef<double>(accessor, descending, nullLast));
        return this;
    }

    /// <summary>Add a nullable DateTime sort key. Null handling defaults to nullLast (Last); override with nullLast parameter.</summary>
    public ComparerBuilder<T, C> ThenBy(Expression<Func<C, DateTime?>> accessor, bool descending = false, bool nullLast = true)
    {
        _steps.Add(new NullableValueStepDef<DateTime>(accessor, descending, nullLast));
        return this;
    }

    /// <summary>Add a string sort key compared with a custom delegate (e.g., string.Compare with CurrentCulture + IgnoreCase). Null handling defaults to nullLast (Last); override with nullLast parameter.</summary>
    public ComparerBuilder<T, C> ThenByString(Expression<Func<C, string>> accessor, Func<string, string, int> compare, bool descending = false, bool nullLast = true)
    {
        _steps.Add(new StringStepDef(accessor, compare, descending, nullLast));
        return this;
    }

    /// <summary>Add a secondary string sort key (ordinal comparison).</summary>
    public ComparerBuilder<T, C> ThenBy(Expression<Func<C, string>> accessor, bool descending = false)
    {
        _steps.Add(new ValueStepDef<string>(accessor, descending));
        return this;
    }

    /// <summary>
    /// Add sort steps delegated to a nested comparer through a navigation property.
    /// All steps from the nested comparer are prefixed with the navigation.
    /// The nested comparer is typically pre-compiled for a narrower type (TNav).
    /// </summary>
    public ComparerBuilder<T, C> ThenByNested<TNav>(
        Expression<Func<C, TNav>> navigate,
        MutationAwareComparer<TNav> nested)
    {
        // Each nested step is wrapped with the navigation, so the nested comparer's order and
        // directions are kept but its compiled delegate is not reused.
        foreach (var step in nested.Steps)
        {
            _steps.Add(new NestedStepDef<TNav>(navigate, step));
        }
        return this;
    }

    /// <summary>
    /// Convenience overload that creates and compiles a nested comparer from the build action.
    /// </summary>
    public ComparerBuilder<T, C> Nest<TNav>(
        Expression<Func<C, TNav>> navigate,
        Action<ComparerBuilder<TNav, TNav>> build)
        where TNav : class
    {
        // The nested builder starts with no steps, so the sort keys come only from the build
        // action.
        var nestedBuilder = new ComparerBuilder<TNav, TNav>();
        build(nestedBuilder);
        var nested = nestedBuilder.Compile();
        return ThenByNested(navigate, nested);
    }

    // ====================== Fallback methods ======================

    /// <summary>
    /// Append all steps of the fallback comparer to this builder.
    /// Returns this builder.
    ///
    /// Example:
    ///     var compactComparer = new ComparerBuilder&lt;Track, ITrack&gt;(t => t.zone_id)
    ///         .ThenBy(t => t.track_compact_index)
    ///         .Fallback(f => f
    ///             .ThenBy(t => t.disc_index)
    ///             .ThenBy(t => t.track_index));
    /// </summary>
    public ComparerBuilder<T, C> Fallback(MutationAwareComparer<C> fallback)
    {
        foreach (var step in fallback.Steps)
        {
            // Step definitions are shared with the fallback comparer, not copied; they are
            // appended after existing steps so they only break ties.
            _steps.Add(step);
        }
        return this;
    }

    /// <summary>
    /// Build a fallback comparer with the given action and append its steps to this builder.
    /// Returns this builder.
    /// </summary>
    public ComparerBuilder<T, C> Fallback(Action<ComparerBuilder<T, C>> build)
    {
        // A fresh list is passed so the fallback's steps are built apart from this builder's and
        // only appended once compiled.
        var fallbackBuilder = new ComparerBuilder<T, C>(new List<CompareStepDef>());
        build(fallbackBuilder);
        var fallback = fallbackBuilder.Compile();
        return Fallback(fallback);
    }

    // ========================= Compilation =========================

    /// <summary>Compile all steps into a MutationAwareComparer.</summary>
    public MutationAwareComparer<C> Compile()
    {
        // The array is a snapshot: steps added to this builder later do not affect the returned
        // comparer.
        var stepsArray = _steps.ToArray();
        return new MutationAwareComparer<C>(
            stepsArray,
            CompileCompare(stepsArray),
            CompileHasChanged(stepsArray)
        );
    }

    // ========================= HasChanged compilation =========================

    private static Func<C, bool> CompileHasChanged(CompareStepDef[] steps)
    {
        var itemParam = Expression.Parameter(typeof(C), "item");
        var result = Expression.Label(typeof(bool));
        var body = new List<Expression>();
        var cmpVar = Expression.Variable(typeof(int), "cmp");

        // Use a stabilizing visitor so that each step extracts from the same
        // (stabilized) receiver.
        var visitor = new StabilizingVisitor();
        // Stabilizing the root item first means a step like t => t.zone_id reads zone_id from the
        // item's stable version, not from the live object.
        var stabilizedItem = visitor.MaybeStabilize(itemParam);

        foreach (var step in steps)
        {
            var fieldExpr = step.Extract(itemParam);
            // The snapshot side is read through the stabilized receiver and the visitor, so every
            // reference-typed hop on the path is replaced by its GetStableVersion result when it
            // implements IVersionStable; the current side is read straight from the item. A
            // non-zero compare between the two means a sort key moved.
            var stabilized = visitor.Visit(step.Extract(stabilizedItem));

            // Stable value goes on the left, so the sign is irrelevant here; only zero versus
            // non-zero decides the result.
            body.Add(Expression.Assign(cmpVar, step.BuildCompare(stabilized, fieldExpr)));
            body.Add(Expression.IfThen(
                Expression.NotEqual(cmpVar, Expression.Constant(0)),
                Expression.Return(result, Expression.Constant(true))));
        }

        // Reached only when every step compared equal, including when there are no steps, so an
        // empty chain never reports a change.
        body.Add(Expression.Label(result, Expression.Constant(false)));

        // Wrap the entire body in Block(variables, body) so cmpVar is declared!
        return Expression.Lambda<Func<C, bool>>(
            Expression.Block(new[] { cmpVar }, body),
            itemParam).Compile();
    }

    // ========================= Visitors =========================

    /// <summary>
    /// Expression visitor that wraps member accesses and method calls on
    /// reference-type values with a Block that stabilizes through
    /// IVersionStable&lt;T&gt;. Subsequent reads of the same property or call
    /// see the stabilized value.
    /// </summary>
    public class StabilizingVisitor : ExpressionVisitor
    {
        public int StabilizedCount;

        protected override Expression VisitMember(MemberExpression node)
        {
            var visited = (MemberExpression)base.VisitMember(node);
            return MaybeStabilize(visited);
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            var visited = (MethodCallExpression)base.VisitMethodCall(node);

            // Static calls have no receiver to stabilize, so only instance calls are wrapped.
            if (visited.Object != null)
            {
                return MaybeStabilize(visited);
            }

            return visited;
        }

        internal Expression MaybeStabilize(Expression node)
        {
            var nodeType = node.Type;
            // Value types cannot implement the stabilizing path as a receiver here, and string is
            // a class but has no versioned snapshot, so both pass through untouched.
            if (!nodeType.IsClass && !nodeType.IsInterface) return node;
            if (nodeType == typeof(string)) return node;

            var ivsType = typeof(IVersionStable<>).MakeGenericType(nodeType);
            var method = ivsType.GetMethod("GetStableVersion")!;
            // Each wrapper gets its own numbered temporary so nested blocks in one tree never
            // share a variable name.
            var tmp = Expression.Variable(nodeType, "_s" + StabilizedCount);
            StabilizedCount++;

            // The node is evaluated once into the temporary, then swapped for its stable version
            // only if the runtime object implements IVersionStable of exactly the static type;
            // otherwise the original value is kept.
            return Expression.Block(
                new[] { tmp },
                Expression.Assign(tmp, node),
                Expression.Condition(
                    Expression.TypeIs(tmp, ivsType),
                    Expression.Call(
                        Expression.Convert(tmp, ivsType),
                        method),
                    tmp));
        }
    }

    /// <summary>Replaces a parameter with another expression.</summary>
    private class ParamReplacer : ExpressionVisitor
    {
        private readonly ParameterExpression _from;
        private readonly Expression _to;

        public ParamReplacer(ParameterExpression from, Expression to)
        {
            _from = from;
            _to = to;
        }

        protected override Expression VisitParameter(ParameterExpression p)
        {
            // Matched by reference, so only the lambda's own parameter is replaced, never another
            // parameter that happens to share its name.
            return ReferenceEquals(p, _from) ? _to : p;
        }
    }

    // ========================= Step Definitions =========================

    /// <summary>Comparison step for value types implementing IComparable&lt;TKey&gt;.</summary>
    private class ValueStepDef<TKey> : CompareStepDef
        where TKey : IComparable<TKey>
    {
        private readonly LambdaExpression _accessor;
        private readonly int _dir;

        public ValueStepDef(LambdaExpression accessor, bool descending)
        {
            _accessor = accessor;
            _dir = descending ? -1 : 1;
        }

        public override Type KeyType => typeof(TKey);
        public override string Description => PrettyPrint(_accessor) + (_dir == -1 ? " DESC" : "");

        public override Expression Extract(Expression param)
        {
            return InlineBody(_accessor, param);
        }

        public override Expression BuildCompare(Expression fromX, Expression fromY)
        {
            // For strings, use the Ordinally compare method instead of CompareTo (which uses culture)
            if (typeof(TKey) == typeof(string))
            {
                var ordinalCall = Expression.Call(
                    typeof(string), "Compare", Type.EmptyTypes,
                    fromX, fromY, Expression.Constant(StringComparison.Ordinal));

                if (_dir == -1) return Expression.Negate(ordinalCall);
                return ordinalCall;
            }

            // The CompareTo(TKey) overload is looked up by exact parameter type so the IComparable
            // of TKey method is used rather than CompareTo(object).
            var compareToMethod = typeof(TKey).GetMethod("CompareTo", new[] { typeof(TKey) })!;
            var call = Expression.Call(fromX, compareToMethod, fromY);

            if (_dir == -1) return Expression.Negate(call);
            return call;
        }
    }

    /// <summary>Comparison step for nullable value types.</summary>
    private class NullableValueStepDef<TKey> : CompareStepDef
        where TKey : struct, IComparable<TKey>
    {
        private readonly LambdaExpression _accessor;
        private readonly int _dir;
        private readonly bool _nullLast;

        public NullableValueStepDef(LambdaExpression accessor, bool descending, bool nullLast = true)
        {
            _accessor = accessor;
            _dir = descending ? -1 : 1;
            _nullLast = nullLast;
        }

        public override Type KeyType => typeof(TKey?);
        public override string Description =>
            $"{PrettyPrint(_accessor)}{(_dir == -1 ? " DESC" : "")} (nullable, null{(_nullLast ? "Last" : "First")})";

        public override Expression Extract(Expression param)
        {
            return InlineBody(_accessor, param);
        }

        public override Expression BuildCompare(Expression fromX, Expression fromY)
        {
            // Value and HasValue are read directly from the extracted expression, which is
            // evaluated again for each property access; Value is only read on the branch where
            // both have values.
            var xHasValue = Expression.Property(fromX, "HasValue");
            var yHasValue = Expression.Property(fromY, "HasValue");
            var xValue = Expression.Property(fromX, "Value");
            var yValue = Expression.Property(fromY, "Value");

            var compareToMethod = typeof(TKey).GetMethod("CompareTo", new[] { typeof(TKey) })!;

            // Nulls go last (positive) or first (negative), regardless of direction
            int nullResult = _nullLast ? 1 : -1;

            var valueCompare = Expression.Call(xValue, compareToMethod, yValue);
            var signedValueCompare = _dir == -1 ? Expression.Negate(valueCompare) : (Expression)valueCompare;

            return Expression.Condition(
                Expression.AndAlso(xHasValue, yHasValue),
                signedValueCompare,
                Expression.Condition(
                    xHasValue,
                    Expression.Constant(-nullResult),   // x has value, y is null: x < null
                    Expression.Condition(
                        yHasValue,
                        Expression.Constant(nullResult), // y has value, x is null: x > null
                        Expression.Constant(0))));        // both null: equal
        }
    }

    /// <summary>String comparison step that uses a custom compare delegate instead of default CompareTo.</summary>
    private class StringStepDef : CompareStepDef
    {
        private readonly LambdaExpression _accessor;
        private readonly Func<string, string, int> _compare;
        private readonly int _dir;
        private readonly bool _nullLast;

        public StringStepDef(LambdaExpression accessor, Func<string, string, int> compare, bool descending, bool nullLast = true)
        {
            _accessor = accessor;
            _compare = compare;
            _dir = descending ? -1 : 1;
            _nullLast = nullLast;
        }

        public override Type KeyType => typeof(string);
        public override string Description =>
            PrettyPrint(_accessor) + (_dir == -1 ? " DESC" : "") +
            (_nullLast ? "" : " nullFirst") + " (locale)";

        public override Expression Extract(Expression param)
        {
            return InlineBody(_accessor, param);
        }

        public override Expression BuildCompare(Expression fromX, Expression fromY)
        {
            // Invoke the compare delegate: _compare(x, y)
            var invoke = Expression.Invoke(
                Expression.Constant(_compare),
                fromX, fromY);

            var signedCompare = _dir == -1 ? Expression.Negate(invoke) : (Expression)invoke;

            // Null strings never reach the delegate: a null sorts after (nullLast) or before
            // (nullFirst) any string, two nulls are equal, and direction does not flip this.
            int nullResult = _nullLast ? 1 : -1;
            var xIsNull = Expression.Equal(fromX, Expression.Constant(null, typeof(string)));
            var yIsNull = Expression.Equal(fromY, Expression.Constant(null, typeof(string)));
            var bothKnown = Expression.AndAlso(
                Expression.Not(xIsNull),
                Expression.Not(yIsNull));
            var onlyXNull = xIsNull;

            return Expression.Condition(bothKnown, signedCompare,
                Expression.Condition(onlyXNull,
                    Expression.Condition(yIsNull,
                        Expression.Constant(0),       // both null
                        Expression.Constant(nullResult)),   // x null, y not: placed by the null rule
                    Expression.Constant(-nullResult)));       // x not null, y null: opposite of above
        }
    }

    /// <summary>Custom comparison step that bypasses expression tree construction.</summary>
    private class CustomStepDef : CompareStepDef
    {
        private readonly Func<C, C, int> _compare;
        private readonly string _desc;

        public CustomStepDef(Func<C, C, int> compare, string description)
        {
            _compare = compare;
            _desc = description;
        }

        public override Type KeyType => typeof(int);
        public override string Description => _desc + " (custom)";
        public override bool IsCustom => true;
        public Func<C, C, int> CompareFunc => _compare;

        /// <summary>
        /// Custom steps produce no expression; CompileCompare routes around them, and in the
        /// HasChanged chain they contribute a constant 0, so they never report a change.
        /// </summary>
        public override Expression Extract(Expression param) => Expression.Constant(0);
        public override Expression BuildCompare(Expression a, Expression b) => Expression.Constant(0);
    }

    /// <summary>Step that delegates to a nested comparer, navigating first.</summary>
    private class NestedStepDef<TNav> : CompareStepDef
    {
        private readonly LambdaExpression _navigate;
        private readonly CompareStepDef _inner;

        public NestedStepDef(LambdaExpression navigate, CompareStepDef inner)
        {
            _navigate = navigate;
            _inner = inner;
        }

        public override Type KeyType => _inner.KeyType;
        public override string Description => PrettyPrint(_navigate) + "." + _inner.Description;

        public override Expression Extract(Expression param)
        {
            // The navigation is inlined into the outer item first, so the inner step extracts its
            // key from the navigated object, e.g. t => t.disc then d => d.index becomes
            // item.disc.index.
            var nav = InlineBody(_navigate, param);
            return _inner.Extract(nav);
        }

        /// <summary>
        /// Both sides have already been navigated by Extract, so the inner comparison is reused
        /// unchanged, with its own direction and null rule.
        /// </summary>
        public override Expression BuildCompare(Expression fromX, Expression fromY)
        {
            return _inner.BuildCompare(fromX, fromY);
        }
    }

    // ========================= Expression helpers =========================

    /// <summary>Renders a lambda like "t =&gt; t.property" as readable text without the parameter prefix.</summary>
    private static string PrettyPrint(LambdaExpression lambda)
    {
        var paramName = lambda.Parameters[0].Name!;
        var body = lambda.Body.ToString();
        // Only a leading "param." is trimmed; a body that uses the parameter elsewhere keeps its
        // full text.
        if (body.StartsWith(paramName + "."))
            body = body.Substring(paramName.Length + 1);
        return body;
    }

    /// <summary>Replace all occurrences of the lambda's parameter with the given expression.</summary>
    private static Expression InlineBody(LambdaExpression lambda, Expression arg)
    {
        return new ParamReplacer(lambda.Parameters[0], arg).Visit(lambda.Body);
    }

    /// <summary>Compile the step chain into a comparer function.</summary>
    private static Func<C, C, int> CompileCompare(CompareStepDef[] steps)
    {
        // A chain with any custom step cannot be one expression tree because custom steps are
        // plain delegates, so it is compiled in segments instead.
        if (steps.Any(s => s.IsCustom))
        {
            return CompileCompareWithCustomSteps(steps);
        }

        var x = Expression.Parameter(typeof(C), "x");
        var y = Expression.Parameter(typeof(C), "y");

        var cmp = Expression.Variable(typeof(int), "cmp");
        var result = Expression.Label(typeof(int));

        var body = new List<Expression>();

        // Reference equality check first: unchanged items are the same object
        body.Add(Expression.IfThen(
            Expression.Call(typeof(object), "ReferenceEquals", null, x, y),
            Expression.Return(result, Expression.Constant(0))));

        foreach (var step in steps)
        {
            var fromX = step.Extract(x);
            var fromY = step.Extract(y);

            // Steps run in the order they were added; the first non-zero result wins, so later
            // steps only break ties.
            body.Add(Expression.Assign(cmp, step.BuildCompare(fromX, fromY)));
            body.Add(Expression.IfThen(
                Expression.NotEqual(cmp, Expression.Constant(0)),
                Expression.Return(result, cmp)));
        }

        // All steps equal, or no steps at all, yields 0.
        body.Add(Expression.Label(result, Expression.Constant(0)));

        return Expression.Lambda<Func<C, C, int>>(
            Expression.Block(new[] { cmp }, body), x, y).Compile();
    }

    /// <summary>Compile the step chain when custom steps are present, splitting on boundaries.</summary>
    private static Func<C, C, int> CompileCompareWithCustomSteps(CompareStepDef[] steps)
    {
        // Split steps into segments: runs of expression-tree steps and single custom steps
        var segments = new List<Func<C, C, int>>();
        var exprRun = new List<CompareStepDef>();

        // Consecutive expression steps are compiled into one delegate; the run is cleared so each
        // step lands in exactly one segment.
        void FlushExprRun()
        {
            if (exprRun.Count == 0) return;

            var runSteps = exprRun.ToArray();
            exprRun.Clear();

            var x = Expression.Parameter(typeof(C), "x");
            var y = Expression.Parameter(typeof(C), "y");
            var cmp = Expression.Variable(typeof(int), "cmp");
            var result = Expression.Label(typeof(int));

            var body = new List<Expression>();
            foreach (var step in runSteps)
            {
                var fromX = step.Extract(x);
                var fromY = step.Extract(y);
                body.Add(Expression.Assign(cmp, step.BuildCompare(fromX, fromY)));
                body.Add(Expression.IfThen(
                    Expression.NotEqual(cmp, Expression.Constant(0)),
                    Expression.Return(result, cmp)));
            }
            body.Add(Expression.Label(result, Expression.Constant(0)));

            segments.Add(Expression.Lambda<Func<C, C, int>>(
                Expression.Block(new[] { cmp }, body), x, y).Compile());
        }

        foreach (var step in steps)
        {
            if (step.IsCustom)
            {
                // The pending expression run is flushed before the custom step so segments keep
                // the original step order.
                FlushExprRun();
                segments.Add(((CustomStepDef)step).CompareFunc);
            }
            else
            {
                exprRun.Add(step);
            }
        }
        // Flushes the trailing run of expression steps after the last custom step.
        FlushExprRun();

        var allSegments = segments.ToArray();
        return (x, y) =>
        {
            // Segments are tried in order; the first non-zero result is returned, matching the
            // single-tree path.
            if (ReferenceEquals(x, y)) return 0;
            foreach (var segment in allSegments)
            {
                var cmp = segment(x, y);
                if (cmp != 0) return cmp;
            }
            return 0;
        };
    }
}
