/*
 * answers whether an id belongs to a known composer, using a static lookup that is built on first
 * use from the metadata list of known composers.
 */
using System.Collections.Generic;
using Eldelin.Metadata;

namespace Eldelin.Broker.Music
{
    public static class KnownComposers
    {
        /// <summary>
        /// each composer is stored under every performer id and under one id per name, so a
        /// composer with two performer ids and three names adds up to five keys for the same
        /// object; a later composer with an equal key replaces the earlier one.
        /// </summary>
        private static Dictionary<Sooid, KnownComposer> _known_composers;

        private static void EnsureInit()
        {
            if (_known_composers != null)
                return;

            _known_composers = new Dictionary<Sooid, KnownComposer>();
            foreach (var known_composer in Eldelin.Metadata.KnownComposers.LoadAll())
            {
                foreach (var p_id in known_composer.PerformerIds)
                    _known_composers[p_id] = known_composer;
                foreach (var name in known_composer.Names)
                    _known_composers[new Sooid(49, KeyNameHelper.DefaultMergeKey(name))] = known_composer;
            }
        }

        public static bool IsKnownComposer(Sooid composerid)
        {
            EnsureInit();
            return _known_composers.ContainsKey(composerid);
        }

        public static bool IsKnownComposer(IEnumerable<Sooid> composerids)
        {
            EnsureInit();
            foreach (var c_id in composerids)
            {
                if (_known_composers.ContainsKey(c_id))
                    return true;
            }
            return false;
        }

        public static bool TryGetKnownComposer(Sooid id, out KnownComposer kc)
        {
            EnsureInit();
            return _known_composers.TryGetValue(id, out kc);
        }
    }
}
