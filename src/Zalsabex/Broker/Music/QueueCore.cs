using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Music
{
  /// <summary>
  /// Superseded bookkeeping for the analysis queues. A flight marked here was
  /// abandoned; its finish is absorbed rather than delivered. Not thread-safe:
  /// callers hold the queue's lock, which is what makes mark-versus-finish atomic.
  /// </summary>
  internal sealed class SupersededAttempts<T>
  {
    public int Count => _marked.Count;

    /// <summary>Record that the flight identified by item has been abandoned.</summary>
    public void MarkSuperseded( T item )
    {
      _marked.Add( item );
    }

    /// <summary>True if item was marked, and removes it.</summary>
    public bool TakeSuperseded( T item )
    {
      return _marked.Remove( item );
    }

    /// <summary>True if item was marked superseded, but does not remove it.</summary>
    public bool IsMarked( T item )
    {
      return _marked.Contains( item );
    }

    /// <summary>Drop every mark, for a reset.</summary>
    public void Clear()
    {
      _marked.Clear();
    }

    readonly HashSet<T> _marked = new();
  }

  /// <summary>
  /// The analysis queue's bookkeeping: pending items, items in flight,
  /// superseded marks and progress. Every state access is checked to run
  /// under the queue's own lock.
  /// </summary>
  internal sealed class AnalysisQueue<T> where T : class
  {
    private HashSet<T> _pending => _state.Pending;
    private List<T> _inflight => _state.InFlight;
    private SupersededAttempts<T> _superseded => _state.Superseded;
    private ProgressPair _progress => _state.Progress;

    public int PendingCount { get { lock( _state ) { return _pending.Count; } } }

    public bool IsIdle { get { lock( _state ) { return _pending.Count == 0 && _inflight.Count == 0; } } }

    // Count of flights abandoned and not yet absorbed.
    public int SupersededCount { get { lock( _state ) { return _superseded.Count; } } }

    public int Total { get { lock( _state ) { return _progress.Total; } } }
    public int Completed { get { lock( _state ) { return _progress.Completed; } } }

    public void Settle() { lock( _state ) _progress.Settle(); }

    // Already pending or in flight: nothing is added.
    public bool Add( T item )
    {
      lock( _state )
      {
        if( _inflight.Contains( item ) ) return false;
        if( !_pending.Add( item ) ) return false;
        _progress.Charge( 1 );
        return true;
      }
    }

    // Pending is cancelled; in flight is abandoned and marked superseded.
    // true only when the item was pending.
    public bool Remove( T item )
    {
      lock( _state )
      {
        // Removing an in-flight item returns false even though it was refunded. The mark keeps its
        // later Complete from crediting it.
        if( _inflight.Remove( item ) ) { _superseded.MarkSuperseded( item ); _progress.Refund( 1 ); return false; }
        if( !_pending.Remove( item ) ) return false;
        _progress.Refund( 1 );
        return true;
      }
    }

    // At most `capacity` in flight. The first pending item that is neither
    // skip nor marked superseded moves into flight.
    public bool TryDispatch( int capacity, T skip, out T item )
    {
      lock( _state )
      {
        item = default;
        if( _inflight.Count >= capacity ) return false;
        // HashSet enumeration order is not insertion order, so the item picked is not necessarily
        // the oldest.
        foreach( var candidate in _pending )
          if( !ReferenceEquals( candidate, skip ) && !_superseded.IsMarked( candidate ) )
          { item = candidate; break; }
        // T is a class, so null means no candidate was found.
        if( item == null ) return false;
        _pending.Remove( item ); _inflight.Add( item );
        return true;
      }
    }

    public bool IsInFlight( T item ) { lock( _state ) return _inflight.Contains( item ); }

    /// <summary>
    /// Shrink in-flight to <paramref name="keep"/>, newest first. An evicted
    /// flight is marked superseded and then either requeued (when
    /// <paramref name="requeue"/> says so) or credited.
    /// </summary>
    public Eviction EvictDownTo( int keep, Func<T, bool> requeue ) => _Evict( keep, true, requeue );
    /// <summary>Everything in flight, as <see cref="EvictDownTo"/>.</summary>
    public Eviction EvictAll( Func<T, bool> requeue ) => _Evict( 0, false, requeue );

    Eviction _Evict( int keep, bool newestfirst, Func<T, bool> requeue )
    {
      ArgumentNullException.ThrowIfNull( requeue );
      var cut = 0; var moved = 0;
      lock( _state )
      {
        // keep at or above the in-flight count evicts nothing.
        while( _inflight.Count > keep )
        {
          // Trim the newest admissions first, or drain everything from the front.
          var index = newestfirst ? _inflight.Count - 1 : 0;
          var e = _inflight[ index ];
          _inflight.RemoveAt( index );
          ++cut;
          _superseded.MarkSuperseded( e );
          if( !requeue( e ) )
            _progress.Credit( 1 );
          else
          {
            // A requeued item keeps its mark, so TryDispatch skips it until its old flight
            // finishes and clears the mark.
            _pending.Add( e );
            ++moved;
          }
        }
      }
      return new Eviction( cut, moved );
    }

    // A superseded finish is absorbed; otherwise the item leaves flight and is requeued or credited.
    public void Complete( T item, bool requeue )
    {
      lock( _state )
      {
        // Only one mark exists per item, so a second abandoned flight of the same item could leak
        // into this finish.
        if( _superseded.TakeSuperseded( item ) )
          return;
        _inflight.Remove( item );
        if( requeue ) _pending.Add( item );
        else _progress.Credit( 1 );
      }
    }

    // Resets
    public void ForgetSuperseded() { lock( _state ) _superseded.Clear(); }

    private readonly State _state = new State();

    private sealed class State
    {
      public HashSet<T> Pending => Held( _pending );
      public List<T> InFlight => Held( _inflight );
      public SupersededAttempts<T> Superseded => Held( _superseded );
      public ProgressPair Progress => Held( _progress );

      // Entering the state outside the queue's lock throws.
      X Held<X>( X state )
      {
        // Monitor.IsEntered checks only the calling thread's hold on this State object.
        if( !System.Threading.Monitor.IsEntered( this ) )
          throw new System.InvalidOperationException( "AnalysisQueue state used outside its lock" );
        return state;
      }

      private readonly HashSet<T> _pending = new();
      private readonly List<T> _inflight = new();
      private readonly SupersededAttempts<T> _superseded = new();
      private readonly ProgressPair _progress = new();
    }

    /// <summary>
    /// What an eviction reports: how many flights were cut, and how many of
    /// those returned to pending.
    /// </summary>
    public readonly struct Eviction
    {
      public readonly int Evicted;
      public readonly int Requeued;
      internal Eviction( int evicted, int requeued ) { Evicted = evicted; Requeued = requeued; }
    }
  }
}
