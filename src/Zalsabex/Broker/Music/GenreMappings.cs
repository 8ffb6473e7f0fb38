/*
 * Keeps a persisted list of mappings from local genre names to target genre names, with a
 * dictionary lookup kept alongside it. Add and Remove change both in memory and only raise a dirty
 * flag. EndMutation then writes the file, if anything changed, and makes albums, performers and
 * tags pick up the new mappings. Load fills both structures from the file, and TryMapGenre answers
 * lookups from the dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Base.IO;
using Messaging;
using Eldelin;
using static Zalsabex.Broker.Transport.Extensions;

using DirtyFlag = Eldelin.Broker.Music.DirtyFlag;

namespace Zalsabex.Broker.Music
{
    public class GenreMappings
    {
    private readonly Library _library;
    private readonly string _file;
    private bool _dirty;
    /// <summary>
    /// The list is what gets saved, while the dictionary is keyed by LocalGenre under
    /// LibraryGenre.NameComparer, so when several mappings share a local genre, the last one added
    /// or loaded wins the lookup.
    /// </summary>
    private readonly List<MusicDb.GenreMapping> _mappings = new List<MusicDb.GenreMapping>();
    private readonly Dictionary<string, string> _mapping_dict = new Dictionary<string, string>(LibraryGenre.NameComparer);

    public GenreMappings(Library library, string dbdir)
    {
        _library = library;
        _file = Path.Combine(dbdir, "genremappings_v1.pelravia");
    }

    public IList<MusicDb.GenreMapping> AllMappings => _mappings;

    public void Add(MusicDb.GenreMapping mapping)
    {
        // A mapping equal to an existing one on both LocalGenre and Genre is ignored without
        // marking dirty; a new target for an existing local genre is appended to the list and
        // replaces the dictionary entry.
        if (_mappings.Any(x => LibraryGenre.NameComparer.Equals(x.LocalGenre, mapping.LocalGenre) && LibraryGenre.NameComparer.Equals(x.Genre, mapping.Genre)))
        {
            return;
        }

        Dirty();

        _mappings.Add(mapping);
        _mapping_dict[mapping.LocalGenre] = mapping.Genre;
    }

    private void Dirty()
    {
        _dirty = true;
    }

    public void Remove(MusicDb.GenreMapping mapping)
    {
        var oldcount = _mappings.Count;
        // Removal matches only LocalGenre, so every mapping for that local genre goes, whatever
        // its target.
        _mapping_dict.Remove(mapping.LocalGenre);
        _mappings.RemoveAll(x => LibraryGenre.NameComparer.Equals(x.LocalGenre, mapping.LocalGenre));
        var newcount = _mappings.Count;

        // Comparing counts means a remove that matched nothing does not trigger a rewrite and
        // remap.
        if (oldcount != newcount)
        {
            Dirty();
        }
    }

    internal void EndMutation()
    {
        if (!_dirty)
        {
            return;
        }

        _dirty = false;

        // The data is written to a side file, removing any leftover one first and ignoring errors
        // there, then AtomicFile.Publish moves it onto the real path.
        var tmp = _file + ".tmp";
        try {File.Delete(tmp);} catch{}
        File.WriteAllBytes(tmp, new MusicDb.GenreMappings { Mappings = _mappings }.EncodeBinaryMessage());
        AtomicFile.Publish(tmp, _file);

        // Remapping walks ToList snapshots of the albums and performers, and every tag is marked
        // with DirtyFlag.Load, so data derived from genre names is rebuilt against the new
        // mappings.
        foreach (var albm in _library.Index.Albums.ToList())
        {
            albm.RemapGenres(_library.Env);
        }
        foreach (var perf in _library.Index.Performers.ToList())
        {
            perf.RemapGenres(_library.Env);
        }
        foreach (var tag in _library.TagManager.Tags)
        {
            _library.Env.Dirty(tag, false, DirtyFlag.Load);
        }
    }

    public void Load()
    {
        // With no file, the current mappings are left as they are; a file that fails to read or
        // decode is logged and skipped.
        if (File.Exists(_file))
        {
            try
            {
                var mappings = File.ReadAllBytes(_file).DecodeBinaryMessage<MusicDb.GenreMappings>();
                Load(mappings);

            }
            catch (Exception e)
            {
                Log.WriteException("failed to load genre mappings", e);
            }
        }
    }

    private void Load(MusicDb.GenreMappings mappings)
    {
        // The dictionary is rebuilt in list order, so later entries for a repeated local genre
        // win.
        _mapping_dict.Clear();
        _mappings.Replace(mappings.Mappings);
        foreach (var mapping in _mappings)
        {
            _mapping_dict[mapping.LocalGenre] = mapping.Genre;
        }
    }

    public bool TryMapGenre(string localgenre, out string genre)
    {
        return _mapping_dict.TryGetValue(localgenre, out genre);
    }
    }
}
