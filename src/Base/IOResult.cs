/*
 * Carries an operation's outcome as a Status plus optional error text. Result<T> adds a value that
 * can only be read on success, and implicit conversions let a method return a Status or a T
 * directly.
 */
namespace Base;

////////////////////////////////////////////////////////////////////////

public class Result
{
    public Result(Result result) : this(result.Status, result.ErrorText) { }

    public Result(Status status) : this(status, (string?)null) { }

    public Result(Status status, string? errortext)
    {
        Status = status;
        ErrorText = errortext;
    }

    public override string ToString()
    {
        if (ErrorText is not null)
            return $"Result[Status={Status}, ErrorText={ErrorText}]";
        return $"Result[Status={Status}]";
    }

    public Status Status { get; private set; }
    public string? ErrorText { get; private set; }
    public bool IsSuccess => Status == Base.Status.Success;
    public bool IsFailure => Status != Base.Status.Success;

    public static implicit operator Result(Status s) => new Result(s);
}

////////////////////////////////////////////////////////////////////////

public class Result<T> : Result
{
    private T? _value;

    public Result(T val) : base(Status.Success, null) { _value = val; }

    /// <summary>
    /// Copies status and text only; if that status is Success, Value reads as default.
    /// </summary>
    public Result(Result status) : base(status.Status, status.ErrorText) { }

    public Result(Status status) : base(status, null) { }

    public Result(Status status, string? errortext) : base(status, errortext) { }

    public T Value
    {
        get
        {
            // Reading checks Status, not whether a value was set, so a failed result throws even
            // after the setter ran.
            if (!IsSuccess) throw new InvalidOperationException();
            return _value!;
        }
        set { _value = value; }
    }

    public static implicit operator Result<T>(Status s) => new Result<T>(s);

    public static implicit operator Result<T>(T s) => new Result<T>(s);
}

////////////////////////////////////////////////////////////////////////

public static class ResultExtensions
{
    public static TOut? ValueOrNull<TIn, TOut>(this Result<TIn>? result, Func<TIn, TOut> select)
            where TIn : class
            where TOut : class
    {
        // Gives null for a null result, a failure or a null value, and calls select only on a
        // non-null value.
        if (result is null || !result.IsSuccess) return null;
        var inner = result.Value;
        return inner is null ? null : select(inner);
    }
}
