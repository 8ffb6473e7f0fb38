namespace Base;

/// <summary>
/// Single-result and array callbacks let batch operations report every item at once.
/// </summary>
public delegate void ResultCallback(Result result);
public delegate void ResultCallback<T>(Result<T> result);
public delegate void ResultListCallback(Result[] result);
public delegate void ResultListCallback<T>(Result<T>[] result);

/// <summary>
/// Plain callbacks that hand on one or two values.
/// </summary>
public delegate void Callback<T>(T value);
public delegate void Callback<T1, T2>(T1 value1, T2 value2);
