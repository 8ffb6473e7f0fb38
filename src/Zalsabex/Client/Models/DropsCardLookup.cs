namespace Zalsabex.Client.Models
{
    /// <summary>
    /// One art lookup made for its own card. A reply is handled by whoever answers for the card now, not by the
    /// card that was showing when the query went out. Pure: the UI supplies the owner and acts on what this
    /// reports.
    ///
    /// A replaced lookup is released; its answer then goes to the lookup that replaced it. A lookup that takes
    /// over from one still resolving does not start a second resolution of its own.
    /// </summary>
    public sealed class DropsCardLookup<TOwner> where TOwner : class
    {
        /// <summary>
        /// Set by TakeOver; Receiver follows it only once this lookup is released.
        /// </summary>
        private DropsCardLookup<TOwner> _successor;

        public DropsCardLookup(TOwner owner)
        {
            Owner = owner;
        }

        public TOwner Owner { get; }

        /// <summary>
        /// A resolution for this lookup's card is in flight.
        /// </summary>
        public bool Resolving { get; private set; }

        /// <summary>
        /// This lookup has its answer, either its own or one taken over from the lookup it replaced.
        /// </summary>
        public bool Settled { get; private set; }

        /// <summary>
        /// This lookup has been replaced; its answer goes to its successor.
        /// </summary>
        public bool Released { get; private set; }

        /// <summary>
        /// A resolution for this lookup's card should begin now. False when one is already out or the lookup is
        /// already settled.
        /// </summary>
        public bool Start()
        {
            if (Settled || Resolving)
            {
                return false;
            }
            Resolving = true;
            return true;
        }

        /// <summary>
        /// Take over from the lookup this one replaces. A resolution still in flight for that one counts as this
        /// one's. True when the previous lookup was already settled, so this one is settled too.
        /// </summary>
        public bool TakeOver(DropsCardLookup<TOwner> previous)
        {
            // The link is set first so an answer still in flight for the previous lookup reaches
            // this one.
            previous._successor = this;
            if (previous.Resolving)
            {
                // Inheriting the flag makes Start return false, so no second resolution begins.
                Resolving = true;
                return false;
            }
            // A previous lookup that never started leaves this one free to start its own.
            if (!previous.Settled)
            {
                return false;
            }
            Settled = true;
            return true;
        }

        /// <summary>
        /// Replaced by another lookup.
        /// </summary>
        public void Release()
        {
            Released = true;
        }

        /// <summary>
        /// The owner an answer arriving for this lookup should be handed to: this one's while it is not released,
        /// otherwise the last successor along the chain of replacements.
        /// </summary>
        public TOwner Receiver()
        {
            var lookup = this;
            // A released lookup with no successor still answers for its own owner.
            while (lookup.Released && lookup._successor != null)
            {
                lookup = lookup._successor;
            }
            return lookup.Owner;
        }

        /// <summary>
        /// The answer has been applied. True when this lookup was not released.
        /// </summary>
        public bool Settle()
        {
            // Settle also ends a resolution this lookup inherited.
            Resolving = false;
            Settled = true;
            // A released lookup returns false, so its reply is applied only through its Receiver.
            return !Released;
        }
    }
}
