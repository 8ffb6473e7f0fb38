using Zalsabex.Broker.Remoting;
using Base;
using System;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Lightweight tag view suitable for lists.
    /// </summary>
    [ByRef]
    public interface TagLite : TagBase
    {
        // String usable as a key in dictionary or search indexes
        string FilterKey { get; }

        // collation key such that string sorting based on memcmp ordering corresponds to natural sort order
        string SortKey { get; }

        /// <summary>
        /// Display name of the tag.
        /// </summary>
        string Name {get;}
        /// <summary>
        /// Profile this tag is tied to.
        /// </summary>
        Profile Profile {get;}
        /// <summary>
        /// Type string for the tag.
        /// </summary>
        string Type {get;}
        /// <summary>
        /// Subtype string for the tag.
        /// </summary>
        string Subtype {get;}
        /// <summary>
        /// When true, the tag's contents cannot be edited.
        /// </summary>
        bool IsReadOnly {get;}
        /// <summary>
        /// Whether the tag can be deleted, which is separate from IsReadOnly.
        /// </summary>
        bool IsDeletable { get; }
        /// <summary>
        /// Whether the tag is available.
        /// </summary>
        bool IsAvailable { get; }
        /// <summary>
        /// When the tag was created.
        /// </summary>
        DateTime CreatedTime {get;}
        /// <summary>
        /// When the tag was last changed.
        /// </summary>
        DateTime ModifiedTime {get;}
        /// <summary>
        /// Tags applied to this tag.
        /// </summary>
        DataList<TagLite> Tags {get;}

        /// <summary>
        /// Raised when any of this tag's properties change.
        /// </summary>
        event Action<TagLite> Changed;
    }
}
