namespace LevelDb.Platform.Shared;

/// <summary>
/// Abstract base for default compression and disablesCompression.
/// </summary>
/// <seealso cref="LevelDb.ILevelDbCompression" />
public abstract class DefaultLevelDbCompressionBase: ILevelDbCompression
{
    /// <summary>
    /// Gets a value indicating whether this instance disables compression.
    /// </summary>
    /// <value>
    ///   <c>true</c> if compression is disabled; otherwise, <c>false</c>.
    /// </value>
    public bool DisablesCompression => false;
}
