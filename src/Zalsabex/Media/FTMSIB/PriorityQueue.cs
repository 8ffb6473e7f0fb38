/*
 * Holds elements in FIFO queues grouped by priority in a SortedList, so TryDequeue returns the
 * oldest element with the smallest key under the default comparer. One lock guards the list;
 * Enqueue also signals an auto-reset event that Wait consumes, so one signal can stand for several
 * queued elements and Clear leaves a pending signal set.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.Media.FTMSIB
{
public class PriorityQueue<TElem, TPriority>
{
	private SortedList<TPriority, Queue<TElem>> _pq = new SortedList<TPriority, Queue<TElem>>();
	private AutoResetEvent _ev = new AutoResetEvent(false);
	private object _sync = new object();

	public void Clear()
	{
		// Takes the same lock as Enqueue and TryDequeue.
		lock(_sync) {
			_pq.Clear();
		}
	}

	public void Enqueue(TElem e, TPriority p)
	{
					lock(_sync) {
		int idx = _pq.IndexOfKey(p);
		if(idx < 0) {
			Queue<TElem> q = new Queue<TElem>();
			q.Enqueue(e);
			_pq.Add(p, q);
		} else {
			_pq.Values[idx].Enqueue(e);
		}
		}
		_ev.Set();
	}

	public bool TryDequeue(out TElem e, out TPriority p)
	{
			lock(_sync) {
		e = default(TElem);
		p = default(TPriority);
		if(_pq.Count == 0) {
			return false;
		}

		p = _pq.Keys[0];
		bool succeeded = _pq.Values[0].Count > 0;
		if(succeeded) {
			e = _pq.Values[0].Dequeue();
			if(_pq.Values[0].Count == 0) {
				// A priority whose queue empties is removed, so every key present holds at least
				// one element.
				_pq.RemoveAt(0);
			}
		}

		return succeeded;
		}
	}

	public bool Wait(int timeoutMs)
	{
		// Any negative timeout is mapped to -1, an infinite wait, since WaitOne rejects other
		// negative values.
		return _ev.WaitOne(timeoutMs < 0 ? -1 : timeoutMs);
	}

	public void LogContents()
	{
		lock(_sync) {
			for(int i = 0; i < _pq.Count; i++) {
				TPriority p = _pq.Keys[i];
				Queue<TElem> q = _pq.Values[i];
				string s = "";
				foreach(TElem e in q) {
					s += $"{e},";
				}
				Console.WriteLine($"priority {p}: [{s}]");
			}
		}
	}
}
}
