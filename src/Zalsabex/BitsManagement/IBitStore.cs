namespace Zalsabex.BitsManagement;

/// <summary>
/// Where overrides are remembered between runs, so a developer can
/// switch a bit off before its code has been written.
/// </summary>
public interface IBitStore
{
    /// <summary>
    /// Reads the stored value for <paramref name="key"/>, or <c>null</c> when
    /// nothing has been stored under it.
    /// </summary>
    string? Read(string key);

    /// <summary>
    /// Stores <paramref name="value"/> under <paramref name="key"/>.
    /// </summary>
    void Write(string key, string value);
}
