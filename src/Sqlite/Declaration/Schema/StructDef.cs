/*
 * Pairs a struct name with its value schema and a Nullable flag.
 */
namespace Sqlite.Declaration.Schema;





public sealed record StructDef (string Name, ValueSchema Value, bool Nullable);
