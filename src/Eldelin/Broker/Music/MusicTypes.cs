/*
 * Declares small music types. These are image kinds for auxiliary files, a deleted bit for backend
 * tracks, and sources of genre associations. Interfaces cover a playlist that finds duplicate
 * items and an object with full and tiny persistent ids.
 */
using System.Collections.Generic;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music
{
    public enum AuxFileImageType
    {
        Unknown,
        FrontCover,
        BackCover,
        Liner,
        Disc,
        Inlay,
        Photo
    }

    public static class BackendTrackFlags
    {
        public const uint DELETED = 1u;
    }

    public enum GenreAssociationType
    {
        Local,
        Metadata,
        Edit
    }

    public interface IFocusablePlaylist
    {
        IList<PlaylistItem> Items { get; }
        HashSet<PlaylistItem> ComputeDuplicates();
    }

    public interface IToPersistentId<FULL, TINY>
    {
        FULL ToPersistentId();
        TINY ToTinyPersistentId();
    }
}
