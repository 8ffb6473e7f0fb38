namespace Base;

/// <summary>
/// A callback that takes and returns nothing.
/// </summary>
public delegate void Thunk();
