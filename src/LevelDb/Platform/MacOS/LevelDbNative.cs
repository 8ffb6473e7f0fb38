/*
 * Seals LevelDbNativeBase as a concrete type that adds no members of its own.
 */
using LevelDb.Platform.Shared;

namespace LevelDb.Platform.MacOS;

public sealed class LevelDbNative : LevelDbNativeBase
{
}
