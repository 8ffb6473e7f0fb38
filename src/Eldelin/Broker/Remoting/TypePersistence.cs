using System;

namespace Eldelin.Broker.Remoting
{
  [CLSCompliant(false)]
  public enum TypePersistence
  {
    /// <summary>
    /// Persistence means that the object is automatically resolvable to its previous state across server restarts.
    /// 
    /// Persistent types are type ids are sent to the client ONCE when the client first binds to an instance of the
    /// type.  No type information is sent on "updates" as servers are guaranteed to send updates in the same order
    /// it received subscriptions from the given client.
    /// 
    /// Persistent types must be initialized before connecting clients.
    /// 
    /// [ persistent object ]
    /// </summary>
    Persistent,

    /// <summary>
    /// Normal is the default mode, where the type id is sent with every update and instance.
    ///
    /// [ transient object      ]
    /// </summary>
    Transient,
  }
}
