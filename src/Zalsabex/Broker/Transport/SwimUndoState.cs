/*
 * Holds the values captured to undo a swim: its items, description, session, profile id, done
 * flag, message state and media spec.
 */
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Transport;
using Broker = Zalsabex.Broker.Api;
using Messaging;

namespace Zalsabex.Broker.Transport
{
    class SwimUndoState
    {
        internal TransportItem[] Items;
        internal Zalsabex.Broker.Api.SwimDescription Description;
        internal Zalsabex.Broker.Music.ISwimSession Session;
        internal System.Sooid ProfileId;
        internal bool Done;
        internal IMessage SwimState;
        internal SwimMediaSpec Spec;
    }
}
