/*
 * Plain by-value data types for featured lists and localized text. The featured types pair a
 * genre, a label, a decade or nothing with a featured album, track, performer or work. Featured
 * albums carry review text, and featured performers carry both a biography and a classical
 * biography. The localization types hold text per language with a sort key and a native flag, a
 * lookup that combines a list with a string map, and a container of description blobs with images
 * and one selected blob.
 */
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.FileSystem;
using System.Collections.Generic;

namespace Zalsabex.Broker.Api;

// Featured Lists
[ByVal]
public sealed class FeaturedStyle {
    public FeaturedGenre FeaturedGenre { get; set; }
    public FeaturedAlbum FeaturedAlbum { get;set; }
}

[ByVal]
public sealed class FeaturedLabel {
    public string Label { get; set; }
    public FeaturedAlbum FeaturedAlbum { get; set; }
}

[ByVal]
public sealed class FeaturedStyleDecade {
    public FeaturedGenre FeaturedGenre { get; set; }
    /// <summary>
    /// Decade is a plain int; no range or format is checked here.
    /// </summary>
    public int Decade { get; set; }
    public FeaturedAlbum FeaturedAlbum { get; set; }
}

[ByVal]
public sealed class FeaturedLabelDecade {
    public string Label { get; set; }
    public int Decade { get; set; }
    public FeaturedAlbum FeaturedAlbum { get; set; }
}

[ByVal]
public sealed class FeaturedTrack {
    public TrackLite Track { get; set; }
}

[ByVal]
public sealed class FeaturedGenre {
    public GenreLite Genre { get; set; }
    public Image Image { get; set; }
}

[ByVal]
public sealed class FeaturedAlbum {
    public AlbumLite Album { get; set; }
    public string Review { get; set; }
}

[ByVal]
public sealed class FeaturedPerformer {
    public PerformerLite Performer { get; set; }
    public string Biography { get; set; }
    public string ClassicalBiography { get; set; }
}

[ByVal]
public sealed class FeaturedWork {
    public WorkLite Work { get; set; }
}

// Localization
[ByVal]
public sealed class LocalizedText {
    public IList<string> Languages { get; set; }
    public string Text { get; set; }
    public string SortKey { get; set; }
    public bool IsNative { get; set; }
}

[ByVal]
public sealed class LocalizedTextLookup {
    /// <summary>
    /// List and Map are separate collections, and nothing here keeps their entries in step.
    /// </summary>
    public IList<LocalizedText> List { get; set; }
    public IDictionary<string, string> Map { get; set; }
    public string Type { get; set; }
}


[ByVal]
public sealed class LocalizedDescriptionText {
    public string Source { get; set; }
    public string Language { get; set; }
    public string Text { get; set; }
    public string Author { get; set; }
    public string SourceUrl { get; set; }
}

[ByVal]
public sealed class LocalizedDescriptionContainer {
    public DataList<LocalizedDescriptionText> Blobs { get; set; }
    public IDictionary<string, Image> Images { get; set; }
    /// <summary>
    /// SelectedBlob is its own reference; nothing here checks that it is one of the entries in
    /// Blobs.
    /// </summary>
    public LocalizedDescriptionText SelectedBlob { get; set; }
}
