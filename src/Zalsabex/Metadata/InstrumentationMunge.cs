/*
 * Derives a structured instrumentation, made of Summary and Details element lists, from a work
 * title, and turns such element lists back into display names. GetInstrumentation normalizes the
 * title and passes it to _FindInstrumentation. That method strips parenthesised text and
 * everything up to the last " for ", then tries a fixed series of ensemble keywords. Failing
 * those, it repeatedly scans the Instruments table for plural and singular names with counts,
 * ordinals or multipliers, and tallies them per instrument. The tally becomes Details, and the
 * first class shared by every found instrument becomes the one Summary entry. All tables are built
 * once in the static constructor, and ToDisplayString renders elements as names such as "Violin
 * Trio", optionally localized.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System;
using Base;

namespace Zalsabex.Metadata
{
    public static class InstrumentationMunge
    {
        /// <summary>
        /// Pairs a display name with its normalized form; KeyName is computed once here by
        /// _Normalize, so table names are matched in the same form that GetInstrumentation gives
        /// the title.
        /// </summary>
        public class Matchable {
            public readonly string KeyName;
            public readonly string Name;

            public Matchable(string name) {
                Name = name;
                KeyName = _Normalize(name);
            }
        }

        /// <summary>
        /// Adds a separately normalized plural; the matching loop tests Plural.KeyName before
        /// KeyName, so where both names are equal (Brass/Brass, Timpani/Timpani) only the plural
        /// branch is ever reached and the count comes from a number or multiplier word, else null.
        /// </summary>
        public class MatchableWithPlural : Matchable {
            public readonly Matchable Plural;
            public MatchableWithPlural(string name, string plural) : base(name) {
                Plural = new Matchable(plural);
            }
        }

        /// <summary>
        /// A grouping of instruments; Priority orders InstrumentClasses, lower values first, and
        /// the first class shared by every found instrument becomes the summary.
        /// </summary>
        public class InstrumentClass : MatchableWithPlural {
            public readonly int Priority;
            public InstrumentClass(string name, string plural, int priority) : base(name, plural) {
                Priority = priority;
            }
        }

        /// <summary>
        /// Maps an ensemble-size word such as Trio to its member count; it only counts when it
        /// directly follows a singular instrument name.
        /// </summary>
        class EnsembleOrdinal: Matchable {
            public readonly int Count;
            public EnsembleOrdinal(string name, int count) : base(name) { Count = count; }
        }

        /// <summary>
        /// Key is the raw lookup key for InstrumentsByKey and GetElementSortKey, while the
        /// inherited KeyName is what title matching uses; every entry in the static table lists the
        /// generic Instrument class last among its Classes.
        /// </summary>
        public class Instrument: MatchableWithPlural {
            public string Key { get; }
            public readonly InstrumentClass[] Classes;
            public Instrument(string key, string name, string plural, params InstrumentClass[] classes) : base(name, plural) { Key = key; Classes = classes; }
        }

        /// <summary>
        /// Read once at type initialization; when the instrumentationtrace option is present, each
        /// match in the counting loop and each non-null result is written with Log.WriteInfo.
        /// </summary>
        static readonly bool Trace = CommandLine.Get("instrumentationtrace") != null;

        /// <summary>
        /// Sorted by ascending Priority in the static constructor, which fixes the order in which
        /// the summary class is chosen.
        /// </summary>
        static readonly InstrumentClass[] InstrumentClasses;
        /// <summary>
        /// Order matters: the matching loop tries entries in array order and removes matched text,
        /// so an earlier entry claims a word before any later entry can see it.
        /// </summary>
        static readonly Instrument[] Instruments;
        static readonly EnsembleOrdinal[] EnsembleOrdinals;

        /// <summary>
        /// The field initializer runs before the static constructor body, so the dictionary exists
        /// when the body fills it from EnsembleOrdinals, keyed by Count 1 through 8.
        /// </summary>
        static readonly Dictionary<int, EnsembleOrdinal> EnsembleOrdinalsByCount = new();
        /// <summary>
        /// Filled from Instruments by Key in the static constructor; indexer assignment means a
        /// later duplicate Key would replace an earlier one instead of throwing.
        /// </summary>
        public static readonly Dictionary<string, Instrument> InstrumentsByKey = new();

        /// <summary>
        /// Matched as the word right after a singular instrument name, which marks that
        /// instrument's count as unknown (null).
        /// </summary>
        static readonly MatchableWithPlural Ensemble;
        /// <summary>
        /// Maps an element name to its singular and plural display forms for InstrumentWithCount;
        /// names missing here are displayed unchanged.
        /// </summary>
        static readonly Dictionary<string, (string, string)> InstrumentNames;

        /// <summary>
        /// Null passes through as null, which _FindInstrumentation then returns as no result. Only
        /// " &amp; " with spaces on both sides is rewritten to " and ", so "a&amp;b" is left alone.
        /// The DefaultSortKey result is the same form every Matchable.KeyName holds.
        /// </summary>
        static string _Normalize(string s) {
            if(s == null) { return null; }
            s = s.Replace(" & ", " and ");
            return KeyNameHelper.DefaultSortKey(s, false);
        }

        /// <summary>
        /// Builds the tables in dependency order: the class objects must exist before the
        /// Instruments entries that reference them, and each dictionary is filled only after its
        /// source array is complete.
        /// </summary>
        static InstrumentationMunge() {
            Ensemble = new MatchableWithPlural("Ensemble", "Ensembles");
            // Keyed by the element names that appear in InstrumentationElement.Name: instrument
            // keys, class names and the ensemble names _FindInstrumentation emits.
            InstrumentNames = new Dictionary<string, (string, string)> {
                { "wind ensemble", ("Wind Ensemble", "Wind Ensembles") },
                { "string ensemble", ("String Ensemble", "String Ensembles") },
                { "small orchestra", ("Small Orchestra", "Small Orchestras") },
                { "band", ("Band","Bands") },
                { "orchestra", ("Orchestra", "Orchestras") },
                { "film score", ("Film Score", "Film Score") },
                { "spoken word", ("Spoken Word", "Spoken Word") },
                { "musical theater", ("Musical Theater", "Musical Theater") },
                { "opera", ("Opera", "Opera") },

                { "string", ("String", "Strings") },
                { "instrument", ("Instrument", "Instruments") },
                { "brass", ("Brass", "Brass") },
                { "percussion", ("Percussion", "Percussion") },
                { "reed", ("Reed", "Reeds") },
                { "woodwind", ("Woodwind", "Woodwinds") },
                { "keyboard", ("Keyboard", "Keyboards") },
                { "voice", ("Voice", "Vocal") },

                { "violin", ("Violin", "Violins") },
                { "viola", ("Viola", "Violas") },
                { "cello", ("Cello", "Cellos") },
                { "other", ("Other", "Others") },

                { "doublebass", ("Double Bass", "Double Basses") },
                { "bass", ("Bass", "Basses") },
                { "guitar", ("Guitar", "Guitars") },
                { "banjo", ("Banjo", "Banjos") },
                { "ukelele", ("Ukelele", "Ukeleles") },
                { "electric guitar", ("Electric Guitar", "Electric Guitars") },
                { "electric bass", ("Electric Bass", "Electric Basses") },
                { "accordion", ("Accordion", "Accordions") },
                { "concertina", ("Concertina", "Concertina") },
                { "bandoneon", ("Bandoneon", "Bandoneon") },
                { "harmonica", ("Harmonica", "Harmonicas") },

                { "clarinet", ("Clarinet", "Clarinets") },
                { "alto clarinet", ("Alto Clarinet", "Alto Clarinets") },
                { "bass clarinet", ("Bass Clarinet", "Bass Clarinets") },
                { "contrabass clarinet", ("Contrabass Clarinet", "Contrabass Clarinets") },
                { "piccolo", ("Piccolo", "Piccolos") },
                { "flute", ("Flute", "Flutes") },
                { "alto flute", ("Alto Flute", "Alto Flutes") },
                { "bass flute", ("Bass Flute", "Bass Flutes") },
                { "contrabass flute", ("Contrabass Flute", "Contrabass Flutes") },
                { "oboe", ("Oboe", "Oboes") },
                { "bassoon", ("Bassoon", "Bassoons") },
                { "contrabassoon", ("Contrabassoon", "Contrabassoons") },
                { "sopranino saxophone", ("Sopranino Saxophone", "Sopranino Saxophones") },
                { "soprano saxophone", ("Soprano Saxophone", "Soprano Saxophones") },
                { "alto saxophone", ("Alto Saxophone", "Alto Saxophones") },
                { "tenor saxophone", ("Tenor Saxophone", "Tenor Saxophones") },
                { "baritone saxophone", ("Baritone Saxophone", "Baritone Saxophones") },
                { "bass saxophone", ("Bass Saxophone", "Bass Saxophones") },
                { "contrabass saxophone", ("Contrabass Saxophone", "Contrabass Saxophones") },
                { "saxophone", ("Saxophone", "Saxophones") },

                { "trumpet", ("Trumpet", "Trumpets") },
                { "cornet", ("Cornet", "Cornets") },
                { "flugelhorn", ("Flugelhorn", "Flugelhorns") },
                { "euphonium", ("Euphonium", "Euphoniums") },
                { "tuba", ("Tuba","Tubas") },
                { "trombone", ("Trombone", "Trombones") },
                { "bass trombone", ("Bass Trombone", "Bass Trombones") },
                { "french horn", ("French Horn", "French Horns") },
                { "horn", ("Horn", "Horns") },

                { "organ", ("Organ", "Organs") },
                { "harpsichord", ("Harpsichord","Harpsichords") },
                { "celeste", ("Celeste", "Celestes") },
                { "piano", ("Piano", "Pianos") },
                { "clavier", ("Clavier", "Claviers") },
                { "pianoforte", ("Pianoforte", "Pianofortes") },
                { "synthesizer", ("Synthesizer", "Synthesizers") },
                
                { "marimba", ("Marimba", "Marimbas") },
                { "vibraphone", ("Vibraphone", "Vibraphones") },
                { "timpani", ("Timpani", "Timpani") },
                { "xylophone", ("Xylophone", "Xylophones") },

                { "soprano", ("Soprano", "Sopranos") },
                { "mezzo-soprano", ("Mezzo-Soprano", "Mezzo-Sopranos") },
                { "alto", ("Alto", "Altos") },
                { "contralto", ("Contralto", "Contraltos") },
                { "countertenor", ("Countertenor", "Countertenor") },
                { "tenor", ("Tenor", "Tenors") },
                { "baritone", ("Baritone", "Baritones") },
                { "choir", ("Choir", "Choirs") },
                { "vocal", ("Vocal", "Voices") },
                { "unaccompanied voice", ("Unaccompanied Voice", "Unaccompanied Voices") },

                { "performer", ("Performer", "Performers") },
                { "wind instrument", ("Wind Instrument", "Wind Instruments") },
                { "wind", ("Wind", "Winds") },
                { "choral", ("Choral", "Choral") },
                { "chorus", ("Chorus", "Chorus") },
                { "tape", ("Tape", "Tapes") },
                { "continuo", ("Continuo", "Continuo") },
            };

            // Lower Priority values are tried first when picking the summary class; Instrument, at
            // 3, is tried last.
            var cInstrument = new InstrumentClass("Instrument","Instruments", 3);
            var cPercussion = new InstrumentClass("Percussion", "Percussion", 2);
            var cWind = new InstrumentClass("Wind", "Winds", 2);
            var cString = new InstrumentClass("String", "Strings",1);
            var cBrass = new InstrumentClass("Brass", "Brass", 1);
            var cWoodwind = new InstrumentClass("Woodwind", "Woodwinds", 1);
            var cKeyboard = new InstrumentClass("Keyboard", "Keyboard", 1);
            var cVoice = new InstrumentClass("Voice", "Vocal", 1);
            var cOther = new InstrumentClass("Other", "Others", 2);
            // OrderBy is a stable sort, so ties keep this array order, giving String, Brass,
            // Woodwind, Keyboard, Voice, Percussion, Wind, Other, Instrument. For example,
            // clarinet and trumpet share Wind and Instrument, and Wind comes first.
            InstrumentClasses = new[] { cString, cBrass, cWoodwind, cKeyboard, cPercussion, cWind, cVoice, cInstrument, cOther }.OrderBy(x => x.Priority).ToArray();
            // Ordinals recognised after a singular instrument name; the matching loop tries them
            // in this order and stops at the first one found at the expected position.
            EnsembleOrdinals = new[] {
                new EnsembleOrdinal("Solo", 1),
                new EnsembleOrdinal("Duet", 2),
                new EnsembleOrdinal("Trio", 3),
                new EnsembleOrdinal("Quartet", 4),
                new EnsembleOrdinal("Quintet", 5),
                new EnsembleOrdinal("Sextet", 6),
                new EnsembleOrdinal("Septet", 7),
                new EnsembleOrdinal("Octet", 8),
            };
            foreach(var x in EnsembleOrdinals) {
                EnsembleOrdinalsByCount[x.Count] = x;
            }

            // The individual saxophones come before the bare saxophone, and french horn before
            // horn, so in those cases the longer phrase is consumed before the shorter one can
            // match inside it.
            Instruments = new[] {
                new Instrument("wind ensemble", "Wind Ensemble", "Wind Ensembles", cWind, cInstrument),
                new Instrument("string ensemble", "String Ensemble", "String Ensembles", cString, cInstrument),

                new Instrument("small orchestra", "Small Orchestra", "Small Orchestras", cInstrument),
                new Instrument("band", "Band","Bands", cInstrument),
                new Instrument("orchestra", "Orchestra", "Orchestras", cInstrument),
                new Instrument("film score", "Film Score", "Film Score", cInstrument),
                new Instrument("spoken word", "Spoken Word", "Spoken Word", cInstrument),
                new Instrument("musical theater", "Musical Theater", "Musical Theater", cInstrument),
                new Instrument("opera", "Opera", "Opera", cInstrument),

                new Instrument("string", "String", "Strings", cString, cInstrument),
                new Instrument("instrument", "Instrument", "Instruments", cInstrument),
                new Instrument("brass", "Brass", "Brass", cBrass, cInstrument),
                new Instrument("percussion", "Percussion", "Percussion", cPercussion, cInstrument),
                new Instrument("reed", "Reed", "Reeds", cWoodwind, cWind, cInstrument),
                new Instrument("woodwind", "Woodwind", "Woodwinds", cWoodwind, cInstrument),
                new Instrument("keyboard", "Keyboard", "Keyboards", cKeyboard, cPercussion, cInstrument),
                new Instrument("voice", "Voice", "Vocal", cVoice, cInstrument),

                new Instrument("violin", "Violin", "Violins", cString, cInstrument),
                new Instrument("viola", "Viola", "Violas", cString, cInstrument),
                new Instrument("cello", "Cello", "Cellos", cString, cInstrument),
                new Instrument("other", "Other", "Other", cOther, cInstrument),

                new Instrument("doublebass", "Double Bass", "Double Basses", cString, cInstrument),
                new Instrument("bass", "Bass", "Basses", cString, cInstrument),
                new Instrument("guitar", "Guitar", "Guitars", cString, cInstrument),
                new Instrument("banjo", "Banjo", "Banjos", cString, cInstrument),
                new Instrument("ukelele", "Ukelele", "Ukeleles", cString, cInstrument),
                new Instrument("electric guitar", "Electric Guitar", "Electric Guitars", cString, cInstrument),
                new Instrument("electric bass", "Electric Bass", "Electric Basses", cString, cInstrument),
                new Instrument("accordion", "Accordion", "Accordions", cInstrument),
                new Instrument("concertina", "Concertina", "Concertina", cInstrument),
                new Instrument("bandoneon", "Bandoneon", "Bandoneon", cInstrument),
                new Instrument("harmonica", "Harmonica", "Harmonicas", cInstrument),

                new Instrument("clarinet","Clarinet","Clarinets",cWoodwind, cWind, cInstrument),
                new Instrument("alto clarinet","Alto Clarinet","Alto Clarinets",cWoodwind, cWind, cInstrument),
                new Instrument("bass clarinet","Bass Clarinet","Bass Clarinets",cWoodwind, cWind, cInstrument),
                new Instrument("contrabass clarinet","Contrabass Clarinet","Contrabass Clarinets",cWoodwind, cWind, cInstrument),
                new Instrument("piccolo","Piccolo","Piccolos",cWoodwind, cWind, cInstrument),
                new Instrument("flute","Flute","Flutes",cWoodwind, cWind, cInstrument),
                new Instrument("alto flute","Alto Flute","Alto Flutes",cWoodwind, cWind, cInstrument),
                new Instrument("bass flute","Bass Flute","Bass Flutes",cWoodwind, cWind, cInstrument),
                new Instrument("contrabass flute","Contrabass Flute","Contrabass Flutes",cWoodwind, cWind, cInstrument),
                new Instrument("oboe","Oboe","Oboes",cWoodwind, cWind, cInstrument),
                new Instrument("bassoon","Bassoon","Bassoons",cWoodwind, cWind, cInstrument),
                new Instrument("contrabassoon","Contrabassoon","Contrabassoons",cWoodwind, cWind, cInstrument),
                new Instrument("sopranino saxophone","Sopranino Saxophone","Sopranino Saxophones",cWoodwind, cWind, cInstrument),
                new Instrument("soprano saxophone","Soprano Saxophone","Soprano Saxophones",cWoodwind, cWind, cInstrument),
                new Instrument("alto saxophone","Alto Saxophone","Alto Saxophones",cWoodwind, cWind, cInstrument),
                new Instrument("tenor saxophone","Tenor Saxophone","Tenor Saxophones",cWoodwind, cWind, cInstrument),
                new Instrument("baritone saxophone","Baritone Saxophone","Baritone Saxophones",cWoodwind, cWind, cInstrument),
                new Instrument("bass saxophone","Bass Saxophone","Bass Saxophones",cWoodwind, cWind, cInstrument),
                new Instrument("contrabass saxophone","Contrabass Saxophone","Contrabass Saxophones",cWoodwind, cWind, cInstrument),
                new Instrument("saxophone","Saxophone","Saxophones",cWoodwind, cWind, cInstrument),

                new Instrument("trumpet","Trumpet","Trumpets",cBrass,cWind, cInstrument),
                new Instrument("cornet","Cornet","Cornets",cBrass,cWind, cInstrument),
                new Instrument("flugelhorn","Flugelhorn","Flugelhorns",cBrass,cWind, cInstrument),
                new Instrument("euphonium","Euphonium","Euphoniums",cBrass,cWind, cInstrument),
                new Instrument("tuba","Tuba","Tubas",cBrass,cWind, cInstrument),
                new Instrument("trombone","Trombone","Trombones",cBrass,cWind, cInstrument),
                new Instrument("bass trombone","Bass Trombone","Bass Trombones",cBrass,cWind, cInstrument),
                new Instrument("french horn","French Horn","French Horns", cBrass, cWind, cInstrument),
                new Instrument("horn","Horn","Horns",cBrass, cWind, cInstrument),

                new Instrument("organ","Organ","Organs", cKeyboard, cPercussion, cInstrument),
                new Instrument("harpsichord", "Harpsichord","Harpsichords", cKeyboard, cPercussion, cInstrument),
                new Instrument("celeste","Celeste","Celestes", cKeyboard, cPercussion, cInstrument),
                new Instrument("piano","Piano","Pianos", cKeyboard, cPercussion, cInstrument),
                new Instrument("clavier","Clavier","Claviers", cKeyboard, cPercussion, cInstrument),
                new Instrument("pianoforte","Pianoforte","Pianofortes", cKeyboard, cPercussion, cInstrument),
                new Instrument("synthesizer","Synthesizer","Synthesizers", cKeyboard, cPercussion, cInstrument),

                new Instrument("marimba","Marimba","Marimbas", cPercussion,cInstrument),
                new Instrument("vibraphone","Vibraphone","Vibraphones", cPercussion,cInstrument),
                new Instrument("timpani","Timpani","Timpani", cPercussion,cInstrument),
                new Instrument("xylophone", "Xylophone","Xylophones",cPercussion,cInstrument),


                new Instrument("soprano", "Soprano", "Sopranos", cVoice, cInstrument),
                new Instrument("mezzo-soprano","Mezzo-Soprano", "Mezzo-Sopranos", cVoice, cInstrument),
                new Instrument("alto", "Alto", "Altos", cVoice, cInstrument),
                new Instrument("contralto", "Contralto", "Contraltos", cVoice, cInstrument),
                new Instrument("countertenor", "Countertenor", "Countertenor", cVoice, cInstrument),
                new Instrument("tenor","Tenor","Tenors", cVoice, cInstrument),
                new Instrument("baritone","Baritone","Baritones",cVoice, cInstrument),
                new Instrument("choir","Choir","Choirs",cVoice, cInstrument),
                new Instrument("vocal","Vocal","Voices",cVoice, cInstrument),
                new Instrument("unaccompanied voice","Unaccompanied Voice","Unaccompanied Voices",cVoice, cInstrument),

                new Instrument("performer", "Performer", "Performers", cInstrument),
                new Instrument("wind instrument", "Wind Instrument", "Wind Instruments", cWind, cInstrument),
                new Instrument("wind", "Wind", "Winds", cWind, cInstrument),
                new Instrument("choral", "Choral", "Choral", cVoice, cInstrument),
                new Instrument("chorus", "Chorus", "Chorus", cVoice, cInstrument),
                new Instrument("tape", "Tape", "Tapes", cOther, cInstrument),
                new Instrument("continuo", "Continuo", "Continuo", cOther, cInstrument),
            };
            foreach(var x in Instruments) {
                InstrumentsByKey[x.Key] = x;
            }
        }

        /// <summary>
        /// Returns the singular or plural display name for a raw instrument Key, or the key itself
        /// when it is not in InstrumentsByKey. For example, ("cello", true) gives "Cellos" and
        /// ("lute", false) gives "lute". A null key throws from Dictionary.TryGetValue.
        /// </summary>
        public static string GetElementSortKey(string key, bool is_plural) {
            if(InstrumentsByKey.TryGetValue(key, out Instrument i)) {
                return is_plural ? i.Plural.Name : i.Name;
            }
            return key;
        }

        /// <summary>
        /// Expects already normalized text. It trims the text in two steps, then either returns a
        /// fixed result for the first matching ensemble keyword or tallies individual instruments;
        /// it returns null when nothing countable is found.
        /// </summary>
        static Instrumentation _FindInstrumentation(string keyname) {
            if(keyname == null) { return null; }

            // Each parenthesised span is cut out and the two sides rejoined, so "trio (op. 5) in
            // c" becomes "trio in c". An unmatched "(" ends the loop and leaves the rest as it is.
            int parenidx = keyname.IndexOf('(');
            while(parenidx != -1) {
                int endparen = keyname.IndexOf(')', parenidx);
                if(endparen == -1) { break; }

                // Trimming both sides before adding one space keeps single-space separation, which
                // the enext position used later relies on.
                keyname = keyname.Substring(0, parenidx).TrimEnd(' ') + " " + keyname.Substring(endparen + 1).TrimStart(' ');

                // Searches again from the start because the string has just changed.
                parenidx = keyname.IndexOf('(');
            }

            // Only the text after the last " for " survives, skipping its five characters, so
            // "sonata for violin and piano" becomes "violin and piano". Because this runs before
            // the keyword tests, a word such as symphony that appears only before " for " is no
            // longer seen.
            int forindex = keyname.LastIndexOf(" for ", StringComparison.Ordinal);
            if(forindex != -1) {
                keyname = keyname.Substring(forindex + 5);
            }

            // The keyword tests run in this fixed order and the first hit wins, so narrower
            // phrases such as wind orchestra or chamber orchestra are tested before the bare
            // orchestra test. A concerto becomes an orchestra plus one unspecified instrument,
            // which ToDisplayString shows as "Orchestra, Solo Instrument".
            if (keyname.ContainsWords("concerto"))
            {
                return new Instrumentation()
                {
                    Summary = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "orchestra" }, new InstrumentationElement() { Type = InstrumentationElementType.Instrument, Name = "instrument", Count = 1 } },
                    Details = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "orchestra" }, new InstrumentationElement() { Type = InstrumentationElementType.Instrument, Name = "instrument", Count = 1 } }
                };
            }

            // Each keyword shortcut puts the same single Ensemble element into both Summary and
            // Details and skips instrument counting entirely.
            if (keyname.ContainsWords("wind ensemble") || keyname.ContainsWords("wind orchestra") || keyname.ContainsWords("wind band")) {
                return new Instrumentation()
                {
                    Summary = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "wind ensemble" } },
                    Details = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "wind ensemble" } }
                };
            }

            if (keyname.ContainsWords("string ensemble") || keyname.ContainsWords("string orchestra"))
            {
                return new Instrumentation()
                {
                    Summary = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "string ensemble" } },
                    Details = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "string ensemble" } }
                };
            }

            if (keyname.ContainsWords("chamber orchestra") || keyname.ContainsWords("chamber symphony") || keyname.ContainsWords("chamber philharmonic"))
            {
                return new Instrumentation()
                {
                    Summary = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "small orchestra" } },
                    Details = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "small orchestra" } }
                };
            }

            // Reached only after the wind, string and chamber variants above have failed, so any
            // remaining orchestral word maps to plain orchestra.
            if (keyname.ContainsWords("symphony") || keyname.ContainsWords("philharmonic") || keyname.ContainsWords("orchestral") || keyname.ContainsWords("orchestra"))
            {
                return new Instrumentation()
                {
                    Summary = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "orchestra" } },
                    Details = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "orchestra" } }
                };
            }

            if (keyname.ContainsWords("concert band") || keyname.ContainsWords("military band"))
            {
                return new Instrumentation()
                {
                    Summary = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "band" } },
                    Details = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "band" } }
                };
            }

            // "the film" matches any title containing those two whole words, not only ones naming
            // a score.
            if (keyname.ContainsWords("film score") || keyname.ContainsWords("film scene") || keyname.ContainsWords("the film") )
            {
                return new Instrumentation()
                {
                    Summary = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "film score" } },
                    Details = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "film score" } }
                };
            }

            // Tested before choir and chorus, so an opera title that mentions a chorus still
            // yields opera.
            if (keyname.ContainsWords("opera"))
            {
                return new Instrumentation()
                {
                    Summary = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "opera" } },
                    Details = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "opera" } }
                };
            }

            if (keyname.ContainsWords("choir") || keyname.ContainsWords("chorus"))
            {
                return new Instrumentation()
                {
                    Summary = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "choir" } },
                    Details = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "choir" } }
                };
            }

            if (keyname.ContainsWords("spoken word") || keyname.ContainsWords("interview"))
            {
                return new Instrumentation()
                {
                    Summary = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "spoken word" } },
                    Details = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "spoken word" } }
                };
            }

            if (keyname.ContainsWords("musical"))
            {
                return new Instrumentation()
                {
                    Summary = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "musical theater" } },
                    Details = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "musical theater" } }
                };
            }


            // Tested after the general orchestra words, so it only matters for titles that contain
            // none of them.
            if (keyname.ContainsWords("concert overture"))
            {
                return new Instrumentation()
                {
                    Summary = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "orchestra" } },
                    Details = { new InstrumentationElement() { Type = InstrumentationElementType.Ensemble, Name = "orchestra" } }
                };
            }

            /* find anything pluralized */
            Dictionary<Instrument, int?> counts = new Dictionary<Instrument, int?>();
            // Repeats full passes over Instruments until one finds nothing. Every hit removes the
            // matched text from keyname, so later entries and later passes see only what is left,
            // and a second occurrence of a name is picked up on a following pass.
            bool found;
            do {
                found = false;
                foreach (var i in Instruments) {
                    // Plural form first: the count comes from a digit run just before it, else
                    // from a multiplier word, else null, meaning the number is unknown.
                    var idx = keyname.WordsIndexOf(i.Plural.KeyName);
                    if (idx != -1) {
                        found = true;
                        var count = keyname.TryGetNumberBefore(idx);
                        if (count == null) {
                            count = keyname.TryGetMultiplierBefore(idx);
                        }
                        _AggregateInstrument(counts, i, count);
                        // Only the plural word itself is removed; a number or multiplier word in
                        // front of it stays in keyname.
                        keyname = keyname.RemoveSubstring(idx, i.Plural.KeyName.Length);
                        if (Trace) {
                            Log.WriteInfo("[music/instrumentation]    found {0} {1}", count == null ? "indeterminate" : count.Value.ToString(), i.Plural.Name);
                        }
                    } else {
                        // Singular form: an ordinal or the ensemble word is expected to start at
                        // enext, exactly one separator character after the name.
                        idx = keyname.WordsIndexOf(i.KeyName);
                        if (idx != -1) {
                            found = true;
                            // sawmember records whether an ordinal or the ensemble word followed
                            // the name; if neither did, the name is counted as a plain singular
                            // below.
                            var sawmember = false;
                            /* there are usually ensemble members after a keyname... parse those */
                            var enext = idx + i.KeyName.Length + 1;
                            foreach (var e in EnsembleOrdinals) {
                                // WordsIndexOf finds the ordinal's first whole-word occurrence
                                // anywhere, and it counts only if that starts exactly at enext.
                                // For keyname "string quartet" matching KeyName "string", enext is
                                // 7 and quartet sits at 7, so the instrument gets 4 and all 14
                                // characters are removed.
                                if (keyname.WordsIndexOf(e.KeyName) == enext) {
                                    sawmember = true;
                                    _AggregateInstrument(counts, i, e.Count);
                                    keyname = keyname.RemoveSubstring(idx, i.KeyName.Length + 1 + e.KeyName.Length);
                                    if (Trace) {
                                        Log.WriteInfo("[music/instrumentation]    found {0} {1} via {2} ordinal", e.Count, i.Plural.Name, e.Name);
                                    }
                                    // Stops at the first ordinal that fits, so at most one ordinal
                                    // is consumed per match.
                                    break;
                                }
                            }
                            /* includes ensemble */
                            if (keyname.WordsIndexOf(Ensemble.KeyName) == enext) {
                                _AggregateInstrument(counts, i, null);
                                keyname = keyname.RemoveSubstring(idx, i.KeyName.Length + 1 + Ensemble.KeyName.Length);
                                if(Trace) {
                                    Log.WriteInfo("[music/instrumentation]    found indeterminate {0} via {1} ordinal", i.Plural.Name, Ensemble.Name);
                                }
                                sawmember = true;
                            }
                            // Read even when an ordinal or ensemble already supplied the count, in
                            // which case it is ignored. A bare singular name counts 1, or for
                            // example 2 when preceded by dual, double or dueling.
                            var multiplier = keyname.TryGetMultiplierBefore(idx) ?? 1;
                            // Only the name is removed here, so a multiplier word before it stays
                            // in keyname.
                            if(!sawmember) {
                                /* matched a keyname without e.g. 'Ensemble' */
                                int count = multiplier;
                                _AggregateInstrument(counts, i, count);
                                if (Trace) {
                                    Log.WriteInfo("[music/instrumentation]    found {1} {0}", i.Plural.Name, count);
                                }
                                keyname = keyname.RemoveSubstring(idx, i.KeyName.Length);
                            }
                        }
                    }
                }
            } while (found);
            // Sums every tally, and one null count makes the total null for the rest of the loop.
            // For example, violin 2 and cello 1 give 3, but adding a brass with an unknown count
            // gives null.
            int? total = 0;
            var instruments = new HashSet<Instrument>();
            // Details is filled in the loop below; Summary stays empty until a class is chosen.
            Instrumentation result = new Instrumentation();
            foreach (var i in counts) {
                if (i.Value == null) {
                    total = null;
                } else {
                    if (total != null) {
                        total += i.Value.Value;
                    }
                }
                instruments.Add(i.Key);
                // One Details element per instrument, carrying its own count and its normalized
                // KeyName rather than its raw Key.
                result.Details.Add(new InstrumentationElement() { Type = InstrumentationElementType.Instrument, Count = i.Value, Name = i.Key.KeyName });
            }
            // Zero only when nothing was found or every found count was 0; a null total is not
            // zero, so results with unknown counts continue.
            if (total == 0) {
                /* didn't find anything */
                return null;
            }

            /* see if the instruments are all the same class */
            var cls = InstrumentClasses.Where(cls => instruments.All(i => i.Classes.Contains(cls))).FirstOrDefault();
            if(cls != null) {
                // Voice and percussion summaries keep only "one" versus "many": a total of 1 stays
                // 1, and anything else, including a null total, becomes null, which
                // ToDisplayString renders as an ensemble rather than a numbered group.
                if(cls.KeyName == "voice") {
                    /* add a 'vocal' generic class */
                    if(total == 1) {
                        /* don't add the count, it will make Solo vocal */
                        result.Summary.Add(new InstrumentationElement() { Type = InstrumentationElementType.Instrument, Count = 1, Name = "voice" });
                    } else {
                        result.Summary.Add(new InstrumentationElement() { Type = InstrumentationElementType.Instrument, Count = null, Name = "voice" });
                    }
                } else if(cls.KeyName == "percussion") {
                    /* don't aggregate duplicate percussion; it's not an actual instrument */
                    if(total == 1) {
                        result.Summary.Add(new InstrumentationElement() { Type = InstrumentationElementType.Instrument, Count = 1, Name = "percussion" });
                    } else {
                        result.Summary.Add(new InstrumentationElement() { Type = InstrumentationElementType.Instrument, Count = null, Name = "percussion" });
                    }
                } else {
                    // Other classes carry the total itself, so a total of 4 displays with Quartet,
                    // 12 or a null total with Ensemble, and 1 as Solo.
                    result.Summary.Add(new InstrumentationElement() { Type = InstrumentationElementType.Instrument, Count = total, Name = cls.KeyName });
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Cuts length characters starting at iof, so a matched word cannot be counted twice;
        /// arguments outside the string throw from AsSpan.
        /// </summary>
        static string RemoveSubstring(this string s, int iof, int length) {
            return s.AsSpan(0, iof).ToString() + s.AsSpan(iof + length).ToString();
        }

        /// <summary>
        /// Merges one sighting into the per-instrument tally. Null replaces any prior value and
        /// sticks, since a null prior is never added to; otherwise counts add up. For example, 2
        /// then 3 gives 5, and 2 then null then 3 stays null.
        /// </summary>
        static void _AggregateInstrument(Dictionary<Instrument, int?> counts, Instrument i, int? count) {
            if(count == null) {
                counts[i] = count;
                return;
            }
            if(counts.TryGetValue(i, out var prior)) {
                if(prior != null) {
                    counts[i] = prior.Value + count.Value;
                }
            } else {
                counts[i] = count.Value;
            }
        }

        /* functions should be pure and not assume any text state */
        #region Helper functions
        public static string TryGetWordBefore(this string a, int endindex)
        {
            // endindex is where a match starts, and the character just before it is taken as the
            // separator. Letters are gathered backwards from there, so for "dual piano" with
            // endindex 5 the loop walks back to 0 and returns "dual". Fewer than two characters
            // before endindex, or a non-letter right before the separator, gives null.
            if (endindex < 2)
            {
                return null;
            }
            int startidx = endindex - 1;
            while (startidx > 0 && char.IsLetter(a[startidx - 1]))
            {
                startidx--;
            }
            if (startidx < endindex - 1)
            {
                // Length endindex - startidx - 1 leaves out the separator at endindex - 1.
                var s = a.Substring(startidx, endindex - startidx - 1);
                return s;
            }
            return null;
        }

        /// <summary>
        /// return the index of Trio from strings like 'Trio Orchestra'
        /// </summary>
        /// <param name="a"></param>
        /// <param name="endindex"></param>
        /// <returns></returns>
        public static int? TryGetMultiplierBefore(this string a, int endindex)
        {
            // Maps the word before endindex to a fixed multiplier, so ("triple flute", 7) returns
            // 3. The switch compares exactly, so only these lowercase spellings match, and any
            // other word or no word gives null.
            string w = a.TryGetWordBefore(endindex);
            switch (w)
            {
                case "solo": return 1;
                case "dueling": return 2;
                case "dual": return 2;
                case "double": return 2;
                case "triple": return 3;
                case "quadruple": return 4;
                default: return null;
            }
        }

        public static int? TryGetNumberBefore(this string a, int endindex)
        {
            // Walks back over the digit run ending just before the separator. The text given to
            // Base.Utils.TryParseInt runs from the first digit through endindex - 1, so for "12
            // horns" with endindex 3 it is "12 " including the separator. Null comes back when
            // parsing fails or fewer than two characters precede endindex.
            if (endindex < 2)
            {
                return null;
            }
            int startidx = endindex - 1;
            while (startidx > 0 && char.IsDigit(a[startidx - 1]))
            {
                startidx--;
            }
            if (Base.Utils.TryParseInt(a.Substring(startidx, endindex - startidx), out int count))
            {
                return count;
            }
            return null;
        }

        /// <summary>
        /// Whole-word search from startidx, where a match may begin exactly at startidx or after a
        /// word break and must end at the string end or before a word break. Only the first ordinal
        /// occurrence is tested; if it fails, -1 is returned without looking further.
        /// </summary>
        public static int WordsIndexOf(this string a, string b, int startidx)
        {
            int index = a.IndexOf(b, startidx, StringComparison.Ordinal);
            if (index == -1)
            {
                return -1;
            }
            if ((index == startidx || a[index - 1].IsWordBreak()) && (index + b.Length >= a.Length || a[index + b.Length].IsWordBreak()))
            {
                return index;
            }
            return -1;
        }

        /// <summary>
        /// Same test from the start of the string. ("violins and viola", "viola") returns 12,
        /// ("violas", "viola") returns -1 because s follows, and ("bassoon bass", "bass") also
        /// returns -1 because only the first occurrence, inside bassoon, is tested.
        /// </summary>
        public static int WordsIndexOf(this string a, string b)
        {
            int index = a.IndexOf(b, StringComparison.Ordinal);
            if (index == -1)
            {
                return -1;
            }
            if ((index == 0 || a[index - 1].IsWordBreak()) && (index + b.Length >= a.Length || a[index + b.Length].IsWordBreak()))
            {
                return index;
            }
            return -1;
        }

        /// <summary>
        /// Boolean form of the same first-occurrence whole-word test, used by the keyword
        /// shortcuts; "opera" does not match "operatic" because t follows.
        /// </summary>
        public static bool ContainsWords(this string a, string b)
        {
            int index = a.IndexOf(b, StringComparison.Ordinal);
            if (index == -1)
            {
                return false;
            }
            if ((index == 0 || a[index - 1].IsWordBreak()) && (index + b.Length >= a.Length || a[index + b.Length].IsWordBreak()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any whitespace or Unicode punctuation counts as a boundary, so commas and hyphens
        /// separate words just as spaces do.
        /// </summary>
        private static bool IsWordBreak(this char c)
        {
            return char.IsWhiteSpace(c) || char.IsPunctuation(c);
        }
        #endregion

        /// <summary>
        /// Get instrumentation info from a work title / keyname
        /// </summary>
        /// <param name="title"></param>
        /// <returns>Instrumentation</returns>
        public static Instrumentation GetInstrumentation(string title)
        {
            // Normalizes the title so it meets the tables' KeyName values in the same form; a null
            // title normalizes to null and yields null.
            Instrumentation result = _FindInstrumentation(_Normalize(title));
            if (result != null)
            {
                if (Trace)
                {
                    Log.WriteInfo("[music/instrumentation]     Got '{0}' from work title", result);
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// A count of 1 picks the singular display form and any other count the plural; names not
        /// in InstrumentNames come back unchanged.
        /// </summary>
        static string InstrumentWithCount(string name, int count) {
            if(!InstrumentNames.TryGetValue(name, out var result)) {
                return name;
            }
            return count == 1 ? result.Item1 : result.Item2;
        }

        /// <summary>
        /// Group word for 2 to 9 members; ToDisplayString calls it only for counts in that range.
        /// </summary>
        static string OrdinalToString(int count) {
            switch(count) {
            case 2: return "Duet";
            case 3: return "Trio";
            case 4: return "Quartet";
            case 5: return "Quintet";
            case 6: return "Sextet";
            case 7: return "Septet";
            case 8: return "Octet";
            case 9: return "Nonet";
            default: return "Group";
            }
        }

        /// <summary>
        /// An Instrument count of 1 gives "Solo X", 2 to 9 gives names such as "Violin Trio", and a
        /// null, zero, negative or larger count gives "X Ensemble". The generic name instrument
        /// shows as Mixed in the last two forms, for example "Mixed Quartet". Ensemble elements
        /// show their singular display name, and any other type yields null.
        /// </summary>
        public static string ToDisplayString(this InstrumentationElement elem, string language) {
            string result = null;
            var type = elem.Type;
            var name = elem.Name;
            switch(type) {
            case InstrumentationElementType.Instrument:
                if(elem.Count != null) {
                    var count = elem.Count.Value;
                    if(count == 1) {
                        result = $"Solo {InstrumentWithCount(name, count)}";
                    } else if(count > 1 && count < 10) {
                        if(name == "instrument") {
                            result = $"Mixed {OrdinalToString(count)}";
                        } else {
                            result = $"{InstrumentWithCount(name, 1)} {OrdinalToString(count)}";
                        }
                    } else {
                        if(name == "instrument") {
                            result = $"Mixed Ensemble";
                        } else {
                            result = $"{InstrumentWithCount(name, 1)} Ensemble";
                        }
                    }
                } else {
                    if(name == "instrument") {
                        result = $"Mixed Ensemble";
                    } else {
                        result = $"{InstrumentWithCount(name, 1)} Ensemble";
                    }
                }
                break;
            case InstrumentationElementType.Ensemble:
                result = $"{InstrumentWithCount(name, 1)}";
                break;
            }
            // Localization looks up the finished English string as a term in the instrumentation
            // category; with no language, or a null result, the English text or null is returned
            // as is.
            if(language != null && result != null) {
                result = LocalizationDict.Instance.LookupLocalizedTerm(language, "instrumentation", result, false);
            }
            return result;
        }

        /// <summary>
        /// Renders each element and joins the non-null results with ", ". A null or empty list
        /// gives null, while a list whose elements all render to null gives an empty string.
        /// </summary>
        public static string ToDisplayString(this IList<InstrumentationElement> instrumentations, string language = null)
        {
            if(instrumentations == null || instrumentations.Count == 0) {
                return null;
            }
            List<string> summary = new List<string>();
            foreach(var x in instrumentations) {
                var s = x.ToDisplayString(language);
                if(s != null) {
                    summary.Add(s);
                }
            }
            return string.Join(", ", summary);
        }
    }
}
