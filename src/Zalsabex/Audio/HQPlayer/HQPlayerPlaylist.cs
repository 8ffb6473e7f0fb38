/*
 * Holds the items of an HQPlayer playlist in a list that starts empty rather than null.
 */
using System.Collections.Generic;

namespace Zalsabex.Audio.HQPlayer
{
    public class HQPlayerPlaylist
    {
        public List<HQPlayerPlaylistItem> Items { get; set; }

        public HQPlayerPlaylist()
        {
            Items = new List<HQPlayerPlaylistItem>();
        }
    }
}
