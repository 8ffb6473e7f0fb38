namespace Eldelin;

/// <summary>
/// Produces a value when called, such as a loader run on first request.
/// </summary>
public delegate T Returns<T>();
