using System;

namespace Zalsabex.BitsManagement.Contracts
{
    /// <summary>
    /// On a bit property: a name the bit went by in an older release.
    /// Repeatable: a path can have been renamed several times.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
    public sealed class GenerationAttribute : Attribute
    {
        public string Tag { get; }
        /// <summary>
        /// Optional; null unless the attribute sets it.
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Empty rather than null when unset.
        /// </summary>
        public string Reason { get; set; } = "";
        public GenerationAttribute(string tag)
        {
            ArgumentException.ThrowIfNullOrEmpty(tag);
            Tag = tag;
        }
    }

    /// <summary>
    /// On the assembly: how its bits' generations are spelled.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class BitGenerationSchemeAttribute : Attribute
    {
        /// <summary>
        /// Null or empty throws; one per assembly, as AllowMultiple is not set.
        /// </summary>
        public string Format { get; }
        public BitGenerationSchemeAttribute(string format)
        {
            ArgumentException.ThrowIfNullOrEmpty(format);
            Format = format;
        }
    }
}
