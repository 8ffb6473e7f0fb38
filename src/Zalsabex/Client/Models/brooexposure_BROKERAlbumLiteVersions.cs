/*
 * Extends the broker's AlbumLiteVersions, a list of album versions, with bounds-checked indexing
 * and queries over the versions' sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Base;
using Zendazo;
using Meltelio;
using Zalsabex.Broker.Api;
using Eldelin;

namespace Zalsabex.Client.Models
{
    //
    // !!! SUPPRESS LINE WRAPPING !!!
    //
    [Zendazo.ExtensionAttribute (typeof(Zalsabex.Broker.Api.AlbumLiteVersions))]
    [Zendazo.ExposePropertyAttribute ("albums", "Albums")]
    public  static class brooexposure_BROKERAlbumLiteVersions
    {
        // gettor
        public static Zalsabex.Broker.Api.AlbumLite subscript_get (Zalsabex.Broker.Api.AlbumLiteVersions alv, Int32 i)
        {
            // An index outside the list returns null instead of throwing: with two albums, i = 2
            // or -1 gives null.
            if (i < 0 || i >= alv.Albums.Count)
                return null;
            return alv.Albums[i];
        }

        public static List<MediaSource> property_get_sources (Zalsabex.Broker.Api.AlbumLiteVersions alv)
        {
            return alv.Albums.Select (x => x.ContentSource).ToList();
        }

        public static Boolean method_has_media_source_version (Zalsabex.Broker.Api.AlbumLiteVersions alv, MediaSource mediaSource)
        {
            // Compares each version's Source, while the next method compares ContentSource by
            // exact equality, so a combined value matches only the identical combination.
            return alv.Albums.Any (x => x.Source == mediaSource);
        }

        public static Boolean method_has_media_content_source_version (Zalsabex.Broker.Api.AlbumLiteVersions alv, MediaSource
mediaSource)
        {
            return alv.Albums.Any (x => x.ContentSource == mediaSource);
        }
    }
}
