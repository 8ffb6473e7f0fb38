using LevelDb.Platform.Shared;

namespace LevelDb.Platform.Windows;

/// <summary>
/// Empty sealed subclass; all native binding behaviour comes from LevelDbNativeBase, giving the
/// host a Windows type.
/// </summary>
public sealed class LevelDbNative : LevelDbNativeBase
{
}
