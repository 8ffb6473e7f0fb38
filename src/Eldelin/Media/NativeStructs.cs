/*
 * Sequential value structs pairing native-sized pointers with their lengths and a HasValue flag,
 * for a cover image, a single tag and a tag list.
 */
namespace Eldelin.Media
{
    internal struct RaltadexCover
    {
        public nint Data;
        public nuint Length;
        public bool HasValue;
    }

    internal struct RaltadexTag
    {
        public nint Name;
        public nuint NameLength;
        public nint Value;
        public nuint ValueLength;
        public bool HasValue;
    }

    internal struct RaltadexTagList
    {
        /// <summary>
        /// Tags points to TagCount consecutive RaltadexTag entries.
        /// </summary>
        public nuint TagCount;
        public nint Tags;
        public bool HasValue;
    }
}
