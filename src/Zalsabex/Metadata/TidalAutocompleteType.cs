/*
 * Declares combinable autocomplete result kinds, each its own bit, so Tracks | Artists equals 5.
 */
using System;
using System.Runtime.CompilerServices;

namespace Zalsabex.Metadata
    {
    [Flags]
    public enum TidalAutocompleteType
        {
        Tracks = 1,
        Albums = 2,
        Artists = 4,
        Playlists = 8,
        }
    }
