/*
 * Keeps media nodes keyed by id and delays the NodeAdded report. AddNode stores a node at once but
 * only queues its report. FlushLoads runs the queued reports in the order they were added, then
 * raises NodeCountsChanged once. RemoveNode reports straight away. A duplicate id is ignored by
 * AddNode and rejected by Load.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using Base;

namespace Eldelin.Broker
{
  using System;
  using System.Collections;
  using System.Collections.Generic;

  public sealed class NodeCollection<T> : IReadOnlyNodeCollection<T> where T : class, IMediaNode
  {
    public event NodeCollectionCountsDelegate NodeCountsChanged;

    public event NodeCollectionAddedDelegate<T> NodeAdded;

    public event NodeCollectionAddedDelegate<T> NodeRemoved;

    public void Clear()
    {
      _nodes.Clear();
      _available.Clear();
      _inprogress.Clear();
    }

    public bool ContainsNodeWithId(Sooid s)
    {
      return _nodes.ContainsKey(s);
    }

    public int Count { get { return _nodes.Count; } }

    public int AvailableCount { get { return _available.Count; } }

    public ICollection<Sooid> AvailableNodes { get { return _available; } }

    public void AddNode(T node)
    {
      // A duplicate id is dropped without error: the first instance stored for that id stays, and
      // no report is queued for the second.
      if (_nodes.ContainsKey(node.NodeId))
      {
        return;
      }

      _nodes[node.NodeId] = node;

      _inprogress.Add(() =>
                      {
                        // The queued report fires only if the dictionary still holds this exact
                        // instance at flush time. If the node was removed first, no report fires.
                        T current;
                        if (_nodes.TryGetValue(node.NodeId, out current) && current == node)
                        {
                          if (NodeAdded != null)
                          {
                            NodeAdded(node);
                          }
                        }
                      });
    }

    public T Load(T node)
    {
      T tmp;
      // Unlike AddNode, a duplicate id here is an error. With a fresh id, the node is stored, its
      // report is queued, and the same instance is returned.
      if (_nodes.TryGetValue(node.NodeId, out tmp)) throw new InvalidOperationException();
      AddNode(node);
      return node;
    }

    public void FlushLoads()
    {
      // For example, add A, add B, remove A, then flush: this gives one NodeAdded(B) and then one
      // counts event. The list is being enumerated, so handlers must not call AddNode here.
      foreach (Thunk thunk in _inprogress)
      {
        thunk();
      }
      _inprogress.Clear();
      _NotifyCountsChanged();
    }

    private void _NotifyCountsChanged()
    {
      if (NodeCountsChanged != null) NodeCountsChanged(_nodes.Count, _available.Count);
    }

    public void RemoveNode(T node)
    {
      // Only a removal that finds the id raises NodeRemoved and the counts event; an unknown id
      // does nothing.
      if (_nodes.Remove(node.NodeId))
      {
        if (NodeRemoved != null) NodeRemoved(node);
        _available.Remove(node.NodeId);
        _NotifyCountsChanged();
      }
    }

    public T this[Sooid id] { get { return _nodes[id]; } }

    public bool TryGetValue(Sooid id, out T val)
    {
      return _nodes.TryGetValue(id, out val);
    }

    #region IEnumerable<Node> Members

    public IEnumerator<T> GetEnumerator()
    {
      return _nodes.Values.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator()
    {
      return _nodes.Values.GetEnumerator();
    }

    #endregion

    private Dictionary<Sooid, T> _nodes = new Dictionary<Sooid, T>();
    private HashSet<Sooid> _available = new HashSet<Sooid>();
    private List<Thunk> _inprogress = new List<Thunk>();
  }

}
