/*
 * Plain data record for one playlist entry, holding an index, a URI, text tags and a length, with
 * no behaviour of its own.
 */
using System;

namespace Zalsabex.Audio.HQPlayer
{
    public class HQPlayerPlaylistItem
    {

        public int Index { get; set; }

        public string Uri { get; set; }
        public string Artist { get; set; }
        public string Performer { get; set; }
        public string Album { get; set; }
        public string Song { get; set; }
        public double Length { get; set; }
    }
}
