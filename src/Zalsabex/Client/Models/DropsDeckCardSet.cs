using System.Collections.Generic;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// The deck's cards, one per track, carried from one queue's answer to the next. A card whose track comes
    /// back with a different drop is replaced by a new card that takes over from the old one; cards no longer
    /// kept are released.
    /// Pure: the objects stay with the UI, and this decides which of them it has seen.
    /// </summary>
    public sealed class DropsDeckCardSet<TCard, TDrop> where TCard : class
    {
        private readonly System.Func<TDrop, string> _idOf;
        private readonly System.Func<TCard, TDrop> _dropOf;
        private readonly System.Func<TDrop, TCard> _create;
        private readonly System.Action<TCard, TCard> _takeOver;
        private readonly System.Action<TCard> _release;
        private readonly Dictionary<string, TCard> _byId = new Dictionary<string, TCard>();

        public DropsDeckCardSet(
            System.Func<TDrop, string> idOf,
            System.Func<TCard, TDrop> dropOf,
            System.Func<TDrop, TCard> create,
            System.Action<TCard, TCard> takeOver,
            System.Action<TCard> release)
        {
            _idOf = idOf;
            _dropOf = dropOf;
            _create = create;
            _takeOver = takeOver;
            _release = release;
        }

        /// <summary>
        /// The key a track is carried under; "" when it has no id.
        /// </summary>
        public string KeyOf(TDrop drop)
        {
            // All tracks without an id share the "" key, so only the first of them is shown.
            return _idOf(drop) ?? "";
        }

        /// <summary>
        /// The drops to show, one per key: later repeats are left out.
        /// </summary>
        public List<TDrop> Distinct(IReadOnlyList<TDrop> drops)
        {
            var seen = new HashSet<string>();
            var distinct = new List<TDrop>(drops.Count);
            foreach (var drop in drops)
            {
                if (seen.Add(KeyOf(drop)))
                {
                    distinct.Add(drop);
                }
            }
            return distinct;
        }

        /// <summary>
        /// The cards for this pass, in the listing's order.
        /// </summary>
        public List<TCard> Update(IReadOnlyList<TDrop> drops)
        {
            // A repeated track shows its first card; the later occurrences are left out.
            var cards = new List<TCard>(drops.Count);
            var kept = new Dictionary<string, TCard>();
            foreach (var drop in drops)
            {
                var key = KeyOf(drop);
                // Later repeats of a key are skipped, so each key yields one card.
                if (!kept.ContainsKey(key))
                {
                    TCard card;
                    if (!_byId.TryGetValue(key, out var previous))
                    {
                        card = _create(drop);
                    }
                    else if (ReferenceEquals(_dropOf(previous), drop))
                    {
                        card = previous;
                    }
                    else
                    {
                        // A card is never reset to another drop: a new card is made and takes over from the old one.
                        card = _create(drop);
                        // The old card is released below, after the new one has taken over from
                        // it.
                        _takeOver(card, previous);
                    }
                    kept[key] = card;
                    cards.Add(card);
                }
            }
            // Every card of the previous pass that is not kept as it was is released.
            foreach (var entry in _byId)
            {
                // A replaced card is released as well as a dropped one, since the kept card
                // differs.
                if (!kept.TryGetValue(entry.Key, out var card) || !ReferenceEquals(card, entry.Value))
                {
                    _release(entry.Value);
                }
            }
            // Only this pass's cards are carried to the next answer.
            _byId.Clear();
            foreach (var entry in kept)
            {
                _byId[entry.Key] = entry.Value;
            }
            return cards;
        }
    }
}
