/*
 * Runs a nested iterator as a step-by-step coroutine. Prepare pushes the root enumerator, and each
 * Continue advances the top enumerator by one step. A yielded IEnumerable is pushed as a child and
 * stepped into at once, and a finished enumerator is popped. While external work is pending,
 * BeganAsyncOperation and EndedAsyncOperation block Continue, and ending it raises
 * AsyncOperationCompleted.
 */
using System.Collections;
using System.Collections.Generic;
using ApplicationException=System.ApplicationException;

namespace Eldelin.Metadata
{

	public class AsyncWork:IAsyncState
	{
		public string Name { get; private set; }

		public bool IsReadyToContinue { get; private set; }
		public bool IsDone { get; private set; }

		public PebbleContext Pebble { get; set; }

		private Stack<IEnumerator> _enumerators;
		private System.Exception _error;

		public AsyncWork(string name)
		{
			Name = name;
		}

		public void Prepare(IEnumerable enumerable)
		{
			if (_enumerators != null)
				throw new System.InvalidOperationException("prepare was already called");

			_enumerators = new Stack<IEnumerator>();
			_enumerators.Push(enumerable.GetEnumerator());
			IsReadyToContinue = true;
		}

		public event System.Action AsyncOperationCompleted;

		public void Continue()
		{
			if (!IsReadyToContinue)
				throw new System.InvalidOperationException("asyncwork not ready to continue");

			if (IsDone)
				throw new System.InvalidOperationException("asyncwork already completed");
			
			IEnumerator cur = _enumerators.Peek();
			bool noNext;

			try
			{
				noNext = !cur.MoveNext();
			}
			catch (System.Exception ex)
			{
				// The exception is stored and treated as the end of this enumerator, so it only
				// surfaces once the stack empties.
				_error = ex;
				noNext = true;
			}

			if (!noNext)
			{
				if (cur.Current is IEnumerable)
				{
					var enu = (IEnumerable) cur.Current;
					_enumerators.Push(enu.GetEnumerator());

					// Recursing runs the child's first step in the same call.
					Continue();
				}
			}
			else
			{
				// This enumerator is done.

				_enumerators.Pop();

				IsDone = _enumerators.Count == 0;

				if (IsDone)
					CheckError();
			}
		}

		public void BeganAsyncOperation()
		{
			IsReadyToContinue = false;
		}

		public void EndedAsyncOperation(System.Exception error)
		{
			_error = error;
			EndedAsyncOperation();
		}

		public void EndedAsyncOperation()
		{
			IsReadyToContinue = true;

			if (AsyncOperationCompleted != null)
				AsyncOperationCompleted();
		}

		public void CheckError()
		{
			System.Exception ex = CheckErrorNoThrow();

			if (ex != null)
				throw new AsyncException("in async worker", ex);
		}

		// Returns exception that caused the AsyncWork to be aborted or null if there wasn't one.
		public System.Exception CheckErrorNoThrow()
		{
			System.Exception ex = _error;
			// Clearing it means each stored error is reported only once.
			_error = null;

			return ex;
		}
	}
}
