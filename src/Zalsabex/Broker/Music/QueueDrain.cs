using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Music;

// Stateless halves of the analysis queues. ToLiveHead walks a queue
// head-first, dropping heads that have no work (each dropped head is passed
// to the owner's callback first); RemoveFromBoth removes a batch from two
// queues in one pass.
static class QueueDrain
{
  public static T ToLiveHead<T>( System.Collections.Generic.ICollection<T> queue,
    Func<T, List<T>> batchfor, Action<T> ondrop, out List<T> batch ) where T : class
  {
    while( queue.Count > 0 )
    {
      // First follows the collection's enumeration order, which for a HashSet is unspecified.
      var head = queue.First();
      batch = batchfor( head );
      if( batch.Count > 0 )
        return head;
      ondrop( head );
      // The head is re-checked before removal, because the callback may already have removed it.
      if( queue.Contains( head ) ) // a callback may drop it itself
        queue.Remove( head );
    }
    batch = null;
    return default;
  }

  // Returns how many removals succeeded across both queues.
  public static int RemoveFromBoth<T>( IEnumerable<T> batch, ICollection<T> first, ICollection<T> second )
  {
    var moved = 0;
    foreach( var item in batch )
    {
      if( first.Remove( item ) )
        ++moved;
      if( second.Remove( item ) )
        ++moved;
    }
    return moved;
  }
}
