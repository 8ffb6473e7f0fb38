namespace LevelDb;

/// <summary>
/// Whether the engine is opened without compression.
/// </summary>
public interface ILevelDbCompression
{
	/// <summary>
	/// True opens the engine with no compression.
	/// </summary>
	bool DisablesCompression { get; }
}
