/*
 * Describes one device input by type and name, with equality on both fields.
 */
using System;

namespace Zalsabex.Audio.Telnorex
{
    public class Source
    {
        public SourceType Type { get; internal set; }
        public string Name { get; internal set; }

        public bool Equals (Source other)
        {
            return other.Type == this.Type && other.Name == this.Name;
        }
    }
}
