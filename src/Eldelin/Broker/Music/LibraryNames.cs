/*
 * Defines the library's named lookup entities (countries, places, labels, forms, periods and
 * credit roles) on a shared base that derives filter and sort keys from the name on first use.
 * When a localization category is set, the base also caches a localized name and keys for each
 * language. Constructors that take a mutation env register the new object as dirty under the Load
 * flag, and each Dirty override registers it again with the second argument false. Text search
 * scoring and ordering both use the unlocalized sort key. LibraryCredit is a value that pairs a
 * role with a performer; it compares by reference identity of those two and by credit type.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Broker.Api;
using Broker.Api.Query;
using Eldelin.Broker.Api;
using Eldelin.Broker.Core.Library;
using Base;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// The self-referencing constraint lets CompareTo take the concrete subtype, so only names of
    /// the same kind are compared.
    /// </summary>
    public abstract class NameBase<T> : ImmutableLibraryObject, ITextSearchNode<object>, IComparable<T> where T : NameBase<T>
    {
        readonly string _name;
        /// <summary>
        /// Null until FilterKey is first read; from then on it holds the key derived from _name,
        /// and _sortkey does the same for SortKey.
        /// </summary>
        string _filterkey;
        string _sortkey;
        /// <summary>
        /// Keyed by language, and filled only by GetLocalizedStrings when _localizationCategory is
        /// non-null.
        /// </summary>
        protected ConcurrentDictionary<string, (string name, string filterKey, string sortKey)> _localizedDict;
        /// <summary>
        /// Null for countries, places, labels and env-built credit roles, which turns localization
        /// off for them; forms, periods and env-less credit roles pass a category.
        /// </summary>
        protected string _localizationCategory;

        public NameBase(LibraryMutationEnv env, string name, string localizationCategory = null)
        {
            _name = name;
            _localizedDict = new ConcurrentDictionary<string, (string name, string filterKey, string sortKey)>();
            _localizationCategory = localizationCategory;
        }

        public string Name => _name;

        public string FilterKey
        {
            get {
                // The assignment inside the conditional both computes and caches the key on the
                // first read.
                return _filterkey != null ? _filterkey : _filterkey = KeyNameHelper.DefaultFilterKey(_name);
            }
        }

        public string SortKey
        {
            get {
                return _sortkey != null ? _sortkey : _sortkey = KeyNameHelper.DefaultSortKey(_name);
            }
        }

        /// <summary>
        /// On a cache miss it looks up the localized term, derives both keys from that term and
        /// stores the tuple. For example, the first call for a form named "Sonata" in "de" looks up
        /// ("de", "form", "Sonata"), and later "de" calls reuse the cached tuple. A null or empty
        /// language, or a missing category, returns the unlocalized name and keys.
        /// </summary>
        public (string name, string filterKey, string sortKey) GetLocalizedStrings(string language)
        {
            if (_localizationCategory != null && !string.IsNullOrEmpty(language)) {
                if (!_localizedDict.TryGetValue(language, out var result)) {
                    var name = LocalizationDict.Instance.LookupLocalizedTerm(language, _localizationCategory, _name);
                    var filterKey = KeyNameHelper.DefaultFilterKey(name);
                    var sortKey = KeyNameHelper.DefaultSortKey(name);

                    result = (name, filterKey, sortKey);
                    // The indexer overwrites rather than failing, so two threads that miss on the
                    // same language at once both succeed and the later store wins.
                    _localizedDict[language] = result;
                }
                return result;
            }
            else {
                return (Name, FilterKey, SortKey);
            }
        }

        public string GetLocalizedName(string language) => GetLocalizedStrings(language).name;
        public string GetLocalizedFilterKey(string language) => GetLocalizedStrings(language).filterKey;
        public string GetLocalizedSortKey(string language) => GetLocalizedStrings(language).sortKey;

        #region ITextSearchNode

        /// <summary>
        /// Both scores ignore the context and rank on the unlocalized sort key, so a localized name
        /// does not affect search.
        /// </summary>
        double ITextSearchNode<object>.Score(object cx, TextQuery query) { return query.Score(SortKey); }
        double ITextSearchNode<object>.InstantScore(object cx, TextQuery query) { return query.Score(SortKey); }

        #endregion
        public override string ToString() { return string.Format("{0}[name={1}]", GetType().Name, Name); }
        /// <summary>
        /// string.CompareTo is culture-sensitive, and a null other throws.
        /// </summary>
        public int CompareTo(T other) { return SortKey.CompareTo(other.SortKey); }
    }

    public class LibraryCountry : NameBase<LibraryCountry>, CountryLite
    {
        public LibraryCountry(LibraryMutationEnv env, string name)
            : base(env, name)
        {
            // Registers the new object with the env under Load; the second argument is true here
            // and false in Dirty below.
            env.Dirty(this, true, DirtyFlag.Load);
        }
        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, false, DirtyFlag.Load);
        }
        #region NamedBroke

        /// <summary>
        /// The accessors discard handlers, so subscribers to Changed are never called.
        /// </summary>
        public event Action<CountryLite> Changed { add { } remove { } }
        #endregion
    }

    public class LibraryPlace : NameBase<LibraryPlace>, PlaceLite
    {
        /// <summary>
        /// These count performers rather than store them; IsBirthPlace and IsDeathPlace are true
        /// only while their count is above zero.
        /// </summary>
        int _birthperformercount;
        int _deathperformercount;

        public LibraryPlace(LibraryMutationEnv env, string name)
            : base(env, name)
        {
            env.Dirty(this, true, DirtyFlag.Load);
        }
        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, false, DirtyFlag.Load);
        }

        public bool IsBirthPlace
        {
            get { return _birthperformercount > 0; }
        }

        public bool IsDeathPlace
        {
            get { return _deathperformercount > 0; }
        }

        /// <summary>
        /// The performer argument is not recorded, so adding the same performer twice counts twice.
        /// </summary>
        public void AddBirthPerformer(LibraryPerformer performer)
        {
            _birthperformercount += 1;
        }
        public void RemoveBirthPerformer(LibraryPerformer performer)
        {
            _birthperformercount -= 1;
        }
        public void AddDeathPerformer(LibraryPerformer performer)
        {
            _deathperformercount += 1;
        }
        public void RemoveDeathPerformer(LibraryPerformer performer)
        {
            _deathperformercount -= 1;
        }
        #region NamedBroke

        public event Action<PlaceLite> Changed { add { } remove { } }
        #endregion
    }

    public class LibraryLabel : NameBase<LibraryLabel>, LabelLite
    {
        public LibraryLabel(LibraryMutationEnv env, string name)
            : base(env, name)
        {
            env.Dirty(this, true, DirtyFlag.Load);
        }
        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, false, DirtyFlag.Load);
        }

        #region NamedBroke

        public event Action<LabelLite> Changed { add { } remove { } }
        #endregion
    }

    public class LibraryForm : NameBase<LibraryForm>, FormLite
    {
        public LibraryForm(LibraryMutationEnv env, string name)
            : base(env, name, "form")
        {
            env.Dirty(this, true, DirtyFlag.Load);
        }
        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, false, DirtyFlag.Load);
        }

        #region NamedBroke

        public event Action<FormLite> Changed { add { } remove { } }
        #endregion
    }

    public class LibraryPeriod : NameBase<LibraryPeriod>, PeriodLite
    {
        public LibraryPeriod(LibraryMutationEnv env, string name)
            : base(env, name, "period")
        {
            env.Dirty(this, true, DirtyFlag.Load);
        }
        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, false, DirtyFlag.Load);
        }

        #region NamedBroke

        public event Action<PeriodLite> Changed { add { } remove { } }
        #endregion
    }

    public class LibraryCreditRole : NameBase<LibraryCreditRole>, CreditRoleLite
    {
        readonly CreditType _type;

        /// <summary>
        /// This constructor takes no env, so it registers nothing as dirty, and it sets the
        /// "creditRole" category. The env constructor below sets no category, so its localized
        /// strings fall back to the plain name.
        /// </summary>
        public LibraryCreditRole(string name, CreditType type) : base(null, name, "creditRole")
        {
            _type = type; // ignore changes after load
        }

        public LibraryCreditRole(LibraryMutationEnv env, string name, CreditType type)
            : base(env, name)
        {
            env.Dirty(this, true, DirtyFlag.Load);
            _type = type; // ignore changes after load
        }

        public CreditType Type
        {
            get { return _type; }
        }

        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, false, DirtyFlag.Load);
        }

        #region NamedBroke

        public event Action<CreditRoleLite> Changed { add { } remove { } }
        #endregion

        /// <summary>
        /// Overrides the base format to also show the sort key and credit type.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "LibraryCreditRole[name={0}, sortkey={1}, type={2}]", Name, SortKey, Type);
        }
    }


    /// <summary>
    /// A default instance has null Role and Performer, so ToString and GetHashCode throw
    /// NullReferenceException on it.
    /// </summary>
    public struct LibraryCredit
    {
        readonly long _original_performerid;            // 'artist id'
        readonly LibraryCreditRole _role;               // backref
        readonly LibraryPerformer _performer;           // backref
        readonly CreditType _type;                      // from direct db metadata

        public long OriginalPerformerId => _original_performerid;
        public LibraryCreditRole Role => _role;
        public LibraryPerformer Performer => _performer;
        public CreditType Type => _type;

        public LibraryCredit(LibraryMutationEnv env, LibraryCreditRole role, long original_performerid, LibraryPerformer performer, CreditType type)
        {
            _original_performerid = original_performerid;
            _role = role;
            _performer = performer;
            _type = type;
        }

        public override string ToString()
        {
            return string.Format("LibraryCredit[role.name={0},performer.name={1}]", Role.Name, Performer.Name);
        }

        public override int GetHashCode()
        {
            // Type is left out of the hash, so credits that differ only in type collide but are
            // told apart by Equals. The hash stays consistent because equal credits share both
            // references.
            return Role.GetHashCode() ^ Performer.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a LibraryCredit, including null, is not equal.
            if (!(obj is LibraryCredit other))
                return false;
            // OriginalPerformerId plays no part in equality; two credits that hold the same role
            // and performer objects and the same type are equal.
            return ReferenceEquals(other._role, _role)
                && ReferenceEquals(other._performer, _performer)
                && _type == other._type;
        }

        internal Credit ToApiCredit()
        {
            // Uses this credit's own type rather than the role's type, and passes only the role's
            // unlocalized name.
            return new Credit(Performer, Role.Name, Type);
        }
    }
}
