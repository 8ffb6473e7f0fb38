/*
 * Wraps an instrumentation's summary and detail elements and derives display text, an API form and
 * a sort key from them. The constructor dedupes element names through the library in place, so the
 * caller's element objects are changed too. Display text converts summary elements to the metadata
 * library's form and delegates. The sort key is assembled here, element by element.
 * InstrumentationMunge goes the other way, turning a title parsed by the metadata library into
 * MusicDb elements. Conversions in both directions throw for element types other than Ensemble and
 * Instrument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;

namespace Zalsabex.Broker.Music
{
  public class Instrumentation {
    private readonly InstrumentationElementData[] _summary;
    private readonly InstrumentationElementData[] _details;

    /// <summary>
    /// Counts 1 and null give empty text, 2 through 9 give the group name, and anything else gives
    /// marker text. This class only calls it with 2 through 9.
    /// </summary>
    private string GetInstrumentationOrdinal(int? count) {
      if (count == null) {
        return "";
      }
      switch (count.Value) {
        case 2: return "Duet";
        case 3: return "Trio";
        case 4: return "Quartet";
        case 5: return "Quintet";
        case 6: return "Sextet";
        case 7: return "Septet";
        case 8: return "Octet";
        case 9: return "Nonet";
        case 1: return "";
        default: return "UNHANDLEDCOUNT(" + count + ")";
      }
    }

    public string ToDisplayString(string language = null) {
      return Zalsabex.Metadata.InstrumentationMunge.ToDisplayString(_summary.Select(x => ToMetadataElement(x)).ToList(), language);
    }

    /// <summary>
    /// Custom names pass through unchanged. Other names are munged as plural when count is not 1,
    /// but every call here passes 1, so the singular form is asked for.
    /// </summary>
    private string GetElementSortKey(string name, int? count, bool is_custom) {
      if (is_custom) {
        return name;
      }
      return InstrumentationMunge.GetElementSortKey(name, count != 1);
    }
    /// <summary>
    /// Builds one key per summary element and joins them with spaces, e.g. an Instrument "piano" then
    /// an Ensemble "string" of 4 gives roughly "Piano String Quartet" after munging.
    /// </summary>
    public string GetLocalizedSortKey(string language) {
      var keys = new List<string>();
      foreach (var e in _summary) {
        string key = null;
        string name = e.Name;
        var type = e.Type;
        bool is_custom = e.IsCustom;
        // For an Ensemble, count 1 gives "Solo " plus the name. Counts 2 to 9 add an ordinal, so a
        // generic "instrument" ensemble of 3 becomes "Mixed Trio". A null count or any other
        // count, such as 12 or 0, falls back to an "Ensemble" suffix.
        if (type == Api.InstrumentationElementType.Ensemble) {
          if (e.Count != null) {
            var count = e.Count.Value;
            if (count == 1) {
              key = "Solo " + GetElementSortKey(name, count, is_custom);
            } else if (count > 1 && count < 10) {
              if (name == "instrument") {
                key = "Mixed " + GetInstrumentationOrdinal(count);
              } else {
                key = GetElementSortKey(name, 1, is_custom) + " " + GetInstrumentationOrdinal(count);
              }
            } else {
              if (name == "instrument") {
                key = "Mixed Ensemble";
              } else {
                key = GetElementSortKey(name, 1, is_custom) + " Ensemble";
              }
            }
          } else {
            if (name == "instrument") {
              key = "Mixed Ensemble";
            } else {
              key = GetElementSortKey(name, 1, is_custom) + " Ensemble";
            }
          }
        } else if (type == Api.InstrumentationElementType.Instrument) {
          key = GetElementSortKey(name, 1, is_custom);
        }
        // Elements of other types produce no key and are skipped, unlike ToDisplayString, which
        // throws on them.
        if (key != null) {
          if (language != null) {
            // The whole English key is looked up as one term; a null language leaves it
            // untranslated, which is what SortKey relies on.
            key = LocalizationDict.Instance.LookupLocalizedTerm(language, "instrumentation", key, false);
          }
          keys.Add(key);
        }
      }
      // An empty summary yields an empty string.
      return string.Join(" ", keys);
    }

    public string SortKey {
      get {
        return GetLocalizedSortKey(null);
      }
    }

    public Instrumentation(Library library, MusicDb.Instrumentation data) : this(library, new InstrumentationData(data)) {}

    public Instrumentation(Library library, InstrumentationData data) {
      _summary = data.Summary;
      _details = data.Details;
      // The arrays are kept by reference, so deduped names are written into the very elements the
      // caller passed.
      foreach (var element in _summary) {
        element.Name = library.Dedupe(element.Name);
      }
      foreach (var element in _details) {
        element.Name = library.Dedupe(element.Name);
      }
    }
    public Api.DataList<Api.InstrumentationElement> Summary {
      get {
        // A fresh list is built on every read.
        return _summary.Select(x => x.ToApi()).ToDataList();
      }
    }
    public Api.DataList<Api.InstrumentationElement> Details {
      get {
        return _details.Select(x => x.ToApi()).ToDataList();
      }
    }
    public Api.Instrumentation ToApi() {
      return new Api.Instrumentation {
        Summary = Summary,
        Details = Details
      };
    }
    /// <summary>
    /// Throws for any element type other than Ensemble or Instrument.
    /// </summary>
    internal static Zalsabex.Metadata.InstrumentationElementType ToMetadataType(Api.InstrumentationElementType t) {
      switch (t) {
        case Api.InstrumentationElementType.Ensemble: return Zalsabex.Metadata.InstrumentationElementType.Ensemble;
        case Api.InstrumentationElementType.Instrument: return Zalsabex.Metadata.InstrumentationElementType.Instrument;
        default: throw new InvalidOperationException();
      }
    }
    internal static Zalsabex.Metadata.InstrumentationElement ToMetadataElement(InstrumentationElementData e) {
      return new Zalsabex.Metadata.InstrumentationElement {
        Name = e.Name,
        Count = e.Count,
        Type = ToMetadataType(e.Type),
      };
    }
  }
  public static class InstrumentationMunge {
    public static string GetElementSortKey(string key, bool is_plural) {
      return Zalsabex.Metadata.InstrumentationMunge.GetElementSortKey(key, is_plural);
    }
    public static MusicDb.Instrumentation GetInstrumentation(WorkLiteData w) {
      return GetInstrumentation(w.Title);
    }
    /// <summary>
    /// Returns null when the title yields no instrumentation.
    /// </summary>
    public static MusicDb.Instrumentation GetInstrumentation(string title) {
      Zalsabex.Metadata.Instrumentation x = Zalsabex.Metadata.InstrumentationMunge.GetInstrumentation(title);
      if (x == null) {
        return null;
      }
      return new MusicDb.Instrumentation {
        Summary = x.Summary.Select(x => ToMusicDbElement(x)).ToList(),
        Details = x.Details.Select(x => ToMusicDbElement(x)).ToList(),
      };
    }
    // copy of Instrumentation.ToMetadataType
    internal static Api.InstrumentationElementType ToMusicDbType(Zalsabex.Metadata.InstrumentationElementType t) {
      // Reverse of ToMetadataType, with the same throw on unrecognised types.
      switch (t) {
        case Zalsabex.Metadata.InstrumentationElementType.Ensemble: return Api.InstrumentationElementType.Ensemble;
        case Zalsabex.Metadata.InstrumentationElementType.Instrument: return Api.InstrumentationElementType.Instrument;
        default: throw new InvalidOperationException();
      }
    }
    // copy of Instrumentation.ToMetadataElement
    internal static MusicDb.InstrumentationElement ToMusicDbElement(Zalsabex.Metadata.InstrumentationElement e) {
      return new MusicDb.InstrumentationElement {
        Name = e.Name,
        Count = e.Count,
        Type = ToMusicDbType(e.Type),
      };
    }
  }
}
