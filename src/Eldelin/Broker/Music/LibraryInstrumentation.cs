/*
 * Holds an instrumentation as summary and detail element arrays and derives a text sort key from
 * the details. The constructor takes the arrays from the incoming data and swaps each element name
 * for the library's deduplicated string, changing those element objects in place. SortKey turns
 * each detail element into a phrase, such as a solo part, a numbered ensemble or a plain name, and
 * joins the phrases with spaces. Summary, Details and ToApi convert the elements to API form on
 * each access.
 */
using Eldelin.Broker.Api;
using Eldelin.Msg.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using Api = Eldelin.Broker.Api;
using Msg = Eldelin.Msg.Library;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music
{
    public class LibraryInstrumentation
    {
        readonly InstrumentationElementData[] _summary;
        readonly InstrumentationElementData[] _details;

        string GetInstrumentationOrdinal(int? count)
        {
            // Null and 1 both give an empty word, so a solo phrase ends in a trailing space; 0,
            // negative counts and counts above 9 give an UNHANDLEDCOUNT marker.
            if (count == null)
                return "";
            switch (count.Value)
            {
                case 1: return "";
                case 2: return "Duet";
                case 3: return "Trio";
                case 4: return "Quartet";
                case 5: return "Quintet";
                case 6: return "Sextet";
                case 7: return "Septet";
                case 8: return "Octet";
                case 9: return "Nonet";
            }
            return "UNHANDLEDCOUNT(" + count + ")";
        }

        string GetElementSortKey(string name, int? count, bool is_custom)
        {
            // Custom names are used as given; otherwise the munge receives count != 1 as its flag,
            // and every call in SortKey passes a count of 1, so that flag is false there.
            if (is_custom)
                return name;
            return MusicInstrumentationMunge.GetElementSortKey(name, count != 1);
        }

        public string SortKey
        {
            get
            {
                var parts = new List<string>();
                foreach (var element in _details)
                {
                    switch(element.Type)
                    {
                        case InstrumentationElementType.A:
                            // Example: a count of 3 for a non-custom name gives its key plus "
                            // Trio", a count of 1 gives "solo ", the key and a trailing space, and
                            // a null or larger count falls through to the ensemble phrase.
                            if (element.Count == 1)
                            {
                                parts.Add("solo " + GetElementSortKey(element.Name, element.Count, element.IsCustom) + " " + GetInstrumentationOrdinal(element.Count));
                                break;
                            }
                            if (element.Count >= 2 && element.Count <= 9)
                            {
                                // The generic name "instrument" becomes "mixed", as in "mixed
                                // Quartet".
                                if (element.Name == "instrument")
                                    parts.Add("mixed " + GetInstrumentationOrdinal(element.Count));
                                else
                                    parts.Add(GetElementSortKey(element.Name, 1, element.IsCustom) + " " + GetInstrumentationOrdinal(element.Count));
                                break;
                            }
                            if (element.Name == "instrument")
                                parts.Add("mixed ensemble");
                            else
                                parts.Add(GetElementSortKey(element.Name, 1, element.IsCustom) + " Ensemble");
                            break;
                        // Type T elements contribute only their key; elements of any other type
                        // add nothing.
                        case InstrumentationElementType.T:
                            parts.Add(GetElementSortKey(element.Name, 1, element.IsCustom));
                            break;
                    }
                }
                return string.Join(" ", parts);
            }
        }

        public LibraryInstrumentation(LibraryMutationEnv env, InstrumentationData data)
        {
            _summary = data.Summary;
            _details = data.Details;
            // Both arrays belong to the passed data, so the deduplicated names are written into
            // its elements as well.
            foreach (var element in _summary)
                element.Name = env.Library.Dedupe(element.Name);
            foreach (var element in _details)
                element.Name = env.Library.Dedupe(element.Name);
        }

        /// <summary>
        /// A new list is built on every access.
        /// </summary>
        public DataList<Api.InstrumentationElement> Summary { get { return _summary.Select(x => x.ToApi()).ToDataList(); } }
        public DataList<Api.InstrumentationElement> Details { get { return _details.Select(x => x.ToApi()).ToDataList(); } }

        public Api.Instrumentation ToApi()
        {
            return new Api.Instrumentation()
            {
                Summary = Summary,
                Details = Details,
            };
        }
    }
}
