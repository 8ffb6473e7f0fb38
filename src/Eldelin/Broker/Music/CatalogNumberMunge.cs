using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Eldelin.Broker.Command;
using Eldelin.Metadata;

namespace Eldelin.Broker.Music
{
    public static class CatalogNumberMunge
    {
        // munge takes composerids which contains the composer[s] (of the work being passed)
        // and the title (allowing for the main_classification_number (work) and secondary_classification_number (part)'Numbers found in the XML.
        public static CatalogNumberData[] Munge(IList<Sooid> composerids, string title, string main_classification_number = null, string secondary_classification_number = null)
        {
            // All these calls end up adding stuff to the parse environment. Munge
            // creates it, calls the xxMunge functions to fill it then creates new
            // instances of all the info from the dict. Finally it goes through and
            // sorts the dupes out. And the return unique set.

            KnownComposer composer = null;
            // Only the first composer found in the known list guides parsing; later ids are
            // ignored, and composer stays null if none match.
            foreach (var composerid in composerids)
                if (KnownComposers.TryGetKnownComposer(composerid, out composer))
                    break;

            var env = new CatalogParseEnv(false);
            // Classification fields are parsed before the title, all into the same env, so every
            // source contributes candidates.
            if (main_classification_number != null) Eldelin.Metadata.CatalogNumberMunge.Munge(env, main_classification_number, composer);
            if (secondary_classification_number != null) Eldelin.Metadata.CatalogNumberMunge.Munge(env, secondary_classification_number, composer);
            Eldelin.Metadata.CatalogNumberMunge.Munge(env, title, composer);
            // Nothing parsed from any source returns the shared empty array rather than null.
            if (env.IsEmpty)
                return Base.EmptyArray<CatalogNumberData>.Instance;

            var result = new SortedDictionary<string, CatalogNumber>(); // dictionary is keyed by name so we don't get dupes

            // Later entries with the same SystemName overwrite earlier ones, so the title's parse
            // wins over the classification fields'.
            foreach (var x in env)
                result[x.SystemName] = x;

            if (_catalogmungetrace && result.Count > 0)
            {
                Debug.WriteInfo("CATALOG NUMBERS PARSED {0} {1} ==>", string.Join(", ", new [] { title, main_classification_number, secondary_classification_number}.Where(x => x != null).Select(x => "'"+x+"'")), composer is null ? null : "[composer: "+composer+"]");
                // This traces every parsed entry in env, duplicates included, not only the
                // deduplicated result.
                foreach (var x in env)
                    Debug.WriteInfo("    "+x);
            }
            return result.Values.Select(x => new CatalogNumberData(x)).ToArray();
        }

        /// <summary>
        /// Read once when the class is first used; tracing is on if the option is present at all.
        /// </summary>
        static bool _catalogmungetrace = Zalsabex.CommandLine.Get("catalogmungetrace") != null;
    }
}
