/*
 * Infers a work's instrumentation from its title alone and supplies the word-boundary string
 * helpers that job needs. GetInstrumentation passes the title through _Normalize to
 * _FindInstrumentation. That method drops parentheticals and keeps only the text after the last "
 * for ". If a fixed phrase such as "string orchestra" remains, it returns a ready-made ensemble
 * result. Otherwise it repeatedly scans the Instruments table, tallying a count per instrument and
 * cutting each match out of the string. The tallies become one Details element per instrument, and
 * the Summary names the first InstrumentClass, by ascending Priority, that every found instrument
 * lists. The class, ordinal and instrument tables are built once in the static constructor and
 * only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// This derives instrumentation information from titles only.
    /// </summary>
    public static class MusicInstrumentationMunge
    {
        /// <summary>
        /// Set when CommandLine.Get returns non-null for instrumentationtrace, and fixed from type
        /// initialization on; it only gates the log lines written during matching.
        /// </summary>
        private static bool Trace = Zalsabex.CommandLine.Get("instrumentationtrace") != null;

        /// <summary>
        /// Pairs a display Name with its normalized KeyName; all matching here compares against
        /// KeyName, while Name is used only in trace output.
        /// </summary>
        public class Matchable
        {
            public Matchable(string name)
            {
                Name = name;
                // Computed once at construction, so KeyName is whatever _Normalize produces then;
                // a null name gives a null KeyName.
                KeyName = _Normalize(name);
            }
            public readonly String KeyName;
            public readonly String Name;
        }

        /// <summary>
        /// The plural gets its own normalized key and is tried before the singular in
        /// _FindInstrumentation, so a count in front, as in "3 violins", is read as a number; where
        /// plural and singular are spelled alike, as with Timpani or Brass, the plural branch
        /// always takes the hit.
        /// </summary>
        public class MatchableWithPlural : Matchable
        {
            public MatchableWithPlural(string name, string plural) : base(name)
            {
                Plural = new Matchable(plural);
            }

            public readonly Matchable Plural;
        }

        public class InstrumentClass : MatchableWithPlural
        {
            public InstrumentClass(string name, string plural, int priority) : base(name, plural)
            {
                Priority = priority;
            }
            /// <summary>
            /// Lower values win: InstrumentClasses is sorted ascending, so the summary prefers a
            /// priority 1 class such as String over Wind (2) or Instrument (3) when the found
            /// instruments share both.
            /// </summary>
            public readonly int Priority;
        }

        /// <summary>
        /// A word that, placed directly after a singular instrument name, gives that instrument's
        /// count; "cello duet" yields 2 cellos.
        /// </summary>
        private class EnsembleOrdinal : Matchable
        {
            public EnsembleOrdinal(string name, int count) : base(name)
            {
                Count = count;
            }
            public readonly int Count;
        }

        public class Instrument : MatchableWithPlural
        {
            public Instrument(string name, string plural, params InstrumentClass[] classes) : base(name, plural)
            {
                Classes = classes;
            }
            /// <summary>
            /// _FindInstrumentation only tests this array with Contains while walking
            /// InstrumentClasses in Priority order.
            /// </summary>
            public readonly InstrumentClass[] Classes;
        }


        #region Static data

        /// <summary>
        /// Sorted by ascending Priority in the static constructor; the summary takes the first
        /// entry that every found instrument lists.
        /// </summary>
        private static readonly InstrumentClass[] InstrumentClasses;
        /// <summary>
        /// Scanned in array order on every pass, so an earlier entry claims overlapping text first:
        /// "double bass" is consumed by Double Bass before Bass is tried.
        /// </summary>
        private static readonly Instrument[] Instruments;
        /// <summary>
        /// Tried in listed order right after a singular instrument name.
        /// </summary>
        private static readonly EnsembleOrdinal[] EnsembleOrdinals;
        /// <summary>
        /// Count-to-ordinal lookup filled from EnsembleOrdinals by indexer, so a repeated count
        /// would replace the earlier entry.
        /// </summary>
        private static readonly Dictionary<int, EnsembleOrdinal> EnsembleOrdinalsByCount = new Dictionary<int, EnsembleOrdinal>();

        /// <summary>
        /// Singular KeyName to Instrument; the field initializer creates it before the static
        /// constructor body fills it.
        /// </summary>
        public static readonly Dictionary<string, Instrument> InstrumentsBySortKey = new Dictionary<string, Instrument>();
        /// <summary>
        /// Matched after a singular name, as in "violin ensemble", to mark that instrument's count
        /// as indeterminate.
        /// </summary>
        private static readonly MatchableWithPlural Ensemble = new MatchableWithPlural("Ensemble", "Ensembles");

        /// <summary>
        /// Rewrites " &amp; " to " and " so that "Violin &amp; Piano" and "Violin and Piano" give
        /// the same key, then defers to KeyNameHelper.DefaultSortKey; null passes straight through
        /// as null.
        /// </summary>
        private static String _Normalize(String s)
        {
            if (s == null) return null;

            s = s.Replace(" & ", " and ");

            return KeyNameHelper.DefaultSortKey(s, false);
        }

        /// <summary>
        /// All field initializers, Trace and both dictionaries included, have run before this body
        /// starts, so the loops here can fill the dictionaries; classes are built first because the
        /// instrument entries reference those objects.
        /// </summary>
        static MusicInstrumentationMunge()
        {
            // Every entry in Instruments lists this class, so it is the summary class whenever the
            // found instruments share nothing narrower, e.g. violin together with flute.
            var typeClass = new InstrumentClass("Instrument", "Instruments", 3);
            var instPerc = new InstrumentClass("Percussion", "Percussion", 2);
            var instWind = new InstrumentClass("Wind", "Winds", 2);
            var instStr = new InstrumentClass("String", "Strings", 1);
            var instBrass = new InstrumentClass("Brass", "Brass", 1);
            var instWw = new InstrumentClass("Woodwind", "Woodwinds", 1);
            var instKey = new InstrumentClass("Keyboard", "Keyboard", 1);
            var instVoice = new InstrumentClass("Voice", "Vocal", 1);
            var instOther = new InstrumentClass("Other", "Others", 2);

            // OrderBy is stable, so equal priorities keep this listed order: String, Brass,
            // Woodwind, Keyboard, Voice (1), then Percussion, Wind, Other (2), then Instrument
            // (3).
            InstrumentClasses = new [] { instStr, instBrass, instWw, instKey, instPerc, instWind, instVoice, typeClass, instOther} .OrderBy(x => x.Priority).ToArray();

            EnsembleOrdinals = new[]
            {
                new EnsembleOrdinal("Solo", 1),
                new EnsembleOrdinal("Duet", 2),
                new EnsembleOrdinal("Trio", 3),
                new EnsembleOrdinal("Quartet", 4),
                new EnsembleOrdinal("Quintet", 5),
                new EnsembleOrdinal("Sextet", 6),
                new EnsembleOrdinal("Septet", 7),
                new EnsembleOrdinal("Octet", 8),
            };

            foreach (var o in EnsembleOrdinals)
            {
                EnsembleOrdinalsByCount[o.Count] = o;
            }

            // the listed order of each instrument's class
            // should always put its highest precedence group first.
            Instruments = new[]
            {
                // strings
                new Instrument("Violin", "Violins", instStr, typeClass),
                new Instrument("Viola", "Violas", instStr, typeClass),
                new Instrument("Cello", "Cellos", instStr, typeClass),
                new Instrument("Double Bass", "Double Basses", instStr, typeClass),
                new Instrument("Bass", "Basses", instStr, typeClass),
                new Instrument("Guitar", "Guitars", instStr, typeClass),
                new Instrument("Banjo", "Banjos", instStr, typeClass),
                new Instrument("Ukelele", "Ukeleles", instStr, typeClass),
                new Instrument("Electric Guitar", "Electric Guitars", instStr, typeClass),
                new Instrument("Electric Bass", "Electric Basses", instStr, typeClass),
                // reed and free
                new Instrument("Accordion", "Accordions", typeClass),
                new Instrument("Concertina", "Concertina", typeClass),
                new Instrument("Bandoneon", "Bandoneon", typeClass),
                new Instrument("Harmonica", "Harmonicas", typeClass),
                // winds and reeds
                new Instrument("Clarinet", "Clarinets", instWw, instWind, typeClass),
                new Instrument("Alto Clarinet", "Alto Clarinets", instWw, instWind, typeClass),
                new Instrument("Bass Clarinet", "Bass Clarinets", instWw, instWind, typeClass),
                new Instrument("Contrabass Clarinet", "Contrabass Clarinets", instWw, instWind, typeClass),
                new Instrument("Piccolo", "Piccolos", instWw, instWind, typeClass),
                new Instrument("Flute", "Flutes", instWw, instWind, typeClass),
                new Instrument("Alto Flute", "Alto Flutes", instWw, instWind, typeClass),
                new Instrument("Bass Flute", "Bass Flutes", instWw, instWind, typeClass),
                new Instrument("Contrabass Flute", "Contrabass Flutes", instWw, instWind, typeClass),
                new Instrument("Oboe", "Oboes", instWw, instWind, typeClass),
                new Instrument("Bassoon", "Bassoons", instWw, instWind, typeClass),
                new Instrument("Contrabassoon", "Contrabassoons", instWw, instWind, typeClass),
                new Instrument("Sopranino Saxophone", "Sopranino Saxophones", instWw, instWind, typeClass),
                new Instrument("Soprano Saxophone", "Soprano Saxophones", instWw, instWind, typeClass),
                new Instrument("Alto Saxophone", "Alto Saxophones", instWw, instWind, typeClass),
                new Instrument("Tenor Saxophone", "Tenor Saxophones", instWw, instWind, typeClass),
                new Instrument("Baritone Saxophone", "Baritone Saxophones", instWw, instWind, typeClass),
                new Instrument("Bass Saxophone", "Bass Saxophones", instWw, instWind, typeClass),
                new Instrument("Contrabass Saxophone", "Contrabass Saxophones", instWw, instWind, typeClass),
                new Instrument("Saxophone", "Saxophones", instWw, instWind, typeClass),
                // brass
                new Instrument("Trumpet", "Trumpets", instBrass, instWind, typeClass),
                new Instrument("Cornet", "Cornets", instBrass, instWind, typeClass),
                new Instrument("Flugelhorn", "Flugelhorns", instBrass, instWind, typeClass),
                new Instrument("Euphonium", "Euphoniums", instBrass, instWind, typeClass),
                new Instrument("Tuba", "Tubas", instBrass, instWind, typeClass),
                new Instrument("Trombone", "Trombones", instBrass, instWind, typeClass),
                new Instrument("Bass Trombone", "Bass Trombones", instBrass, instWind, typeClass),
                new Instrument("French Horn", "French Horns", instBrass, instWind, typeClass),
                new Instrument("Horn", "Horns", instBrass, instWind, typeClass),
                // keyboards
                new Instrument("Keyboard", "Keyboards", instKey, instPerc, typeClass),
                new Instrument("Organ", "Organs", instKey, instPerc, typeClass),
                new Instrument("Harpsichord", "Harpsichords", instKey, instPerc, typeClass),
                new Instrument("Celeste", "Celestes", instKey, instPerc, typeClass),
                new Instrument("Piano", "Pianos", instKey, instPerc, typeClass),
                new Instrument("Clavier", "Claviers", instKey, instPerc, typeClass),
                new Instrument("Pianoforte", "Pianofortes", instKey, instPerc, typeClass),
                new Instrument("Synthesizer", "Synthesizers", instKey, instPerc, typeClass),
                // percussion
                new Instrument("Marimba", "Marimbas", instPerc, typeClass),
                new Instrument("Vibraphone", "Vibraphones", instPerc, typeClass),
                new Instrument("Timpani", "Timpani", instPerc, typeClass),
                new Instrument("Tympani", "Tympani", instPerc, typeClass),
                new Instrument("Xylophone", "Xylophones", instPerc, typeClass),
                // voices
                new Instrument("Soprano", "Sopranos", instVoice, typeClass),
                new Instrument("Mezzo-Soprano", "Mezzo-Sopranos", instVoice, typeClass),
                new Instrument("Alto", "Altos", instVoice, typeClass),
                new Instrument("Contralto", "Contraltos", instVoice, typeClass),
                new Instrument("Countertenor", "Countertenor", instVoice, typeClass),
                new Instrument("Tenor", "Tenors", instVoice, typeClass),
                new Instrument("Tenor", "Tenors", instVoice, typeClass),
                new Instrument("Baritone", "Baritones", instVoice, typeClass),
                new Instrument("Bass", "Basses", instVoice, typeClass),
                new Instrument("Choir", "Choirs", instVoice, typeClass),
                new Instrument("Vocal", "Voices", instVoice, typeClass),
                new Instrument("Unaccompanied Voice", "Unaccompanied Voices", instVoice, typeClass),
                // other
                new Instrument("Instrument", "Instruments", typeClass),
                new Instrument("Performer", "Performers", typeClass),
                new Instrument("Brass", "Brass", instBrass, typeClass),
                new Instrument("Reed", "Reeds", instWw, instWind, typeClass),
                new Instrument("Woodwind", "Woodwinds", instWw, typeClass),
                new Instrument("Wind Instrument", "Wind Instruments", instWind, typeClass),
                new Instrument("Wind", "Winds", instWind, typeClass),
                new Instrument("String", "Strings", instStr, typeClass),
                new Instrument("Percussion", "Percussion", instPerc, typeClass),
                new Instrument("Choral", "Choral", instVoice, typeClass),
                new Instrument("Chorus", "Chorus", instVoice, typeClass),
                new Instrument("Tape", "Tapes", instOther, typeClass),
                new Instrument("Continuo", "Continuo", instOther, typeClass),               
            };

            // Uses the indexer rather than Add, so names listed twice, such as Bass and Tenor,
            // overwrite instead of throwing and the later entry wins; "bass" therefore maps to the
            // voice Bass here, although the scan in _FindInstrumentation meets the string Bass
            // first.
            foreach (var i in Instruments)
            {
                InstrumentsBySortKey[i.KeyName] = i;
            }
        }

        /// <summary>
        /// Maps a known singular key to the instrument's singular or plural KeyName; an unknown
        /// key, including a plural key, comes back unchanged, and a null keyname makes
        /// Dictionary.TryGetValue throw ArgumentNullException.
        /// </summary>
        public static String GetElementSortKey(String keyname, bool is_plural)
        {
            Instrument i;
            if (InstrumentsBySortKey.TryGetValue(keyname, out i))
            {
                return is_plural ? i.Plural.KeyName : i.KeyName;
            }

            return keyname;
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Expects an already normalized title and returns null when nothing usable is found. The
        /// order matters: parentheticals and everything before the last " for " are cut first, then
        /// the fixed phrase checks run on what is left, and only then are instruments counted.
        /// </summary>
        static MusicDb.Instrumentation _FindInstrumentation(String keyname)
        {
            if (keyname == null) return null;

            // remove (...) parentheticals
            {
                int iof;
                // Each pass joins the text before "(" and after the next ")" with one space, so
                // "sonata (arr) for flute" becomes "sonata for flute"; an "(" with no later ")"
                // ends the loop and the rest is kept as is.
                while ((iof = keyname.IndexOf("(")) != -1)
                {
                    var iof2 = keyname.IndexOf(")", iof);
                    if (iof2 == -1) break;

                    keyname = keyname.Substring(0, iof).TrimEnd(' ') + " " + keyname.Substring(iof2 + 1).TrimStart(' ');
                }
            }

            // strip off the end after "for"
            {
                var idx = keyname.LastIndexOf(" for ");
                if (idx != -1)
                {
                    // LastIndexOf keeps only what follows the final " for ", and idx + 5 skips
                    // those five characters: "suite for the stage for two pianos" becomes "two
                    // pianos"; with no " for " the whole string is kept.
                    keyname = keyname.Substring(idx + 5);
                }
            }

            // some hard-coding
            if (keyname.ContainsWords("concerto"))
            {
                // A concerto is recorded as an orchestra plus one unnamed instrument, in both
                // Summary and Details; like every phrase check below, this one sees only the text
                // left after the " for " cut.
                return new MusicDb.Instrumentation
                {
                    Summary =
                    {
                        new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "orchestra" },
                        new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Instrument, Name = "instrument", Count = 1 },
                    },
                    Details =
                    {
                        new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "orchestra" },
                        new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Instrument, Name = "instrument", Count = 1 },
                    }
                };
            }
            // Each phrase check returns on its first hit, so their order settles overlaps: "wind
            // orchestra" and "string orchestra" are caught before the generic orchestra check
            // further down.
            if (keyname.ContainsWords("wind ensemble") || keyname.ContainsWords("wind orchestra") || keyname.ContainsWords("wind band"))
            {
                return new MusicDb.Instrumentation
                {
                    Summary = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "wind ensemble" }, },
                    Details = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "wind ensemble" }, }
                };
            }
            if (keyname.ContainsWords("string ensemble") || keyname.ContainsWords("string orchestra"))
            {
                return new MusicDb.Instrumentation
                {
                    Summary = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "string ensemble" },  },
                    Details = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "string ensemble" },  }
                };
            }
            // Comes before the plain orchestra check so that "chamber orchestra" yields small
            // orchestra rather than orchestra.
            if (keyname.ContainsWords("chamber orchestra") || keyname.ContainsWords("chamber symphony") || keyname.ContainsWords("chamber philharmonic"))
            {
                return new MusicDb.Instrumentation
                {
                    Summary = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "small orchestra" },  },
                    Details = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "small orchestra" }, }
                };
            }
            // "orchestral" is listed separately because ContainsWords rejects "orchestra" inside
            // "orchestral", where a letter follows the match.
            if (keyname.ContainsWords("symphony") || keyname.ContainsWords("philharmonic") || keyname.ContainsWords("orchestral") || keyname.ContainsWords("orchestra"))
            {
                return new MusicDb.Instrumentation
                {
                    Summary = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "orchestra" },  },
                    Details = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "orchestra" }, }
                };
            }
            if (keyname.ContainsWords("concert band") || keyname.ContainsWords("military band"))
            {
                return new MusicDb.Instrumentation
                {
                    Summary = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "band" },  },
                    Details = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "band" }, }
                };
            }
            if (keyname.ContainsWords("film score") || keyname.ContainsWords("film scene") || keyname.ContainsWords("the film"))
            {
                return new MusicDb.Instrumentation
                {
                    Summary = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "film score" },  },
                    Details = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "film score" }, }
                };
            }
            if (keyname.ContainsWords("opera"))
            {
                return new MusicDb.Instrumentation
                {
                    Summary = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "opera" },  },
                    Details = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "opera" }, }
                };
            }
            // Returns before any instrument scanning, so a title naming a choir never reaches the
            // Choir entry in Instruments, and instruments named alongside it go uncounted.
            if (keyname.ContainsWords("choir") || keyname.ContainsWords("chorus"))
            {
                return new MusicDb.Instrumentation
                {
                    Summary = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "choir" },  },
                    Details = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "choir" }, }
                };
            }
            if (keyname.ContainsWords("spoken word") || keyname.ContainsWords("interview"))
            {
                return new MusicDb.Instrumentation
                {
                    Summary = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "spoken word" },  },
                    Details = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "spoken word" }, }
                };
            }
            if (keyname.ContainsWords("musical"))
            {
                return new MusicDb.Instrumentation
                {
                    Summary = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "musical theater" },  },
                    Details = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "musical theater" }, }
                };
            }
            // Only reached when no orchestra word matched, since such titles have already returned
            // above.
            if (keyname.ContainsWords("concert overture"))
            {
                return new MusicDb.Instrumentation
                {
                    Summary = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "orchestra" },  },
                    Details = { new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Ensemble, Name = "orchestra" }, }
                };
            }
        
            // Per-instrument tallies: a number is a known count, null means indeterminate, and
            // _AggregateInstrument keeps a null once it is set.
            var counts = new Dictionary<Instrument, int?>();
            int iof;
            bool found;
            // Each pass gives every instrument at most one plural or singular hit, and each hit
            // cuts its text out of keyname; repeated mentions are picked up on later passes, and
            // the loop ends after a pass that matches nothing.
            do
            {
                found = false;

                // get every instrument in the list that's mentioned by plural in this next iteration and tally them up
                foreach (var i in Instruments)
                {
                    // match plurals first (e.g. "3 violins ...")
                    if ((iof = keyname.WordsIndexOf(i.Plural.KeyName)) != -1)
                    {
                        found = true;

                        // The count is a digit run before the plural ("3 violins" gives 3), else a
                        // multiplier word ("triple flutes" gives 3), else null, which leaves plain
                        // "violins" indeterminate.
                        var cnt = keyname.TryGetNumberBefore(iof);
                        if (!cnt.HasValue) cnt = keyname.TryGetMultiplierBefore(iof);

                        _AggregateInstrument(counts, i, cnt);
                        // Only the plural name is cut; a number or multiplier word in front of it
                        // stays in keyname.
                        keyname = keyname.RemoveSubstring(iof, i.Plural.KeyName.Length);

                        if (Trace)
                        {
                            Base.Log.WriteInfo("[music/instrumentation]    found {0} {1}", cnt.HasValue ? cnt.Value.ToString() : "indeterminate", i.Plural.Name);
                        }
                        continue;
                    }

                    // single instrument:
                    // either ordinal + name:  "... for solo violin ..."
                    // or name + ordinal: "... for cello duet ..."
                    // or name, with multiplier: "... for firing cannon ..."
                    // or name, with nothing: we'll just assume 1
                    if ((iof = keyname.WordsIndexOf(i.KeyName)) != -1)
                    {
                        found = true;

                        bool matchedordinal = false;

                        // Index where a following word would begin, assuming exactly one
                        // separating character after the name; an ordinal or "ensemble" counts
                        // only if it starts exactly here.
                        var after = iof + i.KeyName.Length + 1;

                        foreach (var o in EnsembleOrdinals)
                        {
                            // For "cello duet", iof is 0 and after is 6, where "duet" starts, so 2
                            // is added and the whole ten-character "cello duet" span is cut.
                            if (keyname.WordsIndexOf(o.KeyName) == after)
                            {
                                matchedordinal = true;
                                _AggregateInstrument(counts, i, o.Count);
                                keyname = keyname.RemoveSubstring(iof, i.KeyName.Length + 1 + o.KeyName.Length);

                                if (Trace)
                                {
                                    Base.Log.WriteInfo("[music/instrumentation]    found {0} {1} via {2} ordinal", o.Count, i.Plural.Name, o.Name);
                                }
                                break;
                            }
                        }

                        // "for violin ensemble"
                        if (keyname.WordsIndexOf(Ensemble.KeyName) == after)
                        {
                            // Ensemble leaves the count indeterminate: "violin ensemble" records
                            // violins with a null count.
                            _AggregateInstrument(counts, i, null);
                            keyname = keyname.RemoveSubstring(iof, i.KeyName.Length + 1 + Ensemble.KeyName.Length);

                            if (Trace)
                            {
                                Base.Log.WriteInfo("[music/instrumentation]    found indeterminate {0} via {1} ordinal", i.Plural.Name, Ensemble.Name);
                            }

                            matchedordinal = true;
                        }

                        // A multiplier word right before the name scales the single count: "dual
                        // piano" records 2 pianos, "solo violin" records 1, and with no such word
                        // the count is 1.
                        var mul = keyname.TryGetMultiplierBefore(iof) ?? 1;

                        if (!matchedordinal)
                        {
                            var cnt = 1;

                            _AggregateInstrument(counts, i, cnt * mul);
                            if (Trace)
                            {
                                Base.Log.WriteInfo("[music/instrumentation]    found {1} {0}", i.Plural.Name, cnt * mul);
                            }

                            // Only the name is cut, so a preceding multiplier word stays behind in
                            // keyname.
                            keyname = keyname.RemoveSubstring(iof, i.KeyName.Length);
                        }
                    }
                }
            } while (found);

            // Starts at 0 and turns null as soon as any instrument is indeterminate; the count !=
            // null test then stops further summing, so violins 2 plus cello 1 gives 3, but violins
            // null plus cello 1 gives null.
            int? count = 0;
            var instruments = new HashSet<Instrument>();
            var result = new MusicDb.Instrumentation();
            foreach (var i in counts)
            {
                if (!i.Value.HasValue)
                {
                    count = null;
                }
                else if (count != null)
                {
                    count += i.Value.Value;
                }

                instruments.Add(i.Key);
                // One Details element per distinct instrument with its own count, named by its
                // normalized KeyName rather than its display Name.
                result.Details.Add(new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Instrument, Count = i.Value, Name = i.Key.KeyName });
            }
            // A total of zero means no instrument was found, or every count found was 0 as from "0
            // violins"; a null total skips this branch.
            if (count == 0)
            {
                return null;
            }

            // Takes the first class in Priority order that every found instrument lists: violin
            // plus cello gives String, piano plus marimba gives Percussion because marimba lacks
            // Keyboard, and violin plus flute falls back to Instrument.
            var inst_class = InstrumentClasses.Where(cls => instruments.All(i => i.Classes.Contains(cls))).FirstOrDefault();
            if (inst_class != null)
            {
                // Compared by KeyName, so this depends on the form _Normalize gives the class
                // names. For voice and percussion a total of exactly one gives Count 1, and any
                // other total, null included, gives an element with no Count.
                if (inst_class.KeyName == "voice")
                {
                    if (count == 1)
                    {
                        result.Summary.Add(new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Instrument, Count = 1, Name = "voice" });
                        return result;
                    }
                    result.Summary.Add(new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Instrument, Name = "voice" });
                }
                else if (inst_class.KeyName == "percussion")
                {
                    if (count == 1)
                    {
                        result.Summary.Add(new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Instrument, Count = 1, Name = "percussion" });
                        return result;
                    }
                    result.Summary.Add(new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Instrument, Name = "percussion" });
                }
                else
                {
                    // Other classes carry the total as it stands, which is null when any
                    // instrument was indeterminate.
                    result.Summary.Add(new MusicDb.InstrumentationElement { Type = Zalsabex.Broker.Api.InstrumentationElementType.Instrument, Count = count, Name = inst_class.KeyName });
                }

                return result;
            }

            return null;
        }

        private static String RemoveSubstring(this String s, int iof, int length)
        {
            // Cuts length characters from iof and joins the two sides directly, so the spaces on
            // both sides of a cut word remain: removing "violin" from "solo violin and piano"
            // leaves "solo  and piano"; iof + length beyond s.Length makes Substring throw
            // ArgumentOutOfRangeException.
            var s2 = s.Substring(0, iof) + s.Substring(iof + length);
            return s2;
        }

        /// <summary>
        /// Merges one sighting into counts: null overwrites whatever is there, a number adds to an
        /// existing number or starts a new entry, and a number arriving after a null is dropped.
        /// Violin 2 then 1 gives 3, a later null makes it null, and a further 4 leaves it null.
        /// </summary>
        private static void _AggregateInstrument(Dictionary<Instrument, int?> counts, Instrument i, int? count)
        {
            if (count == null)
            {
                counts[i] = count;
                return;
            }

            int? cur;
            if (counts.TryGetValue(i, out cur))
            {
                if (cur != null)
                {
                    counts[i] = cur.Value + count.Value;
                    return;
                }
                // if it has an existing null count, the result is also null, so do nothing
            }
            else
            {
                counts[i] = count.Value;
            }
        }

        #endregion


        #region Searching

        /// <summary>
        /// endindex is where a word starts, and a[endindex - 1] is taken as the separator; the
        /// method walks back over letters from there. "solo violin" with endindex 5 returns "solo".
        /// It returns null when endindex is below 2 or no letter sits just before the separator, as
        /// in "3 violins".
        /// </summary>
        public static String TryGetWordBefore(this String a, int endindex)
        {
            if (endindex < 2) return null;

            var startindex = endindex - 1;                  // move off the space

            while (startindex > 0 && Char.IsLetter(a[startindex - 1])) startindex--;
            if (startindex < (endindex - 1))
            {
                var word = a.Substring(startindex, endindex - startindex - 1);
                return word;
            }

            return null;
        }

        public static int? TryGetMultiplierBefore(this String a, int endindex)
        {
            var word = a.TryGetWordBefore(endindex);

            // The preceding word must equal one of these forms exactly; a null word, where
            // TryGetWordBefore found none, matches no case and gives null.
            switch (word)
            {
                case "solo": return 1;
                case "dueling": return 2;
                case "dual": return 2;
                case "double": return 2;
                case "triple": return 3;
                case "quadruple": return 4;
            }

            return null;
        }

        /// <summary>
        /// Walks back over digits from the separator at endindex - 1 and passes Utils.TryParseInt
        /// the digits together with that separator: "3 violins" with endindex 2 passes "3 ". Only
        /// the digit run next to the separator is taken, so "x3 violins" also passes "3 ", and with
        /// no digits just the separator character is passed.
        /// </summary>
        public static int? TryGetNumberBefore(this String a, int endindex)
        {
            if (endindex < 2) return null;

            var startindex = endindex - 1;                  // move off the space

            while (startindex > 0 && Char.IsDigit(a[startindex - 1])) startindex--;
            int result;
            if (Utils.TryParseInt(a.Substring(startindex, endindex - startindex), out result))
            {
                return result;
            }

            return null;
        }

        // locates the first natural word boundary for "b" at/after index "startidx" of "a"
        public static int WordsIndexOf(this String a, String b, int startidx)
        {
            var idx = a.IndexOf(b, startidx);
            if (idx == -1) return -1;

            // A hit exactly at startidx counts as starting a word even when a letter precedes it.
            // Only the first raw IndexOf hit is tested, so if it sits inside a longer word the
            // result is -1 even when a whole-word occurrence follows.
            var startok = idx == startidx || IsWordBreak(a[idx - 1]);
            var endok = (idx + b.Length) >= a.Length || IsWordBreak(a[idx + b.Length]);
            if (startok && endok) return idx;

            return -1;
        }

        // locates the first natural word boundary for "b" in "a"
        public static int WordsIndexOf(this String a, String b)
        {
            var idx = a.IndexOf(b);
            if (idx == -1) return -1;

            // Same first-hit rule as above, so "violin" in "violinist violin" gives -1 because the
            // hit at 0 is followed by 'i'.
            var startok = idx == 0 || IsWordBreak(a[idx - 1]);
            var endok = (idx + b.Length) >= a.Length || IsWordBreak(a[idx + b.Length]);
            if (startok && endok) return idx;

            return -1;
        }

        // locates the first natural word boundary for "b" in "a" returning whether it's found or not
        public static bool ContainsWords(this String a, String b)
        {
            // Uses the same first-hit rule as WordsIndexOf, but returns only whether that hit is a
            // whole word.
            var idx = a.IndexOf(b);
            if (idx == -1) return false;

            var startok = idx == 0 || IsWordBreak(a[idx - 1]);
            var endok = (idx + b.Length) >= a.Length || IsWordBreak(a[idx + b.Length]);
            return startok && endok;
        }

        private static bool IsWordBreak(char c)
        {
            // Whitespace and Unicode punctuation, hyphens included, count as breaks; letters,
            // digits and math symbols such as '+' do not, so "violin+piano" does not match
            // "violin".
            return Char.IsWhiteSpace(c) || Char.IsPunctuation(c);
        }

        #endregion


        /// <summary>
        /// Entry point: wraps GetInstrumentationCore in trace lines written before and after, and
        /// returns null when the title yields nothing.
        /// </summary>
        public static MusicDb.Instrumentation GetInstrumentation(WorkLiteData work)
        {
            if (Trace) Base.Log.WriteInfo("[music/instrumentation] Instrumentation for "+work+" ==> ");

            var result = GetInstrumentationCore(work);

            if (Trace) Base.Log.WriteInfo("[music/instrumentation]     {0}", result == null ? "<nothing>" : result.ToString());

            return result;
        }

        private static MusicDb.Instrumentation GetInstrumentationCore(WorkLiteData work)
        {
            // try to find it in the title
            var result = _FindInstrumentation(_Normalize(work.Title));
            if (result != null)
            {
                if (Trace) Base.Log.WriteInfo("[music/instrumentation]     Got '{0}' from work title", result);
                return result;
            }

            return null;
        }
    }
}
