/*
 * Exposes a zone's play queue: summary counts and durations, starting playback at an item or from
 * an item onward, removal and reordering, and either a live query or a one-off list of the items.
 */
using Zalsabex.Broker.Remoting;
using System;
using System.Collections.Generic;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface Queue
  {
    Zone Zone {get;}
    /// <summary>
    /// Nullable because the queue may have no current item.
    /// </summary>
    int? CurrentItemIndex {get;}
    int LengthSeconds {get;}
    int Count {get;}
    int LengthSecondsRemaining {get;}
    int TrackCountRemaining {get;}
    void Play(TransportItem item);
    void Play(TransportTrack item);
    void PlayFromHere(TransportItem item);
    void PlayFromHere(TransportTrack item);

    /// <summary>
    /// this is really a transport item id; left long to avoid pkgdef changes
    /// </summary>
    void PlayFromHere(long transpor_item_id);
    void RemoveItems(IEnumerable<TransportItem> items);
    /// <summary>
    /// cb_done defaults to null, so callers can move items without waiting for completion.
    /// </summary>
    void MoveItems(IEnumerable<TransportItem> items,
                   InsertionPoint insertionpoint,
                   TransportItem relative_to_item,
                   Base.ResultCallback cb_done=null);

    void ItemsQuery(Base.ResultCallback<Query<TransportItem>> cb_result);
    void GetItems(Base.ResultCallback<IList<TransportItem>> cb_result);
    void RemoveAll();
    event Action<Queue> Changed;
  }
}
