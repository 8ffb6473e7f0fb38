using System;

namespace LevelDb;

/// <summary>
/// Frees native memory the engine hands back, in the way of the platform that allocated it.
/// </summary>
public interface ILevelDbFree
{
    /// <summary>
    /// The pointer must come from the engine and be freed exactly once.
    /// </summary>
    void Free(IntPtr ptr);
}
