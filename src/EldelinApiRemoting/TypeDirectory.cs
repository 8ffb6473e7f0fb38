public static partial class TypeDirectory
{
    /// <summary>
    /// Being const, this value is copied into callers at compile time, so they must be rebuilt when
    /// it changes.
    /// </summary>
    public const string Version = "395325f455a46b76e85e209dbc7e0f341b8cb244";
}
