public static partial class TypeDirectory {
    /// <summary>Version(hash) of the API that this shuttle was built against.</summary>
    public const string Version = "3fcca3a997c898cadd357db545148a2a57186156";
}
