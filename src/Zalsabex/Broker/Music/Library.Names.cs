using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Eldelin;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// The named catalogue entries (genres, labels, countries, places, periods, forms) kept in the
    /// library's name dictionaries, the work mapping helpers GetWorkById walks, and tag lookups.
    /// GetX(name) returns the entry for a name and makes it when the library has none yet; a null
    /// or empty name gives null. TryGetX only looks.
    /// </summary>
    public partial class Library
    {
        public LibraryGenre GetGenre(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            if (!_genres.TryGetValue(name, out var genre))
            {
                // A genre the genre hierarchy does not know: no sample performers, no description,
                // not present in the metadata.
                genre = new LibraryGenre(_env, name, Array.Empty<Sooid>(), null, false);
                _genres[name] = genre;
            }
            return genre;
        }

        public bool TryGetGenre(string name, out LibraryGenre genre)
        {
            genre = null;
            return name != null && _genres.TryGetValue(name, out genre);
        }

        public void AddGenre(LibraryGenre genre)
        {
            _genres[genre.Name] = genre;
        }

        public LibraryGenre[] GetGenres(IEnumerable<string> genres)
        {
            return genres.Select(x => GetGenre(x)).Where(x => x != null).ToArray();
        }

        public IEnumerable<GenreLite> GetGenreLites(IEnumerable<string> genres)
        {
            // This result is lazy, so genres are looked up again each time it is enumerated.
            return genres.Select(x => GetGenre(x)).Where(x => x != null);
        }

        public LibraryLabel GetLabel(string name) => _GetOrCreate(_labels, name, x => new LibraryLabel(_env, x));

        public bool TryGetLabel(string name, out LibraryLabel label)
        {
            label = null;
            return name != null && _labels.TryGetValue(name, out label);
        }

        public LibraryCountry GetCountry(string name) => _GetOrCreate(_countries, name, x => new LibraryCountry(_env, x));

        public LibraryPlace GetPlace(string name) => _GetOrCreate(_places, name, x => new LibraryPlace(_env, x));

        public LibraryPeriod GetPeriod(string name) => _GetOrCreate(_periods, name, x => new LibraryPeriod(_env, x));

        public LibraryForm GetForm(string name) => _GetOrCreate(_forms, name, x => new LibraryForm(_env, x));

        public IEnumerable<LibraryGenre> AllGenres { get { return _genres.Values.Distinct(); } }
        public IReadOnlyDictionary<string, LibraryLabel> Labels => _labels;
        public IReadOnlyDictionary<string, LibraryCountry> Countries => _countries;
        public IReadOnlyDictionary<string, LibraryPlace> Places => _places;
        public IReadOnlyDictionary<string, LibraryPeriod> Periods => _periods;
        public IReadOnlyDictionary<string, LibraryForm> Forms => _forms;
        public IReadOnlyDictionary<string, LibraryCreditRole> CreditRoles => _creditroles;

        public LibraryLabel[] GetLabels(IEnumerable<string> labels) => labels.Select(x => GetLabel(x)).Where(x => x != null).ToArray();

        public LibraryPeriod[] GetPeriods(IEnumerable<string> periods) => periods.Select(x => GetPeriod(x)).Where(x => x != null).ToArray();

        public LibraryForm[] GetForms(IEnumerable<string> forms) => forms.Select(x => GetForm(x)).Where(x => x != null).ToArray();

        static T _GetOrCreate<T>(Dictionary<string, T> dict, string name, Func<string, T> create) where T : class
        {
            if (string.IsNullOrEmpty(name))
                return null;
            if (!dict.TryGetValue(name, out var value))
                dict[name] = value = create(name);
            return value;
        }

        /// <summary>
        /// Yields the id itself, then the other source ids of the work it resolves to. Mappings
        /// are looked up under every one of these ids.
        /// </summary>
        private IEnumerable<long> _GetAllWorkIds(long workid)
        {
            yield return workid;

            var found = _GetWorkByIdUnmapped(workid, true);
            if (found == null)
                yield break;

            foreach (long id in found.SourceIds)
            {
                if (id != workid)
                    yield return id;
            }
        }

        internal LibraryWork _GetWorkByIdUnmapped(long workid, bool quiet = false)
        {
            LibraryWork libwork;
            if (_works.TryGetValue(workid, out libwork))
                return libwork;

            WorkLiteData data;
            if (_db.TryGetValue(workid, out data))
                return new LibraryWork(_env, data);

            if (!quiet)
                Debug.WriteWarning("[library] work id {0} ({1}) not found", workid, TinySooid.TryGet(workid)?.ToString() ?? "<no tinysooid mapping>");
            return null;
        }

        public void UpdateWork(MusicDb.LocalWork local = null, Eldelin.Msg.Metadata.Work metadata = null, MusicDb.WorkOverlay overlay = null)
        {
            CheckForLoadFailure();

            var results = _db.PutWork(local, metadata, overlay);

            // New mappings are added before works are reloaded and stale ones are removed after,
            // so resolution during the reload already sees the new mappings.
            foreach (var mapping in results.MappingsAdded)
            {
                _work_mappings.Add(mapping.SourceWorkId, mapping);
                _work_mappings_inv.Add(mapping.TargetWorkId, mapping);
            }

            foreach (var invalid in results.InvalidatedWorkIds)
            {
                long id = TinySooid.Get(invalid);
                WorkLiteData data;
                if (!_db.TryGetValue(id, out data))
                    throw new InvalidOperationException();

                // Only overlay changes clear the cached mappings derived from this work.
                if (overlay != null)
                    InvalidateWorkMappings(id);

                LibraryWork work;
                if (_works.TryGetValue(id, out work) && work.HasReferences)
                    work.Load(_env, data);
            }

            foreach (var mapping in results.MappingsRemoved)
            {
                _work_mappings.Remove(mapping.SourceWorkId, mapping);
                _work_mappings_inv.Remove(mapping.TargetWorkId, mapping);
            }
        }

        public IEnumerable<LibraryTag> GetTags(IEnumerable<string> tags)
        {
            // Unknown or null tags are dropped; the result is materialised.
            return tags.Select(x => GetTag(x)).Where(x => x != null).ToArray();
        }

        public IEnumerable<LibraryTag> GetTags(IEnumerable<TagLite> tags)
        {
            return tags.Select(x => GetTag(x.TagId)).Where(x => x != null).ToArray();
        }

        public LibraryTag GetTag(string tag)
        {
            if (tag == null)
                return null;

            // The input is lowercased and trimmed, and stored names are compared exactly.
            var name = tag.ToLowerInvariant().Trim();
            return _tagmanager.Tags.FirstOrDefault(x => x.Name == name);
        }

        public LibraryTag GetTag(Sooid tagid)
        {
            _tagmanager.TryGetValue(tagid, out var tagobj);
            return tagobj;
        }

        public LibraryTag GetTag(TagBase tag)
        {
            return GetTag(tag.TagId);
        }
    }
}
