using System.IO;
using Zalsabex.Platform;

namespace LevelDb;

/// <summary>
/// Resolves the platform's LevelDB services: the storage check, the compression setting, the
/// release of native memory and the engine's native surface.
/// </summary>
public class LevelDbAccess : PlatformAccessResolver<LevelDbAccess>,
    IPlatformAccess<LevelDbAccess>
{
    /// <summary>
    /// Set once in the constructor and never reassigned; the static accessors read them through
    /// Instance.
    /// </summary>
    readonly ILevelDbStorageCheck _storageCheck;
    readonly ILevelDbCompression _compression;
    readonly ILevelDbFree _free;
    readonly ILevelDbNative _native;

    public LevelDbAccess(ILevelDbStorageCheck storageCheck, ILevelDbCompression compression,
        ILevelDbFree free, ILevelDbNative native)
    {
        _storageCheck = storageCheck;
        _compression = compression;
        _free = free;
        _native = native;
    }

    /// <summary>
    /// Builds the access from the container's four services together.
    /// </summary>
    static LevelDbAccess IPlatformAccess<LevelDbAccess>.Create(IContainer container)
        => new(container.Resolve<ILevelDbStorageCheck>(), container.Resolve<ILevelDbCompression>(),
            container.Resolve<ILevelDbFree>(), container.Resolve<ILevelDbNative>());

    /// <summary>How a storage fault is checked against the disk.</summary>
    public static ILevelDbStorageCheck StorageCheck => Instance._storageCheck;

    /// <summary>The compression answer the engine's options are built with.</summary>
    public static ILevelDbCompression Compression => Instance._compression;

    /// <summary>How native memory the engine hands back is released.</summary>
    public static ILevelDbFree Free => Instance._free;

    /// <summary>The engine's native surface.</summary>
    public static ILevelDbNative Native => Instance._native;
}
