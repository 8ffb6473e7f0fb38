namespace Base;

/// <summary>
/// Single-result and array callbacks let batch operations report every item at once.
/// </summary>
public delegate void ResultCallback(Result result);
public delegate void ResultCallback<T>(Result<T> result);
public delegate void ResultListCallback(Result[] result);
public delegate void ResultListCallback<T>(Result<T>[] result);
